// Stand-in for the game (Assembly-CSharp): the screen fades, the bug reporter with its
// screenshot, and the pause menu that waits on that screenshot. Not the game's code.
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Object = UnityEngine.Object;

public enum FadeFlag
{
    None
}

/// <summary>A fade takes its fadeTime, in unscaled time, then calls onComplete.</summary>
public class UIBasicFade : MonoBehaviour
{
    private float _until;
    private Action _done;

    public bool Fading { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FadeIn(float fadeTime, Action onComplete, FadeFlag flag = FadeFlag.None, bool ignoreTimeScale = true)
    {
        Begin("fade to black", fadeTime, onComplete);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FadeOut(float fadeTime, Action onComplete, FadeFlag flag = FadeFlag.None)
    {
        Begin("fade back", fadeTime, onComplete);
    }

    private void Begin(string what, float fadeTime, Action onComplete)
    {
        MainGame.Say(what + " " + fadeTime.ToString("0.00", CultureInfo.InvariantCulture) + " s");
        _until = Time.unscaledTime + fadeTime;
        _done = onComplete;
        Fading = true;
    }

    private void Update()
    {
        if (Fading && Time.unscaledTime >= _until)
        {
            Fading = false;
            var done = _done;
            _done = null;
            done?.Invoke();
        }
    }
}

public class UIFade : UIBasicFade
{
    public static UIFade Instance { get; set; }
}

public class BugReporter : MonoBehaviour
{
    public static BugReporter Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public static Coroutine Run(IEnumerator routine)
    {
        return Instance.StartCoroutine(routine);
    }
}

/// <summary>The bug report's screenshot: grabbed at the end of the frame and encoded to PNG before onDone.</summary>
public static class BugReportScreenshot
{
    public static byte[] bytes;

    public static DateTime CapturedAtUtc { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Capture(Action onDone)
    {
        BugReporter.Run(Grab(onDone));
    }

    private static IEnumerator Grab(Action onDone)
    {
        yield return new WaitForEndOfFrame();
        var tex = ScreenCapture.CaptureScreenshotAsTexture();
        var pixels = tex.GetPixels32();
        var rgba = new byte[pixels.Length * 4];
        for (var i = 0; i < pixels.Length; i++)
        {
            rgba[i * 4] = pixels[i].r;
            rgba[i * 4 + 1] = pixels[i].g;
            rgba[i * 4 + 2] = pixels[i].b;
            rgba[i * 4 + 3] = pixels[i].a;
        }
        bytes = ImageConversion.EncodeArrayToPNG(rgba, GraphicsFormat.R8G8B8A8_UNorm, (uint) tex.width, (uint) tex.height);
        CapturedAtUtc = DateTime.UtcNow;
        Object.Destroy(tex);
        onDone?.Invoke();
    }
}

/// <summary>Esc opens the pause menu once the bug report's screenshot is taken, and closes it.</summary>
public class GameMenu : MonoBehaviour
{
    private Stopwatch _clock;

    public static bool Waiting { get; set; }
    public bool IsOpen { get; private set; }

    private void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape) || Waiting)
        {
            return;
        }
        if (IsOpen)
        {
            IsOpen = false;
            MainGame.IsGamePaused = false;
            MainGame.Say("pause menu closed");
            return;
        }
        Waiting = true;
        _clock = Stopwatch.StartNew();
        BugReportScreenshot.Capture(Open);
    }

    private void Open()
    {
        Waiting = false;
        IsOpen = true;
        MainGame.IsGamePaused = true;
        MainGame.Say("pause menu open after " + _clock.ElapsedMilliseconds + " ms" + (BugReportScreenshot.bytes == null ? ", screenshot not encoded yet" : ""));
    }
}
