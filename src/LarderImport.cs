/*
 * Builds previews and applies imports of two other plugins' saved settings (FeastMaster and
 * GrindstoneSkills) into Larder's own config, leaving the source files on disk untouched. Preview
 * reads a source file, maps each key to at most one bound Larder entry, converts and clamps the
 * values, and records hashes of source and target plus the session generation. Apply, whether run
 * from the config toggles through Tick or from the Cyribex conversion registry, reruns Admission
 * to check that nothing recorded in the preview has changed. Admission runs again before each
 * validate, backup and write step. Every public entry point must run on the constructing thread
 * and before Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BepInEx;
using BepInEx.Configuration;
using ZalraRia.Cyribex.Crucible;
namespace ZalraRia.Larder.Runtime {
  /// <summary>
  /// Registers both sources with Cyribex conversion at construction and drops those registrations
  /// on Dispose.
  /// </summary>
  public sealed class LarderReferenceImport : IDisposable {
    private static readonly string[] FmRecovery = new[]{"1. Health Regeneration","2. Stamina Regeneration","3. Eitr Regeneration","1. Health Regen","2. Stamina Regen","3. Eitr Regen"};
    private static readonly string[] FmExertion = new[]{"4. Stamina Costs","5. Base Values","6. Skills","7. World Rates"};
    private readonly ConfigFile config; private readonly CyribexLog log;
    private readonly ConfigEntry<bool> previewFm,previewGs,applyFm,applyGs; private readonly ConfigEntry<string> choices;
    /// <summary>
    /// Captured at construction; Check compares every later call against it.
    /// </summary>
    private readonly int thread=Thread.CurrentThread.ManagedThreadId;
    /// <summary>
    /// offered keeps the "reference settings available" hint to a single log line per instance.
    /// </summary>
    private readonly List<IDisposable> registrations=new List<IDisposable>(); private bool disposed, offered;
    public string ReportPath=>Path.Combine(Paths.ConfigPath,"Cyribex","larder","import-report.txt");
    public LarderReferenceImport(ConfigFile config,CyribexLog log){this.config=config??throw new ArgumentNullException(nameof(config));this.log=log;
      previewFm=CyribexConfig.Bind(config,"Import","Preview FeastMaster",false,"Preview the existing reference file; source unchanged. Resets after running.");
      previewGs=CyribexConfig.Bind(config,"Import","Preview GrindstoneSkills",false,"Preview the existing Cooking reference settings; source unchanged. Resets after running.");
      applyFm=CyribexConfig.Bind(config,"Import","Apply FeastMaster",false,"Applies the previewed FeastMaster import. Run it on the host; Larder backs up its settings first. The FeastMaster files are not changed. Turns itself off after running.");
      applyGs=CyribexConfig.Bind(config,"Import","Apply GrindstoneSkills",false,"Applies the previewed GrindstoneSkills import. Run it on the host; Larder backs up its settings first. Star settings (removed from Larder) are reported, not imported. Resets after running.");
      choices=CyribexConfig.Bind(config,"Import","Source Choices","","Conflicts shown by Preview: target Section.Key=source id, separated by semicolons.");
      Register("FeastMaster","com.FeastMaster","larder.feastmaster");Register("GrindstoneSkills","com.GrindstoneSkills","larder.grindstoneskills");}
    /// <summary>
    /// The availability predicate reports false once disposed or when the source file is absent.
    /// The apply callback refuses any request that does not ask for a target backup before it casts
    /// the document back to a Larder preview.
    /// </summary>
    private void Register(string source,string guid,string id)=>registrations.Add(CyribexConversion.Register(new ConversionRegistration(id,Plugin.Guid,guid,source,()=>!disposed&&File.Exists(SourcePath(source)),()=>Preview(source),(document,resolutions,backups)=>{if(!backups)throw new InvalidOperationException("Larder import requires a target backup.");return Apply(document as LarderImportPreview??throw new ArgumentException("Wrong Larder preview."),resolutions);})));
    public static string SourcePath(string source){if(source!="FeastMaster" && source!="GrindstoneSkills")throw new ArgumentException("Unknown reference source.");return Path.Combine(Paths.ConfigPath,"com."+source+".cfg");}
    private void Check(){if(disposed || Thread.CurrentThread.ManagedThreadId!=thread)throw new InvalidOperationException("Import requires its live owning thread.");}
    /// <summary>
    /// FileHash returns the sentinel "missing" for an absent file. The hash taken here is compared
    /// after reading, and stored in the preview for Admission.
    /// </summary>
    public LarderImportPreview Preview(string source){Check();var path=SourcePath(source);var before=FileHash(path);if(before=="missing")throw new FileNotFoundException("Reference configuration is unavailable.",path);
      var entries=CyribexConversion.ReadSourceConfig(path,source);if(FileHash(path)!=before)throw new InvalidOperationException("Source changed while preparing preview.");
      var rules=new List<ConversionRule>();var converted=new List<KeyValuePair<string,string>>();var errors=new List<string>();var changes=new List<string>();
      // Only keys prefixed with "Source." are considered; the prefix is stripped to form raw, the
      // "Section.Key" form that Matches expects.
      foreach(var entry in entries){if(!entry.Key.StartsWith(source+".",StringComparison.Ordinal))continue;
        // Taking two matches is enough to tell one from many without scanning every key.
        var raw=entry.Key.Substring(source.Length+1); var target=config.Keys.Where(d=>Matches(source,raw,d)).Take(2).ToArray();
        if(target.Length>1){errors.Add(entry.Key+": ambiguous bound target.");continue;}
        // An entry with no Larder target is passed to the converter with its raw value and no
        // rule.
        if(target.Length==0){converted.Add(entry);continue;}
        var definition=config[target[0]]; string value;
        // For the per-10 stamina key, a source value of 2.5 becomes 0.25, and because value now
        // differs from entry.Value the entry is always listed as a change.
        try{value=entry.Value;
            // FM stored stamina regen amount per 10; Larder stores it per point.
            if(raw.EndsWith(".Regen Per 10 Extra Stamina",StringComparison.Ordinal))
              value=(float.Parse(value,CultureInfo.InvariantCulture)/10f).ToString("R",CultureInfo.InvariantCulture);
            var v=TomlTypeConverter.ConvertToValue(value,definition.SettingType);if(v is float f && (float.IsNaN(f)||float.IsInfinity(f)))throw new FormatException("Nonfinite value.");
            // BepInEx acceptable-value clamping pulls out-of-range values into range; with a 0 to
            // 10 range, a source 12 is stored as 10 and reported as "12 → 10".
            var accepted=definition.Description.AcceptableValues?.Clamp(v)??v; var normalized=accepted is string s?s:Convert.ToString(accepted,CultureInfo.InvariantCulture);if(value!=entry.Value || !Equals(v,accepted))changes.Add(entry.Key+": "+entry.Value+" → "+normalized);
            // Enum targets carry their allowed names in the rule. Any failure is recorded per
            // entry, so one bad value does not stop the rest of the preview.
            rules.Add(new ConversionRule(entry.Key,target[0].Section+"."+target[0].Key,definition.SettingType.Name,definition.SettingType.IsEnum?string.Join(",",Enum.GetNames(definition.SettingType)):"",false,false));converted.Add(new KeyValuePair<string,string>(entry.Key,normalized));}catch(Exception e){errors.Add(entry.Key+": "+e.GetBaseException().Message);}}
      var mapping=new ConversionMapping(1,source,TargetSchema(),rules);var converter=new ConfigConverter(mapping);
      // Generation is 0 when Crucible is not ready; Admission later compares it against the live
      // session generation.
      return new LarderImportPreview(this,source,converter,converter.Preview(converted),before,TargetHash(),ZalraRia.Cyribex.Crucible.Plugin.IsReady?ZalraRia.Cyribex.Crucible.Plugin.Session.Generation:0,errors,changes);}
    /// <summary>
    /// Decides whether a source key in "Section.Key" form feeds a given Larder entry.
    /// GrindstoneSkills maps only into "7 - Cooking" from its Kitchen or Experience sections.
    /// FeastMaster keys map by section family and otherwise keep the same key name, except for the
    /// three renamed Recovery keys at the end.
    /// </summary>
    private static bool Matches(string source,string raw,ConfigDefinition target)
    {
      var key=target.Key;
      if(source=="GrindstoneSkills")
      {
        if(target.Section!="7 - Cooking")return false;
        return raw=="4 - Kitchen."+key||raw=="5 - Experience."+key;
      }
      if((target.Section=="2 - Foods"||target.Section=="3 - Eating") && raw=="0. Global Settings."+key)return true;
      if(target.Section=="3 - Eating" && raw=="8. Display."+key)return true;
      if(target.Section=="4 - Recovery"
         && FmRecovery.Any(s=>raw==s+"."+key))return true;
      if(target.Section=="5 - Exertion"
         && FmExertion.Any(s=>raw==s+"."+key))return true;
      if(target.Section=="6 - Kitchen"
         && (raw=="9. Kitchen."+key||raw=="9. Fermenter."+key))return true;
      // "Food: " and "Mead: " are both six characters, so n is the item name; target "Food: Bread"
      // key "Healing" matches raw "Bread.Healing". Mead targets also accept the "0Meads_" prefixed
      // form.
      if(target.Section.StartsWith("Food: ",StringComparison.Ordinal)
         || target.Section.StartsWith("Mead: ",StringComparison.Ordinal))
      {
        var n=target.Section.Substring(6);
        if(raw==n+"."+key
           || (target.Section.StartsWith("Mead: ",StringComparison.Ordinal) && raw=="0Meads_"+n+"."+key))
          return true;
      }
      // Strips the nine-character "Station: " prefix in the same way.
      if(target.Section.StartsWith("Station: ",StringComparison.Ordinal)
         && raw==target.Section.Substring(9)+"."+key)return true;
      if(target.Section=="4 - Recovery")
      {
        if(key=="Continuous Food Healing"
           && raw=="1. Health Regeneration.Steady Regeneration")return true;
        if(key=="Count Food Stamina Only"
           && raw=="2. Stamina Regeneration.Extra Stamina From Food Only")return true;
        // This source key is the one divided by 10 during Preview.
        if(key=="Regen Per Extra Stamina Point"
           && raw=="2. Stamina Regeneration.Regen Per 10 Extra Stamina")return true;
      }
      return false;
    }
    /// <summary>
    /// Yields 0 when the config has no Cyribex SchemaVersion entry.
    /// </summary>
    private int TargetSchema()=>config.TryGetEntry("Cyribex","SchemaVersion",out ConfigEntry<int> e)?e.Value:0;
    /// <summary>
    /// Fingerprints every bound value in ordinal order, with length-prefixed section and key names
    /// so different names cannot join into the same text. The saved file's hash is appended, so a
    /// change either in memory or on disk invalidates a preview.
    /// </summary>
    private string TargetHash()=>Hash(string.Join("\n",config.Keys.OrderBy(k=>k.Section,StringComparer.Ordinal).ThenBy(k=>k.Key,StringComparer.Ordinal).Select(k=>k.Section.Length+":"+k.Section+k.Key.Length+":"+k.Key+"="+config[k].GetSerializedValue()))+"\n"+FileHash(config.ConfigFilePath));
    /// <summary>
    /// Gate before any write: the preview must come from this importer and this thread, on a ready,
    /// non-client session.
    /// </summary>
    private void Admission(LarderImportPreview document){Check();if(document==null || !ReferenceEquals(document.Owner,this))throw new ArgumentException("Preview belongs to another importer.");
      if(!ZalraRia.Cyribex.Crucible.Plugin.IsReady || !Plugin.Ready || ZalraRia.Cyribex.Crucible.Plugin.Session.Role==SessionRole.Client)throw new InvalidOperationException("Apply imports on the live authority machine.");
      // Any change since Preview (session generation, source file or target state) forces a fresh
      // preview.
      if(document.Generation!=ZalraRia.Cyribex.Crucible.Plugin.Session.Generation || document.SourceSha256!=FileHash(SourcePath(document.Source)) || document.TargetSha256!=TargetHash())throw new InvalidOperationException("Source, target or session changed; preview again.");
      // Single throws unless exactly one bound key matches the target id. Each target must carry
      // Larder's own metadata with an allowed decision that needs no server amendment.
      foreach(var value in document.Values){if(!CyribexConfig.TryGetMetadata(config[config.Keys.Single(k=>k.Section+"."+k.Key==value.TargetId)],out var metadata)||metadata.ProductId!=Plugin.Guid||!metadata.Decision.Allowed||metadata.Decision.RequiresServerAmendment)throw new InvalidOperationException("Import target is locked or has no owning amendment path: "+value.TargetId);}}
    public ConversionResult Apply(LarderImportPreview document,IReadOnlyDictionary<string,string> sourceChoices)
    {Admission(document);if(document.Errors.Count!=0)throw new ArgumentException(string.Join("; ",document.Errors));return document.Converter.Apply(document.Preview,new Target(this,document),sourceChoices,null);}
    /// <summary>
    /// The hint waits until ObjectDB has items loaded. It is logged at most once, and only if
    /// either source file exists.
    /// </summary>
    public void Tick(){Check();if(!offered && ObjectDB.instance!=null && ObjectDB.instance.m_items.Count!=0){offered=true;if(File.Exists(SourcePath("FeastMaster"))||File.Exists(SourcePath("GrindstoneSkills")))log.Info("Reference settings are available. Preview Larder Import settings or use Almanac; source files remain intact.");}
      // An apply toggle implies a preview, so either flag runs the source, and writing happens
      // only when the apply flag is set.
      if(previewFm.Value||applyFm.Value)Run("FeastMaster",applyFm.Value);if(previewGs.Value||applyGs.Value)Run("GrindstoneSkills",applyGs.Value);}
    /// <summary>
    /// The report is rebuilt for each run and lists the preview text first, then the apply result
    /// or the stopping error.
    /// </summary>
    private void Run(string source,bool write){var lines=new List<string>();try{var preview=Preview(source);lines.Add(preview.ToString());
        // Choices are "Section.Key=source id" pairs split on semicolons. Parts with no '=' or with
        // '=' first are skipped; a repeated key makes Dictionary.Add throw, which stops the run.
        if(write){var chosen=new Dictionary<string,string>(StringComparer.Ordinal);foreach(var part in choices.Value.Split(';')){int i=part.IndexOf('=');if(i>0)chosen.Add(part.Substring(0,i).Trim(),part.Substring(i+1).Trim());}
          var result=Apply(preview,chosen)
;lines.Add("Applied "+result.Written+"; target backup: "+result.BackedUp);}}
      catch(Exception e){lines.Add("Import stopped: "+e.GetType().Name+": "+e.GetBaseException().Message);}
      finally{if(source=="FeastMaster")previewFm.Value=applyFm.Value=false;else previewGs.Value=applyGs.Value=false;Directory.CreateDirectory(Path.GetDirectoryName(ReportPath));File.WriteAllLines(ReportPath,lines);}}
    /// <summary>
    /// Files over 1 MiB are refused before hashing. Otherwise the SHA-256 is returned as uppercase
    /// hex.
    /// </summary>
    private static string FileHash(string path){if(!File.Exists(path))return "missing";if(new FileInfo(path).Length>1048576)throw new InvalidDataException("Configuration exceeds 1 MiB.");using(var file=File.OpenRead(path))using(var sha=SHA256.Create())return string.Concat(sha.ComputeHash(file).Select(b=>b.ToString("X2",CultureInfo.InvariantCulture)));}
    private static string Hash(string text){using(var sha=SHA256.Create())return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b=>b.ToString("X2",CultureInfo.InvariantCulture)));}
    /// <summary>
    /// Repeat calls do nothing. Setting disposed makes Check fail and the registered availability
    /// predicates report false.
    /// </summary>
    public void Dispose(){if(disposed)return;disposed=true;foreach(var registration in registrations)registration.Dispose();registrations.Clear();}
    /// <summary>
    /// Wraps the Cyribex config target, so Admission is repeated before validation, backup and the
    /// write. A change between those steps aborts the import.
    /// </summary>
    private sealed class Target:IValidatedConversionTarget
    {
      private readonly LarderReferenceImport owner;private readonly LarderImportPreview preview;private readonly IValidatedConversionTarget target;
      public Target(LarderReferenceImport owner,LarderImportPreview preview){this.owner=owner;this.preview=preview;target=(IValidatedConversionTarget)(object)CyribexConversion.Target(owner.config);}
      public int SchemaVersion=>target.SchemaVersion;
      public void Validate(IReadOnlyDictionary<string,object> values){owner.Admission(preview);target.Validate(values);}
      /// <summary>
      /// A backup needs the config file on disk, so an unsaved target is refused.
      /// </summary>
      public void Backup(){owner.Admission(preview);if(!File.Exists(owner.config.ConfigFilePath))throw new InvalidOperationException("Save the target before importing; backup is required.");target.Backup();}
      public void WriteAtomic(IReadOnlyDictionary<string,object> values){owner.Admission(preview);target.WriteAtomic(values);}
    }
  }
}
namespace ZalraRia.Larder.Runtime {
  /// <summary>Translated presentation for decimal settings.</summary>
  internal static class LarderSettingPresentation
  {
    /// <summary>Template-backed texts for a decimal field.</summary>
    /// <param name="kind">Fixed settings text family, such as <c>Food</c> or <c>Mead</c>.</param>
    internal static ConfigPresentation<float> For(
      string kind,
      string key,
      Func<string> heading,
      Func<object[]> help,
      Func<string> label=null)
    {
      // The first callback argument is ignored. No translated text is returned for English or
      // before LarderText has loaded translations.
      return new ConfigPresentation<float>(Plugin.Guid,(_,language)=>{
        var translations=LarderText.Translations;
        if(translations==null || CyribexLanguages.Normalize(language)=="English")return null;
        return new ConfigPresentationText(
          label==null?translations.Text(ZalraRia.Larder.Foods.SettingTemplates.NameKey(kind,key),language):label(),
          translations.Format(ZalraRia.Larder.Foods.SettingTemplates.HeadingKey(kind),language,heading()),
          translations.Format(ZalraRia.Larder.Foods.SettingTemplates.HelpKey(kind,key),language,help()));
      });
    }
  }
}
