/*
 * Shows one line of text on a plate at the bottom centre of the overlay, building the plate on
 * first need and reusing it for every later message. Show swaps the text and sets the hide time
 * seven seconds past the current unscaled time; Tick, called repeatedly, hides the plate once that
 * time passes. Destroy only drops the references, so the next Show or Prepare builds a fresh
 * plate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
namespace GK2FasterDoors {
/// <summary>
/// Toast bottom-centre of the game window; it hides itself after a few seconds.
/// </summary>
internal static class SaToast {
    private const float Seconds = 7f;
    private static RectTransform _root;
    private static TMPro.TextMeshProUGUI _text;
    /// <summary>
    /// Measured in unscaled time, so pausing or slowing the game does not hold the toast on screen.
    /// </summary>
    private static float _until;

    public static void Show(string text) {
        try {
            if (string.IsNullOrEmpty(text)) return;
            if (!SaOverlay.Ensure()) return;
            SaOverlay.SetActive(true);
            if (_root == null) Make();
            _text.text = text;
            _root.gameObject.SetActive(true);
            // Each new message restarts the full countdown.
            _until = Time.unscaledTime + Seconds;
        }
        catch (Exception e) { Plugin.Log.LogWarning("Settings window: toast: " + e.Message); }
    }

    public static void Prepare() {
        try {
            if (_root != null) return;
            if (!SaOverlay.Ensure()) return;
            Make();
            // Prepare builds the plate ahead of time but leaves it hidden until Show.
            _root.gameObject.SetActive(false);
        }
        catch (Exception e) { Plugin.Log.LogWarning("Settings window: toast: " + e.Message); }
    }

    private static void Make() {
        _root = SaUi.Rect("Toast", SaOverlay.ToastLayer);
        _root.anchorMin = new Vector2(0.5f, 0f);
        _root.anchorMax = new Vector2(0.5f, 0f);
        _root.pivot = new Vector2(0.5f, 0f);
        _root.anchoredPosition = new Vector2(0f, 26f);
        // A plate 760 by 30 units, lifted 26 units above the bottom edge.
        _root.sizeDelta = new Vector2(760f, 30f);

        SaUi.Img(_root, "craft_window-craft_plate", false, null);
        _text = SaUi.Text(SaUi.Stretch(SaUi.Rect("T", _root), 10f, 0f, 10f, 0f),
            "", "small_font", SaUi.Gold, TMPro.TextAlignmentOptions.Center, 14f);
    }

    public static void Tick() {
        if (_root != null && _root.gameObject.activeSelf && Time.unscaledTime > _until)
            _root.gameObject.SetActive(false);
    }

    /// <summary>
    /// The GameObjects themselves are not destroyed here.
    /// </summary>
    public static void Destroy() { _root = null; _text = null; }
}
}
