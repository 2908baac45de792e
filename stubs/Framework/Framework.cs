// Stand-in for the GK2 Mod Framework (assembly GK2.Framework): a BepInEx plug-in that keeps the
// mods registered with it and the settings controls each one declares, and reads each mod's
// locale files. Not the framework's code: the members this project calls, written from them.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using Newtonsoft.Json.Linq;

namespace GK2.Framework
{
    [BepInPlugin(Guid, "GK2 Mod Framework", "0.1.5")]
    public sealed class FrameworkPlugin : BaseUnityPlugin
    {
        public const string Guid = "ru.sampleauthor.gk2.framework";

        private void Awake()
        {
            FrameworkApi.Registered.Clear();
            Logger.LogInfo("GK2 Mod Framework ready");
        }
    }

    public static class FrameworkApi
    {
        internal static readonly List<Gk2ModContext> Registered = new List<Gk2ModContext>();

        public static IEnumerable<Gk2ModBase> Mods
        {
            get
            {
                foreach (var context in Registered)
                {
                    yield return context.Mod;
                }
            }
        }

        public static void RegisterMod(Gk2ModBase mod, ConfigFile config)
        {
            var context = new Gk2ModContext(mod);
            Registered.Add(context);
            mod.OnRegister(context);
        }

        /// <summary>The settings a registered mod declared, or null.</summary>
        public static Gk2Settings SettingsOf(string modId)
        {
            var context = Registered.Find(c => c.Mod.Metadata.Id == modId);
            return context != null ? context.Settings : null;
        }
    }

    public abstract class Gk2ModBase
    {
        public abstract Gk2ModMetadata Metadata { get; }
        public virtual IReadOnlyList<Gk2ModDependency> Dependencies => new Gk2ModDependency[0];

        public virtual void OnRegister(Gk2ModContext context)
        {
        }
    }

    public sealed class Gk2ModMetadata
    {
        public Gk2ModMetadata(string id, string name, string author, string version, string description, bool isCore, bool hidden)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public sealed class Gk2ModDependency
    {
        public Gk2ModDependency(string id, string minVersion, string maxVersion, bool optional)
        {
        }
    }

    public sealed class Gk2ModContext
    {
        internal Gk2ModContext(Gk2ModBase mod)
        {
            Mod = mod;
        }

        public Gk2ModBase Mod { get; }
        public Gk2Settings Settings { get; } = new Gk2Settings();
    }

    /// <summary>One control of a mod's settings page, bound to a config entry by section and key.</summary>
    public sealed class Gk2Control
    {
        public string Kind, Section, Key, Name, Description;
        public object Default;
        public double Min, Max, Step;
        public int Order;

        public override string ToString()
        {
            var range = Kind.EndsWith("slider", StringComparison.Ordinal) ? " " + (float) Min + ".." + (float) Max + " step " + (float) Step : "";
            return Kind + " " + Section + "." + Key + " = " + Default + range + ", \"" + Name + "\", order " + Order;
        }
    }

    public sealed class Gk2Settings
    {
        public List<Gk2Control> Controls { get; } = new List<Gk2Control>();

        public void AddToggle(string section, string key, bool defaultValue, string name, string description, int order)
        {
            Add("toggle", section, key, defaultValue, name, description, order, 0, 0, 0);
        }

        public void AddFloatSlider(string section, string key, float defaultValue, float min, float max, string name, string description, float step, int order)
        {
            Add("float slider", section, key, defaultValue, name, description, order, min, max, step);
        }

        public void AddIntSlider(string section, string key, int defaultValue, int min, int max, string name, string description, int step, int order)
        {
            Add("int slider", section, key, defaultValue, name, description, order, min, max, step);
        }

        public void AddKeybind(string section, string key, KeyboardShortcut defaultValue, string name, string description, int order)
        {
            Add("keybind", section, key, defaultValue, name, description, order, 0, 0, 0);
        }

        private void Add(string kind, string section, string key, object value, string name, string description, int order, double min, double max, double step)
        {
            Controls.Add(new Gk2Control
            {
                Kind = kind, Section = section, Key = key, Default = value, Name = name, Description = description,
                Order = order, Min = min, Max = max, Step = step
            });
        }
    }

    /// <summary>Each mod's texts, from &lt;config&gt;/GK2.Framework/Localization/&lt;mod&gt;/&lt;language&gt;.json, English where the language has none.</summary>
    public static class FrameworkLocalization
    {
        private static readonly Dictionary<string, JObject> Texts = new Dictionary<string, JObject>();

        /// <summary>The game's language, as the host sets it.</summary>
        public static string CurrentLanguage { get; set; } = "en";

        public static string GetLocalizationDirectory(string modId)
        {
            return Path.Combine(Path.Combine(Path.Combine(Paths.ConfigPath, "GK2.Framework"), "Localization"), modId);
        }

        public static void Reload(string modId)
        {
            var folder = GetLocalizationDirectory(modId);
            var file = Path.Combine(folder, CurrentLanguage + ".json");
            if (!File.Exists(file))
            {
                file = Path.Combine(folder, "en.json");
            }
            Texts[modId] = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        }

        /// <summary>The mod's text for the key in the current language, or the key when there is none.</summary>
        public static string Get(string modId, string key)
        {
            Reload(modId);
            var text = Texts[modId][key];
            return text != null ? (string) text : key;
        }
    }
}
