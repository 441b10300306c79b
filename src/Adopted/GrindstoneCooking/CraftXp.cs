using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class CraftXp
{
  // Resolves what is being crafted before DoCrafting runs, and only when it happens at a kitchen
  // station, so other crafting is untouched.
  private static bool Open(InventoryGui gui)
  {
    Player player = Player.m_localPlayer;
    ItemDrop recipe = gui.m_craftRecipe == null ? null : gui.m_craftRecipe.m_item;
    if (player == null || recipe == null || !Kitchen.IsKitchen(player.GetCurrentCraftingStation())) { return false; }

    // Multi-craft passes its amount, and a single craft counts as 1.
    int count = gui.m_multiCrafting ? gui.m_multiCraftAmount : 1;
    return XpScope.Begin(recipe.m_itemData, recipe.gameObject.name, count);
  }

  [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
  private static class CraftPatch
  {
    [HarmonyPrefix]
    private static void Prefix(InventoryGui __instance, out bool __state) => __state = Open(__instance);

    /// <summary>
    /// A finalizer runs even when DoCrafting throws, so XpScope.End always receives what Open
    /// returned.
    /// </summary>
    [HarmonyFinalizer]
    private static void Finalizer(bool __state) => XpScope.End(__state);
  }
}
