// Stand-in for Unity's UI (UnityEngine canvas, UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems) and TextMeshPro (TMPro): components that hold what a window sets
// on them. Nothing is drawn; a host reads the texts and invokes a button's onClick.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        /// <summary>
        /// Only ScreenSpaceOverlay exists here, while Unity's RenderMode also has ScreenSpaceCamera
        /// and WorldSpace.
        /// </summary>
        ScreenSpaceOverlay
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var call in _listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; set; }
    }
}

namespace UnityEngine.UI
{
    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize
        }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
    }

    public sealed class GraphicRaycaster : Behaviour
    {
    }

    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public sealed class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class Selectable : Behaviour
    {
    }

    public sealed class Button : Selectable
    {
        public sealed class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public sealed class InputField : Selectable
    {
        /// <summary>
        /// isFocused can be set here, while Unity's InputField and TMP_InputField only expose a
        /// getter that reports real focus.
        /// </summary>
        public bool isFocused { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions
    {
        TopLeft,
        Center
    }

    public sealed class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; }
        public TextAlignmentOptions alignment { get; set; }
    }

    public sealed class TextMeshProUGUI : TMP_Text
    {
    }

    public sealed class TMP_InputField : Selectable
    {
        public bool isFocused { get; set; }
    }
}
