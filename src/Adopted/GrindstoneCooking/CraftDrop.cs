/*
 * Drops an item amount at a spot one unit ahead of and above the player, split into drops no
 * bigger than the max stack size, with a floor of 1.
 */
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class CraftDrop
{
    public static void AtFeet(Player player, ItemDrop.ItemData item, int amount)
    {
        if (player == null || item is null || item.m_dropPrefab == null) return;

        var eyes = player.transform;
        var spot = eyes.position + eyes.forward + eyes.up;
        var stack = Mathf.Max(1, item.m_shared.m_maxStackSize);

        // Amount 45 with stack 20 drops 20, 20 and 5; an amount of zero or less drops nothing.
        for (var left = amount; left > 0; left -= stack)
            ItemDrop.DropItem(item, Mathf.Min(left, stack), spot, eyes.rotation);
    }
}
