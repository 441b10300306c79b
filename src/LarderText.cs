using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using ZalraRia.Cyribex.Crucible;

namespace ZalraRia.Larder.Runtime
{
  /// <summary>
  /// Owns Larder's translated presentation catalogue.
  /// </summary>
  public static class LarderText
  {
    private static CyribexTranslations catalog;
    internal static ProductTranslations Translations{get;private set;}

    /// <summary>
    /// Loads the embedded translations and registers them.
    /// </summary>
    /// <param name="metadata">BepInEx metadata for the current Larder plugin.</param>
    /// <param name="log">BepInEx log source for the current Larder plugin.</param>
    public static void Initialize(BepInPlugin metadata,ManualLogSource log)
    {
      var resources=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
      var assembly=typeof(LarderText).Assembly;
      foreach(var language in CyribexLanguages.Supported)
      {
        // Languages without an embedded resource are skipped. The dictionary ignores case, so
        // names that differ only by case would make Add throw.
        using(var stream=assembly.GetManifestResourceStream("Larder.localization."+language+".json"))
        if(stream!=null)using(var reader=new StreamReader(stream))
          resources.Add(language,reader.ReadToEnd());
      }
      var translations=new ProductTranslations("larder",resources);
      catalog=CyribexTranslations.Register(metadata,translations,null,log);
      // Translations is set only after registration succeeds, so the presentation code never sees
      // a catalogue that failed to register.
      Translations=translations;
    }

    /// <summary>
    /// Returns the translation of a key, or the key itself.
    /// </summary>
    public static string Text(string key)
    {
      // Before Initialize or after Shutdown, the key itself is returned.
      return catalog?.Text(key) ?? key;
    }

    /// <summary>Formats a translated key, or returns the key itself.</summary>
    public static string Format(string key,params object[] arguments)
    {
      return catalog?.Format(key,arguments) ?? key;
    }

    /// <summary>Returns the localization token for a key.</summary>
    public static string Token(string key)=>"$cyribex_larder_"+key;

    /// <summary>Updates the translation catalogue.</summary>
    public static void Tick()
    {
      catalog?.Update();
    }

    /// <summary>Disposes the catalogue registration.</summary>
    public static void Shutdown()
    {
      // Both are cleared so presentation falls back to the default texts after shutdown.
      catalog?.Dispose();catalog=null;Translations=null;
    }
  }
}
