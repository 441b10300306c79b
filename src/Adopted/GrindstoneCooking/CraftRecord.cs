/*
 * While Recording is on, copies of stacks are captured as Inventory.RemoveItem takes them, so Lots
 * lists what was spent. Start clears old lots and begins recording, Stop keeps the lots, and Clear
 * discards them. The by-name RemoveItem overload is replayed over the stacks before the removal
 * happens, while the by-stack overload notes the given stack directly.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

// What a dish was cooked from, taken as it is spent, so the dish can carry it.
public static class CraftRecord
{
    public sealed class Lot
    {
        public ItemDrop.ItemData Item;
        public int Count;
    }

    /// <summary>
    /// Lots hands out this same list, so callers see the later Notes and can change it themselves.
    /// </summary>
    private static readonly List<Lot> lots = [];

    public static bool Recording { get; private set; }
    public static List<Lot> Lots => lots;

    public static void Start()
    {
        lots.Clear();
        Recording = true;
    }

    public static void Stop() => Recording = false;

    public static void Clear()
    {
        Recording = false;
        lots.Clear();
    }

    public static void Note(ItemDrop.ItemData stack, int count)
    {
        if (!Recording || stack is null || count <= 0) return;

        // The clone keeps the item's data after the real stack shrinks or goes away; it holds only
        // the spent count and is unequipped.
        var spent = stack.Clone();
        spent.m_stack = count;
        spent.m_equipped = false;
        lots.Add(new Lot { Item = spent, Count = count });
    }

    // RemoveItem(name, ...) draws on every stack of that name, from the head of
    // the inventory, which is the order vanilla takes them in.
    private static void NoteByName(Inventory inventory, string name, int amount, int quality, bool worldLevelBased)
    {
        foreach (var stack in inventory.m_inventory)
        {
            // Ends once the amount is covered; if the inventory holds less than was asked for,
            // only what exists gets noted.
            if (amount <= 0) return;
            if (stack.m_shared.m_name != name) continue;
            if (quality >= 0 && stack.m_quality != quality) continue;
            if (worldLevelBased && stack.m_worldLevel < Game.m_worldLevel) continue;

            // Stacks of 3 and 10 for an amount of 5 note 3 and then 2.
            var taken = Mathf.Min(stack.m_stack, amount);
            Note(stack, taken);
            amount -= taken;
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), [typeof(string), typeof(int), typeof(int), typeof(bool)])]
    private static class NameTaken
    {
        /// <summary>
        /// Low priority makes this run after higher-priority prefixes, so __runOriginal shows
        /// whether any of them skipped the removal.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Low)]
        private static void Prefix(Inventory __instance, string name, int amount, int itemQuality, bool worldLevelBased, bool __runOriginal)
        {
            if (!Recording || !__runOriginal) return;

            NoteByName(__instance, name, amount, itemQuality, worldLevelBased);
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), [typeof(ItemDrop.ItemData), typeof(int)])]
    private static class StackTaken
    {
        [HarmonyPrefix]
        private static void Prefix(Inventory __instance, ItemDrop.ItemData item, int amount)
        {
            // A stack not in this inventory is ignored, and the amount is capped at the stack size
            // because no more can come from it.
            if (!Recording || item is null || !__instance.ContainsItem(item)) return;

            Note(item, Mathf.Min(item.m_stack, amount));
        }
    }
}
