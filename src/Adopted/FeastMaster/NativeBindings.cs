/*
 * Binds config entries on one BepInEx ConfigFile through CyribexConfig and records each entry with
 * NativeFeastMaster under a module name taken from its section, so NativeFeastMaster can read the
 * default while that module is off. Float entries bound without an explicit range get bounds
 * chosen from their section and key. Section names map to modules by exact match or by the "Food:
 * ", "Mead: " and "Station: " prefixes.
 */
using System;
using BepInEx.Configuration;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Larder.Runtime.Adopted.FeastMaster;

public sealed class NativeBindings
{
  public ConfigFile Config { get; }

  public NativeBindings(ConfigFile config)
  {
    Config = config;
  }

  public ConfigEntry<T> Bind<T>(
    string section,
    string key,
    T value,
    string description,
    bool synced = true,
    AcceptableValueBase acceptableValues = null,
    object presentation = null)
  {
    // Only floats get an inferred range; a range passed by the caller always wins, and other types
    // stay unbounded unless given one.
    if (acceptableValues is null && typeof(T) == typeof(float))
      acceptableValues = FloatRange(section, key);

    var scope = synced ? ConfigScope.Synced : ConfigScope.ClientLocal;
    // With a presentation object, the range travels inside a ConfigDescription; otherwise the
    // plain description string and range go to the other Bind overload.
    var entry = presentation is null
      ? CyribexConfig.Bind(
        Config,
        section,
        key,
        value,
        description,
        scope,
        acceptableValues)
      : CyribexConfig.Bind(
        Config,
        section,
        key,
        value,
        new ConfigDescription(
          description,
          acceptableValues,
          presentation),
        scope);
    NativeFeastMaster.Note(entry, Module(section));
    return entry;
  }

  internal static string Module(string section)
  {
    if (section == "2 - Foods" ||
        section.StartsWith("Food: ", StringComparison.Ordinal) ||
        section.StartsWith("Mead: ", StringComparison.Ordinal))
      return "Foods";
    if (section == "3 - Eating")
      return "Eating";
    if (section == "4 - Recovery")
      return "Recovery";
    if (section == "5 - Exertion")
      return "Exertion";
    if (section == "6 - Kitchen" ||
        section.StartsWith("Station: ", StringComparison.Ordinal))
      return "Kitchen";
    // Any section not matched above, including unknown ones, counts as "Cooking".
    return section == "9 - Cheats"
      ? "Cheats"
      : "Cooking";
  }

  static AcceptableValueRange<float> FloatRange(string section, string key)
  {
    // Default bounds are 0 to 10, and the branches below only change them. For example, a "Food: "
    // section with key "Vigor" yields 0 to 500, and key "Duration" yields 1 to 86400.
    float lower = 0;
    float upper = 10;
    if (section.StartsWith("Food: ", StringComparison.Ordinal))
    {
      upper = key == "Duration"
        ? 86400
        : key == "HealthRegen"
          ? 100
          : key == "Vigor" || key == "EitrVigor"
            ? 500
            : 1000;
      lower = key == "Duration" ? 1 : 0;
    }
    else if (section.StartsWith("Mead: ", StringComparison.Ordinal))
    {
      upper = key == "Duration"
        ? 86400
        : key.EndsWith("OverTime", StringComparison.Ordinal)
          ? 1000
          : key.EndsWith("Modifier", StringComparison.Ordinal)
            ? 1
            : 10;
      // Mead keys ending in "Modifier" range from -1 to 1; other mead keys except Duration start
      // at 0.
      lower = key == "Duration"
        ? 1
        : key.EndsWith("Modifier", StringComparison.Ordinal)
          ? -1
          : 0;
    }
    else if (section == "2 - Foods" && key == "Duration Modifier")
      lower = 0.1f;
    else if (section == "3 - Eating")
      upper = key == "Degradation Curve" ? 5 : 1;
    else if (section == "4 - Recovery")
    {
      // Checks run in order, so the exact "Swimming Regen Delay" test (up to 60) comes before the
      // generic "Delay" suffix (up to 30). "Rested Duration" caps at 86400 seconds and "Rested
      // Duration Per Comfort" at 3600, both derived from tick counts.
      if (key == "Vigor Per Stamina Point" ||
          key == "Eitr Vigor Per Eitr Point" ||
          key.EndsWith("Fraction", StringComparison.Ordinal) ||
          key.EndsWith("Pivot", StringComparison.Ordinal))
        upper = 1;
      else if (key == "Regen Per Extra Stamina Point")
        upper = 5;
      else if (key == "Sneak Skill Regen Bonus")
        upper = 500;
      else if (key == "Swimming Regen Delay")
        upper = 60;
      else if (key.EndsWith("Delay", StringComparison.Ordinal))
        upper = 30;
      else if (key.StartsWith("Blocking", StringComparison.Ordinal))
        upper = 2;
      else if (key == "Rested Duration")
        upper = TimeSpan.TicksPerDay / TimeSpan.TicksPerSecond;
      else if (key == "Rested Duration Per Comfort")
        upper = TimeSpan.TicksPerHour / TimeSpan.TicksPerSecond;

      // This lower bound is set apart from the upper-bound chain, so a curve-strength key keeps
      // whatever upper bound it got above, normally 10.
      if (key.EndsWith("Curve Strength", StringComparison.Ordinal))
        lower = 0.1f;
    }
    else if (section == "5 - Exertion")
    {
      if (key == "Base Health" || key == "Base Stamina")
      {
        lower = 1;
        upper = 1000;
      }
      else if (key.EndsWith("Skill Stamina", StringComparison.Ordinal))
        upper = 500;
      else if (key == "Skill Discount")
        upper = 100;
    }

    return new(lower, upper);
  }
}
