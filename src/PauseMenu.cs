using System;
using System.Collections;
using System.Threading;
using HarmonyLib;
using UnityEngine;

namespace GK2FasterDoors;

// Replaces the game's BugReportScreenshot.Capture, which the pause menu waits on. The replacement
// grabs the current frame at the end of the frame and encodes the PNG on a worker thread. The
// original runs whenever the game's screenshot code doesn't look as expected.
internal static class PauseMenu
{
    private static System.Reflection.FieldInfo _bytes;
    private static System.Reflection.PropertyInfo _capturedAt;
    private static System.Reflection.MethodInfo _run;
    private static bool _capturing;
    private static Action _alsoDone;

    public static void Patch(Harmony h)
    {
        try
        {
            var shot = AccessTools.TypeByName("BugReportScreenshot");
            var cap = shot != null ? AccessTools.Method(shot, "Capture", new[] { typeof(Action) }) : null;
            _bytes = shot != null ? AccessTools.Field(shot, "bytes") : null;
            _capturedAt = shot != null ? AccessTools.Property(shot, "CapturedAtUtc") : null;
            var reporter = AccessTools.TypeByName("BugReporter");
            _run = reporter != null ? AccessTools.Method(reporter, "Run", new[] { typeof(IEnumerator) }) : null;
            // CapturedAtUtc is optional; without the other three the replacement cannot work at
            // all.
            if (cap == null || _bytes == null || _run == null)
            {
                Plugin.Log.LogInfo("Pause menu: the game's screenshot code has changed, the pause menu keeps its own timing");
                return;
            }
            h.Patch(cap, prefix: new HarmonyMethod(typeof(PauseMenu), nameof(CapturePre)));
        }
        catch (Exception ex) { Plugin.Log.LogWarning($"Pause menu: {ex.Message}"); }
    }

    // Runs the quicker capture when it is enabled and the bug reporter exists; a call while a
    // capture is in progress shares that capture. On any error the original runs.
    private static bool CapturePre(Action onDone, bool __runOriginal)
    {
        // Another prefix has already skipped the original; this one steps aside as well.
        if (!__runOriginal) return false;
        if (!Plugin.InstantPause.Value || !Plugin.IsOn) return true;
        // A second call while one is pending returns false; its callback runs with the first one's.
        if (_capturing) { _alsoDone += onDone; return false; }
        try
        {
            var inst = AccessTools.Property(AccessTools.TypeByName("BugReporter"), "Instance");
            // Without a live BugReporter there is nothing to run the coroutine on, so the game's
            // capture runs.
            if (inst == null || inst.GetValue(null, null) == null) return true;
            _capturing = true;
            _run.Invoke(null, new object[] { Capture(onDone) });
            return false;
        }
        catch (Exception ex)
        {
            _capturing = false;
            Plugin.Log.LogWarning($"Pause menu: {ex.Message}; the game's own screenshot is used");
            return true;
        }
    }

    // Grabs the rendered frame at the end of this frame, calls back at once and leaves the
    // encoding to a worker thread.
    private static IEnumerator Capture(Action onDone)
    {
        // Reading the screen before the end of the frame would capture an incomplete image.
        yield return new WaitForEndOfFrame();
        Color32[] pixels = null;
        int w = 0, h = 0;
        Texture2D tex = null;
        try
        {
            tex = ScreenCapture.CaptureScreenshotAsTexture();
            if (tex != null) { w = tex.width; h = tex.height; pixels = tex.GetPixels32(); }
        }
        catch (Exception ex) { Plugin.Log.LogWarning($"Pause menu: screenshot failed: {ex.Message}"); }
        finally { if (tex != null) UnityEngine.Object.Destroy(tex); _capturing = false; }

        // The callbacks run before encoding starts, so the pause menu does not wait on the PNG.
        onDone += _alsoDone; _alsoDone = null;
        try { if (onDone != null) onDone.Invoke(); }
        catch (Exception ex) { Plugin.Log.LogWarning($"Pause menu: {ex.Message}"); }

        // The pixels are copied out before the texture is destroyed, so the worker thread never
        // touches a Unity object.
        if (pixels != null) ThreadPool.QueueUserWorkItem(_ => Encode(pixels, w, h));
    }

    // Packs the pixels as RGB, encodes them to PNG and stores the result as the bug report's
    // screenshot, along with the time of capture where the game allows it.
    private static void Encode(Color32[] px, int w, int h)
    {
        try
        {
            var rgb = new byte[w * h * 3];
            // The array is filled as R, G, B per pixel to match R8G8B8_UNorm; a 1920x1080 frame
            // gives 1920*1080*3 = 6,220,800 bytes.
            for (int i = 0, j = 0; i < px.Length; i++, j += 3) { rgb[j] = px[i].r; rgb[j + 1] = px[i].g; rgb[j + 2] = px[i].b; }
            var png = ImageConversion.EncodeArrayToPNG(rgb, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8_UNorm, (uint)w, (uint)h);
            _bytes.SetValue(null, png);
            // The time is only written when the game's property has a setter.
            if (_capturedAt != null && _capturedAt.CanWrite) _capturedAt.SetValue(null, DateTime.UtcNow, null);
        }
        catch (Exception ex) { Plugin.Log.LogWarning($"Pause menu: the bug report's screenshot wasn't encoded: {ex.Message}"); }
    }
}
