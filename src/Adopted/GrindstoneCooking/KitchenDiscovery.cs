using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// Finds the kitchen in the loaded game data: a crafting station counts once it has a recipe
/// whose result is food, and the ingredients of those recipes and of food conversions on Cooking
/// stations are noted as kitchen uses. Runs again whenever the item database or scene loads.
/// </summary>
public static class KitchenDiscovery
{
    public static void Discover()
    {
        Kitchen.Clear();
        if (ObjectDB.instance != null)
        {
            foreach (var recipe in ObjectDB.instance.m_recipes)
            {
                var value = recipe == null || recipe.m_item == null ? 0f : Kitchen.FoodValue(recipe.m_item.m_itemData);
                if (value <= 0f) continue;
                if (recipe.m_craftingStation != null) Kitchen.AddCraftingStation(recipe.m_craftingStation.m_name);
                foreach (var requirement in recipe.m_resources)
                    if (requirement?.m_resItem != null) KitchenUses.Note(requirement.m_resItem.gameObject.name, value);
            }
        }
        if (ZNetScene.instance == null) return;
        foreach (var prefab in ZNetScene.instance.m_prefabs)
        {
            var station = prefab == null ? null : prefab.GetComponent<CookingStation>();
            if (station == null || station.m_skill != CookLevel.Skill) continue;
            foreach (var conversion in station.m_conversion)
            {
                if (conversion?.m_from == null || conversion.m_to == null) continue;
                var value = Kitchen.FoodValue(conversion.m_to.m_itemData);
                if (value > 0f) KitchenUses.Note(conversion.m_from.gameObject.name, value);
            }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
    private static class ItemsLoaded
    {
        [HarmonyPostfix]
        private static void Postfix() => NativeCooking.Run("kitchen discovery", Discover);
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    private static class SceneLoaded
    {
        [HarmonyPostfix]
        private static void Postfix() => NativeCooking.Run("kitchen discovery", Discover);
    }
}
