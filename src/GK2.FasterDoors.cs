/*
 * Speeds up the game's door and map teleports and thins out the memory clean-up the game runs on
 * each of them, using Harmony patches on the game's methods. For each teleport, TeleportPre
 * decides whether to cut the fade entirely, shorten it, or leave it. It records that choice in
 * static fields, which the fade prefixes and TeleportPost read, and which RestoreDelay and
 * Teleported undo afterwards. OptPre intercepts HiddenOptimization and either lets it run in full
 * or returns a completed task, based on a door count and on memory growth since a baseline. Update
 * measures that baseline three seconds after each full run. Update also polls for sleep and
 * walk-in every frame, and CleanThen can start the clean-up itself by setting _ownRun so that
 * OptPre lets the call through.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using Cysharp.Threading.Tasks;
using HarmonyLib;
using LazyBearTechnology;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GK2FasterDoors
{
    /// <summary>
    /// Makes doors and map travel faster, and skips the game's memory clean-up on most doors.
    ///
    ///  - Doors you walk through and map travel get shorter fades and a shorter black pause.
    ///    With "No black screen inside an area" on, a move inside the same area does not
    ///    fade at all: you are on the other side in the next frame.
    ///  - Cutscenes (no fade), fights and quest scripts keep the game's timing.
    ///  - The game's clean-up (MainGame.HiddenOptimization) still runs in full on scene
    ///    loads, on the first door, on every Nth door, once memory has grown by a set amount,
    ///    and when the mod asks for it itself: while sleeping (never twice within 300 s), or
    ///    under black at a door when memory has grown much and the PC runs short of RAM.
    ///  - Optional: walking into a door uses it; Esc opens the pause menu at once.
    /// </summary>
    [BepInPlugin(Guid, "GK2 Faster Doors", Version)]
    [BepInDependency(Framework.FrameworkGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as the plugin id, the Harmony instance id that UnpatchAll removes in OnDestroy,
        /// and the owner LogOwnersOnce leaves out of its list.
        /// </summary>
        public const string Guid = "gk2.fasterdoors";
        public const string Version = "0.3.2";

        /// <summary>Other mods that replace the same door code. Running two of them at once quietly fights.</summary>
        static readonly Dictionary<string, string> Rivals = new Dictionary<string, string>
        {
            {"modder-a.gk2.instanttransitions", "Instant Transitions"},
            {"gk2.performance", "GK2 Performance"},
            {"modder-b.gk2.performance", "FPS Boost"},
        };

        /// <summary>
        /// Static so the static Harmony patch methods can log; assigned first thing in Awake,
        /// before any patch is installed.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Bound in Awake and read on every call by the static patches, so a change made in the
        /// config manager takes effect at the next door without a restart.
        /// </summary>
        internal static ConfigEntry<bool> Diagnostics;
        internal static ConfigEntry<bool> SkipCleanup;
        internal static ConfigEntry<bool> Verbose;
        internal static ConfigEntry<bool> GcOnSkipped;
        internal static ConfigEntry<bool> QuickEnabled;
        internal static ConfigEntry<bool> HardCut;
        internal static ConfigEntry<bool> WhileSleeping;
        internal static ConfigEntry<bool> WhenRamLow;
        internal static ConfigEntry<bool> InstantPause;
        internal static ConfigEntry<bool> WalkIn;
        internal static ConfigEntry<int> EveryDoors;
        internal static ConfigEntry<int> GrowthMb;
        internal static ConfigEntry<float> FadeSeconds;
        internal static ConfigEntry<float> BlackPauseSeconds;
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;
        /// <summary>
        /// True while _switchedOff is false; since the field starts false, the mod starts switched
        /// on.
        /// </summary>
        static bool On { get { return !_switchedOff; } }

        /// <summary>Whether the mod is switched on, for the other files.</summary>
        internal static bool IsOn { get { return On; } }

        /// <summary>
        /// Flipped only by Toggle and never written to config, so a restart always starts with the
        /// mod on.
        /// </summary>
        static bool _switchedOff;

        /// <summary>Doors taken without the memory clean-up, since the last full run.</summary>
        static int _doorsSkipped;

        /// <summary>Memory right after the most recent clean-up (managed GC heap + native allocations), measured a few seconds later once the scene is settled.</summary>
        static long _baseManaged;
        /// <summary>
        /// Pairs with _baseManaged; OptPre and RamCleanupDue add the positive growth of both to get
        /// total growth since the last full clean-up.
        /// </summary>
        static long _baseNative;
        /// <summary>
        /// False until the first measurement, which makes the first teleport a full run and makes
        /// RamCleanupDue answer no.
        /// </summary>
        static bool _haveBase;
        /// <summary>
        /// Time at which Update takes the baseline; -1 means no measurement is pending. FullRun
        /// sets it three seconds ahead.
        /// </summary>
        static float _measureAt = -1f;

        /// <summary>CollectionCount(0) when the last door or full clean-up was decided.</summary>
        static int _gcAtDoor;

        /// <summary>Editor-only components removed by the game's stripper, by type name (detailed log only).</summary>
        static readonly Dictionary<string, int> Stripped = new Dictionary<string, int>();
        /// <summary>
        /// True only between StripPre and StripPost when the detailed log is on; DestroyPre counts
        /// stripped components only while it is set.
        /// </summary>
        static bool _counting;

        /// <summary>
        /// Started once when the class loads; tick differences are turned into seconds or ms with
        /// Stopwatch.Frequency.
        /// </summary>
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        /// <summary>
        /// Tick at which the current door started, or -1 when no door is being timed. StripPost
        /// uses -1 to log a clean-up that happened outside a door, such as a scene load or sleep.
        /// </summary>
        static long _doorAt = -1;
        /// <summary>
        /// Set by FullRun; StripPost turns the time from here until the stripper finishes into
        /// _cleanMs and resets this to -1.
        /// </summary>
        static long _cleanAt = -1;
        /// <summary>
        /// -1 means not measured; Teleported appends the clean-up time only when this is set and
        /// the decision was a full run.
        /// </summary>
        static double _cleanMs = -1;
        static double _gcMs = -1;
        /// <summary>
        /// One-line summary of OptPre's choice for the current door. It stays null when
        /// HiddenOptimization was not called between TeleportPre and arrival.
        /// </summary>
        static string _decision;
        static bool _ownersLogged;
        /// <summary>
        /// Kept so LogOwnersOnce can ask Harmony which other mods patch the same two methods.
        /// </summary>
        static MethodBase _optMethod;
        static MethodBase _teleportMethod;

        /// <summary>Set while the fades of the current door are to be shortened.</summary>
        static bool _quick;
        /// <summary>
        /// Real-time deadline, 60 s after TeleportPre, after which Shorten drops _quick so a stale
        /// flag cannot shorten an unrelated later fade.
        /// </summary>
        static float _quickUntil;
        static string _fadeWhy = "";
        /// <summary>
        /// Reset in TeleportPre and counted up by Shorten each time it actually cuts a fade.
        /// </summary>
        static int _fadesShortened;
        /// <summary>
        /// Set by Application.quitting; OnDestroy then skips unpatching, because the process is
        /// ending anyway.
        /// </summary>
        static bool _quitting;
        /// <summary>
        /// True between BeginCfgBatch and EndCfgBatch, while config writes are held back.
        /// </summary>
        bool _cfgBatch;

        /// <summary>A door switched to no fade for one teleport; switched back after it.</summary>
        static TeleportDataBase _cutData;

        /// <summary>A door whose black pause was shortened for one teleport, and its old value.</summary>
        static TeleportDataBase _delayData;
        /// <summary>
        /// delayInFade of _delayData before it was shortened; RestoreDelay writes it back.
        /// </summary>
        static float _delayWas;

        /// <summary>
        /// Set by TeleportPre when RAM is low; FadeInPre consumes it once by holding the fade's
        /// completion until the clean-up has run.
        /// </summary>
        static bool _cleanUnderBlack;

        /// <summary>Why the mod itself asked for the next clean-up; it then runs in full.</summary>
        static string _ownRun;
        /// <summary>
        /// Unscaled time of the last full run. It is 0 before any full run, and TickSleep treats 0
        /// or less as never.
        /// </summary>
        static float _lastFullAt;
        /// <summary>
        /// Last frame's sleep state, so TickSleep reacts only to the moment sleep begins.
        /// </summary>
        static bool _wasSleeping;
        const float SleepCleanupGapSeconds = 300f;
        /// <summary>
        /// 1048576000 bytes is 1000 MB of growth, the amount RamCleanupDue requires before it looks
        /// at free RAM at all.
        /// </summary>
        const long RamGrowthBytes = 1048576000L;
        /// <summary>
        /// A door cleans up under black when free RAM, in MB, is below this value.
        /// </summary>
        const long FreeRamFloorMb = 1536L;
        /// <summary>
        /// Alternatively, when the game's working set exceeds this share of total RAM; with 16384
        /// MB that means above about 11469 MB.
        /// </summary>
        const float GameShareOfRam = 0.7f;

        /// <summary>
        /// Unscaled time before which TickWalkIn does nothing; pushed forward on each teleport, on
        /// arrival, while controls are disabled, and after an error.
        /// </summary>
        static float _noWalkInUntil;
        /// <summary>
        /// True only during the Interact call made by TickWalkIn, so PlayerStarted counts the
        /// resulting teleport as the player's own.
        /// </summary>
        static bool _walkInCall;
        /// <summary>
        /// Door id plus skip reason last logged, so a door the player stands on is logged once per
        /// reason rather than every frame.
        /// </summary>
        static string _walkInSkip;
        /// <summary>
        /// Per-slot cache of whether the slot's script contains a teleport, filled by Teleports so
        /// the reflection scan runs once per slot.
        /// </summary>
        static readonly Dictionary<CustomInteraction, bool> TeleportSlots = new Dictionary<CustomInteraction, bool>();
        static FieldInfo _expressionString;
        const float WalkInCooldownSeconds = 1.2f;
        /// <summary>
        /// Static Walking property of another mod's auto-walk type, resolved once; null when that
        /// type is absent.
        /// </summary>
        static PropertyInfo _almanacWalking;
        static bool _almanacLooked;

        /// <summary>
        /// Application.quitting handler; only marks the quit so OnDestroy can tell quitting apart
        /// from the plugin being destroyed early.
        /// </summary>
        static void OnQuitting()
        {
            _quitting = true;
        }

        /// <summary>
        /// Turns off save-on-set so the many Bind calls in Awake do not each rewrite the config
        /// file; EndCfgBatch saves once at the end.
        /// </summary>
        void BeginCfgBatch()
        {
            _cfgBatch = true;
            Config.SaveOnConfigSet = false;
        }

        void EndCfgBatch()
        {
            // Awake returns early on a patch failure, skipping its own EndCfgBatch call. Update
            // calls this every frame, so the batch still closes, and afterwards the flag makes
            // each call a no-op.
            if (!_cfgBatch)
            {
                return;
            }
            _cfgBatch = false;
            Config.SaveOnConfigSet = true;
            try
            {
                // A failed save is only logged; the bound values stay in memory and keep working.
                Config.Save();
            }
            catch (Exception e)
            {
                Log.LogWarning("Config save: " + e.Message);
            }
        }

        /// <summary>
        /// Binds all settings while config saving is batched, then installs the Harmony patches.
        /// The HiddenOptimization patch is required; every other patch is optional and only logged
        /// when its target is missing.
        /// </summary>
        void Awake()
        {
            Log = Logger;
            // Removing before adding keeps a single subscription even if Awake runs more than
            // once.
            Application.quitting -= OnQuitting;
            Application.quitting += OnQuitting;
            BeginCfgBatch();
            CfgMigrate.Run(Config);
            QuickEnabled = Config.Bind("1 Transitions", "FasterTransitions", true, ConfigDescriptionFactory.MakeDescription("Shorter fades and pause for doors you walk through and for map travel. Cutscenes, fights and quest scripts keep the game's timing.", "Faster transitions", 0, false, null, true));
            HardCut = Config.Bind("1 Transitions", "HardCut", true, ConfigDescriptionFactory.MakeDescription("Doors you walk through and map travel inside the same area skip the black screen: you are on the other side in the next frame.", "No black screen inside an area", 1, false, null, true));
            FadeSeconds = Config.Bind("1 Transitions", "FadeSeconds", 0.15f, ConfigDescriptionFactory.MakeDescription("Seconds of the fade to black and of the fade back, each, where a door still fades (the game: 0.3).", "Fade length", 2, false, new AcceptableValueRange<float>(0.05f, 0.3f), true));
            BlackPauseSeconds = Config.Bind("1 Transitions", "BlackPauseSeconds", 0.1f, ConfigDescriptionFactory.MakeDescription("Seconds the screen stays black before the move (the game: 0.3).", "Black pause", 3, false, new AcceptableValueRange<float>(0f, 0.3f), true));
            SkipCleanup = Config.Bind("2 Memory clean-up", "SkipCleanup", true, ConfigDescriptionFactory.MakeDescription("Skip the game's memory clean-up on most doors and teleports. It still runs in full when due (see below).", "Skip the game's memory clean-up at doors", 0, false, null, true));
            WhileSleeping = Config.Bind("2 Memory clean-up", "WhileSleeping", true, ConfigDescriptionFactory.MakeDescription("Run the game's memory clean-up while you sleep, behind the black screen, so memory doesn't keep growing over a long session.", "Clean up while you sleep", 1, false, null, true));
            WhenRamLow = Config.Bind("2 Memory clean-up", "WhenRamLow", true, ConfigDescriptionFactory.MakeDescription("If memory has grown a lot and your PC is running short of RAM, the next door goes through black once and cleans up there.", "Clean up at a door when RAM runs low", 2, false, null, true));
            // With 1, the test _doorsSkipped + 1 >= 1 in OptPre is true on every door, so the
            // clean-up runs on each door as in the unmodded game.
            EveryDoors = Config.Bind("2 Memory clean-up", "FullCleanupEveryDoors", 10, ConfigDescriptionFactory.MakeDescription("Run the full clean-up at least on every Nth door. 1 = every door, as in the unmodded game.", "Full clean-up every N doors", 3, true, new AcceptableValueRange<int>(1, 100), true));
            GrowthMb = Config.Bind("2 Memory clean-up", "FullCleanupAfterGrowthMB", 300, ConfigDescriptionFactory.MakeDescription("Also run the full clean-up on the next door once the game's memory has grown by this many MB since the last one.", "Full clean-up after memory grows (MB)", 4, true, new AcceptableValueRange<int>(50, 4000), true));
            GcOnSkipped = Config.Bind("2 Memory clean-up", "GcOnSkippedDoors", true, ConfigDescriptionFactory.MakeDescription("Fallback only: if the game runs without incremental garbage collection, a door that skips the clean-up still gets a plain managed collection (GC.Collect, no asset unloading). GK2 uses incremental GC, so this normally does nothing.", "Light clean-up on skipped doors", 5, true, null, true));
            InstantPause = Config.Bind("3 Pause menu", "Instant", true, ConfigDescriptionFactory.MakeDescription("Esc opens the pause menu at once. The game first encodes a screenshot for its bug-report button; here that happens in the background.", "Instant pause menu", 0, false, null, true));
            WalkIn = Config.Bind("4 Doors", "WalkIn", false, ConfigDescriptionFactory.MakeDescription("Walking into a door uses it, without pressing E. Only doors you could use with E right now; never a door with a cutscene or a quest waiting on it, and never while you carry a body or a zombie. After you arrive you can't walk straight back for a moment.", "Walk into a door to use it", 0, false, null, true));
            ToggleKey = Config.Bind("Debug", "Toggle", KeyboardShortcut.Empty, ConfigDescriptionFactory.MakeDescription("For comparing doors with the unmodded game: switches the whole mod off and on while playing. Not set by default; not saved, on again after a restart.", "Switch the mod off / on (to compare)", 0, false, null, true));
            Verbose = Config.Bind("Debug", "Verbose", false, ConfigDescriptionFactory.MakeDescription("Log every door's decision and what the full clean-up removed.", "Detailed log", 1, false, null, true));
            Diagnostics = Config.Bind("Debug", "Diagnostics", false, ConfigDescriptionFactory.MakeDescription("Writes one \"[Diag]\" line at start: whether Instant Transitions, GK2 Performance or FPS Boost is loaded. For a compatibility test.", "Diagnostic log", 2, true, null, true));
            Framework.TryRegister(this);
            SaLink.Join(this, null);
            try
            {
                // Uses Guid as the Harmony id, so that UnpatchAll(Guid) in OnDestroy removes only
                // this mod's patches.
                var harmony = new Harmony(Guid);
                var opt = AccessTools.Method(typeof(MainGame), "HiddenOptimization");
                if (opt == null)
                {
                    Log.LogError("MainGame.HiddenOptimization not found - the mod does nothing");
                    return;
                }
                // Priority.First puts this prefix ahead of other prefixes. OptPre also reads
                // __runOriginal, so if an earlier prefix has already skipped the method, it will
                // not undo that.
                harmony.Patch(opt, new HarmonyMethod(typeof(Plugin), "OptPre") { priority = Priority.First });
                _optMethod = opt;
                // Looks up the overload that takes a TeleportDataBase. The prefix sets up the
                // fades, and the postfix reverts a hard cut once the call returns.
                var teleport = AccessTools.Method(typeof(PlayerController), "Teleport", new[] { typeof(TeleportDataBase) });
                if (teleport != null)
                {
                    harmony.Patch(teleport, new HarmonyMethod(typeof(Plugin), "TeleportPre"), new HarmonyMethod(typeof(Plugin), "TeleportPost"));
                    _teleportMethod = teleport;
                }
                else
                {
                    Log.LogWarning("PlayerController.Teleport not found: no faster transitions, no door timing");
                }
                try
                {
                    // Arrival event; Teleported uses it to restore the black pause and to log how
                    // long the door took.
                    PlayerController.OnPlayerTeleported += Teleported;
                }
                catch (Exception e)
                {
                    Log.LogWarning("No door timing: " + e.Message);
                }
                // The stripper type is looked up by name in the game's assembly. Patching it only
                // feeds the clean-up timing and the detailed log of removed components.
                var stripAll = AccessTools.Method(typeof(MainGame).Assembly.GetType("EditorOnlyComponentStripper"), "StripAll");
                if (stripAll != null)
                {
                    harmony.Patch(stripAll, new HarmonyMethod(typeof(Plugin), "StripPre"), new HarmonyMethod(typeof(Plugin), "StripPost"));
                }
                var destroy = AccessTools.Method(typeof(MainGame).Assembly.GetType("EditorOnlyComponentStripper"), "DestroyEditorOnlyComponent");
                if (destroy != null)
                {
                    harmony.Patch(destroy, new HarmonyMethod(typeof(Plugin), "DestroyPre"));
                }
                var fadeIn = AccessTools.Method(typeof(UIBasicFade), "FadeIn", new[] { typeof(float), typeof(Action), typeof(FadeFlag), typeof(bool) });
                var fadeOut = AccessTools.Method(typeof(UIBasicFade), "FadeOut", new[] { typeof(float), typeof(Action), typeof(FadeFlag) });
                // Both fade methods are required: shortening only one side would leave a door with
                // mismatched fades.
                if (fadeIn != null && fadeOut != null)
                {
                    harmony.Patch(fadeIn, new HarmonyMethod(typeof(Plugin), "FadeInPre"));
                    harmony.Patch(fadeOut, new HarmonyMethod(typeof(Plugin), "FadeOutPre"));
                }
                else
                {
                    Log.LogWarning("The game's fade methods were not found (game update?): fades keep the game's length");
                }
                PauseMenu.Patch(harmony);
            }
            catch (Exception e)
            {
                Log.LogError("Patching failed, the mod does nothing: " + e);
                return;
            }
            // One summary line of the active settings, including whether incremental GC is on,
            // which decides whether GcOnSkipped can matter.
            Log.LogInfo("GK2 Faster Doors " + Version + " loaded (full clean-up every " + EveryDoors.Value + " doors or after +" + GrowthMb.Value + " MB; incremental GC " + (IncrementalGc() ? "on" : "off")
                        + "; transitions " + (QuickEnabled.Value ? "fade " + FadeSeconds.Value.ToString("0.00") + " s, black " + BlackPauseSeconds.Value.ToString("0.00") + " s" : "as in the game")
                        + (HardCut.Value && QuickEnabled.Value ? "; no black inside an area" : "")
                        + (WhileSleeping.Value ? "; clean-up while sleeping" : "")
                        + (InstantPause.Value ? "; instant pause menu" : "")
                        + (WalkIn.Value ? "; walk-in doors" : "")
                        + "; RAM " + SystemInfo.systemMemorySize + " MB"
                        + (ToggleKey.Value.MainKey == KeyCode.None ? "; no on/off key)" : "; " + ToggleKey.Value + " switches it off and on)"));
            EndCfgBatch();
        }

        /// <summary>
        /// Warns about each listed rival mod that is installed, and with Diagnostics on also logs
        /// each one's load state and version. Any error here is ignored.
        /// </summary>
        void Start()
        {
            try
            {
                if (Diagnostics != null && Diagnostics.Value)
                {
                    var lines = new List<string>();
                    foreach (var rival in Rivals)
                    {
                        PluginInfo info;
                        var loaded = Chainloader.PluginInfos.TryGetValue(rival.Key, out info);
                        // Reports the version when metadata is present, otherwise "?".
                        lines.Add(rival.Value + " (" + rival.Key + ") " + (loaded ? "loaded " + (info.Metadata != null ? info.Metadata.Version.ToString() : "?") : "not loaded"));
                    }
                    Log.LogInfo("[Diag] Faster Doors " + Version + " other door mods: " + string.Join("; ", lines.ToArray()));
                }
                foreach (var rival in Rivals)
                {
                    if (Chainloader.PluginInfos.ContainsKey(rival.Key))
                    {
                        Log.LogWarning(rival.Value + " is installed too: it changes the same door code as Faster Doors. Use one of the two, not both.");
                    }
                }
            }
            catch
            {
                // Diagnostics only.
            }
        }

        /// <summary>
        /// Reports whether Unity runs incremental garbage collection; a throwing property counts as
        /// off, which lets the GC.Collect fallback in OptPre run.
        /// </summary>
        static bool IncrementalGc()
        {
            try
            {
                return UnityEngine.Scripting.GarbageCollector.isIncremental;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always drops the arrival handler, but unpatches only when the game is not quitting.
        /// </summary>
        void OnDestroy()
        {
            try
            {
                PlayerController.OnPlayerTeleported -= Teleported;
            }
            catch
            {
            }
            if (_quitting)
            {
                return;
            }
            try
            {
                new Harmony(Guid).UnpatchAll(Guid);
            }
            catch (Exception e)
            {
                Log.LogWarning("Unpatch: " + e.Message);
            }
        }

        /// <summary>
        /// Runs once per frame: closes a pending config batch, handles the toggle key unless a text
        /// field has focus, polls sleep and walk-in, then takes a pending memory baseline.
        /// </summary>
        void Update()
        {
            EndCfgBatch();
            if (Hotkey.Down(ToggleKey) && !Hotkey.TypingText())
            {
                Toggle();
            }
            TickSleep();
            TickWalkIn();
            // Three seconds after a full run, records managed and native memory as the baseline
            // for later growth checks; from then on _haveBase is true.
            if (_measureAt >= 0f && Time.unscaledTime >= _measureAt)
            {
                _measureAt = -1f;
                _baseManaged = GC.GetTotalMemory(false);
                _baseNative = Native();
                _haveBase = true;
                Log.LogInfo("memory after the full clean-up: " + Mb(_baseManaged) + " + " + Mb(_baseNative) + " MB");
            }
        }

        /// <summary>
        /// Flips the mod on or off and clears _quick, so a door that is mid-fade finishes with the
        /// game's own timing.
        /// </summary>
        static void Toggle()
        {
            _switchedOff = !_switchedOff;
            _quick = false;
            var text = _switchedOff ? "Faster Doors: off - doors as in the unmodded game" : "Faster Doors: on";
            Log.LogInfo(text + " (" + ToggleKey.Value + ")");
            try
            {
                // The on-screen notice is optional; a failure to show it is only logged.
                LazySingleton<UINotificator>.Instance.ShowSimpleTextNotification(text);
            }
            catch (Exception e)
            {
                Log.LogWarning("Notice: " + e.Message);
            }
        }

        /// <summary>
        /// Native allocations reported by Unity's profiler API. It returns 0 if the call throws, in
        /// which case growth counts only managed memory.
        /// </summary>
        static long Native()
        {
            try
            {
                return UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Integer division truncates: 1572864000 bytes gives 1500 and 1048575 bytes gives 0.
        /// </summary>
        static long Mb(long bytes)
        {
            return bytes / 1048576L;
        }

        /// <summary>
        /// Tells a door or teleport call apart from a scene load or another fade by looking for
        /// PlayerController anywhere on the current call stack.
        /// </summary>
        static bool FromTeleport()
        {
            try
            {
                var frames = new StackTrace(false).GetFrames();
                if (frames == null)
                {
                    return false;
                }
                foreach (var frame in frames)
                {
                    // Climbs through nesting as well, so compiler-generated nested types such as
                    // async state machines or lambda closures inside PlayerController also count.
                    for (var type = frame.GetMethod()?.DeclaringType; type != null; type = type.DeclaringType)
                    {
                        if (type == typeof(PlayerController))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // A frame whose type cannot be read counts as no.
            }
            return false;
        }

        /// <summary>
        /// The game calls HiddenOptimization on every door and teleport. Scene loads, doors
        /// while the mod is off and the mod's own runs let it run in full; on other doors it
        /// runs in full only when due (first door, every Nth door, memory growth) and is
        /// skipped otherwise.
        /// </summary>
        static bool OptPre(ref UniTask __result, bool __runOriginal)
        {
            // Another prefix has already skipped the method; skipping again keeps that result
            // untouched.
            if (!__runOriginal)
            {
                return false;
            }
            try
            {
                _gcMs = -1;
                // A run the mod asked for itself goes through in full exactly once, and the reason
                // is cleared after use.
                if (_ownRun != null)
                {
                    FullRun(_ownRun);
                    _ownRun = null;
                    return true;
                }
                // With skipping turned off or the mod switched off, every call is a full run, so
                // only the logging differs from the unmodded game.
                if (!SkipCleanup.Value || !On)
                {
                    FullRun(On ? "off" : "switched off");
                    return true;
                }
                // No PlayerController on the stack means this is not a door, so it is treated as a
                // scene load and always runs in full.
                if (!FromTeleport())
                {
                    FullRun("scene load");
                    return true;
                }
                string why = null;
                var managed = GC.GetTotalMemory(false);
                var native = Native();
                // Only increases count. With a baseline of 400 MB managed and 900 MB native, and
                // 500 and 850 now, growth is 100 + 0 = 100 MB.
                var growth = _haveBase ? Math.Max(0, managed - _baseManaged) + Math.Max(0, native - _baseNative) : 0;
                if (!_haveBase)
                {
                    why = "first door";
                }
                else if (_doorsSkipped + 1 >= EveryDoors.Value)
                {
                    // With N = 10, the first nine doors after a full run are skipped; on the next
                    // one _doorsSkipped + 1 = 10, which meets 10, so it runs in full.
                    why = "door " + (_doorsSkipped + 1) + " of " + EveryDoors.Value;
                }
                else if (growth >= (long) GrowthMb.Value * 1024 * 1024)
                {
                    // The cast to long happens before the multiplication, so the largest setting,
                    // 4000 MB, which is 4194304000 bytes, does not overflow int.
                    why = "memory +" + Mb(growth) + " MB";
                }
                if (why != null)
                {
                    FullRun(why);
                    return true;
                }
                _doorsSkipped++;
                // Runs a plain GC.Collect only when incremental GC is off, and times it for the
                // door log line.
                if (GcOnSkipped.Value && !IncrementalGc())
                {
                    // Light version of the clean-up: no asset unloading, only GC.
                    var t = Clock.ElapsedTicks;
                    GC.Collect();
                    _gcMs = (Clock.ElapsedTicks - t) * 1000.0 / Stopwatch.Frequency;
                }
                _decision = "clean-up skipped (" + _doorsSkipped + " since the last full one, memory +" + Mb(growth) + " MB" + (_gcMs >= 0 ? ", GC only " + _gcMs.ToString("0") + " ms" : "") + ")";
                if (Verbose.Value)
                {
                    Log.LogInfo("door: clean-up skipped (" + _doorsSkipped + " since the last one, memory +" + Mb(growth) + " MB, managed " + Mb(managed) + " MB, native " + Mb(native) + " MB, GCs since last door " + (GC.CollectionCount(0) - _gcAtDoor) + ")");
                }
                // Snapshot of the gen-0 collection count, so the next detailed log can report how
                // many collections ran between doors.
                _gcAtDoor = GC.CollectionCount(0);
                __result = default(UniTask); // a completed task, like the game returns when the clean-up is not due
                return false;
            }
            catch (Exception e)
            {
                // On any error while deciding, the original method runs, so a failure here falls
                // back to the game's behaviour.
                Log.LogWarning("Deciding failed, running the game's clean-up: " + e.Message);
                return true;
            }
        }

        /// <summary>
        /// Only resets the state for a full run; the clean-up itself happens because OptPre returns
        /// true afterwards. It restarts the door count, starts the clean-up timer, and schedules a
        /// new baseline three seconds later.
        /// </summary>
        static void FullRun(string why)
        {
            _decision = "full clean-up (" + why + ")";
            _lastFullAt = Time.unscaledTime;
            _cleanAt = Clock.ElapsedTicks;
            _cleanMs = -1;
            _doorsSkipped = 0;
            _measureAt = Time.unscaledTime + 3f;
            _gcAtDoor = GC.CollectionCount(0);
            if (Verbose.Value)
            {
                Log.LogInfo("full clean-up (" + why + "): managed " + Mb(GC.GetTotalMemory(false)) + " MB, native " + Mb(Native()) + " MB");
            }
        }

        static void TeleportPre(TeleportDataBase __0)
        {
            // Restores any black pause left shortened by an earlier door whose arrival event never
            // fired, before this door overwrites _delayData.
            RestoreDelay();
            // Blocks walk-in for three seconds from the start of any teleport; Teleported shortens
            // this to WalkInCooldownSeconds once the player arrives.
            _noWalkInUntil = Time.unscaledTime + 3f;
            _doorAt = Clock.ElapsedTicks;
            _decision = null;
            _cleanMs = -1;
            _gcMs = -1;
            _quick = false;
            _fadesShortened = 0;
            _fadeWhy = "";
            try
            {
                // A teleport that already skips the fade, such as a cutscene move, has nothing to
                // shorten and is left unchanged.
                if (__0 == null || __0.donNotFade)
                {
                    _fadeWhy = "no fade";
                }
                else if (!On || !QuickEnabled.Value)
                {
                    _fadeWhy = "game's fades (" + (On ? "transitions off" : "switched off") + ")";
                }
                else
                {
                    string who;
                    if (!PlayerStarted(out who))
                    {
                        _fadeWhy = "game's fades (" + who + ")";
                    }
                    else
                    {
                        var sameScene = SameScene(__0);
                        var ramDue = false;
                        var cut = false;
                        // A move within the same scene with hard cut on skips the fade, unless RAM
                        // is low, in which case it goes through black so the clean-up can run
                        // there.
                        if (sameScene && HardCut.Value)
                        {
                            ramDue = WhenRamLow.Value && RamCleanupDue();
                            cut = !ramDue;
                        }
                        if (cut)
                        {
                            // Sets donNotFade only for this call; TeleportPost clears it again
                            // once Teleport returns.
                            __0.donNotFade = true;
                            _cutData = __0;
                            _fadeWhy = "cut (" + who + ")";
                        }
                        else
                        {
                            _quick = true;
                            _quickUntil = Time.realtimeSinceStartup + 60f;
                            _delayData = __0;
                            _delayWas = __0.delayInFade;
                            // Min means the pause can only get shorter: a game value of 0.3 with a
                            // setting of 0.1 becomes 0.1, and a game value of 0.05 stays 0.05.
                            __0.delayInFade = Mathf.Min(__0.delayInFade, Mathf.Max(0f, BlackPauseSeconds.Value));
                            _fadeWhy = "quick fades (" + who + ")";
                            // A RAM check for same-scene doors when hard cut is off; doors to
                            // another scene never trigger the under-black clean-up.
                            if (sameScene && !HardCut.Value)
                            {
                                ramDue = WhenRamLow.Value && RamCleanupDue();
                            }
                            if (ramDue)
                            {
                                _cleanUnderBlack = true;
                                _fadeWhy = "through black to clean up (RAM low)";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _quick = false;
                Log.LogWarning("Transitions: " + e.Message);
            }
            // On the first teleport only, logs which other mods patch the same methods.
            LogOwnersOnce();
        }

        /// <summary>Whether the player started this move: a door, the map, a walk-in or another mod's auto-walk; not a fight, a cutscene or a script.</summary>
        static bool PlayerStarted(out string why)
        {
            // Decides from the call stack; a fight anywhere on the stack wins over every other
            // sign.
            why = "not started by the player";
            if (_walkInCall)
            {
                why = "walk-in";
                return true;
            }
            // Skips two frames, this method and its caller, so the scan starts where the teleport
            // was triggered.
            var frames = new StackTrace(2, false).GetFrames();
            if (frames == null)
            {
                return false;
            }
            var byInput = false;
            var byMap = false;
            foreach (var frame in frames)
            {
                for (var type = frame.GetMethod()?.DeclaringType; type != null; type = type.DeclaringType)
                {
                    if (type == typeof(FightingGameController))
                    {
                        why = "fight";
                        return false;
                    }
                    if (type == typeof(MapPageWidget))
                    {
                        byMap = true;
                    }
                    else if (type == typeof(PlayerInputHandler))
                    {
                        byInput = true;
                    }
                }
            }
            // A map click counts even without input-handler frames, and is checked before the
            // auto-walk and window tests.
            if (byMap)
            {
                why = "map";
                return true;
            }
            // With no input frame, a move counts as the player's only while the other mod's
            // auto-walk is walking.
            if (!byInput && AlmanacWalking())
            {
                why = "Almanac's AutoWalk";
                return true;
            }
            if (!byInput)
            {
                return false;
            }
            try
            {
                if (LazyWindowsStackController.ActiveWindow != null)
                {
                    why = "a window is open";
                    return false;
                }
                var player = MainGame.Instance != null ? MainGame.PlayerController : null;
                // Control taken by a cutscene marks the move as scripted, so it keeps the game's
                // timing.
                if (player != null && !player.IsControlEnabledByType(TakenControlType.Cutscene))
                {
                    why = "cutscene";
                    return false;
                }
            }
            catch
            {
            }
            why = "door";
            return true;
        }

        /// <summary>
        /// Shortens the first fade, then, when an under-black clean-up is pending for a teleport
        /// fade, wraps its completion so the clean-up runs before the rest of the door continues.
        /// </summary>
        static void FadeInPre(UIBasicFade __instance, ref float fadeTime, ref Action onComplete)
        {
            Shorten(__instance, ref fadeTime, false);
            if (!_cleanUnderBlack || !(__instance is UIFade) || !FromTeleport())
            {
                return;
            }
            // Cleared before wrapping, so only one fade per door gets the clean-up.
            _cleanUnderBlack = false;
            var next = onComplete;
            onComplete = () => CleanThen("RAM low", next);
        }

        static void FadeOutPre(UIBasicFade __instance, ref float fadeTime)
        {
            Shorten(__instance, ref fadeTime, true);
        }

        /// <summary>
        /// Applies only while _quick is set, and only to UIFade calls made from a teleport. The
        /// fade back, marked by last, ends the door's shortening.
        /// </summary>
        static void Shorten(UIBasicFade fade, ref float fadeTime, bool last)
        {
            if (!_quick)
            {
                return;
            }
            try
            {
                if (Time.realtimeSinceStartup > _quickUntil || !On || !QuickEnabled.Value)
                {
                    _quick = false;
                    return;
                }
                if (!(fade is UIFade) || !FromTeleport())
                {
                    return;
                }
                // The clamp repeats the config range in case the file was edited by hand. With a
                // setting of 0.15 and the game's 0.3, the fade becomes 0.15; a fade already
                // shorter is left as it is.
                var seconds = Mathf.Clamp(FadeSeconds.Value, 0.05f, 0.3f);
                if (fadeTime > seconds)
                {
                    fadeTime = seconds;
                    _fadesShortened++;
                }
                if (last)
                {
                    _quick = false;
                }
            }
            catch
            {
                // Any error drops _quick, so the following fades keep the game's length.
                _quick = false;
            }
        }

        /// <summary>
        /// Postfix of Teleport; undoes the no-fade switch from TeleportPre, so the change lasts
        /// only for that one call.
        /// </summary>
        static void TeleportPost()
        {
            if (_cutData == null)
            {
                return;
            }
            try
            {
                _cutData.donNotFade = false;
            }
            catch
            {
            }
            _cutData = null;
        }

        /// <summary>
        /// Writes back the black pause shortened in TeleportPre; called both at the next door's
        /// start and on arrival, whichever comes first.
        /// </summary>
        static void RestoreDelay()
        {
            if (_delayData == null)
            {
                return;
            }
            try
            {
                _delayData.delayInFade = _delayWas;
            }
            catch
            {
            }
            _delayData = null;
        }

        /// <summary>
        /// A missing destination counts as the same scene; an error counts as a different scene, so
        /// a failed lookup never causes a hard cut.
        /// </summary>
        static bool SameScene(TeleportDataBase data)
        {
            try
            {
                var scene = data.GetDestinationSceneData();
                return scene == null || scene.id == MainGame.PlayerData.currentGameSceneId;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Runs the game's full clean-up on the mod's own behalf, then the given action.</summary>
        static void CleanThen(string why, Action next)
        {
            // Sets _ownRun before the call, so OptPre runs the clean-up in full; if the call
            // throws, next still runs, so a held fade is never left waiting.
            UniTask task;
            try
            {
                _ownRun = why;
                task = MainGame.HiddenOptimization();
            }
            catch (Exception e)
            {
                _ownRun = null;
                Log.LogWarning("Clean-up (" + why + ") failed: " + e.Message);
                if (next != null)
                {
                    next();
                }
                return;
            }
            var awaiter = task.GetAwaiter();
            // A task that completes at once runs next straight away; otherwise next runs on
            // completion, with its errors logged instead of thrown.
            if (awaiter.IsCompleted)
            {
                if (next != null)
                {
                    next();
                }
                return;
            }
            awaiter.OnCompleted(() =>
            {
                try
                {
                    if (next != null)
                    {
                        next();
                    }
                }
                catch (Exception e)
                {
                    Log.LogWarning("After the clean-up: " + e.Message);
                }
            });
        }

        /// <summary>
        /// Acts only on the frame sleep begins, and then only if no full run happened in the last
        /// 300 s; for example, sleeping 200 s after a door's full run starts none.
        /// </summary>
        static void TickSleep()
        {
            var sleeping = false;
            try
            {
                var pd = MainGame.Instance != null ? MainGame.PlayerData : null;
                sleeping = pd != null && pd.energySystem != null && pd.energySystem.IsSleeping;
            }
            catch
            {
            }
            if (sleeping && !_wasSleeping && On && WhileSleeping.Value)
            {
                // _lastFullAt at 0 or below means there has been no full run yet, so the first
                // sleep always cleans up.
                if (_lastFullAt <= 0f || Time.unscaledTime - _lastFullAt >= SleepCleanupGapSeconds)
                {
                    CleanThen("while sleeping", null);
                }
            }
            _wasSleeping = sleeping;
        }

        /// <summary>
        /// True only with a baseline, at least 1000 MB of growth, and RAM short. For example, 1100
        /// MB of growth with 1200 MB free, which is under 1536, counts as low.
        /// </summary>
        static bool RamCleanupDue()
        {
            try
            {
                if (!_haveBase)
                {
                    return false;
                }
                var growth = Math.Max(0, GC.GetTotalMemory(false) - _baseManaged) + Math.Max(0, Native() - _baseNative);
                if (growth < RamGrowthBytes)
                {
                    return false;
                }
                long totalMb = SystemInfo.systemMemorySize;
                long freeMb = Ram.FreeMb();
                long gameMb;
                using (var self = Process.GetCurrentProcess()) gameMb = Mb(self.WorkingSet64);
                // && binds tighter than ||. A negative free value is ignored, and either short
                // free RAM or the game's working set above 70% of the total is enough.
                var low = freeMb >= 0 && freeMb < FreeRamFloorMb || totalMb > 0 && gameMb > totalMb * GameShareOfRam;
                if (low)
                {
                    Log.LogInfo("RAM low (free " + freeMb + " MB, game " + gameMb + " of " + totalMb + " MB, grown " + Mb(growth) + " MB): this door cleans up under black");
                }
                return low;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each frame while walking, uses a teleport door under the player as if E were pressed.
        /// Many guards stop it first: the mod being off, the cooldown, a pause, disabled controls,
        /// another animation, or a door that is busy or not usable.
        /// </summary>
        void TickWalkIn()
        {
            if (WalkIn == null || !WalkIn.Value || !On)
            {
                return;
            }
            if (Time.unscaledTime < _noWalkInUntil)
            {
                return;
            }
            try
            {
                var game = MainGame.Instance;
                var player = game != null ? MainGame.PlayerController : null;
                if (player == null || MainGame.PlayerData == null || MainGame.IsGamePaused)
                {
                    return;
                }
                if (!player.IsControlsEnabled)
                {
                    // Keeps walk-in blocked for the cooldown after control comes back, so it does
                    // not fire the moment a cutscene ends.
                    _noWalkInUntil = Math.Max(_noWalkInUntil, Time.unscaledTime + WalkInCooldownSeconds);
                    return;
                }
                var interaction = player.PlayerInteractionComponent;
                var wgo = interaction != null ? interaction.WgoUnderInteraction : null;
                if (wgo == null || interaction.BigDropUnderInteraction != null)
                {
                    // Clearing the logged reason lets the next skip at any door be logged again.
                    _walkInSkip = null;
                    return;
                }
                var animation = player.PhysicalBody != null && player.PhysicalBody.PlayerView != null ? player.PhysicalBody.PlayerView.PlayerAnimation : null;
                if (animation == null || animation.AnimationState != AnimationState.Walk)
                {
                    return;
                }
                var data = wgo.Data;
                // Only objects whose current interaction runs a teleport qualify.
                if (DoorSlot(wgo) == null)
                {
                    return;
                }
                string skip = null;
                if (LazyWindowsStackController.ActiveWindow != null)
                {
                    skip = "a window is open";
                }
                else if (AlmanacWalking())
                {
                    skip = "Almanac's AutoWalk is walking";
                }
                else if (data.Events.Count > 0)
                {
                    skip = "an interaction event is waiting on it";
                }
                else if (game.GameSave.questSystemData.WgoHasReadyToFinishQuest(wgo.Id))
                {
                    skip = "a quest is ready to hand in there";
                }
                else if (Carrying(MainGame.PlayerData))
                {
                    skip = "carrying a body or a zombie";
                }
                else if (!((IInteractionHandler) wgo.InteractionHandler).HasInteraction())
                {
                    skip = "the door is not usable now";
                }
                if (skip != null)
                {
                    // The id and reason combined are logged once, not every frame the player
                    // stands there.
                    if (Verbose.Value && _walkInSkip != wgo.Id + skip)
                    {
                        Log.LogInfo("walk-in: " + wgo.Id + " left alone (" + skip + ")");
                    }
                    _walkInSkip = wgo.Id + skip;
                    return;
                }
                _walkInSkip = null;
                // Blocks walk-in for two seconds; TeleportPre and Teleported then move the block
                // along as the door runs.
                _noWalkInUntil = Time.unscaledTime + 2f;
                Log.LogInfo("walk-in: " + wgo.Id + " used without E");
                _walkInCall = true;
                try
                {
                    // The finally clears the flag even if Interact throws, so later teleports are
                    // not mistaken for walk-ins.
                    wgo.InteractionHandler.Interact(player);
                }
                finally
                {
                    _walkInCall = false;
                }
            }
            catch (Exception e)
            {
                // After an error, waits five seconds before trying again instead of repeating the
                // failure every frame.
                _noWalkInUntil = Time.unscaledTime + 5f;
                Log.LogWarning("Walk-in: " + e.Message);
            }
        }

        /// <summary>The object's current custom interaction, if it teleports the player.</summary>
        static CustomInteraction DoorSlot(Wgo wgo)
        {
            // The first custom interaction is used while it is interactable, otherwise the second;
            // null when neither applies or the chosen one does not teleport.
            if (!(wgo.InteractionHandler is CustomInteractionHandler))
            {
                return null;
            }
            var def = wgo.Data.Definition;
            if (def == null || def.customInteraction == null)
            {
                return null;
            }
            var slot = def.customInteraction.IsInteractable(wgo.Data) ? def.customInteraction : def.customInteraction2;
            if (slot == null || !Teleports(slot))
            {
                return null;
            }
            return slot;
        }

        /// <summary>
        /// Scans the slot's expression strings for the ordinal, case-sensitive substring
        /// "Teleport". The result, including false after an error, is cached per slot for later
        /// frames.
        /// </summary>
        static bool Teleports(CustomInteraction slot)
        {
            bool known;
            if (TeleportSlots.TryGetValue(slot, out known))
            {
                return known;
            }
            var teleports = false;
            try
            {
                if (_expressionString == null)
                {
                    _expressionString = AccessTools.Field(typeof(LazyExpressionBase), "expressionString");
                }
                if (_expressionString != null && slot.execution != null)
                {
                    foreach (LazyExpression expression in slot.execution)
                    {
                        var text = expression != null ? _expressionString.GetValue(expression) as string : null;
                        if (text != null && text.IndexOf("Teleport", StringComparison.Ordinal) >= 0)
                        {
                            teleports = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
                teleports = false;
            }
            TeleportSlots[slot] = teleports;
            return teleports;
        }

        /// <summary>
        /// True when any non-empty overhead item belongs to the item group "body", "zombie" or
        /// "corpse".
        /// </summary>
        static bool Carrying(PlayerData pd)
        {
            var items = pd.OverheadItems;
            if (items == null)
            {
                return false;
            }
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var groups = item != null && !item.IsEmpty && item.Definition != null ? item.Definition.itemGroupIds : null;
                if (groups != null)
                {
                    if (groups.Contains("body") || groups.Contains("zombie") || groups.Contains("corpse"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the type by name once, even when it is absent, then reads its static property;
        /// no such type, or an error, gives false.
        /// </summary>
        static bool AlmanacWalking()
        {
            try
            {
                if (!_almanacLooked)
                {
                    _almanacLooked = true;
                    var type = AccessTools.TypeByName("Almanac.Hud.AutoWalk");
                    _almanacWalking = type != null ? AccessTools.Property(type, "Walking") : null;
                }
                return _almanacWalking != null && (bool) _almanacWalking.GetValue(null, null);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists, once, the other Harmony owners of the clean-up and teleport methods, leaving out
        /// this mod's own id.
        /// </summary>
        static void LogOwnersOnce()
        {
            if (_ownersLogged)
            {
                return;
            }
            _ownersLogged = true;
            try
            {
                var owners = new List<string>();
                foreach (var method in new[] { _optMethod, _teleportMethod })
                {
                    var patches = method != null ? Harmony.GetPatchInfo(method) : null;
                    if (patches != null)
                    {
                        foreach (var owner in patches.Owners)
                        {
                            if (owner != Guid && !owners.Contains(owner))
                            {
                                owners.Add(owner);
                            }
                        }
                    }
                }
                Log.LogInfo(owners.Count == 0 ? "no other mod patches the door code" : "other mods patching the door code: " + string.Join(", ", owners.ToArray()));
            }
            catch
            {
            }
        }

        /// <summary>
        /// On arrival, restores the black pause, starts the short walk-in cooldown, and logs the
        /// door's time, clean-up decision, fade choice and memory.
        /// </summary>
        static void Teleported()
        {
            RestoreDelay();
            _noWalkInUntil = Time.unscaledTime + WalkInCooldownSeconds;
            if (_doorAt < 0)
            {
                return;
            }
            try
            {
                var seconds = (double) (Clock.ElapsedTicks - _doorAt) / Stopwatch.Frequency;
                var line = "door: " + seconds.ToString("0.00") + " s to the new place, " + (_decision ?? "the game's clean-up wasn't called");
                // Clean-up time is appended only for full runs, and only when StripPost measured
                // one during this door.
                if (_cleanMs >= 0 && _decision != null && _decision.StartsWith("full"))
                {
                    line = line + " took " + _cleanMs.ToString("0") + " ms";
                }
                line = line + ", " + _fadeWhy + ", memory " + Mb(GC.GetTotalMemory(false)) + " + " + Mb(Native()) + " MB";
                Log.LogInfo(line);
            }
            catch
            {
            }
            _doorAt = -1;
        }

        /// <summary>
        /// Starts a fresh per-type tally for this strip pass; counting stays off unless the
        /// detailed log is on.
        /// </summary>
        static void StripPre()
        {
            _counting = Verbose.Value;
            Stripped.Clear();
        }

        /// <summary>
        /// Finishes the clean-up timing started by FullRun, logging it directly when no door is
        /// pending, then prints the tally, largest count first.
        /// </summary>
        static void StripPost()
        {
            if (_cleanAt >= 0)
            {
                _cleanMs = (Clock.ElapsedTicks - _cleanAt) * 1000.0 / Stopwatch.Frequency;
                _cleanAt = -1;
                if (_doorAt < 0)
                {
                    Log.LogInfo(_decision + " took " + _cleanMs.ToString("0") + " ms");
                }
            }
            if (!_counting)
            {
                return;
            }
            _counting = false;
            Log.LogInfo(Stripped.Count == 0
                ? "editor-only components removed: none"
                : "editor-only components removed: " + string.Join(", ", Stripped.OrderByDescending(p => p.Value).Select(p => p.Key + " " + p.Value)));
        }

        /// <summary>
        /// Counts each stripped component by its type name while counting is on.
        /// </summary>
        static void DestroyPre(Component __0)
        {
            if (!_counting || __0 == null)
            {
                return;
            }
            var name = __0.GetType().Name;
            int count;
            Stripped.TryGetValue(name, out count);
            Stripped[name] = count + 1;
        }
    }
}
