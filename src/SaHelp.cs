using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json.Linq;
namespace GK2FasterDoors {
/// <summary>
/// Long help for the settings: &lt;mod folder&gt;/help/&lt;language&gt;.json, keyed "Section.Key", with
/// English as the fallback.
/// </summary>
internal static class SaHelp {
    private static readonly Dictionary<string, JObject> Files = new Dictionary<string, JObject>();

    /// <summary>The mod's folder under BepInEx's plug-in folder.</summary>
    public static string ModDir(string folder) {
        return Path.Combine(Paths.PluginPath, folder);
    }

    /// <summary>The long help in the language, else in English, else "".</summary>
    public static string Long(string dir, string lang, string sk) {
        return Find(dir, lang, sk) ?? Find(dir, "en", sk) ?? "";
    }

    private static string Find(string dir, string lang, string sk) {
        var file = Path.Combine(Path.Combine(dir, "help"), lang + ".json");
        JObject json;
        if (!Files.TryGetValue(file, out json)) {
            // A missing or broken file is remembered as none, so it is read only once.
            try { json = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null; }
            catch (Exception e) {
                Plugin.Log.LogWarning("Settings window: " + file + ": " + e.Message);
                json = null;
            }
            Files[file] = json;
        }
        var text = json != null ? json[sk] : null;
        return text != null ? (string)text : null;
    }
}
}
