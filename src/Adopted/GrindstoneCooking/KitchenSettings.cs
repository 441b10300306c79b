/*
 * Defines the kitchen perk settings and the section name that both these and the experience
 * settings are stored under. Initialize binds six settings through CookingSettings.Bind. The
 * percentages take a Settings.UpTo bound, while the extra food amount takes an explicit integer
 * range. The properties stay null until Initialize has run, so it must run before any perk reads
 * them.
 */
using BepInEx.Configuration;

namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

/// <summary>Kitchen perks. Each percentage is the perk at Cooking level 100 and scales with the level.</summary>
public static class KitchenSettings
{
    /// <summary>
    /// ExperienceSettings reads this constant too, so both groups share one config section.
    /// Changing this text moves every key to a new section, and values saved under the old name are
    /// no longer read into these entries.
    /// </summary>
    public const string Section = "7 - Cooking";

    public static CookingSetting<float> ExtraFoodChance { get; private set; } = null!;
    public static CookingSetting<int> ExtraFoodAmount { get; private set; } = null!;
    public static CookingSetting<float> IngredientSaveChance { get; private set; } = null!;
    public static CookingSetting<float> CookingSpeed { get; private set; } = null!;
    public static CookingSetting<float> ExtraBurnTime { get; private set; } = null!;
    public static CookingSetting<float> FermentingSpeed { get; private set; } = null!;

    public static void Initialize(ConfigFile config)
    {
        ExtraFoodChance = CookingSettings.Bind(config, Section, "Extra Food Chance", 25f,
            "Chance in percent at level 100 that a dish crafted at a kitchen or taken off a cooking station comes with extra food.",
            Settings.UpTo(100f));
        ExtraFoodAmount = CookingSettings.Bind(config, Section, "Extra Food Amount", 1,
            "How many extra pieces the extra food chance gives.", new AcceptableValueRange<int>(1, 10));
        IngredientSaveChance = CookingSettings.Bind(config, Section, "Ingredient Save Chance", 20f,
            "Chance in percent at level 100 that each ingredient spent on a kitchen recipe comes back.",
            Settings.UpTo(100f));
        CookingSpeed = CookingSettings.Bind(config, Section, "Cooking Speed", 50f,
            "Percent faster cooking at level 100 on a kitchen cooking station.", Settings.UpTo(300f));
        ExtraBurnTime = CookingSettings.Bind(config, Section, "Extra Burn Time", 100f,
            "Percent longer before a done dish burns at level 100.", Settings.UpTo(500f));
        FermentingSpeed = CookingSettings.Bind(config, Section, "Fermenting Speed", 50f,
            "Percent faster fermenting at level 100, by the level of whoever filled the fermenter.", Settings.UpTo(300f));
    }
}
