using System.Collections.Generic;

namespace ZalraRia.Larder.Eating;

/// <summary>One inventory item offered to automatic eating; a null name never matches.</summary>
public sealed class AutoEatCandidate
{
    public string Name { get; }
    /// <summary>True when the item sits in a Mantle food cell.</summary>
    public bool Primary { get; }
    /// <summary>Position of the item in the inventory's item list.</summary>
    public int Index { get; }

    public AutoEatCandidate(string name, bool primary, int index)
    {
        Name = name;
        Primary = primary;
        Index = index;
    }
}

public static class AutoEat
{
    /// <summary>
    /// The index of the first candidate named <paramref name="sharedName"/> in a primary cell,
    /// else of the first one elsewhere, or -1 when none matches.
    /// </summary>
    public static int Select(string sharedName, IReadOnlyList<AutoEatCandidate> candidates)
    {
        int fallback = -1;
        foreach (var candidate in candidates)
        {
            if (candidate?.Name == null || candidate.Name != sharedName) continue;
            if (candidate.Primary) return candidate.Index;
            if (fallback < 0) fallback = candidate.Index;
        }
        return fallback;
    }
}
