// Working replacement of the companion framework ZalraRia.Cyribex.Crucible (written from Larder's callers): config conversion from another plug-in's settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;

namespace ZalraRia.Cyribex.Crucible;

public interface IValidatedConversionTarget
{
    int SchemaVersion { get; }
    void Validate(IReadOnlyDictionary<string, object> values);
    void Backup();
    void WriteAtomic(IReadOnlyDictionary<string, object> values);
}

/// <summary>A conversion offered to a converter UI: availability, preview and apply.</summary>
public sealed class ConversionRegistration
{
    public ConversionRegistration(string id, string targetProductId, string sourceGuid, string sourceName, Func<bool> isAvailable,
        Func<object> preview, Func<object, IReadOnlyDictionary<string, string>, bool, ConversionResult> apply)
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
        TargetProductId = targetProductId;
        SourceGuid = sourceGuid;
        SourceName = sourceName;
        IsAvailable = isAvailable;
        Preview = preview;
        Apply = apply;
    }

    public string Id { get; }
    public string TargetProductId { get; }
    public string SourceGuid { get; }
    public string SourceName { get; }
    public Func<bool> IsAvailable { get; }
    public Func<object> Preview { get; }
    /// <summary>(preview, source choices, target backed up) → result.</summary>
    public Func<object, IReadOnlyDictionary<string, string>, bool, ConversionResult> Apply { get; }
}

public sealed class ConversionRule
{
    public ConversionRule(string sourceId, string targetId, string typeName, string allowedValues, bool firstFlag, bool secondFlag)
    {
        SourceId = sourceId;
        TargetId = targetId;
        TypeName = typeName;
        AllowedValues = string.IsNullOrEmpty(allowedValues) ? Array.Empty<string>() : allowedValues.Split(',').Select(v => v.Trim()).ToArray();
        FirstFlag = firstFlag;
        SecondFlag = secondFlag;
    }

    public string SourceId { get; }
    public string TargetId { get; }
    public string TypeName { get; }
    public IReadOnlyList<string> AllowedValues { get; }
    public bool FirstFlag { get; }
    public bool SecondFlag { get; }

    internal object Parse(string raw)
    {
        var c = CultureInfo.InvariantCulture;
        switch (TypeName)
        {
            case "Boolean": return bool.Parse(raw.Trim());
            case "Single": return float.Parse(raw, NumberStyles.Float, c);
            case "Double": return double.Parse(raw, NumberStyles.Float, c);
            case "Int32": return int.Parse(raw, NumberStyles.Integer, c);
            case "Int64": return long.Parse(raw, NumberStyles.Integer, c);
        }
        foreach (var part in AllowedValues.Count == 0 ? Array.Empty<string>() : raw.Split(','))
            if (!AllowedValues.Contains(part.Trim()))
                throw new FormatException("'" + part.Trim() + "' is not one of " + string.Join(", ", AllowedValues));
        return raw;
    }
}

public sealed class ConversionMapping
{
    public ConversionMapping(int version, string source, int targetSchemaVersion, IEnumerable<ConversionRule> rules)
    {
        Version = version;
        Source = source;
        TargetSchemaVersion = targetSchemaVersion;
        Rules = rules.ToArray();
    }

    public int Version { get; }
    public string Source { get; }
    public int TargetSchemaVersion { get; }
    public IReadOnlyList<ConversionRule> Rules { get; }
}

public sealed class ConversionValue
{
    internal ConversionValue(string sourceId, string targetId, object value)
    {
        SourceId = sourceId;
        TargetId = targetId;
        Value = value;
    }

    public string SourceId { get; }
    public string TargetId { get; }
    public object Value { get; }
}

public sealed class ConversionConflict
{
    internal ConversionConflict(string targetId, IReadOnlyList<ConversionValue> choices)
    {
        TargetId = targetId;
        Choices = choices;
    }

    public string TargetId { get; }
    public IReadOnlyList<ConversionValue> Choices { get; }
}

public sealed class ConversionPreview
{
    internal ConversionPreview(ConfigConverter converter, IReadOnlyList<ConversionValue> values, IReadOnlyList<ConversionConflict> conflicts,
        IReadOnlyList<string> errors, IReadOnlyList<string> unknown, IReadOnlyList<string> metadata)
    {
        Converter = converter;
        Values = values;
        Conflicts = conflicts;
        Errors = errors;
        Unknown = unknown;
        Metadata = metadata;
    }

    internal ConfigConverter Converter { get; }
    public IReadOnlyList<ConversionValue> Values { get; }
    public IReadOnlyList<ConversionConflict> Conflicts { get; }
    public IReadOnlyList<string> Errors { get; }
    public IReadOnlyList<string> Unknown { get; }
    public IReadOnlyList<string> Metadata { get; }
}

public sealed class ConversionResult
{
    public ConversionResult(int written, bool backedUp)
    {
        Written = written;
        BackedUp = backedUp;
    }

    public int Written { get; }
    public bool BackedUp { get; }
}

public sealed class ConfigConverter
{
    private readonly ConversionMapping mapping;

    public ConfigConverter(ConversionMapping mapping) => this.mapping = mapping ?? throw new ArgumentNullException(nameof(mapping));

    /// <summary>Parses every pair by its rule; equal duplicates collapse, different ones for one target become a conflict.</summary>
    public ConversionPreview Preview(IEnumerable<KeyValuePair<string, string>> values)
    {
        var rules = mapping.Rules.GroupBy(r => r.SourceId).ToDictionary(g => g.Key, g => g.Last());
        var result = new List<ConversionValue>();
        var errors = new List<string>();
        var unknown = new List<string>();
        foreach (var pair in values)
        {
            if (!rules.TryGetValue(pair.Key, out var rule)) { unknown.Add(pair.Key); continue; }
            object value;
            try { value = rule.Parse(pair.Value ?? ""); }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                errors.Add(pair.Key + ": cannot use '" + pair.Value + "' as " + rule.TypeName + " (" + e.Message + ")");
                continue;
            }
            if (!result.Any(v => v.TargetId == rule.TargetId && Equals(v.Value, value)))
                result.Add(new ConversionValue(pair.Key, rule.TargetId, value));
        }
        var conflicts = result.GroupBy(v => v.TargetId).Where(g => g.Count() > 1)
            .Select(g => new ConversionConflict(g.Key, g.ToArray())).ToArray();
        var metadata = new[] {
            "Mapping version: " + mapping.Version,
            "Source: " + mapping.Source,
            "Target schema: " + mapping.TargetSchemaVersion,
            "Rules: " + mapping.Rules.Count };
        return new ConversionPreview(this, result.ToArray(), conflicts, errors.ToArray(), unknown.ToArray(), metadata);
    }

    /// <summary>Resolves conflicts from sourceChoices (target → source id), then validates, backs up and writes the target.</summary>
    public ConversionResult Apply(ConversionPreview preview, IValidatedConversionTarget target, IReadOnlyDictionary<string, string> sourceChoices, Action<string> log = null)
    {
        if (preview == null || preview.Converter != this) throw new ArgumentException("The preview was not made by this converter.");
        if (target == null) throw new ArgumentNullException(nameof(target));
        if (preview.Errors.Count != 0) throw new InvalidOperationException("The preview has errors: " + string.Join("; ", preview.Errors));
        if (target.SchemaVersion != mapping.TargetSchemaVersion)
            throw new InvalidOperationException("Target schema " + target.SchemaVersion + " differs from the mapping's " + mapping.TargetSchemaVersion + ".");
        var values = new Dictionary<string, object>(StringComparer.Ordinal);
        foreach (var value in preview.Values)
        {
            var conflict = preview.Conflicts.FirstOrDefault(c => c.TargetId == value.TargetId);
            if (conflict == null) { values[value.TargetId] = value.Value; continue; }
            if (sourceChoices == null || !sourceChoices.TryGetValue(conflict.TargetId, out var chosen))
                throw new InvalidOperationException("Choose a source for " + conflict.TargetId + ".");
            var choice = conflict.Choices.FirstOrDefault(c => c.SourceId == chosen)
                ?? throw new InvalidOperationException("'" + chosen + "' is not a source for " + conflict.TargetId + ".");
            values[value.TargetId] = choice.Value;
        }
        log?.Invoke("Validating " + values.Count + " values from " + mapping.Source);
        target.Validate(values);
        target.Backup();
        log?.Invoke("Target backed up; writing");
        target.WriteAtomic(values);
        log?.Invoke("Wrote " + values.Count + " values");
        return new ConversionResult(values.Count, true);
    }
}

public static class CyribexConversion
{
    private static readonly Dictionary<string, ConversionRegistration> registrations = new();

    public static IReadOnlyList<ConversionRegistration> Registered => registrations.Values.ToArray();

    public static IDisposable Register(ConversionRegistration registration)
    {
        registrations.Add(registration.Id, registration);
        return new Unregister(registration);
    }

    /// <summary>Reads a .cfg file at once into ("source.Section.Key", raw value); a later duplicate key wins.</summary>
    public static IReadOnlyList<KeyValuePair<string, string>> ReadSourceConfig(string path, string source)
    {
        if (!File.Exists(path)) throw new FileNotFoundException("Source configuration not found.", path);
        var keys = new List<string>();
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        string section = "";
        foreach (var raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
            if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
            {
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }
            int split = line.IndexOf('=');
            if (split <= 0) continue;
            string key = source + "." + section + "." + line.Substring(0, split).Trim();
            if (!values.ContainsKey(key)) keys.Add(key);
            values[key] = line.Substring(split + 1).Trim();
        }
        return keys.Select(k => new KeyValuePair<string, string>(k, values[k])).ToArray();
    }

    public static IValidatedConversionTarget Target(ConfigFile config) => new ConfigFileTarget(config ?? throw new ArgumentNullException(nameof(config)));

    private sealed class Unregister : IDisposable
    {
        private ConversionRegistration registration;

        internal Unregister(ConversionRegistration registration) => this.registration = registration;

        public void Dispose()
        {
            if (registration != null && registrations.TryGetValue(registration.Id, out var current) && current == registration)
                registrations.Remove(registration.Id);
            registration = null;
        }
    }

    private sealed class ConfigFileTarget : IValidatedConversionTarget
    {
        private readonly ConfigFile config;

        internal ConfigFileTarget(ConfigFile config) => this.config = config;

        public int SchemaVersion => config.TryGetEntry("Cyribex", "SchemaVersion", out ConfigEntry<int> entry) ? entry.Value : 0;

        public void Validate(IReadOnlyDictionary<string, object> values) => Convert(values);

        public void Backup()
        {
            string path = config.ConfigFilePath;
            File.Copy(path, path + "." + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".bak");
        }

        public void WriteAtomic(IReadOnlyDictionary<string, object> values)
        {
            var converted = Convert(values);
            var old = converted.Select(c => (c.Entry, c.Entry.BoxedValue)).ToArray();
            string path = config.ConfigFilePath;
            byte[] file = File.Exists(path) ? File.ReadAllBytes(path) : null;
            bool saveOnSet = config.SaveOnConfigSet;
            config.SaveOnConfigSet = false;
            try
            {
                foreach (var (entry, value) in converted) entry.BoxedValue = value;
                config.Save();
            }
            catch
            {
                foreach (var (entry, value) in old) entry.BoxedValue = value;
                if (file != null) File.WriteAllBytes(path, file);
                else if (File.Exists(path)) File.Delete(path);
                throw;
            }
            finally
            {
                config.SaveOnConfigSet = saveOnSet;
            }
        }

        /// <summary>Resolves and converts every value without touching the file or its entries.</summary>
        private List<(ConfigEntryBase Entry, object Value)> Convert(IReadOnlyDictionary<string, object> values)
        {
            var result = new List<(ConfigEntryBase, object)>();
            foreach (var pair in values)
            {
                var matches = config.Keys.Where(k => k.Section + "." + k.Key == pair.Key).Take(2).ToArray();
                if (matches.Length != 1) throw new KeyNotFoundException("No single target setting for " + pair.Key + ".");
                var entry = config[matches[0]];
                var type = entry.SettingType;
                object value = pair.Value;
                if (value == null || !type.IsInstanceOfType(value))
                    value = value is string text ? TomlTypeConverter.ConvertToValue(text, type)
                        : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                if (entry.Description?.AcceptableValues != null && !entry.Description.AcceptableValues.IsValid(value))
                    throw new ArgumentOutOfRangeException(pair.Key, value, "Value outside the setting's acceptable values.");
                result.Add((entry, value));
            }
            return result;
        }
    }
}
