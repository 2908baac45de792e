using System;
using BepInEx;
using BepInEx.Configuration;
using GK2;
using GK2.Framework;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace GK2FasterDoors
{
    // The configuration section names; SectionNames.Title shows them without their leading number,
    // in the language the player has set.
    internal static class Sec
    {
        public const string Transitions = "1 Transitions";
        public const string Cleanup = "2 Memory clean-up";
        public const string Pause = "3 Pause menu";
        public const string Doors = "4 Doors";
        /// <summary>
        /// This has no number, so its title is the same as the key.
        /// </summary>
        public const string Debug = "Debug";
    }
}
