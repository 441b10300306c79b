// Working replacement of the companion framework ZalraRia.Cyribex.Crucible (written from Larder's callers): config binding, metadata, blocked options, presentation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;

namespace ZalraRia.Cyribex.Crucible;

public sealed class ConfigMetadata
{
    internal ConfigMetadata(string productId, ConfigScope scope)
    {
        ProductId = productId;
        Scope = scope;
    }

    public string ProductId { get; }
    public ConfigScope Scope { get; }
    public AuthorityDecision Decision => CyribexAuthority.Decide(ProductId, Scope, true);
}

public static class CyribexConfig
{
    private static readonly ConditionalWeakTable<ConfigEntryBase, ConfigMetadata> metadata = new();

    public static ConfigEntry<T> Bind<T>(ConfigFile config, string section, string key, T defaultValue, string description,
        ConfigScope scope = ConfigScope.ClientLocal, AcceptableValueBase acceptableValues = null) =>
        Bind(config, section, key, defaultValue, new ConfigDescription(description, acceptableValues), scope);

    /// <summary>Binds into the file (an existing entry is returned) and records owner and scope.</summary>
    public static ConfigEntry<T> Bind<T>(ConfigFile config, string section, string key, T defaultValue, ConfigDescription description,
        ConfigScope scope = ConfigScope.ClientLocal)
    {
        var entry = config.Bind(section, key, defaultValue, description);
        metadata.AddOrUpdate(entry, new ConfigMetadata(Path.GetFileNameWithoutExtension(config.ConfigFilePath), scope));
        return entry;
    }

    public static ConfigEntry<bool> BindCheat(ConfigFile config, string section, string key, bool defaultValue, string description) =>
        Bind(config, section, key, defaultValue, description, ConfigScope.MasterOnly);

    public static T Effective<T>(ConfigEntry<T> entry, string productId, ConfigScope scope, T fallback, bool gameplay) =>
        entry != null && CyribexAuthority.Decide(productId, scope, gameplay).Allowed ? entry.Value : fallback;

    public static bool TryGetMetadata(ConfigEntryBase entry, out ConfigMetadata result)
    {
        result = null;
        return entry != null && metadata.TryGetValue(entry, out result);
    }
}

/// <summary>Entries whose value the authority may override; a settings UI lists the blocked ones.</summary>
public static class CyribexBlockedOptions
{
    private static readonly Dictionary<ConfigEntryBase, ConfigMetadata> tracked = new();

    public static void Track(string productId, ConfigEntryBase entry, ConfigScope scope, bool gameplay) =>
        tracked[entry] = new ConfigMetadata(productId, scope);

    public static void Untrack(ConfigEntryBase entry) => tracked.Remove(entry);

    public static IReadOnlyList<ConfigEntryBase> Blocked() =>
        tracked.Where(t => !t.Value.Decision.Allowed).Select(t => t.Key).ToArray();
}

public sealed class ConfigPresentationText
{
    public ConfigPresentationText(string label, string heading, string help)
    {
        Label = label;
        Heading = heading;
        Help = help;
    }

    public string Label { get; }
    public string Heading { get; }
    public string Help { get; }
}

/// <summary>A config description tag that gives translated texts for an entry; null keeps the defaults.</summary>
public sealed class ConfigPresentation<T>
{
    private readonly Func<ConfigEntry<T>, string, ConfigPresentationText> resolve;

    public ConfigPresentation(string productId, Func<ConfigEntry<T>, string, ConfigPresentationText> resolve)
    {
        ProductId = productId;
        this.resolve = resolve ?? throw new ArgumentNullException(nameof(resolve));
    }

    public string ProductId { get; }

    public ConfigPresentationText Resolve(ConfigEntry<T> entry, string language) => resolve(entry, language);
}
