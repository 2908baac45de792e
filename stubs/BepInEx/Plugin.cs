// Stand-in for BepInEx 5: the plug-in base class and attributes, its folders, the log and the
// chainloader that finds the plug-ins of a folder and starts each on its own GameObject.
// Only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        /// <summary>
        /// Flags is dropped. In BepInEx a missing hard dependency keeps the plug-in from loading;
        /// here a plug-in starts whether or not its dependencies are found.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
        }

        /// <summary>Soft or hard, a dependency that is there starts first.</summary>
        public string DependencyGUID { get; }
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
        public BepInDependency[] Dependencies { get; set; } = new BepInDependency[0];
    }

    public static class Paths
    {
        public static string PluginPath { get; set; }
        public static string ConfigPath { get; set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin) Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        /// <summary>Every line written by any log source.</summary>
        public static event Action<string> Written;

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            Write("Info", data);
        }

        public void LogWarning(object data)
        {
            Write("Warning", data);
        }

        public void LogError(object data)
        {
            Write("Error", data);
        }

        private void Write(string level, object data)
        {
            var line = "[" + level.PadRight(7) + ": " + SourceName + "] " + data;
            Console.WriteLine(line);
            Written?.Invoke(line);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>How a plug-in assembly is loaded from its path; a host may load its own copies.</summary>
        public static Func<string, Assembly> LoadAssembly = Assembly.LoadFrom;

        /// <summary>Finds the plug-ins in Paths.PluginPath and starts them, each after the plug-ins it depends on.</summary>
        public static void Start()
        {
            PluginInfos.Clear();
            var found = new List<KeyValuePair<PluginInfo, Type>>();
            // Only the folder itself is searched, while BepInEx also searches its subfolders.
            foreach (var path in Directory.GetFiles(Paths.PluginPath, "*.dll").OrderBy(p => p, StringComparer.Ordinal))
            {
                try
                {
                    var assembly = LoadAssembly(path);
                    if (assembly.GetReferencedAssemblies().All(a => a.Name != "BepInEx"))
                    {
                        continue;
                    }
                    foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
                    {
                        var meta = (BepInPlugin) Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                        if (meta != null)
                        {
                            var info = new PluginInfo { Metadata = meta, Dependencies = (BepInDependency[]) Attribute.GetCustomAttributes(type, typeof(BepInDependency)) };
                            found.Add(new KeyValuePair<PluginInfo, Type>(info, type));
                            PluginInfos[meta.GUID] = info;
                        }
                    }
                }
                catch (Exception e) when (e is BadImageFormatException || e is ReflectionTypeLoadException || e is FileLoadException)
                {
                }
            }
            var started = new HashSet<string>();
            foreach (var plugin in found)
            {
                Load(plugin, found, started);
            }
        }

        private static void Load(KeyValuePair<PluginInfo, Type> plugin, List<KeyValuePair<PluginInfo, Type>> found, HashSet<string> started)
        {
            if (!started.Add(plugin.Key.Metadata.GUID))
            {
                return;
            }
            foreach (var dependency in plugin.Key.Dependencies)
            {
                foreach (var other in found.Where(f => f.Key.Metadata.GUID == dependency.DependencyGUID))
                {
                    Load(other, found, started);
                }
            }
            // BepInEx adds every plug-in as a component of one shared manager GameObject; this
            // stub gives each plug-in its own GameObject named by its GUID.
            var go = new GameObject(plugin.Key.Metadata.GUID);
            UnityEngine.Object.DontDestroyOnLoad(go);
            plugin.Key.Instance = (BaseUnityPlugin) go.AddComponent(plugin.Value);
        }
    }
}
