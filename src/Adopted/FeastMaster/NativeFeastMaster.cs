/*
 * Runs the food and stamina features from start to stop: Initialize binds all settings, hooks
 * config events and sets up Harmony patching, Tick is polled to react when modules turn on or off,
 * and Shutdown reverses all of it. Settings are tagged with a module name, and while that module
 * is inactive every read through Value or ValueBoxed returns the setting's default. AllowsPatch
 * decides for each patch type whether it may be applied, mostly by the module it belongs to. Skill
 * gain multipliers for run, jump, sneak, swim and fishing are kept as skill modifiers that exist
 * only while needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Larder.Runtime.Adopted.FoodHud;
using HarmonyLib;
using UnityEngine;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

public static class NativeFeastMaster
{
  /// <summary>
  /// Maps each noted setting to its module; ValueBoxed uses it to substitute defaults.
  /// </summary>
  static readonly Dictionary<ConfigEntryBase, string> entries = new();
  /// <summary>
  /// Last observed Active result per module, so Tick only reacts to a change.
  /// </summary>
  static readonly Dictionary<string, bool> states = new();
  static readonly string[] modules =
  {
    "Foods", "Eating", "Recovery", "Exertion",
    "Kitchen", "Cooking", "Cheats"
  };
  /// <summary>
  /// Patch types not listed here, and not special-cased in AllowsPatch, are always allowed;
  /// AddPatchTypes can add or reassign entries.
  /// </summary>
  static readonly Dictionary<Type, string> groups = new()
  {
    [typeof(PlayerEatFoodPatch)] = "Foods",
    [typeof(SEManAddStatusEffectPatch)] = "Foods",
    [typeof(ContinuousFoodHealingPatch)] = "Recovery",
    [typeof(RestDelayPatch)] = "Recovery",
    [typeof(StaminaRegenMultiplierPatch)] = "Recovery",
    [typeof(SwimmingRegenDelayPatch)] = "Recovery",
    [typeof(EitrRegenMultiplierPatch)] = "Recovery",
    [typeof(StaminaRegenDelayPatch)] = "Recovery",
    [typeof(EitrRegenDelayPatch)] = "Recovery",
    [typeof(UpdateStatsPatch)] = "Recovery",
    [typeof(BaseValuesPatch)] = "Exertion",
    [typeof(RunCostPatch)] = "Exertion",
    [typeof(JumpCostPatch)] = "Exertion",
    [typeof(DodgeCostPatch)] = "Exertion",
    [typeof(SneakCostPatch)] = "Exertion",
    [typeof(SwimCostPatch)] = "Exertion",
    [typeof(BlockCostPatch)] = "Exertion",
    [typeof(AttackCostPatch)] = "Exertion",
    [typeof(ToolCostPatch)] = "Exertion",
    [typeof(FishingCostPatch)] = "Exertion",
    [typeof(FishStaminaUsePatch)] = "Exertion",
    [typeof(HarpoonCostPatch)] = "Exertion",
    [typeof(WorldRatesPatch)] = "Exertion",
    [typeof(CookingPatch)] = "Kitchen",
    [typeof(FermentationTimePatch)] = "Kitchen",
    [typeof(TapYieldPatch)] = "Kitchen",
    [typeof(FeastStackPatch)] = "Kitchen",
    [typeof(FeastShareLeftPatch)] = "Kitchen",
    [typeof(FeastHoverPatch)] = "Kitchen",
    [typeof(EatAgainPatch)] = "Eating",
    [typeof(DrowningDamagePatch)] = "Exertion",
    [typeof(PlayerFoodDegradationPatch)] = "Eating",
    [typeof(FoodSlotsCanEatPatch)] = "Eating",
    [typeof(FoodSlotsEatPatch)] = "Eating",
    [typeof(AutoEatPatch)] = "Eating"
  };
  static readonly Skills.SkillType[] gainSkills =
  {
    Skills.SkillType.Run,
    Skills.SkillType.Jump,
    Skills.SkillType.Sneak,
    Skills.SkillType.Swim,
    Skills.SkillType.Fishing
  };
  /// <summary>
  /// Indexes line up with gainSkills and gainSettings; a null slot means no modifier is currently
  /// registered for that skill.
  /// </summary>
  static readonly SkillModifier[] gains = new SkillModifier[gainSkills.Length];
  static Harmony harmony;
  static bool running;
  static Func<string, bool> active;
  static ConfigEntry<float>[] gainSettings = Array.Empty<ConfigEntry<float>>();

  public static NativeBindings Bindings { get; private set; }
  public static CyribexLog Log { get; private set; }
  public static ConfigEntry<bool> InstantKitchenSetting { get; private set; }
  public static ConfigEntry<bool> EndlessFoodSetting { get; private set; }
  public static ConfigEntry<bool> EatAnythingSetting { get; private set; }
  public static bool InstantKitchen => Value(InstantKitchenSetting);
  public static bool EndlessFood => Value(EndlessFoodSetting);
  public static bool EatAnything => Value(EatAnythingSetting);

  internal static void Note(ConfigEntryBase entry, string module)
  {
    entries[entry] = module;
  }

  /// <summary>
  /// False before Initialize, after Shutdown, and whenever the callback passed to Initialize
  /// rejects the module.
  /// </summary>
  public static bool Active(string module)
  {
    return running && active is not null && active(module);
  }

  public static T Value<T>(ConfigEntry<T> entry)
  {
    if (entry is null)
      return default;
    // A null entry yields default(T); a boxed value of some other type falls back to the entry's
    // own default.
    return ValueBoxed(entry) is T value
      ? value
      : (T)entry.DefaultValue;
  }

  public static object ValueBoxed(ConfigEntryBase entry)
  {
    // Master-only bool cheats bypass the module table: they read true only when the Cheats module
    // is active and CyribexConfig reports the cheat effective for this plugin.
    if (entry is ConfigEntry<bool> cheat &&
        CyribexConfig.TryGetMetadata(
          entry,
          out var metadata) &&
        metadata.Scope == ConfigScope.MasterOnly)
      return Active("Cheats") &&
             CyribexConfig.Effective(
               cheat,
               Plugin.Guid,
               ConfigScope.MasterOnly,
               false,
               true);

    // A noted entry whose module is off returns its default instead of the configured value, while
    // un-noted entries always read their configured value. For example, a Recovery float set to 2
    // reads as its default while Recovery is inactive.
    var value = entries.TryGetValue(entry, out var module) &&
                !Active(module)
      ? entry.DefaultValue
      : entry.BoxedValue;
    // NaN or infinite floats read as the entry's default.
    return value is float number &&
           (float.IsNaN(number) || float.IsInfinity(number))
      ? entry.DefaultValue
      : value;
  }

  internal static bool AllowsPatch(Type type)
  {
    // A few patches serve both a module and a cheat or other feature, so they are allowed when
    // either is on. For example, CookingPatch is allowed with Kitchen off as long as Instant
    // Kitchen is enabled.
    if (type == typeof(FoodSlotFrames))
      return CyribexHeadless.AllowsUi &&
             (Active("Eating") ||
              FoodSlotFrames.Prepare());
    if (type == typeof(UpdateStatsPatch))
      return Active("Recovery") || Active("Exertion");
    if (type == typeof(StaminaRegenMultiplierPatch))
      return Active("Recovery") || SafeStamina.Enabled;
    if (type == typeof(CookingPatch) ||
        type == typeof(FermentationTimePatch))
      return Active("Kitchen") || InstantKitchen;
    if (type == typeof(EatAgainPatch) ||
        type == typeof(FoodSlotsCanEatPatch))
      return Active("Eating") || EatAnything;
    if (type == typeof(PlayerFoodDegradationPatch))
      return Active("Eating") || EndlessFood;
    return !groups.TryGetValue(type, out var module) ||
           Active(module);
  }

  public static void AddPatchTypes(
    IEnumerable<Type> types,
    string module = "Eating")
  {
    // The sequence is read once, so the same types are both grouped and handed to PatchSwitch; the
    // module defaults to "Eating".
    var values = types.ToArray();
    foreach (var type in values)
      groups[type] = module;
    PatchSwitch.AddPatchTypes(values);
  }

  public static void Initialize(
    ConfigFile config,
    CyribexLog log,
    Func<string, bool> moduleActive)
  {
    // A second Initialize without a Shutdown in between throws.
    if (running)
      throw new InvalidOperationException(
        "Larder native food lifecycle already initialized.");

    Log = log;
    active = moduleActive;
    Bindings = new(config);
    running = true;
    FeastMasterData.Initialize(Bindings);
    Settings.Initialize(Bindings);
    // This array's order must match gainSkills, and it can only be built after Settings.Initialize
    // has created these entries.
    gainSettings =
    [
      Settings.RunSkillGain,
      Settings.JumpSkillGain,
      Settings.SneakSkillGain,
      Settings.SwimSkillGain,
      Settings.FishingSkillGain
    ];
    InstantKitchenSetting = CyribexConfig.BindCheat(
      config,
      "9 - Cheats",
      "Instant Kitchen",
      defaultValue: false,
      "Stations finish at the next tick, fermenters are ready at " +
      "once, and nothing burns.");
    EndlessFoodSetting = CyribexConfig.BindCheat(
      config,
      "9 - Cheats",
      "Endless Food",
      defaultValue: false,
      "Active food timers hold while enabled.");
    EatAnythingSetting = CyribexConfig.BindCheat(
      config,
      "9 - Cheats",
      "Eat Anything",
      defaultValue: false,
      "Food slots never report full and food can be eaten again " +
      "below its complete duration.");
    // The cheats are bound through CyribexConfig directly rather than through Bindings, so they
    // are noted here by hand to tie them to the Cheats module.
    Note(InstantKitchenSetting, "Cheats");
    Note(EndlessFoodSetting, "Cheats");
    Note(EatAnythingSetting, "Cheats");
    ItemValues.HookConfig(config);
    WorldRates.HookConfig(config);
    config.SettingChanged += Changed;
    config.ConfigReloaded += Reloaded;
    harmony = new("com.cyribex.larder.feastmaster");
    ItemValues.UseHarmony(harmony);
    PatchSwitch.Initialize(
      harmony,
      typeof(NativeFeastMaster).Assembly);
    FeastMasterData.LoadConfigurations();
    // When the network scene already exists at initialization, the scene postfix is run directly.
    if (ZNetScene.instance)
      ScenePrefabs.Postfix(ZNetScene.instance);
    PatchSwitch.MarkDirty();
  }

  static void Changed(object sender, SettingChangedEventArgs args)
  {
    PatchSwitch.MarkDirty();
  }

  static void Reloaded(object sender, EventArgs args)
  {
    PatchSwitch.MarkDirty();
  }

  public static void Tick()
  {
    if (!running)
      return;
    var changed = false;
    foreach (var module in modules)
    {
      var value = Active(module);
      // On the first Tick no module has a prior state, so this counts as a change and items and
      // patches are marked once.
      if (!states.TryGetValue(module, out var prior) || prior != value)
      {
        states[module] = value;
        changed = true;
      }
    }
    if (changed)
    {
      ItemValues.MarkAll();
      PatchSwitch.MarkDirty();
    }
    PatchSwitch.Tick();
    ItemValues.Tick();
    RefreshGains();
  }

  static void RefreshGains()
  {
    // A multiplier of exactly 1 or an inactive Exertion module disposes the modifier. Otherwise
    // one is created on first need, and after that only its value is updated when the setting
    // changes.
    for (var index = 0; index < gains.Length; index++)
    {
      var value = Value(gainSettings[index]);
      if (!Active("Exertion") || value == 1)
      {
        gains[index]?.Dispose();
        gains[index] = null;
      }
      else if (gains[index] is null)
        gains[index] = CyribexSkills.AddModifier(
          Plugin.Guid,
          gainSkills[index],
          SkillModifierKind.Multiplier,
          value);
      else if (gains[index].Value != value)
        gains[index].Value = value;
    }
  }

  public static void Shutdown()
  {
    if (!running)
      return;
    // running is cleared first, so every Active check during ApplyAll and afterwards reports
    // false, and noted settings read as defaults.
    running = false;
    try
    {
      ItemValues.ApplyAll();
    }
    finally
    {
      // Cleanup sits in finally, so modifiers, config handlers, patches and cached state are
      // released even if ApplyAll throws.
      foreach (var modifier in gains)
        modifier?.Dispose();
      Array.Clear(gains, 0, gains.Length);
      gainSettings = Array.Empty<ConfigEntry<float>>();
      Bindings.Config.SettingChanged -= Changed;
      Bindings.Config.ConfigReloaded -= Reloaded;
      ItemValues.UnhookConfig(Bindings.Config);
      WorldRates.UnhookConfig(Bindings.Config);
      PatchSwitch.Shutdown();
      harmony?.UnpatchSelf();
      ItemValues.Reset();
      FeastMasterData.Reset();
      CookTimes.Reset();
      Rested.Reset();
      RestDelay.Reset();
      // Clearing the note table and module states lets a later Initialize start from scratch.
      entries.Clear();
      states.Clear();
      active = null;
      harmony = null;
    }
  }
}
