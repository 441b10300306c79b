using System.Collections.Generic;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>What each ingredient is good for in the kitchen, filled by KitchenDiscovery.</summary>
public static class KitchenUses
{
    // Ingredient prefab name to the highest food value of a dish made from it.
    private static readonly Dictionary<string, float> best = new();

    /// <summary>The food value of the best dish made from the prefab; 0 when none is.</summary>
    public static float BestDish(string prefab) =>
        prefab != null && best.TryGetValue(prefab, out var value) ? value : 0f;

    public static bool IsIngredient(string prefab) => prefab != null && best.ContainsKey(prefab);

    internal static void Note(string ingredient, float dishValue)
    {
        if (string.IsNullOrEmpty(ingredient)) return;
        best[ingredient] = best.TryGetValue(ingredient, out var known) ? Mathf.Max(known, dishValue) : dishValue;
    }

    internal static void Clear() => best.Clear();
}
