/*
 * On kitchen stations, an XpScope is opened around OnInteract so that cooking skill gained there
 * can be scaled for a dish. If a slot holds a done item, the scope uses that item and names it as
 * a discoverable dish unless it is the overcooked item. Otherwise the scope uses what the user's
 * first cookable item converts to. The finalizer ends the scope with the prefix's flag, even if
 * OnInteract throws.
 */
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class StationXp
{
    private static bool Open(CookingStation station, Humanoid user)
    {
        if (station.m_nview == null || !station.m_nview.IsValid()) return false;

        var dishName = DoneItem(station);
        if (dishName is not null)
        {
            return XpScope.Begin(ItemData(dishName), IsDish(station, dishName) ? dishName : null, 1);
        }

        var raw = user == null ? null : station.FindCookableItem(user.GetInventory());
        return raw is not null && XpScope.Begin(Output(station, raw), null, 1);
    }

    private static string DoneItem(CookingStation station)
    {
        // Returns the first done item in slot order and skips empty slots.
        for (var i = 0; i < station.m_slots.Length; i++)
        {
            station.GetSlot(i, out var itemName, out _, out _, out _);
            if (itemName != "" && station.IsItemDone(itemName))
                return itemName;
        }

        return null;
    }

    // A burned piece bears the name of its overcooked prefab.
    private static bool IsDish(CookingStation station, string name)
    {
        // With no overcooked prefab set, every done item counts as a dish.
        return station.m_overCookedItem == null || name != station.m_overCookedItem.name;
    }

    private static ItemDrop.ItemData Output(CookingStation station, ItemDrop.ItemData raw)
    {
        // The result is null when the raw item has no drop prefab or the station has no conversion
        // for it.
        var to = raw.m_dropPrefab == null ? null : station.GetItemConversion(raw.m_dropPrefab.name)?.m_to;
        return to == null ? null : to.m_itemData;
    }

    private static ItemDrop.ItemData ItemData(string prefabName)
    {
        var prefab = Kitchen.ItemPrefab(prefabName);
        return prefab == null ? null : prefab.m_itemData;
    }

    [HarmonyPatch(typeof(CookingStation), nameof(CookingStation.OnInteract))]
    private static class InteractPatch
    {
        [HarmonyPrefix]
        private static void Prefix(CookingStation __instance, Humanoid user, out bool __state)
        {
            // The flag is true only when a scope was begun, which tells End whether there is one
            // to close.
            __state = Kitchen.IsKitchen(__instance) && Open(__instance, user);
        }

        [HarmonyFinalizer]
        private static void Finalizer(bool __state) => XpScope.End(__state);
    }
}
