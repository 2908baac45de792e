/*
 * Holds two fixed lists of mods for the settings window's mods list, plus a check of whether a mod
 * with a given guid is loaded. Each Info turns a numeric mod-page id into a full page address when
 * it is built. IsInstalled looks the guid up in the BepInEx Chainloader's table of loaded plugins
 * and answers false when that lookup throws.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace GK2FasterDoors
{
    /// <summary>
    /// The settings window's mods list: the package's own mods and a few picked ones.
    /// </summary>
    internal static class SaOthers
    {
        internal static bool IsInstalled(string guid)
        {
            // Any exception here becomes false, so callers treat the mod as absent rather than
            // failing.
            try { return BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(guid); }
            catch { return false; }
        }

        /// <summary>The package's own mods: guid, name, description key, Nexus mod id.</summary>
        internal static readonly Info[] Ours = {
            new Info("gk2.codex", "Codex", "codex", 49),
            new Info("gk2.shoppinglist", "Shopping List", "shoppinglist", 45),
            new Info("gk2.movebuilding", "Move Buildings", "movebuilding", 57),
            new Info("gk2.thoughtfulweek", "Thoughtful Week", "thoughtfulweek", 112),
            new Info("gk2.fasterdoors", "Faster Doors", "fasterdoors", 173),
            new Info("gk2.zombieplusplus", "Zombie++", "zombieplusplus", 225),
        };

        /// <summary>
        /// Other mods, under their own names: guid, name, description key, Nexus mod id.
        /// </summary>
        internal static readonly Info[] Melletor = {
            new Info("gk2.Almanac", "Almanac", "Almanac", 343),
            new Info("gk2.UnofficialPatch", "Unofficial Patch", "UnofficialPatch", 295),
            new Info("gk2.ZombieChores", "Zombie Chores", "ZombieChores", 371),
            new Info("gk2.StockLimits", "Stock Limits", "StockLimits", 186),
            new Info("gk2.BuildTools", "Build Tools", "BuildTools", 246),           
            new Info("gk2.StorageAccess", "Storage Access", "StorageAccess", 262),
            new Info("gk2.SmartBags", "Smart Bags", "SmartBags", 261),
            new Info("gk2.ZombieCare", "Zombie Care", "ZombieCare", 354),
            new Info("gk2.ClerkDesk", "Clerk Desk", "ClerkDesk", 276),
            new Info("gk2.ReporterDesk", "Reporter Desk", "ReporterDesk", 277),
            new Info("gk2.CarouselVeterans", "Carousel Veterans", "CarouselVeterans", 258),
            new Info("gk2.NoSleepNoTomorrow", "No Sleep, No Tomorrow", "NoSleepNoTomorrow", 159),
            new Info("gk2.SortedChests", "Sorted Chests", "SortedChests", 389),
            new Info("gk2.KeyboardComfort", "Keyboard Comfort", "KeyboardComfort", 396),
            new Info("gk2.BattleComfort", "Battle Comfort", "BattleComfort", 397),
        };

        /// <summary>
        /// Url is built once from the numeric id; id 173, for instance, gives the site's
        /// graveyardkeeper2 mods address ending in "/mods/173".
        /// </summary>
        internal sealed class Info
        {
            /// <summary>
            /// DescKey holds a key name, not the description text itself; Url is the only field
            /// derived rather than copied.
            /// </summary>
            public string Guid, Name, DescKey, Url;
            public Info(string guid, string name, string descKey, int nexus)
            {
                Guid = guid; Name = name; DescKey = descKey;
                Url = "https://www.nexusmods.com/graveyardkeeper2/mods/" + nexus;
            }
        }
    }
}
