using System;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// The fermentation duration is scaled only while the status is read, so the barrel keeps its own.
/// </summary>
[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.GetStatus))]
public static class FermentationTimePatch
{
  public static bool Prepare() => Customized.Any(Settings.FermentationTimeMultiplier) ||
                                  NativeFeastMaster.InstantKitchen;

  /// <summary>
  /// The native duration while Kitchen is off; 0 under Instant Kitchen.
  /// </summary>
  public static float EffectiveDuration(Fermenter fermenter)
    => fermenter.m_fermentationDuration * Factor();

  static float Factor() => NativeFeastMaster.InstantKitchen
    ? 0f
    : Mathf.Max(0f, NativeFeastMaster.Value(Settings.FermentationTimeMultiplier));

  [HarmonyPrefix]
  public static void Prefix(Fermenter __instance, out ScaledFields __state)
    => __state = CostRules.Scale(ref __instance.m_fermentationDuration, Factor());

  [HarmonyFinalizer]
  public static void Finalizer(Fermenter __instance, ScaledFields __state)
    => CostRules.Restore(ref __instance.m_fermentationDuration, __state);
}

/// <summary>
/// A tap gives at least one item: 4 at 0.5 gives 2, 1 at 0.1 still gives 1.
/// </summary>
[HarmonyPatch(typeof(Fermenter), nameof(Fermenter.RPC_Tap))]
public static class TapYieldPatch
{
  public static bool Prepare() => Customized.Any(Settings.TapYieldMultiplier);

  public static int Yield(int produced)
    => Mathf.Max(1, (int)Math.Round(produced * NativeFeastMaster.Value(Settings.TapYieldMultiplier)));

  [HarmonyPrefix]
  public static void Prefix(Fermenter __instance, out (Fermenter.ItemConversion conversion, int produced) __state)
  {
    var conversion = __instance.GetConversion(__instance.GetContent());
    __state = (conversion, conversion?.m_producedItems ?? 0);
    if (conversion is not null)
      conversion.m_producedItems = Yield(conversion.m_producedItems);
  }

  [HarmonyFinalizer]
  public static void Finalizer((Fermenter.ItemConversion conversion, int produced) __state)
  {
    if (__state.conversion is not null)
      __state.conversion.m_producedItems = __state.produced;
  }
}

/// <summary>
/// Feasts are the items whose prefab name starts with "Feast"; their stack size is scaled while one
/// is added to an inventory.
/// </summary>
[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData))]
public static class FeastStackPatch
{
  public static bool Prepare() => Customized.Any(Settings.FeastStackMultiplier);

  public static bool IsFeast(ItemDrop.ItemData item)
    => item.m_dropPrefab != null &&
       item.m_dropPrefab.name.StartsWith("Feast", StringComparison.Ordinal);

  [HarmonyPrefix]
  public static void Prefix(ItemDrop.ItemData item, out int __state)
  {
    __state = item.m_shared.m_maxStackSize;
    if (IsFeast(item))
      item.m_shared.m_maxStackSize = Mathf.Max(
        1,
        (int)Math.Round(__state * NativeFeastMaster.Value(Settings.FeastStackMultiplier)));
  }

  [HarmonyFinalizer]
  public static void Finalizer(ItemDrop.ItemData item, int __state)
    => item.m_shared.m_maxStackSize = __state;
}

/// <summary>
/// Scales the servings a placed feast holds while the servings left are counted.
/// </summary>
[HarmonyPatch(typeof(Feast), nameof(Feast.GetServingsLeft))]
public static class FeastShareLeftPatch
{
  public static bool Prepare() => Customized.Any(Settings.FeastServingsMultiplier);

  public static int Servings(Feast feast)
    => Mathf.Max(1, (int)Math.Round(feast.m_servings * NativeFeastMaster.Value(Settings.FeastServingsMultiplier)));

  [HarmonyPrefix]
  public static void Prefix(Feast __instance, out int __state)
  {
    __state = __instance.m_servings;
    __instance.m_servings = Servings(__instance);
  }

  [HarmonyFinalizer]
  public static void Finalizer(Feast __instance, int __state) => __instance.m_servings = __state;
}

[HarmonyPatch(typeof(Feast), nameof(Feast.GetHoverText))]
public static class FeastHoverPatch
{
  public static bool Prepare() => Customized.Any(Settings.FeastHoverServings);

  /// <summary>
  /// Adds "left / total" under the feast's name.
  /// </summary>
  [HarmonyPostfix]
  public static void Postfix(Feast __instance, ref string __result)
  {
    if (!NativeFeastMaster.Value(Settings.FeastHoverServings))
      return;
    __result += "\n" + __instance.GetServingsLeft() + " / " + FeastShareLeftPatch.Servings(__instance);
  }
}
