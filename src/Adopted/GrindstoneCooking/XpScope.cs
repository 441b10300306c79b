using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// What the Cooking experience raised right now is for: the dish, whether making it can count as
/// a discovery, and how many pieces share the raise. One scope at a time; a nested Begin opens
/// nothing and returns false, so only the opener ends it.
/// </summary>
public static class XpScope
{
    private static bool open, paused;
    private static string discoverable;

    public static ItemDrop.ItemData Dish { get; private set; }

    /// <summary>Pieces of the batch, at least 1.</summary>
    public static int Units { get; private set; } = 1;

    public static bool Active => open && !paused;

    public static bool Begin(ItemDrop.ItemData dish, string discoverableName, int units)
    {
        if (open) return false;
        open = true;
        paused = false;
        Dish = dish;
        discoverable = discoverableName;
        Units = Mathf.Max(1, units);
        return true;
    }

    public static void End(bool begun)
    {
        if (!begun) return;
        open = paused = false;
        Dish = null;
        discoverable = null;
        Units = 1;
    }

    /// <summary>Returns the earlier paused state for Resume.</summary>
    public static bool Pause()
    {
        var was = paused;
        paused = true;
        return was;
    }

    public static void Resume(bool was) => paused = was;

    /// <summary>The discoverable dish name, handed out once per scope; null afterwards.</summary>
    public static string TakeDiscoverable()
    {
        var name = discoverable;
        discoverable = null;
        return name;
    }
}
