using System.Collections.Generic;
namespace GK2FasterDoors {
/// <summary>
/// The settings window's own short texts, by key.
/// </summary>
internal static class SaText {
    private static readonly Dictionary<string, string> En = new Dictionary<string, string> {
        { "FollowGame", "Follow the game" },
        { "Mods", "Mods" },
        { "Installed", "installed" },
        { "NotInstalled", "not installed" },
        { "Opening", "Opening in your browser: " },
        { "Nexus", "Nexus page" },
        { "PressKey", "Press a key (Esc: cancel, Backspace: none)" },
        { "NoKey", "none" },
    };

    /// <summary>The English text; an unknown key comes back as itself.</summary>
    public static string T(string key) {
        string text;
        return key != null && En.TryGetValue(key, out text) ? text : key;
    }
}
}
