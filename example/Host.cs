// The host's part, played here because neither BepInEx nor the game can be had: it sets
// BepInEx's folders, loads the plug-ins of its own folder through the stand-in chainloader,
// starts the stand-in game and plays it from typed commands, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using GK2.Framework;
using HarmonyLib;
using LazyBearTechnology;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    private const float Frame = 1f / 60f;

    static Host()
    {
        // Subscribed in the static constructor, so game messages are printed, prefixed with
        // [Game], before any member of Host runs.
        MainGame.Said += what => Console.WriteLine("[Game] " + what);
    }

    public static void Main(string[] args)
    {
        // The first argument is the language, "en" when none is given; the current directory
        // becomes the work folder that holds BepInEx/config.
        Start(args.Length > 0 ? args[0] : "en", Directory.GetCurrentDirectory());
        Engine.Frame(Frame);
        string line;
        // Input ends at end of stream (ReadLine gives null) or when Do returns false after quit;
        // all the work happens in the condition.
        while ((line = Console.ReadLine()) != null && Do(line))
        {
        }
    }

    /// <summary>BepInEx's folders, the plug-ins (the framework first, as it is their dependency), then the game.</summary>
    public static void Start(string language, string workFolder)
    {
        // Plug-ins are looked for beside the host's own assembly, so their DLLs must sit in the
        // folder the host runs from.
        Paths.PluginPath = AppContext.BaseDirectory;
        Paths.ConfigPath = Path.Combine(workFolder, "BepInEx", "config");
        // Set before Chainloader.Start, so the plug-ins see the chosen language while they start.
        FrameworkLocalization.CurrentLanguage = language;
        // Plug-ins start before MainGame.Create, so they already exist when the game is created.
        Chainloader.Start();
        MainGame.Create();
    }

    /// <summary>Runs one command and the frames until what it started has finished; false after quit.</summary>
    public static bool Do(string line)
    {
        // Runs of spaces collapse, so "door   a" gives ["door", "a"]; a blank line is neither
        // echoed nor run.
        var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        Console.WriteLine("> " + line.Trim());
        // A missing second word becomes "", so "frames" with no number fails in int.Parse with a
        // FormatException that the catch below reports.
        var arg = words.Length > 1 ? words[1] : "";
        var player = MainGame.PlayerController;
        try
        {
            switch (words[0])
            {
                case "frames":
                    // The count is a minimum: Settle keeps going while the game is busy; a zero or
                    // negative count runs only the busy frames.
                    Settle(int.Parse(arg));
                    break;
                case "door":
                    Approach(arg, AnimationState.Idle);
                    // E is pressed while standing at the door with it as the interaction target;
                    // Settle then runs until whatever that started has finished.
                    Engine.Press(KeyCode.E);
                    Settle(1);
                    break;
                case "walk":
                    Approach(arg, AnimationState.Walk);
                    // After the 3 s approach the player keeps walking into the door for another
                    // 180 frames, 3 s at 60 fps, without pressing E.
                    Settle(180);
                    break;
                case "stand":
                    player.PhysicalBody.PlayerView.PlayerAnimation.AnimationState = AnimationState.Idle;
                    Settle(1);
                    break;
                case "map":
                    new MapPageWidget().TravelTo(arg);
                    Settle(1);
                    break;
                case "fight":
                    new FightingGameController().EndFight();
                    Settle(1);
                    break;
                case "script":
                    new QuestScript().Run();
                    Settle(1);
                    break;
                case "cutscene":
                    new CutscenePlayer().Play();
                    Settle(1);
                    break;
                case "load":
                    MainGame.Instance.LoadScene(arg);
                    Settle(1);
                    break;
                case "sleep":
                case "wake":
                    // Both words share one case: "sleep" sets IsSleeping to true, "wake" sets it
                    // to false.
                    MainGame.PlayerData.energySystem.IsSleeping = words[0] == "sleep";
                    Settle(1);
                    break;
                case "carry":
                    // "none" empties the list; any other word carries one item of that name. No
                    // frame runs here, so the change is seen on the next frame that does run.
                    MainGame.PlayerData.OverheadItems = arg == "none" ? new List<Item>() : new List<Item> { new Item(arg) };
                    break;
                case "window":
                    // "open" puts a new window on top; any other word clears it.
                    LazyWindowsStackController.ActiveWindow = arg == "open" ? new LazyWindow() : null;
                    break;
                case "esc":
                    PauseMenu();
                    break;
                case "key":
                    // The second word is the main key and any further words are modifiers, e.g.
                    // "key F8 LeftControl". A name that is not a KeyCode throws ArgumentException,
                    // which the catch below reports.
                    Engine.Press(Key(arg), words.Skip(2).Select(Key).ToArray());
                    Settle(1);
                    break;
                case "grow":
                    // The argument is in MB: "grow 512" adds 512 × 1048576 = 536870912 bytes. The
                    // multiplication is done in long.
                    Engine.NativeMemory += long.Parse(arg) * 1048576L;
                    Console.WriteLine("native memory: " + Engine.NativeMemory / 1048576L + " MB");
                    break;
                case "ram":
                    SystemInfo.systemMemorySize = int.Parse(arg);
                    break;
                case "lang":
                    FrameworkLocalization.CurrentLanguage = arg;
                    break;
                case "show":
                    Texts().ForEach(t => Console.WriteLine("  " + t));
                    break;
                case "click":
                    // The label is taken from the raw line, so one with spaces stays whole: "click
                    // Main Menu " gives "Main Menu". Substring(5) skips "click", which the trimmed
                    // line must start with for this case to be chosen.
                    var text = line.Trim().Substring(5).Trim();
                    Console.WriteLine(Click(text) ? "clicked " + text : "no button " + text);
                    Settle(1);
                    break;
                case "framework":
                    Framework();
                    break;
                case "cfg":
                    // BaseUnityPlugin names a plug-in's config file after its GUID, so this prints
                    // the file of the plug-in with GUID gk2.fasterdoors.
                    Console.Write(File.ReadAllText(Path.Combine(Paths.ConfigPath, "gk2.fasterdoors.cfg")));
                    break;
                case "quit":
                    Application.Quit();
                    // Harmony.GetPatchInfo gives null for a method that was never patched. Owners
                    // lists the Harmony ids whose patches remain after Application.Quit.
                    var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(MainGame), "HiddenOptimization"));
                    Console.WriteLine("patched after quitting: " + (patches == null || patches.Owners.Count == 0 ? "nothing" : string.Join(", ", patches.Owners)));
                    // False makes Main's loop stop reading input.
                    return false;
                default:
                    Console.WriteLine("unknown command " + words[0]);
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is KeyNotFoundException)
        {
            // Bad numbers, unknown key names and unknown doors land here. The command is abandoned
            // and the loop goes on; any other exception propagates.
            Console.WriteLine("can't do that: " + e.Message);
        }
        return true;
    }

    /// <summary>At least the given frames, then on while the game is busy.</summary>
    private static void Settle(int frames)
    {
        // && binds tighter than ||. The first frames always run, then the loop continues only
        // while MainGame.Busy, capped at 36000 frames, which is 600 s at 60 fps. For example,
        // Settle(1) during a teleport busy for 90 frames runs about 90 frames.
        for (var i = 0; i < frames || MainGame.Busy && i < 36000; i++)
        {
            Engine.Frame(Frame);
        }
    }

    /// <summary>The player walks up to the door (3 s), then stands or walks on into it.</summary>
    private static void Approach(string door, AnimationState pace)
    {
        // An unknown door name throws KeyNotFoundException here, which Do reports.
        var wgo = MainGame.Instance.Doors[door];
        var player = MainGame.PlayerController;
        // The door becomes the interaction target only after the 180-frame walk, so during the
        // walk nothing is under interaction.
        player.PlayerInteractionComponent.WgoUnderInteraction = null;
        player.PhysicalBody.PlayerView.PlayerAnimation.AnimationState = AnimationState.Walk;
        Settle(180);
        player.PlayerInteractionComponent.WgoUnderInteraction = wgo;
        player.PhysicalBody.PlayerView.PlayerAnimation.AnimationState = pace;
    }

    /// <summary>Esc; once the menu is open, the size of the bug report's PNG as soon as it is there.</summary>
    private static void PauseMenu()
    {
        // Cleared first, so a PNG left over from an earlier Esc is not reported as this one.
        BugReportScreenshot.bytes = null;
        Engine.Press(KeyCode.Escape);
        Settle(1);
        // Waits in wall-clock time without running frames, in 10 ms steps up to 5000 ms. It stops
        // early once bytes appear or the game is no longer paused.
        for (var waited = 0; MainGame.IsGamePaused && BugReportScreenshot.bytes == null && waited < 5000; waited += 10)
        {
            Thread.Sleep(10);
        }
        if (BugReportScreenshot.bytes != null)
        {
            Console.WriteLine("bug report screenshot: PNG of " + BugReportScreenshot.bytes.Length + " bytes");
        }
    }

    private static KeyCode Key(string name)
    {
        // Matching ignores case, so "leftcontrol" works. Enum.Parse also takes a number as the
        // enum value.
        return (KeyCode) Enum.Parse(typeof(KeyCode), name, true);
    }

    /// <summary>The texts on screen, in order; a button's label in brackets.</summary>
    public static List<string> Texts()
    {
        // A text counts as a button's label when its direct parent has a Button component; only
        // that case gets brackets.
        return UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>()
            .Select(t => t.transform.parent != null && t.transform.parent.GetComponent<Button>() != null ? "[" + t.text + "]" : t.text)
            .ToList();
    }

    /// <summary>Clicks the first button named so or labelled so.</summary>
    public static bool Click(string text)
    {
        // A button matches by its object name or by the text of any TextMeshProUGUI beneath it;
        // the first match in FindObjectsOfType's order wins.
        var button = UnityEngine.Object.FindObjectsOfType<Button>()
            .FirstOrDefault(b => b.name == text || b.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == text));
        if (button == null)
        {
            return false;
        }
        button.onClick.Invoke();
        return true;
    }

    private static void Framework()
    {
        // Null when no registered mod has this id.
        var settings = FrameworkApi.SettingsOf("gk2.fasterdoors");
        if (settings == null)
        {
            Console.WriteLine("the framework holds no settings of Faster Doors");
            return;
        }
        settings.Controls.ForEach(c => Console.WriteLine("  " + c));
        foreach (var section in settings.Controls.Select(c => c.Section).Distinct())
        {
            // Each distinct section is printed once, with its localized title under the key
            // "sections.<section>". FrameworkLocalization.Get gives back the key itself when no
            // text exists.
            Console.WriteLine("  section " + section + ": " + FrameworkLocalization.Get("gk2.fasterdoors", "sections." + section));
        }
    }
}
