/*
 * Temporarily changes a cooking station's recipe cook times and its overcook flag around
 * CookingStation.UpdateCooking. The prefix stores the originals in a CookingSwap. It then applies
 * the multiplier, using any per-item time found for the station's prefab, or sets zero for instant
 * kitchen. The finalizer, which Harmony runs even when the method throws, writes the stored values
 * back. A shared buffer holds the saved times so an array is not allocated on every update.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

[HarmonyPatch(typeof(CookingStation), nameof(CookingStation.UpdateCooking))]
public static class CookingPatch
{
  public static bool Prepare()
    => Customized.Any(Settings.CookTimeMultiplier, Settings.FoodCanBurn) || CookTimes.AnyChanged() || NativeFeastMaster.InstantKitchen;

  [HarmonyPrefix]
  public static void Prefix(CookingStation __instance, out CookingSwap __state)
    => __state = CookingRules.Swap(__instance);

  [HarmonyFinalizer]
  public static void Finalizer(CookingStation __instance, CookingSwap __state)
    => CookingRules.Restore(__instance, __state);
}

public static class CookingRules
{
  private static float[] buffer = new float[8];
  private static bool bufferInUse;

  public static CookingSwap Swap(CookingStation station)
  {
    ZNetView netView = station.m_nview;
    // Only the owning instance with a ZDO is changed; a default CookingSwap has null Times, so
    // Restore does nothing for it.
    if (netView == null || !netView.IsValid() || !netView.IsOwner() || netView.GetZDO() == null)
      return default;
    CookingSwap saved = new CookingSwap { CanOvercook = station.m_canOvercookItems };
    // The &= can only turn burning off: it stays on only if the station allowed it, the setting
    // allows it and instant kitchen is off.
    station.m_canOvercookItems &= NativeFeastMaster.Value<bool>(Settings.FoodCanBurn) && !NativeFeastMaster.InstantKitchen;
    CookTimes.TryGet(netView.GetZDO().GetPrefab(), out Dictionary<ItemDrop, ConfigEntry<float>> recipes);
    saved.Times = SwapTimes(station.m_conversion, recipes, NativeFeastMaster.Value<float>(Settings.CookTimeMultiplier));
    return saved;
  }

  private static float[] Times(int count)
  {
    // A second swap made before the first is restored gets a fresh array, so saved values still in
    // the shared buffer are never overwritten.
    if (bufferInUse)
      return new float[count];
    if (buffer.Length < count)
      buffer = new float[count];
    bufferInUse = true;
    return buffer;
  }

  private static float[] SwapTimes(List<CookingStation.ItemConversion> recipes, Dictionary<ItemDrop, ConfigEntry<float>> entries, float multiplier)
  {
    float[] originals = Times(recipes.Count);
    for (int i = 0; i < recipes.Count; ++i)
    {
      CookingStation.ItemConversion conversion = recipes[i];
      if (conversion == null)
        continue;
      originals[i] = conversion.m_cookTime;
      ConfigEntry<float> entry = null;
      bool customized = entries != null && conversion.m_from != null && entries.TryGetValue(conversion.m_from, out entry);
      // The multiplier applies to configured and original times alike; a configured 20 with a
      // multiplier of 0.5 gives 10.
      conversion.m_cookTime = NativeFeastMaster.InstantKitchen ? 0.0f : (customized ? NativeFeastMaster.Value<float>(entry) : conversion.m_cookTime) * multiplier;
    }
    return originals;
  }

  public static void Restore(CookingStation station, CookingSwap saved)
  {
    if (saved.Times == null)
      return;
    station.m_canOvercookItems = saved.CanOvercook;
    List<CookingStation.ItemConversion> recipes = station.m_conversion;
    // The buffer can be longer than the recipe list, so the loop is bounded by both lengths and
    // stale trailing entries are ignored.
    for (int i = 0; i < saved.Times.Length && i < recipes.Count; ++i)
      if (recipes[i] != null)
        recipes[i].m_cookTime = saved.Times[i];
    if (saved.Times == buffer)
      bufferInUse = false;
  }
}
