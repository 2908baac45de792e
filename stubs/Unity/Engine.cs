// Stand-in for the Unity engine (UnityEngine): the host's frame loop (Engine), time, input,
// the application, system figures and the small value types this project calls. The host
// sets what a player or the PC would: keys, native memory, RAM, screen size.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>What the host drives: frames, keys, and the figures the engine would read off the PC.</summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();

        /// <summary>Native memory the engine has allocated, in bytes (what the profiler reports).</summary>
        public static long NativeMemory = 1L << 30;

        /// <summary>Presses a key for the next frame, with other keys (modifiers) held.</summary>
        public static void Press(KeyCode key, params KeyCode[] held)
        {
            Down.Add(key);
            Held.Add(key);
            Held.UnionWith(held);
        }

        /// <summary>One frame: time advances, new behaviours start, every live behaviour updates, routines resume, then the end of the frame.</summary>
        public static void Frame(float seconds = 1f / 60f)
        {
            Time.Advance(seconds);
            var behaviours = Object.Live.OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(Runs).Where(b => !b.Started))
            {
                b.Started = true;
                b.Call("Start");
            }
            foreach (var b in behaviours.Where(Runs))
            {
                b.Call("Update");
            }
            Resume(false);
            Resume(true);
            Down.Clear();
            Held.Clear();
        }

        private static bool Runs(MonoBehaviour b)
        {
            return b != null && b.enabled && b.gameObject.activeInHierarchy;
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (var routine in Routines.ToList().Where(r => r.Ready(endOfFrame)))
            {
                routine.Step();
            }
            Routines.RemoveAll(r => r.Done);
        }

        /// <summary>Ends everything, as a new start of the game would find it; time keeps running.</summary>
        public static void Reset()
        {
            DestroyAll();
            Object.Live.Clear();
            Routines.Clear();
            Down.Clear();
            Held.Clear();
            NativeMemory = 1L << 30;
            SystemInfo.systemMemorySize = 16384;
            GUIUtility.keyboardControl = 0;
        }

        internal static void DestroyAll()
        {
            foreach (var go in Object.Live.OfType<GameObject>().ToList())
            {
                Object.Destroy(go);
            }
        }
    }

    public static class Time
    {
        private static double _now;

        public static float unscaledTime => (float) _now;
        public static float realtimeSinceStartup => (float) _now;
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            _now += seconds;
            frameCount++;
        }
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.Down.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return Engine.Held.Contains(key);
        }
    }

    public enum KeyCode
    {
        None, Backspace, Delete, Tab, Return, Escape, Space,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
        Mouse0, Mouse1, Mouse2
    }

    public static class Application
    {
        public static event Action quitting;

        public static void OpenURL(string url)
        {
            Debug.Log("opening " + url + " in the browser");
        }

        /// <summary>Raises quitting, then destroys every object, as the end of the game does.</summary>
        public static void Quit()
        {
            quitting?.Invoke();
            Engine.DestroyAll();
        }
    }

    public static class SystemInfo
    {
        /// <summary>The PC's RAM in MB, as the host sets it.</summary>
        public static int systemMemorySize { get; set; } = 16384;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[Unity] " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("[Unity] exception: " + exception);
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}

namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public static bool isIncremental { get; set; } = true;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemoryLong()
        {
            return Engine.NativeMemory;
        }
    }
}
