using System.Collections.Generic;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>Which stations are kitchens, while the Cooking module is active.</summary>
public static class Kitchen
{
    // Crafting stations by their m_name, filled by KitchenDiscovery.
    private static readonly HashSet<string> craftingStations = new();

    public static bool IsKitchen(CraftingStation station) =>
        NativeCooking.Active && station != null && craftingStations.Contains(station.m_name);

    /// <summary>A Cooking-skill station counts when one of its conversions makes food.</summary>
    public static bool IsKitchen(CookingStation station)
    {
        if (!NativeCooking.Active || station == null || station.m_skill != CookLevel.Skill) return false;
        foreach (var conversion in station.m_conversion)
            if (conversion?.m_to != null && FoodValue(conversion.m_to.m_itemData) > 0f) return true;
        return false;
    }

    /// <summary>Health, stamina and eitr of a dish together; 0 for none.</summary>
    public static float FoodValue(ItemDrop.ItemData dish)
    {
        if (dish?.m_shared == null) return 0f;
        var shared = dish.m_shared;
        return shared.m_food + shared.m_foodStamina + shared.m_foodEitr;
    }

    public static ItemDrop ItemPrefab(string prefabName)
    {
        if (string.IsNullOrEmpty(prefabName) || ObjectDB.instance == null) return null;
        var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
        return prefab == null ? null : prefab.GetComponent<ItemDrop>();
    }

    internal static void AddCraftingStation(string name) => craftingStations.Add(name);

    public static void Clear()
    {
        craftingStations.Clear();
        KitchenUses.Clear();
    }
}
