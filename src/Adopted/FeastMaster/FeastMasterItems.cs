/*
 * Builds the per-item configuration of consumables by scanning the item database. Foods are bound
 * per shared item name and meads per status-effect name, and each entry starts from the item's
 * current values. LoadConfigurations has no effect until Initialize has given the bindings, and
 * Reset drops both tables and the bindings. The TryGet lookups let patches find an item's entries;
 * SEManAddStatusEffectPatch uses the mead lookup and reads each mead's All list in its Prepare.
 */
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// The per-item "Food: name" and "Mead: name" sections, bound from the item database. Each default
/// is the item's own value, so an untouched entry leaves the item as the game made it.
/// </summary>
public static class FeastMasterData
{
  /// <summary>
  /// Null until Initialize runs and again after Reset; LoadConfigurations does nothing while it is
  /// null.
  /// </summary>
  static NativeBindings bindings;
  /// <summary>
  /// Foods by the shared item name, so copies of an item find them too; meads by their status effect's name.
  /// </summary>
  static readonly Dictionary<string, FoodEntries> foods = new();
  /// <summary>
  /// When several items carry an effect of the same name, the first one scanned binds the entries
  /// and the rest are skipped.
  /// </summary>
  static readonly Dictionary<string, MeadEntries> meads = new();

  public static IEnumerable<FoodEntries> Foods => foods.Values;
  public static IEnumerable<MeadEntries> Meads => meads.Values;

  public static void Initialize(NativeBindings value)
  {
    bindings = value;
  }

  public static void LoadConfigurations()
  {
    // May run again later: foods already known are repointed to their current data, and only new
    // items get entries.
    if (bindings is null || ObjectDB.instance == null)
      return;
    foreach (var prefab in ObjectDB.instance.m_items)
    {
      var drop = prefab == null ? null : prefab.GetComponent<ItemDrop>();
      var shared = drop == null ? null : drop.m_itemData?.m_shared;
      if (shared is null ||
          shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable)
        continue;
      // Any positive health, stamina or eitr makes a food; otherwise an SE_Stats effect lasting at
      // least one second makes a mead. In the example world CookedMeat (40 health, 1200 seconds)
      // is a food and MeadTasty (600 seconds) is a mead, while RawMeat is not consumable and is
      // skipped.
      if (shared.m_food > 0 || shared.m_foodStamina > 0 || shared.m_foodEitr > 0)
      {
        // Items whose duration is below the entry's range are left out, so no default is clamped.
        if (foods.TryGetValue(shared.m_name, out var food))
          food.Shared = shared;
        else if (shared.m_foodBurnTime >= 1)
          foods[shared.m_name] = new FoodEntries(bindings, prefab.name, shared);
      }
      else if (shared.m_consumeStatusEffect is SE_Stats stats &&
               stats.m_ttl >= 1 &&
               !meads.ContainsKey(stats.m_name))
        meads[stats.m_name] = new MeadEntries(bindings, prefab.name, stats);
    }
    // Runs after every scan, even when nothing new was bound.
    ItemValues.MarkAll();
  }

  public static bool TryGetFood(ItemDrop.ItemData item, out FoodEntries entries)
  {
    return TryGetFood(item?.m_shared, out entries);
  }

  public static bool TryGetFood(ItemDrop.ItemData.SharedData shared, out FoodEntries entries)
  {
    entries = null;
    // False for null shared data, a null name, or a name the scan never saw.
    return shared?.m_name is { } name && foods.TryGetValue(name, out entries);
  }

  public static bool TryGetMead(StatusEffect effect, out MeadEntries entries)
  {
    entries = null;
    return effect != null && meads.TryGetValue(effect.m_name, out entries);
  }

  /// <summary>
  /// Afterwards every lookup fails, and LoadConfigurations stays a no-op until Initialize runs
  /// again.
  /// </summary>
  public static void Reset()
  {
    foods.Clear();
    meads.Clear();
    bindings = null;
  }

  internal static ConfigEntry<float> Bind(
    NativeBindings into,
    string kind,
    string item,
    string key,
    float value,
    string description)
  {
    // The section is the kind plus the prefab name, such as "Food: CookedMeat", while the foods
    // table is keyed by the shared name.
    return into.Bind(
      kind + ": " + item,
      key,
      value,
      description,
      presentation: LarderSettingPresentation.For(
        kind,
        key,
        () => item,
        () => new object[] { item }));
  }
}

/// <summary>
/// A food's entries; Vigor and EitrVigor are Larder's own and start at 0.
/// </summary>
public sealed class FoodEntries
{
  internal FoodEntries(NativeBindings bindings, string item, ItemDrop.ItemData.SharedData shared)
  {
    Shared = shared;
    // The first five defaults come from ItemValues.Original for this shared data.
    var original = ItemValues.Original(shared);
    Health = FeastMasterData.Bind(bindings, "Food", item, "Health", original.Health,
      "Health the food gives.");
    Stamina = FeastMasterData.Bind(bindings, "Food", item, "Stamina", original.Stamina,
      "Stamina the food gives.");
    Eitr = FeastMasterData.Bind(bindings, "Food", item, "Eitr", original.Eitr,
      "Eitr the food gives.");
    HealthRegen = FeastMasterData.Bind(bindings, "Food", item, "HealthRegen", original.Regen,
      "Health the food heals every ten seconds.");
    Duration = FeastMasterData.Bind(bindings, "Food", item, "Duration", original.Duration,
      "Seconds the food lasts, before the Duration Modifier.");
    Vigor = FeastMasterData.Bind(bindings, "Food", item, "Vigor", 0f,
      "Stamina regeneration vigor the food adds.");
    EitrVigor = FeastMasterData.Bind(bindings, "Food", item, "EitrVigor", 0f,
      "Eitr regeneration vigor the food adds.");
    // All entries in one array, in the order they were bound.
    All = new ConfigEntryBase[] { Health, Stamina, Eitr, HealthRegen, Duration, Vigor, EitrVigor };
  }

  /// <summary>
  /// Settable inside the assembly so that a rescan can repoint it.
  /// </summary>
  public ItemDrop.ItemData.SharedData Shared { get; internal set; }
  public ConfigEntry<float> Health { get; }
  public ConfigEntry<float> Stamina { get; }
  public ConfigEntry<float> Eitr { get; }
  public ConfigEntry<float> HealthRegen { get; }
  public ConfigEntry<float> Duration { get; }
  public ConfigEntry<float> Vigor { get; }
  public ConfigEntry<float> EitrVigor { get; }
  public ConfigEntryBase[] All { get; }
}

/// <summary>
/// A mead's entries. Each Modifier is the status effect's multiplier minus 1, so 0.25 is a 25%
/// faster regeneration.
/// </summary>
public sealed class MeadEntries
{
  internal MeadEntries(NativeBindings bindings, string item, SE_Stats stats)
  {
    Duration = FeastMasterData.Bind(bindings, "Mead", item, "Duration", stats.m_ttl,
      "Seconds the mead's effect lasts, before the Duration Modifier.");
    HealthOverTime = FeastMasterData.Bind(bindings, "Mead", item, "HealthOverTime",
      stats.m_healthOverTime, "Health restored over the effect.");
    StaminaOverTime = FeastMasterData.Bind(bindings, "Mead", item, "StaminaOverTime",
      stats.m_staminaOverTime, "Stamina restored over the effect.");
    EitrOverTime = FeastMasterData.Bind(bindings, "Mead", item, "EitrOverTime",
      stats.m_eitrOverTime, "Eitr restored over the effect.");
    // Each regen default is the multiplier minus 1: the example MeadTasty's stamina multiplier of
    // 1.5 becomes a StaminaRegenModifier of 0.5. SEManAddStatusEffectPatch adds the 1 back before
    // writing it.
    HealthRegenModifier = FeastMasterData.Bind(bindings, "Mead", item, "HealthRegenModifier",
      stats.m_healthRegenMultiplier - 1, "Change of health regeneration during the effect.");
    StaminaRegenModifier = FeastMasterData.Bind(bindings, "Mead", item, "StaminaRegenModifier",
      stats.m_staminaRegenMultiplier - 1, "Change of stamina regeneration during the effect.");
    EitrRegenModifier = FeastMasterData.Bind(bindings, "Mead", item, "EitrRegenModifier",
      stats.m_eitrRegenMultiplier - 1, "Change of eitr regeneration during the effect.");
    All = new ConfigEntryBase[]
    {
      Duration, HealthOverTime, StaminaOverTime, EitrOverTime,
      HealthRegenModifier, StaminaRegenModifier, EitrRegenModifier
    };
  }

  public ConfigEntry<float> Duration { get; }
  public ConfigEntry<float> HealthOverTime { get; }
  public ConfigEntry<float> StaminaOverTime { get; }
  public ConfigEntry<float> EitrOverTime { get; }
  public ConfigEntry<float> HealthRegenModifier { get; }
  public ConfigEntry<float> StaminaRegenModifier { get; }
  public ConfigEntry<float> EitrRegenModifier { get; }
  public ConfigEntryBase[] All { get; }
}
