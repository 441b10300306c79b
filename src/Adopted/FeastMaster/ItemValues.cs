using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

/// <summary>
/// Writes the effective "Food: " values onto each item's shared data. With every value at its
/// default the item's originals are written back and forgotten, so a module switched off, or
/// Shutdown, restores the game's items.
/// </summary>
public static class ItemValues
{
  public sealed class FoodOriginal
  {
    public float Health;
    public float Stamina;
    public float Eitr;
    public float Regen;
    public float Duration;
  }

  static readonly Dictionary<ItemDrop.ItemData.SharedData, FoodOriginal> originals = new();
  static Harmony harmony;
  static bool marked;

  /// <summary>
  /// The values the item had before Larder wrote any; entries take their defaults from these.
  /// </summary>
  public static FoodOriginal Original(ItemDrop.ItemData.SharedData shared)
  {
    return originals.TryGetValue(shared, out var original)
      ? original
      : new FoodOriginal
      {
        Health = shared.m_food,
        Stamina = shared.m_foodStamina,
        Eitr = shared.m_foodEitr,
        Regen = shared.m_foodRegen,
        Duration = shared.m_foodBurnTime
      };
  }

  public static void HookConfig(ConfigFile config)
  {
    config.SettingChanged += Changed;
    config.ConfigReloaded += Reloaded;
  }

  public static void UnhookConfig(ConfigFile config)
  {
    config.SettingChanged -= Changed;
    config.ConfigReloaded -= Reloaded;
  }

  static void Changed(object sender, SettingChangedEventArgs args)
  {
    var section = args.ChangedSetting.Definition.Section;
    if (section == "2 - Foods" || section.StartsWith("Food: ", System.StringComparison.Ordinal))
      marked = true;
  }

  static void Reloaded(object sender, System.EventArgs args)
  {
    marked = true;
  }

  /// <summary>
  /// Items are written only while the lifecycle's Harmony instance is set, from Initialize until
  /// Reset.
  /// </summary>
  public static void UseHarmony(Harmony value)
  {
    harmony = value;
  }

  public static void MarkAll()
  {
    marked = true;
  }

  public static void Tick()
  {
    if (!marked || harmony is null)
      return;
    marked = false;
    ApplyAll();
  }

  public static void ApplyAll()
  {
    foreach (var food in FeastMasterData.Foods)
      Apply(food.Shared, food);
    // Copies of an item that carry their own shared data were written when eaten.
    foreach (var shared in originals.Keys.ToArray())
      if (FeastMasterData.TryGetFood(shared, out var food))
        Apply(shared, food);
  }

  /// <summary>
  /// Each entry defaults to the item's original, so an uncustomized item gets its own values back.
  /// </summary>
  public static void Apply(ItemDrop.ItemData.SharedData shared, FoodEntries entries)
  {
    if (shared is null || entries is null)
      return;
    var original = Original(shared);
    shared.m_food = NativeFeastMaster.Value(entries.Health);
    shared.m_foodStamina = NativeFeastMaster.Value(entries.Stamina);
    shared.m_foodEitr = NativeFeastMaster.Value(entries.Eitr);
    shared.m_foodRegen = NativeFeastMaster.Value(entries.HealthRegen);
    shared.m_foodBurnTime = NativeFeastMaster.Value(entries.Duration) *
                            NativeFeastMaster.Value(Settings.DurationModifier);
    if (Customized.Any(entries.All) || Customized.Any(Settings.DurationModifier))
      originals[shared] = original;
    else
      originals.Remove(shared);
  }

  /// <summary>
  /// Writes back whatever is still changed, then forgets it.
  /// </summary>
  public static void Reset()
  {
    foreach (var pair in originals)
    {
      pair.Key.m_food = pair.Value.Health;
      pair.Key.m_foodStamina = pair.Value.Stamina;
      pair.Key.m_foodEitr = pair.Value.Eitr;
      pair.Key.m_foodRegen = pair.Value.Regen;
      pair.Key.m_foodBurnTime = pair.Value.Duration;
    }
    originals.Clear();
    harmony = null;
    marked = false;
  }
}
