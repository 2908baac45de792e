using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
namespace GK2FasterDoors {
/// <summary>
/// The settings window: the mods list on the left, the chosen mod's sheet on the right. F10 opens
/// and closes it; a key setting that was clicked takes the next key pressed.
/// </summary>
internal static class SaSettings {
    private const float SheetX = 360f;
    private static readonly List<SaMod> Mods = new List<SaMod>();
    private static readonly KeyCode[] Modifiers = {
        KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl,
        KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand
    };
    private static RectTransform _window;
    private static SaMod _shown;
    private static string _long;
    private static ConfigEntryBase _capture;

    /// <summary>
    /// Adds the mod to the window, one per Guid, in Order. The first mod also brings the window's
    /// per-frame behaviour.
    /// </summary>
    public static void Join(BaseUnityPlugin plugin, SaMod mod) {
        try {
            if (Mods.Any(m => m.Guid == mod.Guid)) return;
            // After the mods of the same or a lower Order, so equal orders keep the order they joined in.
            Mods.Insert(Mods.FindLastIndex(m => m.Order <= mod.Order) + 1, mod);
            if (Mods.Count > 1) return;
            plugin.gameObject.AddComponent<Frame>();
            SaToast.Prepare();
        }
        catch (Exception e) { Plugin.Log.LogWarning("Settings window: " + e.Message); }
    }

    /// <summary>True while a key setting waits for its new key.</summary>
    public static bool Capturing() {
        return _capture != null;
    }

    private sealed class Frame : MonoBehaviour {
        private void Update() {
            try {
                SaToast.Tick();
                if (_capture != null) TakeKey();
                else if (Input.GetKeyDown(KeyCode.F10) && !Hotkey.TypingText()) Toggle();
            }
            catch (Exception e) { Plugin.Log.LogWarning("Settings window: " + e.Message); }
        }
    }

    private static void Toggle() {
        if (_window != null) {
            UnityEngine.Object.Destroy(_window.gameObject);
            _window = null;
            return;
        }
        if (Mods.Count == 0 || !SaOverlay.Ensure()) return;
        SaOverlay.SetActive(true);
        if (_shown == null) _shown = Mods[0];
        Render();
    }

    // Escape cancels, Backspace or Delete clears, any other key but a modifier (or the mouse) is
    // bound with the modifiers held.
    private static void TakeKey() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            _capture = null;
            Render();
            return;
        }
        if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete)) {
            Set(_capture, KeyboardShortcut.Empty);
            return;
        }
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) {
            var name = key.ToString();
            if (key == KeyCode.None || Modifiers.Contains(key) || name.StartsWith("Mouse") || name.StartsWith("Joystick") || !Input.GetKeyDown(key)) continue;
            Set(_capture, new KeyboardShortcut(key, Modifiers.Where(m => Input.GetKey(m)).ToArray()));
            return;
        }
    }

    private static void Set(ConfigEntryBase entry, object value) {
        _capture = null;
        entry.BoxedValue = value;
        Render();
    }

    /// <summary>Builds the window anew, so that it shows the values as they are now.</summary>
    private static void Render() {
        if (_window != null) UnityEngine.Object.Destroy(_window.gameObject);
        _window = SaUi.Rect("GK2FasterDoors.Settings", SaOverlay.WindowLayer);
        _window.anchorMin = _window.anchorMax = _window.pivot = new Vector2(0.5f, 0.5f);
        _window.sizeDelta = new Vector2(1240f, 1000f);
        SaUi.Img(_window, "craft_window-craft_plate", true, null);
        ModsList();
        Sheet(_shown);
    }

    private static void ModsList() {
        Label(20f, 20f, 300f, SaText.T("Mods"), 20f, SaUi.Gold, "main_font");
        var y = 56f;
        foreach (var mod in Mods) {
            var m = mod;
            var button = SaUi.Button(_window, m.Guid, m.Name(), 20f, y, 300f, 30f, () => { _shown = m; _long = null; Render(); });
            var icon = m.Icon != null ? m.Icon() : null;
            if (icon != null) SaUi.Img(SaUi.Place(SaUi.Rect("Icon", button.transform), 4f, 3f, 24f, 24f), null, false, null).sprite = icon;
            y += 34f;
        }
        // The others, each marked installed or not; a click opens its page.
        foreach (var info in SaOthers.Ours.Concat(SaOthers.Melletor)) {
            if (Mods.Any(m => m.Guid == info.Guid)) continue;
            var i = info;
            var state = SaText.T(SaOthers.IsInstalled(i.Guid) ? "Installed" : "NotInstalled");
            SaUi.Button(_window, i.Guid, i.Name + " - " + state, 20f, y, 300f, 26f, () => {
                Application.OpenURL(i.Url);
                SaToast.Show(SaText.T("Opening") + i.Name);
            });
            y += 29f;
        }
    }

    private static void Sheet(SaMod mod) {
        const float w = 860f;
        Label(SheetX, 20f, w - 180f, mod.Name() + "  " + mod.Version, 22f, SaUi.Gold, "main_font");
        SaUi.Button(_window, "Nexus", SaText.T("Nexus"), SheetX + w - 170f, 20f, 170f, 30f, () => Application.OpenURL(mod.Nexus));
        Label(SheetX, 56f, w, mod.Description(), 13f, Color.white, "small_font");
        var y = 100f;
        string section = null;
        foreach (var sk in mod.Keys()) {
            var sec = sk.Substring(0, sk.LastIndexOf('.'));
            if (sec != section) {
                section = sec;
                Label(SheetX, y, w, mod.Block(sec), 18f, SaUi.Gold, "main_font");
                y += 30f;
            }
            Row(mod, sk, y);
            y += 44f;
        }
        if (!string.IsNullOrEmpty(_long)) Label(SheetX, y + 8f, w, _long, 13f, Color.white, "small_font");
    }

    // Label and help, the value (a click changes it), "-" and "+" where the setting has a step, "?"
    // where it has a long help.
    private static void Row(SaMod mod, string sk, float y) {
        var entry = EntryOf(mod, sk);
        if (entry == null) return;
        Label(SheetX, y, 480f, mod.Label(sk), 16f, Color.white, "small_font");
        Label(SheetX, y + 20f, 480f, mod.Help(sk), 11f, new Color(0.8f, 0.8f, 0.8f), "small_font");
        var control = mod.Control(sk);
        var shown = entry == _capture ? SaText.T("PressKey") : mod.Option(sk, entry.GetSerializedValue());
        SaUi.Button(_window, sk, shown.Length == 0 ? SaText.T("NoKey") : shown, SheetX + 560f, y, 200f, 28f, () => Click(entry, control));
        object step;
        if (control != null && control.TryGetValue("step", out step)) {
            var by = Convert.ToDouble(step, CultureInfo.InvariantCulture);
            SaUi.Button(_window, sk + " -", "-", SheetX + 520f, y, 36f, 28f, () => Step(entry, -by));
            SaUi.Button(_window, sk + " +", "+", SheetX + 764f, y, 36f, 28f, () => Step(entry, by));
        }
        var more = mod.Long(sk);
        if (!string.IsNullOrEmpty(more)) SaUi.Button(_window, sk + " ?", "?", SheetX + 810f, y, 36f, 28f, () => { _long = more; Render(); });
    }

    private static void Click(ConfigEntryBase entry, Dictionary<string, object> control) {
        object kind, options;
        if (entry.SettingType == typeof(bool)) entry.BoxedValue = !(bool)entry.BoxedValue;
        else if (entry.SettingType == typeof(KeyboardShortcut)) _capture = entry;
        else if (control != null && control.TryGetValue("kind", out kind) && Equals(kind, "choice")
                 && control.TryGetValue("options", out options) && options is string[] list && list.Length > 0)
            entry.SetSerializedValue(list[(Array.IndexOf(list, entry.GetSerializedValue()) + 1) % list.Length]);
        Render();
    }

    // Moves the value by the step, rounded to it so that 0.15 + 0.01 is 0.16; the entry keeps its
    // own range.
    private static void Step(ConfigEntryBase entry, double by) {
        var value = Convert.ToDouble(entry.BoxedValue, CultureInfo.InvariantCulture) + by;
        value = Math.Round(Math.Round(value / Math.Abs(by)) * Math.Abs(by), 6);
        entry.BoxedValue = Convert.ChangeType(value, entry.SettingType, CultureInfo.InvariantCulture);
        Render();
    }

    private static ConfigEntryBase EntryOf(SaMod mod, string sk) {
        var i = sk.LastIndexOf('.');
        var definition = new ConfigDefinition(sk.Substring(0, i), sk.Substring(i + 1));
        return mod.Config.Keys.Contains(definition) ? mod.Config[definition] : null;
    }

    private static void Label(float x, float y, float w, string text, float size, Color color, string font) {
        SaUi.Text(SaUi.Place(SaUi.Rect("Text", _window), x, y, w, size + 10f), text, font, color, TextAlignmentOptions.TopLeft, size);
    }
}
}
