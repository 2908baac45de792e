using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;

namespace GK2FasterDoors;

// Pulls forward what a player already saved under the old section names, so settings survive the rename of the sections.

internal static class CfgMigrate
{
    public static void Run(ConfigFile cfg)
    {
        // The old key "Enabled" sits in both Transitions and General, and each maps to a different
        // new key, so the section alone tells them apart.
        Carry(cfg, "Transitions", "Enabled",            "1 Transitions",          "FasterTransitions");
        Carry(cfg, "Transitions", "FadeSeconds",        "1 Transitions",          "FadeSeconds");
        Carry(cfg, "Transitions", "BlackPauseSeconds",  "1 Transitions",          "BlackPauseSeconds");
        Carry(cfg, "General",     "Enabled",            "2 Memory clean-up",      "SkipCleanup");
        Carry(cfg, "General",     "FullCleanupEveryDoors",   "2 Memory clean-up", "FullCleanupEveryDoors");
        Carry(cfg, "General",     "FullCleanupAfterGrowthMB","2 Memory clean-up", "FullCleanupAfterGrowthMB");
        Carry(cfg, "General",     "GcOnSkippedDoors",        "2 Memory clean-up", "GcOnSkippedDoors");
        Carry(cfg, "Hotkeys",     "Toggle",             "Debug",                  "Toggle");
    }

    // Copies an orphaned value into the section it should now live in, then forgets the orphan so it is not written out twice.
    // Never overwrites a value already present under the new name - a player who has tuned the new entry keeps it.
    private static void Carry(ConfigFile cfg, string oldSection, string oldKey, string newSection, string newKey)
    {
        try
        {
            var oldDef = new ConfigDefinition(oldSection, oldKey);
            var newDef = new ConfigDefinition(newSection, newKey);
            var orphans = Orphans(cfg);
            // A null table, from a missing property or an unexpected type, or an old key absent
            // from the file, makes this a no-op.
            if (orphans == null || !orphans.TryGetValue(oldDef, out string stored)) return;

            // An orphan already under the new name wins. The old value is only a fallback for it.
            if (!orphans.ContainsKey(newDef)) orphans[newDef] = stored;
            // The old entry is removed even when it was not copied, so the old section is not
            // saved back to the file.
            orphans.Remove(oldDef);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Settings: could not carry {oldSection}.{oldKey} over: {e.Message}");
        }
    }

    // The values the loaded file held that nothing took, keyed by where they were. Read by reflection because the property
    // is not reachable directly.
    private static Dictionary<ConfigDefinition, string> Orphans(ConfigFile cfg)
    {
        // NonPublic is included so the lookup still finds the property when it is not public. A
        // null result makes every caller do nothing.
        var prop = typeof(ConfigFile).GetProperty("OrphanedEntries",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (prop == null) return null;
        // "as" yields null rather than throwing if the property has a different type.
        return prop.GetValue(cfg, null) as Dictionary<ConfigDefinition, string>;
    }

    /// <summary>
    /// Discards an orphan without carrying it. A missing key is a no-op, and failures are only
    /// logged.
    /// </summary>
    private static void Drop(ConfigFile cfg, string section, string key)
    {
        try
        {
            var orphans = Orphans(cfg);
            if (orphans == null) return;
            orphans.Remove(new ConfigDefinition(section, key));
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Settings: could not drop {section}.{key}: {e.Message}");
        }
    }
}
