// Working replacement of the companion framework ZalraRia.Cyribex.Crucible (written from Larder's callers): translations and languages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using Newtonsoft.Json;

namespace ZalraRia.Cyribex.Crucible;

public static class CyribexLanguages
{
    public const string English = "English";

    public static IReadOnlyList<string> Supported { get; } = Array.AsReadOnly(new[] {
        English, "Swedish", "French", "Italian", "German", "Spanish", "Russian", "Romanian", "Bulgarian",
        "Macedonian", "Finnish", "Danish", "Norwegian", "Icelandic", "Turkish", "Lithuanian", "Czech",
        "Hungarian", "Slovak", "Polish", "Dutch", "Portuguese_European", "Portuguese_Brazilian", "Chinese",
        "Chinese_Trad", "Japanese", "Korean", "Hindi", "Thai", "Abenaki", "Croatian", "Georgian", "Greek",
        "Serbian", "Ukrainian", "Latvian" });

    /// <summary>The supported spelling of a language name; English for an empty or unknown one.</summary>
    public static string Normalize(string language) =>
        Supported.FirstOrDefault(l => string.Equals(l, language?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? English;
}

/// <summary>One flat JSON object of key to text per language; English is the fallback.</summary>
public sealed class ProductTranslations
{
    private readonly Dictionary<string, Dictionary<string, string>> languages = new(StringComparer.OrdinalIgnoreCase);

    public ProductTranslations(string productKey, IReadOnlyDictionary<string, string> jsonByLanguage)
    {
        ProductKey = productKey ?? throw new ArgumentNullException(nameof(productKey));
        foreach (var pair in jsonByLanguage)
            languages[pair.Key] = JsonConvert.DeserializeObject<Dictionary<string, string>>(pair.Value)
                ?? throw new FormatException("Empty translation file: " + pair.Key);
    }

    public string ProductKey { get; }

    public string Text(string key, string language)
    {
        if (languages.TryGetValue(CyribexLanguages.Normalize(language), out var table) && table.TryGetValue(key, out var text))
            return text;
        return languages.TryGetValue(CyribexLanguages.English, out table) && table.TryGetValue(key, out text) ? text : null;
    }

    public string Format(string key, string language, params object[] args)
    {
        string template = Text(key, language);
        if (template == null) return null;
        try { return string.Format(CultureInfo.InvariantCulture, template, args ?? Array.Empty<object>()); }
        catch (FormatException) { return template; }
    }
}

/// <summary>A product's translations bound to the current game language.</summary>
public sealed class CyribexTranslations : IDisposable
{
    private static readonly Dictionary<string, CyribexTranslations> registered = new();
    private readonly BepInPlugin plugin;
    private readonly ProductTranslations translations;
    private readonly Func<string> languageSource;
    private readonly ManualLogSource log;

    private CyribexTranslations(BepInPlugin plugin, ProductTranslations translations, Func<string> languageSource, ManualLogSource log)
    {
        this.plugin = plugin;
        this.translations = translations;
        this.languageSource = languageSource;
        this.log = log;
        Language = CurrentLanguage();
    }

    public string Language { get; private set; }

    public static CyribexTranslations Register(BepInPlugin plugin, ProductTranslations translations, Func<string> languageSource = null, ManualLogSource log = null)
    {
        if (plugin == null) throw new ArgumentNullException(nameof(plugin));
        if (translations == null) throw new ArgumentNullException(nameof(translations));
        if (registered.ContainsKey(plugin.GUID)) throw new InvalidOperationException("Translations already registered for " + plugin.GUID);
        var catalog = new CyribexTranslations(plugin, translations, languageSource, log);
        registered.Add(plugin.GUID, catalog);
        return catalog;
    }

    public string Text(string key) => translations.Text(key, Language);

    public string Format(string key, params object[] args) => translations.Format(key, Language, args);

    public void Update()
    {
        string language = CurrentLanguage();
        if (language == Language) return;
        Language = language;
        log?.LogInfo(plugin.Name + " texts now in " + language);
    }

    public void Dispose()
    {
        if (registered.TryGetValue(plugin.GUID, out var current) && current == this) registered.Remove(plugin.GUID);
    }

    private string CurrentLanguage() => CyribexLanguages.Normalize(languageSource?.Invoke());
}
