/*
 * Finds the GK2 Mod Framework among the loaded assemblies and, if present, registers this mod with
 * it once. The registration mirrors the plugin's BepInEx entries into framework settings.
 * TryRegister scans the assemblies and calls Register only on a match. Register skips the work if
 * the mod id is already listed, otherwise calls SectionNames.Install and hands a new Entry
 * together with the plugin's ConfigFile to the framework. Entry.OnRegister then copies the display
 * name, description, order and range from each entry's BepInEx description.
 */
using System;
using System.Collections.Generic;
using GK2.Framework;

namespace GK2FasterDoors;

// The mod works with the GK2 Mod Framework but does not depend on it: if it is loaded, this mod's settings are registered
// there. If it is not loaded, nothing of this file runs.
//
// Touching any framework type forces the framework's assembly to load, so Register() is kept in its own non-inlined method
// and TryRegister checks that the assembly is present before calling it.
internal static class Framework
{
    /// <summary>
    /// Used as the framework's id in Entry's dependency list.
    /// </summary>
    public const string FrameworkGuid = "ru.sampleauthor.gk2.framework";

    public static void TryRegister(BepInEx.BaseUnityPlugin plugin)
    {
        // Any exception, including one thrown inside Register, is logged at info level and
        // swallowed, so plugin startup carries on.
        try
        {
            // Only assemblies already loaded into the domain at the time of this call are checked,
            // by exact, case-sensitive simple name.
            bool present = false;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if (a.GetName().Name == "GK2.Framework") { present = true; break; }
            if (!present) return;
            Register(plugin);
        }
        catch (Exception e) { Plugin.Log.LogInfo($"Mod Framework not used: {e.Message}"); }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Register(BepInEx.BaseUnityPlugin plugin)
    {
        // Already registered (e.g. a duplicate install): leave the first one standing.
        foreach (var m in FrameworkApi.Mods)
            if (m != null && m.Metadata != null && string.Equals(m.Metadata.Id, "gk2.fasterdoors", StringComparison.OrdinalIgnoreCase))
                return;

        // Runs only when the framework is present and no mod with this id is registered yet.
        GK2FasterDoors.SectionNames.Install();

        // OnRegister reads Plugin's static entries, so they must be bound before TryRegister is
        // called.
        FrameworkApi.RegisterMod(new Entry(), plugin.Config);
        Plugin.Log.LogInfo("Registered in GK2 Mod Framework");
    }

    private sealed class Entry : Gk2ModBase
    {
        /// <summary>
        /// The id here must match the literal in Register's duplicate check, or a second install
        /// would register again.
        /// </summary>
        private readonly Gk2ModMetadata _meta = new Gk2ModMetadata(
            "gk2.fasterdoors",
            "GK2 Faster Doors",
            "SydaVik",
            "0.3.2",
            FwText.L("Faster doors: no black screen inside an area, quicker fades elsewhere, the memory clean-up where the screen is black anyway, and an instant pause menu."),
            false,
            false);

        private readonly IReadOnlyList<Gk2ModDependency> _deps = new[]
        {
            new Gk2ModDependency(FrameworkGuid, "0.1.0", "0.2.0", false),
        };

        public override Gk2ModMetadata Metadata { get { return _meta; } }
        public override IReadOnlyList<Gk2ModDependency> Dependencies { get { return _deps; } }

        public override void OnRegister(Gk2ModContext context)
        {
            // Each setting keeps its BepInEx section and key, so the framework control and the
            // ConfigFile address the same entry. Only the default value is passed, not the current
            // one.
            Gk2Settings s = context.Settings;

            Toggle (s, Plugin.QuickEnabled);
            Toggle (s, Plugin.HardCut);
            Float (s, Plugin.FadeSeconds,       0.01f);
            Float (s, Plugin.BlackPauseSeconds, 0.01f);
            Toggle (s, Plugin.SkipCleanup);
            Toggle (s, Plugin.WhileSleeping);
            Toggle (s, Plugin.WhenRamLow);
            Int (s, Plugin.EveryDoors, 1);
            Int (s, Plugin.GrowthMb,   50);
            Toggle (s, Plugin.InstantPause);
            Toggle (s, Plugin.WalkIn);
            Key (s, Plugin.ToggleKey);
            Toggle (s, Plugin.Verbose);
        }

        /// <summary>
        /// Uses the manager's DispName when set and otherwise falls back to the raw key. Both go
        /// through FwText.L.
        /// </summary>
        private static string Name(BepInEx.Configuration.ConfigEntryBase e)
        {
            var a = Attrs(e);
            return FwText.L(a != null && a.DispName != null ? a.DispName : e.Definition.Key);
        }
        private static string Desc(BepInEx.Configuration.ConfigEntryBase e)
        {
            return FwText.L(e.Description != null ? e.Description.Description : "");
        }

        // Order comes from the manager's own attribute, turned back from its "higher = higher up" form.
        private static int Order(BepInEx.Configuration.ConfigEntryBase e)
        {
            var a = Attrs(e);
            // An attribute stored as 997 gives 1000 - 997 = 3. A missing attribute or a null Order
            // gives 0.
            return a == null || a.Order == null ? 0 : 1000 - a.Order.Value;
        }

        private static ConfigurationManagerAttributes Attrs(BepInEx.Configuration.ConfigEntryBase e)
        {
            // Returns the first ConfigurationManagerAttributes tag, or null when there is no
            // description or tag list.
            if (e.Description == null || e.Description.Tags == null) return null;
            foreach (var tag in e.Description.Tags)
            {
                var c = tag as ConfigurationManagerAttributes;
                if (c != null) return c;
            }
            return null;
        }

        private static void Toggle(Gk2Settings s, BepInEx.Configuration.ConfigEntry<bool> e)
        {
            s.AddToggle(e.Definition.Section, e.Definition.Key, (bool)e.DefaultValue, Name(e), Desc(e), Order(e));
        }
        private static void Float(Gk2Settings s, BepInEx.Configuration.ConfigEntry<float> e, float step)
        {
            // Without an AcceptableValueRange<float>, the slider falls back to the range 0 to 1.
            var r = e.Description.AcceptableValues as BepInEx.Configuration.AcceptableValueRange<float>;
            s.AddFloatSlider(e.Definition.Section, e.Definition.Key, (float)e.DefaultValue,
                r != null ? r.MinValue : 0f, r != null ? r.MaxValue : 1f, Name(e), Desc(e), step, Order(e));
        }
        private static void Int(Gk2Settings s, BepInEx.Configuration.ConfigEntry<int> e, int step)
        {
            // Without an AcceptableValueRange<int>, the slider falls back to the range 0 to 100.
            var r = e.Description.AcceptableValues as BepInEx.Configuration.AcceptableValueRange<int>;
            s.AddIntSlider(e.Definition.Section, e.Definition.Key, (int)e.DefaultValue,
                r != null ? r.MinValue : 0, r != null ? r.MaxValue : 100, Name(e), Desc(e), step, Order(e));
        }
        private static void Key(Gk2Settings s, BepInEx.Configuration.ConfigEntry<BepInEx.Configuration.KeyboardShortcut> e)
        {
            s.AddKeybind(e.Definition.Section, e.Definition.Key, (BepInEx.Configuration.KeyboardShortcut)e.DefaultValue, Name(e), Desc(e), Order(e));
        }
    }
}
