using System;
using UnityEngine;
using UnityEngine.UI;
namespace GK2FasterDoors {
/// <summary>
/// The settings window's own screen-space canvas, over the game: a layer for the window and one
/// for toasts above it.
/// </summary>
internal static class SaOverlay {
    private static GameObject _root;
    public static RectTransform WindowLayer { get; private set; }
    public static RectTransform ToastLayer { get; private set; }

    /// <summary>
    /// Builds the canvas once; a canvas destroyed with its scene is built anew, and the toast that
    /// was on it is forgotten first. False, with a warning, when it can't be built.
    /// </summary>
    public static bool Ensure() {
        if (_root != null) return true;
        try {
            SaToast.Destroy();
            _root = new GameObject("GK2FasterDoors.Overlay");
            UnityEngine.Object.DontDestroyOnLoad(_root);
            var canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Above the game's own windows.
            canvas.sortingOrder = 500;
            var scaler = _root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            _root.AddComponent<GraphicRaycaster>();
            WindowLayer = SaUi.Stretch(SaUi.Rect("Window", _root.transform), 0f, 0f, 0f, 0f);
            ToastLayer = SaUi.Stretch(SaUi.Rect("Toasts", _root.transform), 0f, 0f, 0f, 0f);
            return true;
        }
        catch (Exception e) {
            Plugin.Log.LogWarning("Settings window: overlay: " + e.Message);
            _root = null;
            return false;
        }
    }

    public static void SetActive(bool on) {
        if (_root != null) _root.SetActive(on);
    }
}
}
