using System;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// Crafting at a kitchen: the extra food chance applies, every spent ingredient may come back
/// (dropped at the crafter's feet), and the craft gives Cooking experience, scaled once by the
/// open experience scope.
/// </summary>
public static class KitchenCraft
{
    private sealed class Scope
    {
        internal Player Player;
        internal float Level;
        internal int Units;
        internal ExtraFood.State Food;
    }

    private static Scope scope;

    /// <summary>Ends an open craft without its rewards and puts the crafting bonus back.</summary>
    public static void ClearScope()
    {
        if (scope != null) ExtraFood.Restore(scope.Food);
        scope = null;
        CraftRecord.Clear();
    }

    private static bool Open(InventoryGui gui, Player player)
    {
        if (scope != null || player == null || gui.m_craftRecipe == null || gui.m_craftRecipe.m_item == null
            || !Kitchen.IsKitchen(player.GetCurrentCraftingStation())) return false;

        scope = new Scope
        {
            Player = player,
            Level = player.GetSkillLevel(CookLevel.Skill),
            Units = gui.m_multiCrafting ? Mathf.Max(1, gui.m_multiCraftAmount) : 1,
            Food = ExtraFood.Apply()
        };
        CraftRecord.Start();
        return true;
    }

    private static void Close(bool crafted)
    {
        var done = scope;
        CraftRecord.Stop();
        ExtraFood.Restore(done.Food);
        scope = null;
        try
        {
            // Nothing spent means nothing was crafted.
            if (!crafted || CraftRecord.Lots.Count == 0) return;
            var chance = Perks.IngredientSaveChance(done.Level);
            foreach (var lot in CraftRecord.Lots)
                CraftDrop.AtFeet(done.Player, lot.Item, Saved(lot.Count, chance));
            XpScaling.RaiseScaled(done.Player, XpScaling.Apply(done.Player, done.Units));
        }
        finally
        {
            CraftRecord.Clear();
        }
    }

    // Each spent unit comes back on its own roll.
    private static int Saved(int count, float chance)
    {
        var saved = 0;
        for (var i = 0; i < count; i++)
            if (UnityEngine.Random.value < chance) saved++;
        return saved;
    }

    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    private static class CraftPatch
    {
        [HarmonyPrefix]
        private static void Prefix(InventoryGui __instance, Player player, out bool __state) => __state = Open(__instance, player);

        /// <summary>
        /// Runs before the experience scope of CraftXp closes, so the experience is scaled for
        /// this dish.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPriority(Priority.High)]
        private static void Finalizer(bool __state, Exception __exception)
        {
            if (__state) Close(__exception == null);
        }
    }
}
