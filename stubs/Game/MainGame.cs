// Stand-in for the game (Assembly-CSharp): a plain world of two scenes, "village" and "church",
// with a door inside the village ("shed") and doors between the two ("gate", "exit"), the
// player, sleep, and the game's memory clean-up. Not the game's code: the members this project
// reads and patches, doing what a game does with them. Art is blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using LazyBearTechnology;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public class MainGame : MonoBehaviour
{
    /// <summary>What the game did, in order.</summary>
    public static readonly List<string> Events = new List<string>();
    private static int _pending;
    private GameObject _scene;

    public static event Action<string> Said;

    public static MainGame Instance { get; private set; }
    public static PlayerData PlayerData { get; private set; }
    public static PlayerController PlayerController { get; private set; }
    public static bool IsGamePaused { get; set; }

    /// <summary>Full clean-ups the game has run.</summary>
    public static int Cleanups { get; private set; }

    /// <summary>True while a teleport, a fade, a clean-up or the pause menu's screenshot is under way.</summary>
    public static bool Busy => PlayerController != null && PlayerController.Teleporting || _pending > 0
                               || UIFade.Instance != null && UIFade.Instance.Fading || GameMenu.Waiting;

    public GameSave GameSave { get; } = new GameSave();
    public Dictionary<string, Wgo> Doors { get; } = new Dictionary<string, Wgo>();

    public static void Say(string what)
    {
        Events.Add(what);
        Said?.Invoke(what);
    }

    /// <summary>Starts the game with the player in the village.</summary>
    public static MainGame Create()
    {
        Events.Clear();
        Cleanups = 0;
        _pending = 0;
        IsGamePaused = false;
        GameMenu.Waiting = false;
        LazyWindowsStackController.ActiveWindow = null;
        BugReportScreenshot.bytes = null;
        new TMP_FontAsset { name = "small_font" };
        new TMP_FontAsset { name = "main_font" };
        Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f)).name = "craft_window-craft_plate";
        var go = new GameObject("MainGame");
        Instance = go.AddComponent<MainGame>();
        go.AddComponent<BugReporter>();
        go.AddComponent<GameMenu>();
        go.AddComponent<PlayerInputHandler>();
        UIFade.Instance = new GameObject("Fade").AddComponent<UIFade>();
        PlayerData = new PlayerData();
        PlayerController = new GameObject("Player").AddComponent<PlayerController>();
        Instance.Door("gate", "church", "church door");
        Instance.Door("shed", "village", "shed");
        Instance.Door("exit", "village", "gate");
        Instance.LoadScene("village");
        return Instance;
    }

    private void Door(string id, string toScene, string toPoint)
    {
        Doors[id] = new Wgo(id, new TeleportDataBase { sceneId = toScene, point = toPoint });
    }

    /// <summary>Loads a scene: its objects, some with components only the editor needs, then the full clean-up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadScene(string sceneId)
    {
        Destroy(_scene);
        _scene = new GameObject(sceneId);
        _scene.AddComponent<GizmoMarker>();
        _scene.AddComponent<GizmoMarker>();
        _scene.AddComponent<SceneNote>();
        PlayerData.currentGameSceneId = sceneId;
        Say("scene " + sceneId + " loaded");
        HiddenOptimization();
    }

    /// <summary>The game's full memory clean-up; it completes a frame later.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static UniTask HiddenOptimization()
    {
        EditorOnlyComponentStripper.StripAll();
        GC.Collect();
        Cleanups++;
        Say("memory clean-up");
        var done = new UniTaskCompletionSource();
        _pending++;
        Instance.StartCoroutine(Finish(done));
        return done.Task;
    }

    private static IEnumerator Finish(UniTaskCompletionSource done)
    {
        yield return null;
        _pending--;
        done.TrySetResult();
    }
}

public static class EditorOnlyComponentStripper
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void StripAll()
    {
        foreach (var component in Object.FindObjectsOfType<EditorOnlyComponent>())
        {
            DestroyEditorOnlyComponent(component);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void DestroyEditorOnlyComponent(Component component)
    {
        Object.Destroy(component);
    }
}

public class EditorOnlyComponent : MonoBehaviour
{
}

public sealed class GizmoMarker : EditorOnlyComponent
{
}

public sealed class SceneNote : EditorOnlyComponent
{
}

public class GameSave
{
    public QuestSystemData questSystemData = new QuestSystemData();
}

public class QuestSystemData
{
    /// <summary>Objects where a quest waits to be handed in.</summary>
    public readonly HashSet<string> ReadyToFinish = new HashSet<string>();

    public bool WgoHasReadyToFinishQuest(string wgoId)
    {
        return ReadyToFinish.Contains(wgoId);
    }
}

public class PlayerData
{
    public EnergySystem energySystem = new EnergySystem();
    public string currentGameSceneId;
    public List<Item> OverheadItems = new List<Item>();
}

public class EnergySystem
{
    public bool IsSleeping { get; set; }
}

public class Item
{
    public ItemDefinition Definition;

    public Item(params string[] groups)
    {
        Definition = new ItemDefinition { itemGroupIds = new List<string>(groups) };
    }

    public bool IsEmpty => Definition == null;
}

public class ItemDefinition
{
    public List<string> itemGroupIds = new List<string>();
}

public class UINotificator
{
    public void ShowSimpleTextNotification(string text)
    {
        MainGame.Say("notice: " + text);
    }
}

namespace LazyBearTechnology
{
    public static class LazySingleton<T> where T : new()
    {
        private static T _instance;

        public static T Instance => _instance != null ? _instance : _instance = new T();
    }

    public static class LazyWindowsStackController
    {
        public static LazyWindow ActiveWindow { get; set; }
    }

    public class LazyWindow
    {
    }
}
