using System;
using System.Collections.Generic;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// The dishes a character has made, kept in the character's custom data as comma-separated
/// prefab names, so they travel with the save.
/// </summary>
public static class DishDiscovery
{
    /// <summary>True only the first time this character makes the dish.</summary>
    public static bool TryRecord(Player player, string dish)
    {
        if (player == null || string.IsNullOrEmpty(dish)) return false;

        var made = Made(player);
        if (made.Contains(dish)) return false;
        made.Add(dish);
        // Writing the current key also carries the legacy list over to it.
        player.m_customData[Keys.MadeDishes] = string.Join(",", made);
        return true;
    }

    public static int Count(Player player) => player == null ? 0 : Made(player).Count;

    private static List<string> Made(Player player)
    {
        if (!player.m_customData.TryGetValue(Keys.MadeDishes, out var saved))
            player.m_customData.TryGetValue(Keys.LegacyMadeDishes, out saved);
        return new List<string>((saved ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries));
    }
}
