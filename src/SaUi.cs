using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace GK2FasterDoors {
/// <summary>
/// Building blocks of the settings window, drawn with the game's own sprites and fonts.
/// </summary>
internal static class SaUi {
    public static readonly Color Gold = new Color(0.96f, 0.8f, 0.45f);
    private static readonly Dictionary<string, UnityEngine.Object> Found = new Dictionary<string, UnityEngine.Object>();

    public static RectTransform Rect(string name, Transform parent) {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        return rt;
    }

    /// <summary>Fills the parent, less the given margins.</summary>
    public static RectTransform Stretch(RectTransform rt, float left, float top, float right, float bottom) {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(left, bottom);
        rt.offsetMax = new Vector2(-right, -top);
        return rt;
    }

    /// <summary>At x, y from the parent's top-left corner, w by h.</summary>
    public static RectTransform Place(RectTransform rt, float x, float y, float w, float h) {
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = new Vector2(x, -y);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    /// <summary>An image of the game's sprite of that name; without the sprite, a plain tinted panel.</summary>
    public static Image Img(RectTransform rt, string sprite, bool sliced, Color? tint) {
        var img = rt.gameObject.AddComponent<Image>();
        img.sprite = Find<Sprite>(sprite);
        img.type = sliced ? Image.Type.Sliced : Image.Type.Simple;
        if (tint.HasValue) img.color = tint.Value;
        return img;
    }

    public static TextMeshProUGUI Text(RectTransform rt, string text, string font, Color color, TextAlignmentOptions align, float size) {
        var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
        var f = Find<TMP_FontAsset>(font);
        if (f != null) t.font = f;
        t.text = text;
        t.color = color;
        t.alignment = align;
        t.fontSize = size;
        return t;
    }

    /// <summary>A button named name, showing label; a click calls onClick.</summary>
    public static Button Button(RectTransform parent, string name, string label, float x, float y, float w, float h, Action onClick) {
        var rt = Place(Rect(name, parent), x, y, w, h);
        Img(rt, "craft_window-craft_plate", true, new Color(0.75f, 0.7f, 0.6f));
        var button = rt.gameObject.AddComponent<Button>();
        button.onClick.AddListener(() => onClick());
        Text(Stretch(Rect("Label", rt), 4f, 0f, 4f, 0f), label, "small_font", Gold, TextAlignmentOptions.Center, 14f);
        return button;
    }

    // The game's assets are found by name and kept; one not found (yet) is looked for again.
    private static T Find<T>(string name) where T : UnityEngine.Object {
        if (string.IsNullOrEmpty(name)) return null;
        var key = typeof(T).Name + "/" + name;
        UnityEngine.Object o;
        if (!Found.TryGetValue(key, out o) || o == null) {
            o = Array.Find(Resources.FindObjectsOfTypeAll<T>(), a => a.name == name);
            Found[key] = o;
        }
        return o as T;
    }
}
}
