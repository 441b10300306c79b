/*
 * Automatically re-eats a food that is about to expire, for the local player only. Before
 * Player.UpdateFood, the prefix picks a food with at most one second left. After the update, if
 * that food is gone from the list, the postfix eats an inventory item that matches it by name.
 */
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

[HarmonyPatch(typeof(Player), nameof(Player.UpdateFood))]
public static class AutoEatPatch
{
  public static bool Prepare() => NativeFeastMaster.Value<bool>(Settings.AllowAutoEat) && NativeFeastMaster.Value<bool>(Settings.AutoEat);

  [HarmonyPrefix]
  public static void Prefix(Player __instance, out Player.Food __state)
    => __state = eating ? null : Expiring(__instance);

  [HarmonyPostfix]
  public static void Postfix(Player __instance, Player.Food __state)
  {
    // If the food is still in the list, it did not expire during this update, so nothing is eaten.
    if (__state == null || __instance.m_foods.Contains(__state))
      return;
    Inventory inventory = __instance.GetInventory();
    ItemDrop.ItemData same = MantleFoodIntegration.SelectSameFood(__instance, inventory, __state.m_item.m_shared.m_name);
    if (same == null)
      return;
    eating = true;
    // The flag is cleared in finally, so it is reset even when UseItem throws.
    try { __instance.UseItem(inventory, same, true); }
    finally { eating = false; }
  }

  private static Player.Food Expiring(Player player)
  {
    // The settings are checked again here on every call, not only when Prepare decides whether to
    // patch.
    if (player != Player.m_localPlayer || !NativeFeastMaster.Value<bool>(Settings.AllowAutoEat) || !NativeFeastMaster.Value<bool>(Settings.AutoEat))
      return null;
    foreach (Player.Food food in player.m_foods)
      if (food.m_time <= 1.0f)
        return food;
    return null;
  }

  private static bool eating;
}
