using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace GK2FasterDoors
{
    /// <summary>
    /// Display titles for the mod's settings sections. Each language has its own names, and English is used for a language not listed.
    /// The names are written into GK2.Framework's locale files for the mod (gk2.fasterdoors/&lt;language&gt;.json, keys "sections.&lt;key&gt;").
    /// This is best-effort: where the files can't be reached, the menu shows the section keys.
    /// </summary>
    internal static class SectionNames
    {
        /// <summary>
        /// Each entry here is matched by position with the arrays in Names, so adding, removing or
        /// reordering a section means changing every language's array the same way.
        /// </summary>
        private static readonly string[] Keys = { Sec.Transitions, Sec.Cleanup, Sec.Pause, Sec.Doors, Sec.Debug };

        private static readonly Dictionary<string, string[]> Names = new Dictionary<string, string[]>
        {
            // order — Keys; the tags — the language file names (Chinese comes as "zh_cn"); en — the fallback
            { "en", new[] { "Transitions", "Memory clean-up", "Pause menu", "Doors", "Debug" } },
            { "ru", new[] { "Переходы", "Очистка памяти", "Меню паузы", "Двери", "Отладка" } },
            { "de", new[] { "Übergänge", "Speicherbereinigung", "Pausenmenü", "Türen", "Debug" } },
            { "fr", new[] { "Transitions", "Nettoyage de la mémoire", "Menu pause", "Portes", "Débogage" } },
            { "es", new[] { "Transiciones", "Limpieza de memoria", "Menú de pausa", "Puertas", "Depuración" } },
            { "pt_br", new[] { "Transições", "Limpeza de memória", "Menu de pausa", "Portas", "Depuração" } },
            { "pl", new[] { "Przejścia", "Czyszczenie pamięci", "Menu pauzy", "Drzwi", "Debug" } },
            { "tr", new[] { "Geçişler", "Bellek temizliği", "Duraklatma menüsü", "Kapılar", "Hata ayıklama" } },
            { "ja", new[] { "画面切り替え", "メモリの掃除", "ポーズメニュー", "ドア", "デバッグ" } },
            { "zh_cn", new[] { "过场", "内存清理", "暂停菜单", "门", "调试" } },
            { "ko", new[] { "전환", "메모리 정리", "일시 정지 메뉴", "문", "디버그" } },
        };

        /// <summary>The section's display title for the given language: its own name where there is one, otherwise English; for a section
        /// the mod doesn't know, the title is the key without its number.</summary>
        public static string Title(string section, string lang)
        {
            // A section missing from Keys, or a null section, gives -1 here and skips the lookup
            // entirely.
            var i = Array.IndexOf(Keys, section);
            if (i < 0)
                return Regex.Replace(section ?? "", @"^\d+\s*", "");
            lang = (lang ?? "en").Trim().ToLowerInvariant();
            // The tags are tried in order: the exact tag, then with "-" turned into "_", then the
            // first two letters. For example, "zh-CN" becomes "zh-cn", then "zh_cn", which
            // matches.
            foreach (var tag in new[] { lang, lang.Replace('-', '_'), lang.Length > 2 ? lang.Substring(0, 2) : lang })
            {
                string[] own;
                // The i < own.Length check lets a shorter array fall through to the next tag
                // instead of throwing.
                if (tag.Length > 0 && Names.TryGetValue(tag, out own) && i < own.Length)
                    return own[i];
            }
            // Dictionary order decides which regional file wins when several share the same first
            // two letters.
            foreach (var pair in Names) // a bare language finds a regional file by its start: "pt" finds "pt_br"
                if (lang.Length > 1 && pair.Key.StartsWith(lang.Substring(0, 2), StringComparison.Ordinal) && i < pair.Value.Length)
                    return pair.Value[i];
            // This relies on "en" being present and having an entry for every key; otherwise it
            // throws.
            return Names["en"][i];
        }

        /// <summary>
        /// Writes the names into the mod's GK2.Framework locale files where they are missing or differ, leaves files that can't be read
        /// alone, and asks the framework to reload the mod's localization if anything was written.
        /// </summary>
        public static void Install()
        {
            try
            {
                // The framework is found by reflection, so the mod still loads without it, and
                // Install then does nothing.
                Type fl = null;
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (a.GetName().Name == "GK2.Framework") { fl = a.GetType("GK2.Framework.FrameworkLocalization"); break; }
                if (fl == null) return;
                var getDir = fl.GetMethod("GetLocalizationDirectory", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                // Reload is optional. Without it the files are still written, but they take effect
                // only after the framework reads them again.
                var reload = fl.GetMethod("Reload", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                if (getDir == null) return;
                var folder = getDir.Invoke(null, new object[] { "gk2.fasterdoors" }) as string;
                if (string.IsNullOrEmpty(folder)) return;
                Directory.CreateDirectory(folder);
                var changed = false;
                foreach (var pair in Names)
                {
                    var file = Path.Combine(folder, pair.Key + ".json");
                    JObject obj = null;
                    // An unparsable file is skipped rather than overwritten, which keeps edits a
                    // person made by hand.
                    try { if (File.Exists(file)) obj = JObject.Parse(File.ReadAllText(file, Encoding.UTF8)); }
                    catch (Exception e) { Plugin.Log.LogWarning($"Settings: {file} could not be read, left alone: " + e.Message); continue; }
                    // Here "created" means "needs writing": it is also set when a single key is
                    // missing or differs.
                    var created = obj == null;
                    if (obj == null) obj = new JObject();
                    for (int i = 0; i < Keys.Length; i++)
                    {
                        // The key is a flat property name that contains a dot, not a nested
                        // object.
                        var path = "sections." + Keys[i];
                        var cur = obj[path];
                        if (cur == null || (string)cur != pair.Value[i])
                        { obj[path] = pair.Value[i]; created = true; }
                    }
                    if (!created) continue;
                    // The file is written as UTF-8 without a BOM.
                    File.WriteAllText(file, obj.ToString(Newtonsoft.Json.Formatting.Indented), new UTF8Encoding(false));
                    changed = true;
                }
                if (changed && reload != null)
                    reload.Invoke(null, new object[] { "gk2.fasterdoors" });
                if (changed) Plugin.Log.LogInfo($"Settings: wrote the block names to {folder}");
            }
            catch (Exception e)
            {
                // Any failure is logged at Info level, not as an error, because the menu still
                // works with the raw keys.
                Plugin.Log.LogInfo("Settings: block names not written (the menu shows the numbers): " + e.Message);
            }
        }
    }
}
