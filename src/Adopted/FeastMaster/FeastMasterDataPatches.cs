/*
 * Harmony hooks that reload the food configuration each time the game's ObjectDB awakes or copies
 * another database, and that write an item's configured food values into its shared data just
 * before the player eats it.
 */
using BepInEx.Configuration;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
public static class ObjectDBAwakePatch
{
  [HarmonyPostfix]
  public static void Postfix()
  {
    FeastMasterData.LoadConfigurations();
  }
}

[HarmonyPatch(
  typeof(ObjectDB),
  nameof(ObjectDB.CopyOtherDB))]
public static class ObjectDBCopyOtherDBPatch
{
  [HarmonyPostfix]
  public static void Postfix()
  {
    FeastMasterData.LoadConfigurations();
  }
}

[HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
public static class PlayerEatFoodPatch
{
  /// <summary>
  /// EatFood is left unpatched unless some food value is customized.
  /// </summary>
  public static bool Prepare()
  {
    return Customized.AnyFoodValues();
  }

  [HarmonyPrefix]
  public static void Prefix(ItemDrop.ItemData item)
  {
    if (FeastMasterData.TryGetFood(
          item,
          out var entries))
      ItemValues.Apply(item.m_shared, entries);
  }
}
