/*
 * Holds the Cooking experience settings: a flat multiplier, an optional tier factor built from a
 * dish's food value, and a factor for a character's first batch of a dish. Initialize binds each
 * one into the kitchen section through CookingSettings.Bind, giving a default, a description and,
 * for the numbers, a Settings.UpTo bound. Every property holds null until Initialize has run,
 * despite the null! initializer, so Initialize must be called before any of them is read.
 */
using BepInEx.Configuration;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>How Cooking experience is scaled by dish and first-time discovery.</summary>
public static class ExperienceSettings
{
    public static CookingSetting<float> Multiplier { get; private set; } = null!;
    public static CookingSetting<bool> TierScaling { get; private set; } = null!;
    public static CookingSetting<float> TierReferenceValue { get; private set; } = null!;
    public static CookingSetting<float> TierMaximum { get; private set; } = null!;
    public static CookingSetting<float> DiscoveryMultiplier { get; private set; } = null!;

    public static void Initialize(ConfigFile config)
    {
        const string section = KitchenSettings.Section;
        Multiplier = CookingSettings.Bind(config, section, "Multiplier", 1f,
            "Multiplies Cooking experience from kitchen stations, kitchen crafting and fermenters.", Settings.UpTo(10f));
        // As the descriptions put it, with reference value 30 and maximum 3, a dish worth 60 food
        // gives factor 2, one worth 15 stays at 1, and one worth 120 stops at 3.
        TierScaling = CookingSettings.Bind(config, section, "Tier Scaling", true,
            "Richer dishes give more experience: the food value over the reference value, from 1 up to the maximum.");
        TierReferenceValue = CookingSettings.Bind(config, section, "Tier Reference Value", 30f,
            "Food value (health, stamina and eitr together) that gives experience factor 1.", Settings.UpTo(500f));
        TierMaximum = CookingSettings.Bind(config, section, "Tier Maximum", 3f,
            "Largest experience factor from tier scaling.", Settings.UpTo(10f));
        DiscoveryMultiplier = CookingSettings.Bind(config, section, "Discovery Multiplier", 3f,
            "Experience factor for the first time a character makes a dish, spread over its batch.", Settings.UpTo(20f));
    }
}
