/*
 * Patches the player's recipe requirement check so that, during that check, a count of quality-1
 * items can be replaced by a count over every quality. The prefix on HaveRequirementItems sets the
 * shared counting flag from the recipe, and the finalizer clears it, so CountPrefix only acts
 * inside that call. Install patches once, and Shutdown unpatches and resets both the flag and the
 * per-name cache that SingleMax fills.
 */
using System.Collections.Generic;
using ZalraRia.Cyribex.Crucible;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class AnyQuality
{
    private const string HarmonyId = "com.cyribex.larder.recipecounts";

    private static Harmony harmony;
    private static bool patched;
    private static bool counting;

    public static void Install(CyribexLog log)
    {
        // Skips a repeat Install, which would otherwise patch the same methods a second time.
        if (patched) return;
        var requirements = AccessTools.Method(typeof(Player), nameof(Player.HaveRequirementItems),
            [typeof(Recipe), typeof(bool), typeof(int), typeof(int)]);
        var count = AccessTools.Method(typeof(Inventory), nameof(Inventory.CountItems),
            [typeof(string), typeof(int), typeof(bool)]);
        // If either method is missing under these exact signatures, an error is logged and nothing
        // is patched.
        if (requirements is null || count is null)
        {
            log?.Error("Starred-egg recipe count was not installed: HaveRequirementItems or CountItems is missing.");
            return;
        }

        // The instance is kept only once both patches succeed; otherwise the catch undoes any
        // partial patching and rethrows.
        var next = new Harmony(HarmonyId);
        try
        {
            next.Patch(requirements, prefix: new HarmonyMethod(typeof(AnyQuality), nameof(Open)),
                finalizer: new HarmonyMethod(typeof(AnyQuality), nameof(Close)));
            next.Patch(count, prefix: new HarmonyMethod(typeof(AnyQuality), nameof(CountPrefix)));
            harmony = next;
            patched = true;
        }
        catch
        {
            next.UnpatchSelf();
            throw;
        }
    }

    public static void Shutdown()
    {
        harmony?.UnpatchSelf();
        harmony = null;
        patched = false;
        counting = false;
        singleQuality.Clear();
    }

    private static void Open(Recipe piece)
    {
        counting = ZalraRia.Larder.Cooking.RecipeQuality.TracksEveryIngredient(
            piece != null, piece != null && piece.m_requireOnlyOneIngredient);
    }

    /// <summary>
    /// As a finalizer this also runs when HaveRequirementItems throws, so later CountItems calls
    /// made outside a check are never altered.
    /// </summary>
    private static void Close() => counting = false;

    private static bool CountPrefix(Inventory __instance, string name, int quality,
        bool matchWorldLevel, ref int __result, bool __runOriginal)
    {
        // A higher-priority prefix has already skipped the original; returning false keeps it
        // skipped and leaves that prefix's __result alone.
        if (!__runOriginal) return false;

        if (!counting || quality != 1) return true;

        if (!ZalraRia.Larder.Cooking.RecipeQuality.CountEveryQuality(true, quality, SingleMax(__instance, name)))
            return true;

        // The call with quality -1 re-enters this prefix, but it passes through there because its
        // quality is not 1. Returning false makes this all-quality count the result.
        __result = __instance.CountItems(name, -1, matchWorldLevel);
        return false;
    }

    private static readonly Dictionary<string, bool> singleQuality = [];

    private static int SingleMax(Inventory inventory, string name)
    {
        // Gives 1 when the item's max quality is at most 1, otherwise that max, and 2 for a null
        // name or a name not found. The cache keeps only the single flag, so a cached
        // max-quality-4 item gives 4 the first time and 2 afterwards.
        if (name is null) return 2;
        if (singleQuality.TryGetValue(name, out var memo)) return memo ? 1 : 2;

        foreach (var item in inventory.GetAllItems())
        {
            if (item.m_shared.m_name != name) continue;

            var single = item.m_shared.m_maxQuality <= 1;
            singleQuality[name] = single;
            return single ? 1 : item.m_shared.m_maxQuality;
        }

        return 2;
    }
}
