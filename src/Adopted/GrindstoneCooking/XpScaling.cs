/*
 * While an XpScope is active and the features are on, Apply scales a cooking skill factor by the
 * configured multiplier, a dish tier and, for a discoverable dish that TryRecord accepts, a
 * discovery bonus. RaiseScaled pauses the scope around its own RaiseSkill call and restores the
 * previous state afterwards, even on a throw.
 */
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

public static class XpScaling
{
    public static float Apply(Player player, float factor)
    {
        return !NativeCookingFeatures.Active || !XpScope.Active ? factor : factor * Scale(player);
    }

    /// <summary>
    /// A negative setting is clamped to 0, so a negative value turns the gain off instead of
    /// reversing it.
    /// </summary>
    public static float Multiplier => Mathf.Max(0f, ExperienceSettings.Multiplier.Value);

    public static float Tier(ItemDrop.ItemData dish)
    {
        if (!ExperienceSettings.TierScaling.Value) return 1f;

        var reference = Mathf.Max(1f, ExperienceSettings.TierReferenceValue.Value);
        var maximum = Mathf.Max(1f, ExperienceSettings.TierMaximum.Value);
        // Food value 60 with reference 20 and maximum 2 gives 3, which clamps to 2; any value
        // below the reference gives 1.
        return Mathf.Clamp(Kitchen.FoodValue(dish) / reference, 1f, maximum);
    }

    public static void RaiseScaled(Player player, float factor)
    {
        if (player == null || factor <= 0f) return;

        var was = XpScope.Pause();
        try
        {
            player.RaiseSkill(Skills.SkillType.Cooking, factor);
        }
        finally
        {
            XpScope.Resume(was);
        }
    }

    // A discovery bonus covers a whole batch, so it is spread over the pieces
    // of the batch, not handed in full to every piece.
    private static float Scale(Player player)
    {
        var bonus = Multiplier * Tier(XpScope.Dish);

        var discoverable = XpScope.TakeDiscoverable();
        if (discoverable is not null && DishDiscovery.TryRecord(player, discoverable))
        {
            var discoveryReward = Mathf.Max(1f, ExperienceSettings.DiscoveryMultiplier.Value);
            // A discovery setting of 3 over 4 units multiplies each piece by 1 + 2/4 = 1.5, so the
            // four pieces together get the extra 2 once.
            bonus *= 1f + (discoveryReward - 1f) / XpScope.Units;
        }

        return bonus;
    }
}
