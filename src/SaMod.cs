using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
namespace GK2FasterDoors {
/// <summary>
/// What a mod shows on its settings page: its name, a summary, its settings
/// (a ConfigFile), its folder and help pages, and its icon.
/// </summary>
internal sealed class SaMod {
    public string Guid, Version, Nexus, FaqPage, Dir;
    public int Order;
    public Func<string> Name, Description;
    public ConfigFile Config;
    public Func<Sprite> Icon;
    /// <summary>
    /// Returns "Section.Key" strings. Label, Help, Long, Option and Control are all called with one
    /// of these.
    /// </summary>
    public Func<string[]> Keys;
    public Func<string, string> Label, Help, Long;
    public Func<string, string> Block;            // section title
    /// <summary>
    /// Gets the setting's key and its stored value, and returns the text shown for that value.
    /// </summary>
    public Func<string, string, string> Option;   // (key, stored value) -> shown text
    /// <summary>Shapes a setting's widget. Keys: "step" (slider step),
    /// "kind" (choice), "options" (the exact list of stored values). Null = none.</summary>
    public Func<string, Dictionary<string, object>> Control;
    public string Master;
    public Action<string> Applied;
    public Action OpenOwn;
}
}
