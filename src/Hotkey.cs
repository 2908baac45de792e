using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace GK2FasterDoors
{
    /// <summary>
    /// The framework's key checks.
    /// </summary>
    internal static class Hotkey
    {
        // <summary>
        // True once when the entry is pressed: the key just went down while its modifiers are held,
        // with no other binding pressing the same key under more modifiers.
        // </summary>
        internal static bool Down(ConfigEntry<KeyboardShortcut> entry, params ConfigEntry<KeyboardShortcut>[] rivals)
        {
            // Any exception while reading the entry or the input state counts as not pressed, so a
            // broken binding can never fire.
            try
            {
                if (entry == null) return false;
                // While the settings window is capturing a new key, no hotkey fires, so the key
                // being assigned does not trigger its old action.
                if (SaSettings.Capturing())
                {
                    return false;
                }
                KeyboardShortcut s = entry.Value;
                // Unbound shortcuts (MainKey None) never fire. GetKeyDown is true only on the
                // frame the key goes down, so holding it fires once.
                if (s.MainKey == KeyCode.None || !Input.GetKeyDown(s.MainKey) || !Held(s))
                {
                    return false;
                }
                // Number of modifiers this binding needs, compared below with rivals on the same
                // main key. For example with Ctrl+F and F, pressing Ctrl+F makes F see a rival
                // with more modifiers held and stay quiet, while Ctrl+F fires.
                int mine = s.Modifiers.Count();
                if (rivals != null)
                {
                    foreach (ConfigEntry<KeyboardShortcut> r in rivals)
                    {
                        // Null rivals and the entry itself are skipped, so the entry may appear in
                        // its own rival list.
                        if (r == null || r == entry) continue;
                        KeyboardShortcut o = r.Value;
                        // Only a rival that needs more modifiers, all held, takes the press away;
                        // rivals with the same number of modifiers do not, so two identical
                        // bindings can both fire.
                        if (o.MainKey == s.MainKey && o.Modifiers.Count() > mine && Held(o)) return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when every modifier of the shortcut is held; extra keys held beyond those are not
        /// checked. A shortcut with no modifiers always counts as held.
        /// </summary>
        private static bool Held(KeyboardShortcut s)
        {
            foreach (KeyCode m in s.Modifiers)
            {
                if (!Input.GetKey(m))
                {
                    return false;
                }
            }
            return true;
        }

        // True while a text field is being edited, so a shortcut doesn't also fire while typing.
        internal static bool TypingText()
        {
            try
            {
                // A non-zero keyboardControl means an IMGUI control holds keyboard focus, which
                // also covers IMGUI text fields.
                if (GUIUtility.keyboardControl != 0)
                {
                    return true;
                }
                EventSystem es = EventSystem.current;
                // A missing EventSystem is treated like nothing selected rather than as an error.
                GameObject sel = es != null ? es.currentSelectedGameObject : null;
                if (sel == null)
                {
                    return false;
                }
                // Both TextMeshPro and legacy Unity UI input fields are checked, and only one that
                // has focus counts; merely selected does not.
                TMP_InputField tmp = sel.GetComponent<TMP_InputField>();
                if (tmp != null && tmp.isFocused)
                {
                    return true;
                }
                InputField ui = sel.GetComponent<InputField>();
                return ui != null && ui.isFocused;
            }
            catch
            {
                // Any failure while checking counts as not typing, so hotkeys keep working.
                return false;
            }
        }
    }
}
