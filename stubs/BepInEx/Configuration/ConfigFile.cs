// Stand-in for BepInEx.Configuration.ConfigFile: binds entries and saves/reloads the .cfg text file like BepInEx.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    /// <summary>
    /// This stub is a plain class, unlike BepInEx, where ConfigFile implements
    /// IDictionary&lt;ConfigDefinition, ConfigEntryBase&gt;. It also takes no lock around binding,
    /// reloading and saving, which BepInEx guards with one, so calls from several threads are not
    /// serialized here.
    /// </summary>
    public class ConfigFile
    {
        internal static readonly ManualLogSource Log = new("BepInEx");

        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new();
        private readonly Dictionary<ConfigDefinition, string> orphanedEntries = new();
        private readonly BepInPlugin ownerMetadata;
        private bool reloading;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null)
                throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            this.ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath))
                Reload();
            else if (saveOnInit)
                Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public ICollection<ConfigDefinition> Keys => entries.Keys.ToArray();

        public ConfigEntryBase this[ConfigDefinition key] => entries[key];
        public ConfigEntryBase this[string section, string key] => this[new ConfigDefinition(section, key)];

        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        public event EventHandler ConfigReloaded;

        public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            if (entries.TryGetValue(configDefinition, out ConfigEntryBase found))
            {
                entry = (ConfigEntry<T>)found;
                return true;
            }
            entry = null;
            return false;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry) =>
            TryGetEntry(new ConfigDefinition(section, key), out entry);

        // Binding an existing section/key returns the existing entry; a value read from the file before the bind is applied.
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException($"Type {typeof(T)} is not supported by the config system. Supported types: string, bool, int, long, float, double and enums");
            if (entries.TryGetValue(configDefinition, out ConfigEntryBase existing))
                return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[configDefinition] = entry;
            if (orphanedEntries.TryGetValue(configDefinition, out string homeless))
            {
                entry.SetSerializedValue(homeless);
                orphanedEntries.Remove(configDefinition);
            }
            if (SaveOnConfigSet)
                Save();
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public void Reload()
        {
            orphanedEntries.Clear();
            reloading = true;
            try
            {
                string currentSection = string.Empty;
                foreach (string rawLine in File.ReadAllLines(ConfigFilePath))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("#"))
                        continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        currentSection = line.Substring(1, line.Length - 2);
                        continue;
                    }
                    string[] split = line.Split(new[] { '=' }, 2);
                    if (split.Length != 2)
                        continue;
                    var definition = new ConfigDefinition(currentSection, split[0].Trim());
                    if (entries.TryGetValue(definition, out ConfigEntryBase entry))
                        entry.SetSerializedValue(split[1].Trim());
                    else
                        orphanedEntries[definition] = split[1].Trim();
                }
            }
            finally
            {
                reloading = false;
            }
            ConfigReloaded?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (directory != null)
                Directory.CreateDirectory(directory);
            using var writer = new StreamWriter(ConfigFilePath, false, new UTF8Encoding(false));
            if (ownerMetadata != null)
            {
                writer.WriteLine($"## Settings file was created by plugin {ownerMetadata.Name} v{ownerMetadata.Version}");
                writer.WriteLine($"## Plugin GUID: {ownerMetadata.GUID}");
                writer.WriteLine();
            }
            var all = entries.Select(x => (x.Key, Entry: x.Value, Value: x.Value.GetSerializedValue()))
                .Concat(orphanedEntries.Select(x => (x.Key, Entry: (ConfigEntryBase)null, x.Value)));
            foreach (var section in all.GroupBy(x => x.Key.Section).OrderBy(x => x.Key, StringComparer.Ordinal))
            {
                writer.WriteLine($"[{section.Key}]");
                foreach (var item in section)
                {
                    writer.WriteLine();
                    item.Entry?.WriteDescription(writer);
                    writer.WriteLine($"{item.Key.Key} = {item.Value}");
                }
                writer.WriteLine();
            }
        }

        // Handler exceptions are logged, not thrown, as in BepInEx.
        internal void OnSettingChanged(object sender, ConfigEntryBase changedEntry)
        {
            if (SettingChanged != null)
            {
                var args = new SettingChangedEventArgs(changedEntry);
                foreach (EventHandler<SettingChangedEventArgs> callback in SettingChanged.GetInvocationList())
                {
                    try
                    {
                        callback(sender, args);
                    }
                    catch (Exception e)
                    {
                        Log.LogError(e);
                    }
                }
            }
            if (SaveOnConfigSet && !reloading)
                Save();
        }
    }
}
