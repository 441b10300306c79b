using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>
/// Kitchen perks at a cooking level. Each setting is the perk at level 100, in percent, and the
/// perk grows in line with the level: 25 at level 50 gives 0.125.
/// </summary>
public static class Perks
{
    public static float ExtraFoodChance(float level) => Scaled(KitchenSettings.ExtraFoodChance, level);

    public static float IngredientSaveChance(float level) => Scaled(KitchenSettings.IngredientSaveChance, level);

    /// <summary>A multiplier of at least 1: 50 at level 100 gives 1.5.</summary>
    public static float CookingSpeed(float level) => 1f + Scaled(KitchenSettings.CookingSpeed, level);

    public static float ExtraBurnTime(float level) => Scaled(KitchenSettings.ExtraBurnTime, level);

    public static float FermentingSpeed(float level) => 1f + Scaled(KitchenSettings.FermentingSpeed, level);

    public static int ExtraFoodAmount => Mathf.Max(1, KitchenSettings.ExtraFoodAmount.Value);

    // A negative stored percentage counts as 0.
    private static float Scaled(CookingSetting<float> percent, float level) =>
        CookLevel.Factor(level) * Mathf.Max(0f, percent.Value) / 100f;
}
