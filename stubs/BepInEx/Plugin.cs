// Stand-in for BepInEx: BaseUnityPlugin, the plug-in attributes, PluginInfo, Paths and Chainloader (plain; tests fill Chainloader.PluginInfos as the loader would).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out System.Version parsed) ? parsed : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public System.Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) : this(DependencyGUID)
        {
            MinimumVersion = System.Version.TryParse(MinimumDependencyVersion, out System.Version parsed) ? parsed : null;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public System.Version MinimumVersion { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }

        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }

    public static class Paths
    {
        /// <summary>
        /// BepInEx sets this from its own root folder and gives it no public setter. This stub
        /// defaults to a folder under the system temp path, and any code may change it.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine(Path.GetTempPath(), "bepinex-standin", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException("Can't create an instance of " + GetType().FullName + " because it inherits from BaseUnityPlugin and the BepInPlugin attribute is missing.");
            if (!Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out PluginInfo info))
                info = new PluginInfo { Metadata = metadata };
            info.Instance = this;
            Info = info;
            // BepInEx makes this through Logger.CreateLogSource, which also adds it to
            // Logger.Sources; this stub calls the constructor directly.
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
    }
}
