/*
 * Registers the Cooking module's config entries and exposes them as typed settings whose Value is
 * resolved again on every read. CookingSettings.Bind creates each entry, registers it with
 * CyribexBlockedOptions and records it, so Shutdown can untrack exactly those entries. Initialize
 * clears earlier bindings before the kitchen, experience and display groups bind. CookLevel turns
 * the local player's Cooking skill into a factor from 0 to 1.
 */
namespace ZalraRia.Larder.Runtime.Adopted.GrindstoneCooking;

using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using ZalraRia.Cyribex.Crucible;

public sealed class CookingSetting<T> {
    /// <summary>
    /// The bind default, passed as the fallback argument each time Value is resolved.
    /// </summary>
    private readonly T safe;

    public ConfigEntry<T> Entry { get; }
    /// <summary>Authority scope of this binding.</summary>
    public ConfigScope Scope { get; }

    internal CookingSetting(ConfigEntry<T> entry, ConfigScope scope, T safe)
    {
        Entry = entry;
        Scope = scope;
        this.safe = safe;
    }

    /// <summary>
    /// Not cached: each read calls CyribexConfig.Effective with this plugin's Guid, the scope and
    /// the bind default, so a changed or synced value shows up on the next read.
    /// </summary>
    public T Value => CyribexConfig.Effective(Entry, ZalraRia.Larder.Runtime.Plugin.Guid, Scope, safe, true);
}

public static class CookingSettings
{
    /// <summary>
    /// Every entry created through Bind, kept so Shutdown can untrack them.
    /// </summary>
    private static readonly List<ConfigEntryBase> entries = new();

    /// <summary>Live bindings created by this class.</summary>
    public static IReadOnlyList<ConfigEntryBase> Entries => entries.AsReadOnly();

    /// <summary>
    /// Forwards to the tagged overload with an empty tag array.
    /// </summary>
    public static CookingSetting<T> Bind<T>(
        ConfigFile config, string section, string key, T value, string description,
        AcceptableValueBase? acceptableValues = null,
        ConfigScope scope = ConfigScope.Individual)
        => Bind(config, section, key, value, description, acceptableValues, scope, []);

    public static CookingSetting<T> Bind<T>(
        ConfigFile config, string section, string key, T value, string description,
        AcceptableValueBase? acceptableValues, ConfigScope scope, params object[] tags)
    {
        ConfigEntry<T> entry = CyribexConfig.Bind(config, section, key, value,
            new ConfigDescription(description, acceptableValues, tags), scope);
        CyribexBlockedOptions.Track(ZalraRia.Larder.Runtime.Plugin.Guid, entry, scope, true);
        // Recorded only after tracking succeeds, so Shutdown untracks only entries that were
        // tracked.
        entries.Add(entry);
        // The default value becomes the setting's fallback.
        return new CookingSetting<T>(entry, scope, value);
    }

    public static void Initialize(ConfigFile config)
    {
        // Clearing first means a repeated Initialize does not leave earlier entries tracked
        // alongside the new ones.
        Shutdown();
        KitchenSettings.Initialize(config);
        ExperienceSettings.Initialize(config);
        DisplaySettings.Initialize(config);
    }

    /// <summary>Idempotent; releases only bindings that this class created.</summary>
    public static void Shutdown()
    {
        foreach (ConfigEntryBase entry in entries) CyribexBlockedOptions.Untrack(entry);
        entries.Clear();
    }
}

public static class Settings
{
    /// <summary>
    /// The range is 0 to max inclusive: UpTo(2f) accepts 0 through 2.
    /// </summary>
    public static AcceptableValueRange<float> UpTo(float max) => new(0f, max);
}

public static class CookLevel
{
    public const Skills.SkillType Skill = Skills.SkillType.Cooking;
    public const float MaxLevel = 100f;

    public static float Local()
    {
        Player player = Player.m_localPlayer;
        // 0 when no local player exists.
        return player != null ? player.GetSkillLevel(Skill) : 0f;
    }

    /// <summary>
    /// Scales by MaxLevel and clamps: level 50 gives 0.5, 150 gives 1, and a negative level gives
    /// 0.
    /// </summary>
    public static float Factor(float level) => Mathf.Clamp01(level / MaxLevel);
}

/// <summary>Local display preferences of the Cooking module.</summary>
public static class DisplaySettings
{
    /// <summary>
    /// Null until Initialize binds it.
    /// </summary>
    public static CookingSetting<bool> FermenterTimer { get; private set; } = null!;

    public static void Initialize(ConfigFile config)
    {
        FermenterTimer = CookingSettings.Bind(config, "6 - Kitchen", "Fermenter Timer", false,
            "Shows remaining brew time on an accessible, sheltered fermenter while the Cooking module is active. Your local display preference; follows the current Kitchen duration and Cooking speed.",
            scope: ConfigScope.Local);
    }
}
