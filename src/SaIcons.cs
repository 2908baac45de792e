using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace GK2FasterDoors {
/// <summary>
/// The mods' icons, embedded in the plug-in as icons/&lt;name&gt;.png.
/// </summary>
internal static class SaIcons {
    private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

    /// <summary>The icon as a sprite, made once; null when there is none.</summary>
    public static Sprite Get(string name) {
        Sprite sprite;
        if (Cache.TryGetValue(name, out sprite)) return sprite;
        try {
            using (var stream = typeof(SaIcons).Assembly.GetManifestResourceStream("icons/" + name + ".png")) {
                if (stream != null) {
                    var bytes = new MemoryStream();
                    stream.CopyTo(bytes);
                    var tex = new Texture2D(2, 2);
                    if (tex.LoadImage(bytes.ToArray()))
                        sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
        }
        catch (Exception e) { Plugin.Log.LogWarning("Settings window: icon " + name + ": " + e.Message); }
        Cache[name] = sprite;
        return sprite;
    }
}
}
