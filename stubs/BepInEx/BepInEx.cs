// Stand-in for BepInEx 5 (the mod loader): plugin metadata, the plugin base class, the chainloader's plugin list
// and its loading of plugin classes, log sources that print to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            // A version string that System.Version cannot parse throws here, whereas BepInEx 5
            // catches that case and leaves Version null.
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// Only the GUID is kept and every dependency counts as required, whereas BepInEx's
        /// attribute also takes flags and a minimum version, and a soft dependency may be missing.
        /// </summary>
        public BepInDependency(string DependencyGUID) { this.DependencyGUID = DependencyGUID; }
        public string DependencyGUID { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the game folder; here, under the working directory unless the host sets it.</summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // A plugin class without BepInPlugin fails here with a NullReferenceException, whereas
            // BepInEx throws an InvalidOperationException naming the missing attribute.
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) ? info : new PluginInfo { Metadata = metadata };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Stand-in only: loads every plugin class of the assemblies as the chainloader does. Dependencies first; a
        /// plugin whose dependency is missing is skipped. Each plugin's info is listed before its Awake runs.
        /// </summary>
        public static void LoadPlugins(params Assembly[] assemblies)
        {
            var pending = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToList();
            var log = new ManualLogSource("BepInEx");
            while (pending.Count > 0)
            {
                var ready = pending.FirstOrDefault(t => Dependencies(t).All(PluginInfos.ContainsKey));
                if (ready == null)
                {
                    foreach (var t in pending)
                        log.LogError("Could not load [" + t.GetCustomAttribute<BepInPlugin>().Name + "] because it has missing dependencies: "
                            + string.Join(", ", Dependencies(t).Where(d => !PluginInfos.ContainsKey(d))));
                    return;
                }
                pending.Remove(ready);
                var metadata = ready.GetCustomAttribute<BepInPlugin>();
                log.LogInfo("Loading [" + metadata.Name + " " + metadata.Version + "]");
                var info = new PluginInfo { Metadata = metadata, Location = ready.Assembly.Location };
                PluginInfos[metadata.GUID] = info;
                var holder = new GameObject(metadata.Name);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                info.Instance = (BaseUnityPlugin)holder.AddComponent(ready);
            }
        }

        private static IEnumerable<string> Dependencies(Type t) => t.GetCustomAttributes<BepInDependency>().Select(d => d.DependencyGUID);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public void LogDebug(object data) => Write("Debug", data);
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        /// <summary>
        /// Prints straight to the console, whereas BepInEx raises a log event that its registered
        /// listeners write out.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
    }
}
