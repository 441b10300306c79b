/*
 * Declares every module setting as a static ConfigEntry and binds all of them in Initialize. The
 * numbered groups become the section names. The properties have private setters and stay null
 * until Initialize runs. Initialize must therefore come before anything reads them, such as the
 * Prepare methods in CostPatches and SEManAddStatusEffectPatch. The patches pass these same entry
 * objects to NativeFeastMaster.Value for the current number and to Customized.Any to decide
 * whether to patch at all.
 */
using BepInEx.Configuration;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// The module settings. Every default is the game's own behaviour, so an untouched entry never
/// counts as customized.
/// </summary>
public static class Settings
{
  // 2 - Foods
  public static ConfigEntry<float> DurationModifier { get; private set; }

  // 3 - Eating
  public static ConfigEntry<int> FoodSlots { get; private set; }
  /// <summary>
  /// A fraction of the food's own duration: with the default 0.5, a 1200-second food can be eaten
  /// again once fewer than 600 seconds remain.
  /// </summary>
  public static ConfigEntry<float> EatAgainThreshold { get; private set; }
  public static ConfigEntry<float> DegradationCurve { get; private set; }
  /// <summary>
  /// Allow Auto Eat is the shared permission and Auto Eat the player's own switch; by their
  /// descriptions, both must be on.
  /// </summary>
  public static ConfigEntry<bool> AllowAutoEat { get; private set; }
  public static ConfigEntry<bool> AutoEat { get; private set; }
  public static ConfigEntry<FoodTimers> FoodTimersMode { get; private set; }
  public static ConfigEntry<bool> HideHealthNumber { get; private set; }
  public static ConfigEntry<bool> HideStaminaNumber { get; private set; }
  public static ConfigEntry<bool> HideEitrNumber { get; private set; }

  // 4 - Recovery
  public static ConfigEntry<bool> ContinuousFoodHealing { get; private set; }
  /// <summary>
  /// Default 0, so by its description no regeneration is kept while encumbered.
  /// </summary>
  public static ConfigEntry<float> EncumberedRegenFraction { get; private set; }
  public static ConfigEntry<float> SwimmingRegenFraction { get; private set; }
  public static ConfigEntry<float> SwimmingRegenDelay { get; private set; }
  /// <summary>
  /// By its description, 0.5 vigor per point gives a food with 30 stamina 15 vigor, which is 15
  /// percent more stamina regeneration.
  /// </summary>
  public static ConfigEntry<float> VigorPerStaminaPoint { get; private set; }
  public static ConfigEntry<float> EitrVigorPerEitrPoint { get; private set; }
  public static ConfigEntry<float> StaminaRegenMultiplier { get; private set; }
  public static ConfigEntry<float> EitrRegenMultiplier { get; private set; }
  /// <summary>
  /// Both delays default to one second after spending.
  /// </summary>
  public static ConfigEntry<float> StaminaRegenDelay { get; private set; }
  public static ConfigEntry<float> EitrRegenDelay { get; private set; }
  /// <summary>
  /// By the descriptions, with Base Stamina 50, a player at 80 maximum stamina has 30 extra points.
  /// At 0.1 per point that is 3 more stamina per second. Count Food Stamina Only limits those 30
  /// points to stamina from food.
  /// </summary>
  public static ConfigEntry<float> RegenPerExtraStaminaPoint { get; private set; }
  public static ConfigEntry<bool> CountFoodStaminaOnly { get; private set; }
  public static ConfigEntry<float> SneakSkillRegenBonus { get; private set; }
  /// <summary>
  /// Read together, strength 2 with pivot 0.5 gives double the rate when empty, the normal rate at
  /// half and half the rate when full; strength 1 ignores the pivot.
  /// </summary>
  public static ConfigEntry<float> StaminaRegenCurveStrength { get; private set; }
  public static ConfigEntry<float> StaminaRegenCurvePivot { get; private set; }
  public static ConfigEntry<float> EitrRegenCurveStrength { get; private set; }
  public static ConfigEntry<float> EitrRegenCurvePivot { get; private set; }
  public static ConfigEntry<float> BlockingStaminaRegen { get; private set; }
  /// <summary>
  /// With the defaults, comfort 5 reads as 300 + 4 × 60 = 540 seconds of Rested, granted after 20
  /// seconds of resting.
  /// </summary>
  public static ConfigEntry<float> RestedDuration { get; private set; }
  public static ConfigEntry<float> RestedDurationPerComfort { get; private set; }
  public static ConfigEntry<float> RestDelay { get; private set; }

  // 5 - Exertion
  public static ConfigEntry<float> RunCost { get; private set; }
  /// <summary>
  /// Each out-of-combat cost multiplies its base cost again: Run Cost 0.8 with Out Of Combat Run
  /// Cost 0.5 reads as 0.4 of the normal cost out of combat.
  /// </summary>
  public static ConfigEntry<float> OutOfCombatRunCost { get; private set; }
  public static ConfigEntry<float> JumpCost { get; private set; }
  public static ConfigEntry<float> OutOfCombatJumpCost { get; private set; }
  public static ConfigEntry<float> DodgeCost { get; private set; }
  public static ConfigEntry<float> OutOfCombatDodgeCost { get; private set; }
  public static ConfigEntry<float> SneakCost { get; private set; }
  public static ConfigEntry<float> OutOfCombatSneakCost { get; private set; }
  /// <summary>
  /// A percentage, not a fraction: 20 takes a fifth off jump and dodge costs at skill 100.
  /// </summary>
  public static ConfigEntry<float> SkillDiscount { get; private set; }
  public static ConfigEntry<bool> FreeSneakingWithoutEnemies { get; private set; }
  public static ConfigEntry<float> SwimCost { get; private set; }
  public static ConfigEntry<float> EncumberedCost { get; private set; }
  public static ConfigEntry<float> DrowningDamage { get; private set; }
  /// <summary>
  /// Health and stamina before any food, 25 and 50 by default.
  /// </summary>
  public static ConfigEntry<float> BaseHealth { get; private set; }
  public static ConfigEntry<float> BaseStamina { get; private set; }
  /// <summary>
  /// Flat extra stamina at skill 100 for each of these five skills, all 0 by default.
  /// </summary>
  public static ConfigEntry<float> RunSkillStamina { get; private set; }
  public static ConfigEntry<float> JumpSkillStamina { get; private set; }
  public static ConfigEntry<float> SneakSkillStamina { get; private set; }
  public static ConfigEntry<float> SwimSkillStamina { get; private set; }
  public static ConfigEntry<float> FishingSkillStamina { get; private set; }
  /// <summary>
  /// Experience multipliers; 1 keeps the normal gain.
  /// </summary>
  public static ConfigEntry<float> RunSkillGain { get; private set; }
  public static ConfigEntry<float> JumpSkillGain { get; private set; }
  public static ConfigEntry<float> SneakSkillGain { get; private set; }
  public static ConfigEntry<float> SwimSkillGain { get; private set; }
  public static ConfigEntry<float> FishingSkillGain { get; private set; }
  /// <summary>
  /// Zero is the "keep the world's rate" value, so these four cannot set a rate of exactly 0.
  /// </summary>
  public static ConfigEntry<float> FoodRate { get; private set; }
  public static ConfigEntry<float> StaminaRate { get; private set; }
  public static ConfigEntry<float> MoveStaminaRate { get; private set; }
  public static ConfigEntry<float> StaminaRegenRate { get; private set; }
  /// <summary>
  /// One multiplier for each patch in CostPatches. Each one is read by that patch's Prepare and
  /// again on every patched call.
  /// </summary>
  public static ConfigEntry<float> BlockCost { get; private set; }
  public static ConfigEntry<float> AttackCost { get; private set; }
  public static ConfigEntry<float> ToolCost { get; private set; }
  public static ConfigEntry<float> FishingCost { get; private set; }
  public static ConfigEntry<float> FishCost { get; private set; }
  public static ConfigEntry<float> HarpoonCost { get; private set; }

  // 6 - Kitchen
  public static ConfigEntry<float> CookTimeMultiplier { get; private set; }
  public static ConfigEntry<bool> FoodCanBurn { get; private set; }
  public static ConfigEntry<float> FermentationTimeMultiplier { get; private set; }
  /// <summary>
  /// Default 1 leaves yields, stack sizes and servings as the game has them.
  /// </summary>
  public static ConfigEntry<float> TapYieldMultiplier { get; private set; }
  public static ConfigEntry<float> FeastStackMultiplier { get; private set; }
  public static ConfigEntry<float> FeastServingsMultiplier { get; private set; }
  public static ConfigEntry<bool> FeastHoverServings { get; private set; }

  /// <summary>
  /// Assigns every property. Food Slots is the only entry given a range (1 to 6, default 3); all
  /// the others accept any value.
  /// </summary>
  public static void Initialize(NativeBindings bindings)
  {
    // 2 - Foods
    DurationModifier = bindings.Bind("2 - Foods", "Duration Modifier", 1f,
      "Multiplies how long every food lasts.");

    // 3 - Eating
    FoodSlots = bindings.Bind("3 - Eating", "Food Slots", 3,
      "How many foods can be active at once.",
      acceptableValues: new AcceptableValueRange<int>(1, 6));
    // Default 0.5 means half of the food's duration.
    EatAgainThreshold = bindings.Bind("3 - Eating", "Eat Again Threshold", 0.5f,
      "A food can be eaten again once its remaining time falls below this fraction of its duration.");
    // Read as the remaining fraction raised to this exponent: at half the time left, the default
    // 0.3 keeps 0.5^0.3, about 0.81, of the values.
    DegradationCurve = bindings.Bind("3 - Eating", "Degradation Curve", 0.3f,
      "Exponent of the health and stamina left as a food runs down; 0 keeps full values, 1 falls linearly.");
    AllowAutoEat = bindings.Bind("3 - Eating", "Allow Auto Eat", false,
      "Lets players eat the same food again when one runs out.");
    // Passes synced: false, as do Food Timers Mode, the three Hide entries and Feast Hover
    // Servings; every other entry uses the binding's default.
    AutoEat = bindings.Bind("3 - Eating", "Auto Eat", false,
      "Eats the same food again when one runs out, if the server allows it.",
      synced: false);
    // Default Vanilla; the other FoodTimers values come from that enum.
    FoodTimersMode = bindings.Bind("3 - Eating", "Food Timers Mode", FoodTimers.Vanilla,
      "When the remaining time shows under each food.",
      synced: false);
    HideHealthNumber = bindings.Bind("3 - Eating", "Hide Health Number", false,
      "Hides the number on the health bar.",
      synced: false);
    HideStaminaNumber = bindings.Bind("3 - Eating", "Hide Stamina Number", false,
      "Hides the number on the stamina bar.",
      synced: false);
    HideEitrNumber = bindings.Bind("3 - Eating", "Hide Eitr Number", false,
      "Hides the number on the eitr bar.",
      synced: false);

    // 4 - Recovery
    ContinuousFoodHealing = bindings.Bind("4 - Recovery", "Continuous Food Healing", false,
      "Food heals steadily every frame instead of every ten seconds.");
    EncumberedRegenFraction = bindings.Bind("4 - Recovery", "Encumbered Regen Fraction", 0f,
      "Fraction of stamina regeneration kept while encumbered.");
    SwimmingRegenFraction = bindings.Bind("4 - Recovery", "Swimming Regen Fraction", 0f,
      "Fraction of stamina regeneration kept while floating without strokes.");
    // With the default 0, regeneration while floating starts right after a stroke, scaled by
    // Swimming Regen Fraction.
    SwimmingRegenDelay = bindings.Bind("4 - Recovery", "Swimming Regen Delay", 0f,
      "Seconds after the last swim stroke before swimming regeneration starts.");
    // Vigor is read through FoodVigor, by the regen multiplier patches and the vigor tooltip.
    VigorPerStaminaPoint = bindings.Bind("4 - Recovery", "Vigor Per Stamina Point", 0f,
      "Vigor each point of a food's stamina gives; one vigor is one percent more stamina regeneration.");
    // The same rule as Vigor Per Stamina Point, applied to a food's eitr.
    EitrVigorPerEitrPoint = bindings.Bind("4 - Recovery", "Eitr Vigor Per Eitr Point", 0f,
      "Eitr vigor each point of a food's eitr gives; one eitr vigor is one percent more eitr regeneration.");
    StaminaRegenMultiplier = bindings.Bind("4 - Recovery", "Stamina Regen Multiplier", 1f,
      "Multiplies stamina regeneration.");
    EitrRegenMultiplier = bindings.Bind("4 - Recovery", "Eitr Regen Multiplier", 1f,
      "Multiplies eitr regeneration.");
    StaminaRegenDelay = bindings.Bind("4 - Recovery", "Stamina Regen Delay", 1f,
      "Seconds after spending stamina before it regenerates.");
    EitrRegenDelay = bindings.Bind("4 - Recovery", "Eitr Regen Delay", 1f,
      "Seconds after spending eitr before it regenerates.");
    RegenPerExtraStaminaPoint = bindings.Bind("4 - Recovery", "Regen Per Extra Stamina Point", 0f,
      "Stamina regenerated per second for each stamina point above the base stamina.");
    CountFoodStaminaOnly = bindings.Bind("4 - Recovery", "Count Food Stamina Only", false,
      "Only stamina from food counts as extra stamina.");
    // Percent at sneak skill 100: 50 reads as half again as much regeneration while sneaking.
    SneakSkillRegenBonus = bindings.Bind("4 - Recovery", "Sneak Skill Regen Bonus", 0f,
      "Percent more stamina regeneration while sneaking, at sneak skill 100.");
    StaminaRegenCurveStrength = bindings.Bind("4 - Recovery", "Stamina Regen Curve Strength", 1f,
      "Regeneration is this many times faster when empty and as many times slower when full; 1 is flat.");
    StaminaRegenCurvePivot = bindings.Bind("4 - Recovery", "Stamina Regen Curve Pivot", 0.5f,
      "Stamina fraction at which the curve gives the normal rate.");
    EitrRegenCurveStrength = bindings.Bind("4 - Recovery", "Eitr Regen Curve Strength", 1f,
      "Regeneration is this many times faster when empty and as many times slower when full; 1 is flat.");
    EitrRegenCurvePivot = bindings.Bind("4 - Recovery", "Eitr Regen Curve Pivot", 0.5f,
      "Eitr fraction at which the curve gives the normal rate.");
    // Default 0.8, so by its description a blocking player keeps 80 percent of stamina
    // regeneration.
    BlockingStaminaRegen = bindings.Bind("4 - Recovery", "Blocking Stamina Regen", 0.8f,
      "Fraction of stamina regeneration kept while blocking.");
    RestedDuration = bindings.Bind("4 - Recovery", "Rested Duration", 300f,
      "Seconds of Rested at comfort 1.");
    RestedDurationPerComfort = bindings.Bind("4 - Recovery", "Rested Duration Per Comfort", 60f,
      "Seconds of Rested added per comfort level above 1.");
    RestDelay = bindings.Bind("4 - Recovery", "Rest Delay", 20f,
      "Seconds of resting before Rested is granted.");

    // 5 - Exertion
    RunCost = bindings.Bind("5 - Exertion", "Run Cost", 1f,
      "Multiplies the stamina cost of running.");
    OutOfCombatRunCost = bindings.Bind("5 - Exertion", "Out Of Combat Run Cost", 1f,
      "Further multiplies the run cost out of combat.");
    JumpCost = bindings.Bind("5 - Exertion", "Jump Cost", 1f,
      "Multiplies the stamina cost of jumping.");
    OutOfCombatJumpCost = bindings.Bind("5 - Exertion", "Out Of Combat Jump Cost", 1f,
      "Further multiplies the jump cost out of combat.");
    DodgeCost = bindings.Bind("5 - Exertion", "Dodge Cost", 1f,
      "Multiplies the stamina cost of dodging.");
    OutOfCombatDodgeCost = bindings.Bind("5 - Exertion", "Out Of Combat Dodge Cost", 1f,
      "Further multiplies the dodge cost out of combat.");
    SneakCost = bindings.Bind("5 - Exertion", "Sneak Cost", 1f,
      "Multiplies the stamina cost of sneaking.");
    OutOfCombatSneakCost = bindings.Bind("5 - Exertion", "Out Of Combat Sneak Cost", 1f,
      "Further multiplies the sneak cost out of combat.");
    SkillDiscount = bindings.Bind("5 - Exertion", "Skill Discount", 0f,
      "Percent taken off jump and dodge costs at skill 100.");
    // When on, by its description, sneaking is free near no enemy, whatever Sneak Cost says.
    FreeSneakingWithoutEnemies = bindings.Bind("5 - Exertion", "Free Sneaking Without Enemies", false,
      "Sneaking costs no stamina while no enemy is near.");
    SwimCost = bindings.Bind("5 - Exertion", "Swim Cost", 1f,
      "Multiplies the stamina cost of swimming.");
    EncumberedCost = bindings.Bind("5 - Exertion", "Encumbered Cost", 1f,
      "Multiplies the stamina drain while encumbered.");
    DrowningDamage = bindings.Bind("5 - Exertion", "Drowning Damage", 1f,
      "Multiplies drowning damage.");
    // Base Health and Base Stamina are absolute values, not multipliers.
    BaseHealth = bindings.Bind("5 - Exertion", "Base Health", 25f,
      "Health without food.");
    BaseStamina = bindings.Bind("5 - Exertion", "Base Stamina", 50f,
      "Stamina without food.");
    RunSkillStamina = bindings.Bind("5 - Exertion", "Run Skill Stamina", 0f,
      "Extra stamina at run skill 100.");
    JumpSkillStamina = bindings.Bind("5 - Exertion", "Jump Skill Stamina", 0f,
      "Extra stamina at jump skill 100.");
    SneakSkillStamina = bindings.Bind("5 - Exertion", "Sneak Skill Stamina", 0f,
      "Extra stamina at sneak skill 100.");
    SwimSkillStamina = bindings.Bind("5 - Exertion", "Swim Skill Stamina", 0f,
      "Extra stamina at swim skill 100.");
    FishingSkillStamina = bindings.Bind("5 - Exertion", "Fishing Skill Stamina", 0f,
      "Extra stamina at fishing skill 100.");
    RunSkillGain = bindings.Bind("5 - Exertion", "Run Skill Gain", 1f,
      "Multiplies run skill experience.");
    JumpSkillGain = bindings.Bind("5 - Exertion", "Jump Skill Gain", 1f,
      "Multiplies jump skill experience.");
    SneakSkillGain = bindings.Bind("5 - Exertion", "Sneak Skill Gain", 1f,
      "Multiplies sneak skill experience.");
    SwimSkillGain = bindings.Bind("5 - Exertion", "Swim Skill Gain", 1f,
      "Multiplies swim skill experience.");
    FishingSkillGain = bindings.Bind("5 - Exertion", "Fishing Skill Gain", 1f,
      "Multiplies fishing skill experience.");
    // The four rate overrides use 0 to keep the world's own rate, unlike the cost multipliers
    // above, which use 1.
    FoodRate = bindings.Bind("5 - Exertion", "Food Rate", 0f,
      "Replaces the world's food drain rate; 0 keeps the world's rate.");
    StaminaRate = bindings.Bind("5 - Exertion", "Stamina Rate", 0f,
      "Replaces the world's stamina use rate; 0 keeps the world's rate.");
    MoveStaminaRate = bindings.Bind("5 - Exertion", "Move Stamina Rate", 0f,
      "Replaces the world's movement stamina rate; 0 keeps the world's rate.");
    StaminaRegenRate = bindings.Bind("5 - Exertion", "Stamina Regen Rate", 0f,
      "Replaces the world's stamina regeneration rate; 0 keeps the world's rate.");
    BlockCost = bindings.Bind("5 - Exertion", "Block Cost", 1f,
      "Multiplies the stamina cost of blocking a hit.");
    AttackCost = bindings.Bind("5 - Exertion", "Attack Cost", 1f,
      "Multiplies the stamina cost of weapon and tool swings.");
    // Tool Cost changes the tool's attack stamina only during the UpdatePlacement call that
    // ToolCostPatch scales.
    ToolCost = bindings.Bind("5 - Exertion", "Tool Cost", 1f,
      "Multiplies the stamina cost of placing with the hammer, hoe and cultivator.");
    FishingCost = bindings.Bind("5 - Exertion", "Fishing Cost", 1f,
      "Multiplies the stamina cost of reeling in the line.");
    FishCost = bindings.Bind("5 - Exertion", "Fish Cost", 1f,
      "Multiplies the stamina a hooked fish drains.");
    HarpoonCost = bindings.Bind("5 - Exertion", "Harpoon Cost", 1f,
      "Multiplies the stamina drained while pulling a harpooned creature.");

    // 6 - Kitchen
    CookTimeMultiplier = bindings.Bind("6 - Kitchen", "Cook Time Multiplier", 1f,
      "Multiplies station cook times.");
    FoodCanBurn = bindings.Bind("6 - Kitchen", "Food Can Burn", true,
      "Food left on a station burns.");
    FermentationTimeMultiplier = bindings.Bind("6 - Kitchen", "Fermentation Time Multiplier", 1f,
      "Multiplies how long a fermenter takes.");
    // The example fermenter's 6 MeadTasty become 3 at 0.5; at 0.1, the 0.6 is raised to one.
    TapYieldMultiplier = bindings.Bind("6 - Kitchen", "Tap Yield Multiplier", 1f,
      "Multiplies the items a fermenter gives when tapped; at least one.");
    FeastStackMultiplier = bindings.Bind("6 - Kitchen", "Feast Stack Multiplier", 1f,
      "Multiplies how many feasts fit in one inventory stack; at least one.");
    // Unlike the two entries above, this one states no lower bound.
    FeastServingsMultiplier = bindings.Bind("6 - Kitchen", "Feast Servings Multiplier", 1f,
      "Multiplies the servings a placed feast holds.");
    // Display only, like the other synced: false entries.
    FeastHoverServings = bindings.Bind("6 - Kitchen", "Feast Hover Servings", false,
      "Shows the servings left when looking at a placed feast.",
      synced: false);
  }
}
