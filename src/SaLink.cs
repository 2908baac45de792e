/*
 * Registers this mod with a shared settings window by filling a SaMod with callbacks and handing
 * it to SaSettings.Join. Every callback works from one cached, sorted list of Def records built
 * from the plugin's config entries, each identified by a "Section.Key" string. Keys narrows that
 * list to entries the ConfigFile actually holds, Label and Help look a Def up by that string, and
 * Control picks the widget. Join must run first, since Keys and EntryOf read the plugin it stores.
 * Labels and help pass through T on each call, so they follow the current language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace GK2FasterDoors
{
    /// <summary>
    /// What Faster Doors adds to the settings window: its own settings on a sheet
    /// and their help.
    /// </summary>
    internal static class SaLink
    {
        private const string Folder = "GK2FasterDoors";
        /// <summary>
        /// Set by Join; Keys and EntryOf dereference it without a null check.
        /// </summary>
        private static BaseUnityPlugin _plugin;
        /// <summary>
        /// Filled once by Defs and never reset, so Build runs at most once per process.
        /// </summary>
        private static List<Def> _defs;
        /// <summary>
        /// Cached on the first Keys call, so a config entry bound after that call is never listed.
        /// </summary>
        private static string[] _keys;

        private static string Lang() { return SaLang.Code(); }
        /// <summary>An English label, in the game's framework.</summary>
        private static string T(string en) { return FwText.At(en, Lang()); }

        internal static void Join(BaseUnityPlugin plugin, Action openOwn)
        {
            _plugin = plugin;

            var mod = new SaMod
            {
                Guid = "gk2.fasterdoors", Version = "0.3.3", Order = 60,
                Nexus = "https://www.nexusmods.com/graveyardkeeper2/mods/173",
                FaqPage = "faster-doors",
                Name = () => "Faster Doors",
                Description = Describe,
                Config = plugin.Config, Dir = SaHelp.ModDir(Folder),
                Keys = Keys, Label = Label, Help = Help, Long = LongHelp,
                Block = Block, Option = Option, Control = Control,
                Icon = () => SaIcons.Get("fd"),
                Master = null,
                OpenOwn = openOwn
            };
            SaSettings.Join(plugin, mod);
        }

        private static string Describe()
        {
            return T("Faster doors: no black screen inside an area, quicker fades "
                + "elsewhere, the memory clean-up where the screen is black anyway, "
                + "and an instant pause menu.");
        }

        // -------------------- definitions --------------------

        private sealed class Def
        {
            public readonly string Sec, Key;
            public readonly Func<string> Label, Help;
            public readonly int Order;
            public readonly float Step;       // > 0: slider step
            public Def(string sec, string key, Func<string> label, Func<string> help, int order, float step)
            {
                Sec = sec; Key = key; Label = label; Help = help; Order = order; Step = step;
            }
            /// <summary>
            /// The identity every callback receives: section and key joined by a dot, e.g. section
            /// "A" and key "B" give "A.B".
            /// </summary>
            public string SK { get { return Sec + "." + Key; } }
        }

        private static List<Def> Defs()
        {
            if (_defs != null) return _defs;
            var list = new List<Def>();
            // A failure is only logged; the list is still sorted and cached below, possibly empty,
            // so Build is not retried.
            try { list.AddRange(Build()); }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Settings window: the settings list failed: " + e.Message);
            }
            // Sorted by section name with ordinal comparison, then by Order inside a section; the
            // order of Build's yields does not decide what is shown.
            _defs = list.OrderBy(d => d.Sec, StringComparer.Ordinal).ThenBy(d => d.Order).ToList();
            return _defs;
        }

        private static string[] Keys()
        {
            if (_keys != null) return _keys;
            var have = new HashSet<string>(
                _plugin.Config.Keys.Select(k => k.Section + "." + k.Key));
            // Only Defs whose entry exists in the ConfigFile are offered, and they keep the sorted
            // order from Defs.
            _keys = Defs().Where(d => have.Contains(d.SK)).Select(d => d.SK).ToArray();
            return _keys;
        }

        private static Def Find(string sk) { return Defs().FirstOrDefault(d => d.SK == sk); }

        private static string Label(string sk)
        {
            var d = Find(sk);
            // An unknown key is shown as its raw "Section.Key" text.
            return d == null ? sk : d.Label();
        }

        private static string Help(string sk)
        {
            var d = Find(sk);
            return d == null ? "" : d.Help();
        }

        private static string LongHelp(string sk)
        {
            // The long help is read from the mod's folder for the current language and this key.
            return SaHelp.Long(SaHelp.ModDir(Folder), Lang(), sk);
        }

        private static string Block(string section) { return SectionNames.Title(section, Lang()); }

        private static ConfigEntryBase EntryOf(string sk)
        {
            try
            {
                // The split is at the last dot, so a section may contain dots but a key may not;
                // with no dot, i is -1, Substring throws, and the catch returns null.
                var i = sk.LastIndexOf('.');
                return _plugin.Config[new ConfigDefinition(sk.Substring(0, i), sk.Substring(i + 1))];
            }
            catch { return null; }
        }

        private static string Option(string sk, string value)
        {
            // For a Language setting, an empty stored value means "follow the game" and gets the
            // shared label; any other code is shown as stored.
            if (sk.EndsWith(".Language", StringComparison.Ordinal))
                return value.Length == 0 ? SaText.T("FollowGame") : value;
            // OptionKey returns the value unchanged, so other options show the stored text passed
            // through T.
            return T(OptionKey(sk, value));
        }

        private static Dictionary<string, object> Control(string sk)
        {
            var d = Find(sk);
            var e = EntryOf(sk);
            if (d == null || e == null) return null;

            // A text setting that is held to a fixed list of choices.
            if (e.SettingType == typeof(string))
            {
                // Every string setting in the Gamepad section gets the pad list; a Language key in
                // any section gets the language list.
                bool pad = d.Sec == "Gamepad";
                if (pad || d.Key == "Language")
                {
                    var list = new List<string>(pad ? PadChoices : LanguageChoices);
                    var cur = Convert.ToString(e.BoxedValue) ?? "";
                    // A stored value missing from the list, such as one edited by hand, is put
                    // first so it stays shown and selectable instead of being replaced.
                    if (!list.Contains(cur)) list.Insert(0, cur);
                    return new Dictionary<string, object>
                    {
                        { "kind", "choice" }, { "options", list.ToArray() }
                    };
                }
            }

            // Settings outside those cases get only a slider step when their Def has one; null
            // leaves the widget to the window's default.
            if (d.Step > 0f)
                return new Dictionary<string, object> { { "step", d.Step } };
            return null;
        }

        /// <summary>The stored value as it is shown (unchanged).</summary>
        private static string OptionKey(string sk, string value) { return value; }

        // -------------------- gathering the settings --------------------

        private static ConfigurationManagerAttributes Attrs(ConfigEntryBase e)
        {
            // Tags may be null even when a description exists.
            if (e.Description == null || e.Description.Tags == null) return null;
            foreach (var tag in e.Description.Tags)
            {
                var a = tag as ConfigurationManagerAttributes;
                // The first ConfigurationManagerAttributes tag found is used; any later ones are
                // ignored.
                if (a != null) return a;
            }
            return null;
        }

        private static Def Of(ConfigEntryBase e, float step = 0f)
        {
            var a = Attrs(e);
            var name = a != null && a.DispName != null ? a.DispName : e.Definition.Key;
            var help = e.Description == null ? "" : e.Description.Description;
            // A larger attribute Order sorts earlier: Order 10 gives 990 and Order 5 gives 995; an
            // entry without Order gets 0 and sorts before both.
            int order = a != null && a.Order.HasValue ? 1000 - a.Order.Value : 0;
            return new Def(e.Definition.Section, e.Definition.Key,
                () => T(name), () => T(help), order, step);
        }

        /// <summary>What this mod offers.</summary>
        private static IEnumerable<Def> Build()
        {
            yield return Of(Plugin.QuickEnabled);
            yield return Of(Plugin.HardCut);
            yield return Of(Plugin.FadeSeconds, step: 0.01f);
            yield return Of(Plugin.BlackPauseSeconds, step: 0.01f);
            yield return Of(Plugin.SkipCleanup);
            yield return Of(Plugin.WhileSleeping);
            yield return Of(Plugin.WhenRamLow);
            yield return Of(Plugin.EveryDoors, step: 1f);
            yield return Of(Plugin.GrowthMb, step: 50f);
            yield return Of(Plugin.InstantPause);
            yield return Of(Plugin.WalkIn);
            yield return Of(Plugin.ToggleKey);
            yield return Of(Plugin.Verbose);
        }

        // -------------------- the choices each list offers --------------------

        /// <summary>The choices offered for a gamepad setting.</summary>
        private static readonly string[] PadChoices = {
            "None",
            // The camera moves.
            "RightStick", "LeftStick", "RightBumper", "RightTrigger", "LeftTrigger",
            "RightTrigger+RightStick", "RightTrigger+LeftStick",
            "LeftTrigger+RightStick", "LeftTrigger+LeftStick", "LeftTrigger+RightBumper",
            "Fold",
            "Inventory",
            "ChangeWeapon",
            "Map",
            "QuestTree",
            "TechTree",
            "Inspirations",
            "Plant",
            "StartResurrection",
            "AlchemyBoost",
            "SaveImport",
            "AcceptVendorDeal",
            "MoveAllItemsFromPlayer",
            "MoveAllItemsToPlayer",
            "EndPrefight",
            "AttackFocus",
            "FoldAdditionalInfo",
            "PrevSubTab",
            "NextSubTab",
            "CharacterWindow",
            "Rotate"
        };

        /// <summary>Languages the option offers ("" follows the game's own).</summary>
        private static readonly string[] LanguageChoices = {
            "", "en", "ru", "de", "fr", "es", "pt-br", "pl", "tr", "ja", "zh-cn", "ko"
        };
    }
}
