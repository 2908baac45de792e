/*
 * Each test starts the mod through the Play helpers, optionally with settings text and a game
 * language, then drives the game with Do commands or direct Engine and Player calls. It checks
 * four things: the log lines, the written settings file (Cfg), the list of game events (Game) and
 * the summary of the last door (LastDoor). The expected numbers come from the mod's defaults, as
 * J01 to J03 show: fades of 0.15 s, a black pause cut to 0.10 s, and a full clean-up every 10
 * doors or after +300 MB.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using GK2.Framework;
using HarmonyLib;
using UnityEngine;
using Xunit;

/// <summary>One test a job: what the player or the log sees when it runs.</summary>
public class Jobs : Play
{
    /// <summary>
    /// MainGame's HiddenOptimization is looked up by name so Harmony can report who patches it. J01
    /// and J16 read its owners to see whether the mod's patch is present.
    /// </summary>
    private static readonly System.Reflection.MethodInfo Cleanup = AccessTools.Method(typeof(MainGame), "HiddenOptimization");

    [Fact]
    public void J01_load_binds_the_settings_patches_the_game_and_logs_the_load_line()
    {
        Start();
        Assert.Contains(Log, l => l.StartsWith("[Info   : GK2 Faster Doors] GK2 Faster Doors 0.3.2 loaded (full clean-up every 10 doors or after +300 MB;"));
        Assert.Contains("[1 Transitions]", Cfg);
        Assert.Contains("FadeSeconds = 0.15", Cfg);
        Assert.Contains("gk2.fasterdoors", Harmony.GetPatchInfo(Cleanup).Owners);
    }

    [Fact]
    public void J02_most_doors_skip_the_clean_up()
    {
        Start();
        Do("door gate", "door exit");
        Assert.Contains("clean-up skipped (2 since the last full one", LastDoor);
        // The count is 1 because the skipped doors add nothing to it.
        Assert.Equal(1, MainGame.Cleanups);
    }

    [Fact]
    public void J03_a_door_fades_and_pauses_shorter_then_gets_its_pause_back()
    {
        Start();
        Do("door gate");
        // The last four events of one door are checked in order. The 0.10 s pause is the shortened
        // one, and the 0.3 s checked next is the game's value put back once the door is done.
        Assert.Equal(new[] { "fade to black 0.15 s", "black pause 0.10 s", "player at church door in church", "fade back 0.15 s" }, Game.Skip(Game.Count - 4));
        Assert.Contains("quick fades (door)", LastDoor);
        Assert.Equal(0.3f, Door("gate").Target.delayInFade);
    }

    [Fact]
    public void J04_a_door_inside_the_area_cuts_without_black()
    {
        Start();
        Do("door shed");
        Assert.Equal("player at shed in village", Game.Last());
        Assert.DoesNotContain(Game, e => e.StartsWith("fade"));
        Assert.Contains("cut (door)", LastDoor);
        // donNotFade stays false, so the cut happens without leaving that flag set on the door.
        Assert.False(Door("shed").Target.donNotFade);
    }

    [Fact]
    public void J05_sleep_runs_the_clean_up()
    {
        Start();
        // The 300 s frame comes first because the sleep clean-up only runs 300 s after the last
        // full run (see Rules).
        Engine.Frame(300f);
        Do("sleep");
        Assert.Contains(Log, l => l.Contains("full clean-up (while sleeping)"));
        Assert.Equal(2, MainGame.Cleanups);
    }

    [Fact]
    public void J06_grown_memory_and_low_ram_clean_up_under_black_at_a_door()
    {
        Start();
        // The player first goes through the shed once and waits 240 frames. Memory then grows by
        // 1100 MB and free RAM drops to 32 MB, so the second shed door, normally a cut, fades to
        // black instead.
        Do("door shed", "frames 240", "grow 1100", "ram 32", "door shed");
        Assert.Contains(Log, l => l.Contains("this door cleans up under black"));
        Assert.Contains("through black to clean up (RAM low)", LastDoor);
        var black = Game.LastIndexOf("fade to black 0.15 s");
        // The clean-up must sit between the fade to black and the pause, so it happens while the
        // screen is black.
        Assert.Equal(new[] { "memory clean-up", "black pause 0.10 s" }, Game.Skip(black + 1).Take(2));
    }

    [Fact]
    public void J07_esc_opens_the_pause_menu_before_the_screenshot_is_encoded()
    {
        Start();
        Do("esc");
        Assert.Contains(Game, e => e.StartsWith("pause menu open after") && e.EndsWith("screenshot not encoded yet"));
        // The screenshot is encoded off the main thread, so this waits up to 500 × 10 ms = 5 s for
        // the bytes.
        for (var i = 0; i < 500 && BugReportScreenshot.bytes == null; i++)
        {
            Thread.Sleep(10);
        }
        var png = BugReportScreenshot.bytes;
        // Bytes 1 to 3 of any PNG file spell "PNG" (the PNG signature), so this checks the format
        // before decoding.
        Assert.Equal("PNG", Encoding.ASCII.GetString(png, 1, 3));
        var tex = new Texture2D(1, 1);
        Assert.True(tex.LoadImage(png));
        Assert.Equal(1920, tex.width);
    }

    [Fact]
    public void J08_walking_into_a_door_uses_it()
    {
        // WalkIn is off unless this setting turns it on.
        Start("[4 Doors]\nWalkIn = true\n");
        Do("walk shed");
        Assert.Contains(Log, l => l.EndsWith("walk-in: shed used without E"));
        Assert.Equal("shed", Player.Point);
    }

    [Fact]
    public void J09_the_on_off_key_switches_the_mod_with_a_notice()
    {
        Start("[Debug]\nToggle = F8\n");
        Do("key F8");
        // With the mod off, the next door uses the game's own fades, and a second press turns it
        // back on.
        Assert.Equal("notice: Faster Doors: off - doors as in the unmodded game", Game.Last());
        Do("door gate");
        Assert.Contains("game's fades (switched off)", LastDoor);
        Do("key F8");
        Assert.Equal("notice: Faster Doors: on", Game.Last());
    }

    [Fact]
    public void J10_the_detailed_log_tells_each_decision_and_what_was_stripped()
    {
        Start("[Debug]\nVerbose = true\n");
        Do("frames 1");
        Assert.Contains(Log, l => l.Contains("full clean-up (scene load): managed"));
        // Only the detailed log lists the removed components with their counts.
        Assert.Contains(Log, l => l.EndsWith("editor-only components removed: GizmoMarker 2, SceneNote 1"));
        Do("door gate");
        Assert.Contains(Log, l => l.Contains("] door: clean-up skipped (1 since the last one"));
        Assert.Contains("s to the new place, clean-up skipped (1", LastDoor);
    }

    [Fact]
    public void J11_diagnostics_name_the_rival_door_mods()
    {
        Start("[Debug]\nDiagnostics = true\n");
        // Adding this entry makes GK2 Performance look loaded at 1.2.0. Instant Transitions has no
        // entry, so it is reported as not loaded.
        Chainloader.PluginInfos["gk2.performance"] = new PluginInfo { Metadata = new BepInPlugin("gk2.performance", "GK2 Performance", "1.2.0") };
        Do("frames 1");
        Assert.Contains(Log, l => l.Contains("[Diag] Faster Doors 0.3.2 other door mods: Instant Transitions (modder-a.gk2.instanttransitions) not loaded; GK2 Performance (gk2.performance) loaded 1.2.0; FPS Boost"));
        Assert.Contains(Log, l => l.StartsWith("[Warning: GK2 Faster Doors] GK2 Performance is installed too"));
    }

    [Fact]
    public void J12_settings_under_the_old_sections_move_to_the_new_ones()
    {
        // Values under the old [General], [Hotkeys] and [Transitions] sections end up in the new
        // sections. The old Enabled = false reappears as SkipCleanup = false, and the old section
        // headers are gone.
        Start("[General]\nEnabled = false\nFullCleanupEveryDoors = 4\n\n[Hotkeys]\nToggle = F8\n\n[Transitions]\nFadeSeconds = 0.2\n");
        Assert.Contains("SkipCleanup = false", Cfg);
        Assert.Contains("FullCleanupEveryDoors = 4", Cfg);
        Assert.Contains("Toggle = F8", Cfg);
        Assert.Contains("FadeSeconds = 0.2", Cfg);
        Assert.DoesNotContain("[General]", Cfg);
        Assert.DoesNotContain("[Hotkeys]", Cfg);
    }

    [Fact]
    public void J13_the_settings_are_registered_in_the_framework_with_section_titles()
    {
        Start(lang: "de");
        var controls = FrameworkApi.SettingsOf("gk2.fasterdoors").Controls;
        // 13 settings are registered. The German label and section title show that the game
        // language "de" reaches the framework texts.
        Assert.Equal(13, controls.Count);
        Assert.Contains(controls, c => c.ToString() == "float slider 1 Transitions.FadeSeconds = 0.15 0.05..0.3 step 0.01, \"Überblendungsdauer\", order 2");
        Assert.Equal("Übergänge", FrameworkLocalization.Get("gk2.fasterdoors", "sections.1 Transitions"));
        Assert.True(File.Exists(Path.Combine(FrameworkLocalization.GetLocalizationDirectory("gk2.fasterdoors"), "zh_cn.json")));
    }

    [Fact]
    public void J14_the_settings_window_shows_the_sheet_and_changes_values()
    {
        Start("[Debug]\nToggle = F8\n");
        Do("key F10");
        var texts = Host.Texts();
        Assert.Contains("[Faster Doors]", texts);
        Assert.Contains("[Codex - not installed]", texts);
        Assert.Contains("Transitions", texts);
        Assert.Contains("Fade length", texts);
        Assert.Contains("Seconds the screen stays black before the move (the game: 0.3).", texts);
        Assert.Contains("[0.15]", texts);
        // HardCut flips from its default true to false. FadeSeconds goes up one 0.01 step, from
        // 0.15 to 0.16. FullCleanupEveryDoors goes down one step, from 10 to 9.
        Do("click 1 Transitions.HardCut", "click 1 Transitions.FadeSeconds +", "click 2 Memory clean-up.FullCleanupEveryDoors -");
        Assert.Contains("HardCut = false", Cfg);
        Assert.Contains("FadeSeconds = 0.16", Cfg);
        Assert.Contains("FullCleanupEveryDoors = 9", Cfg);
        // While Debug.Toggle is waiting for a key, F8 with LeftShift is stored as the new binding
        // instead of toggling the mod, so no notice appears.
        Do("click Debug.Toggle", "key F8 LeftShift");
        Assert.Contains("Toggle = LeftShift + F8", Cfg);
        Assert.DoesNotContain(Game, e => e.StartsWith("notice"));
        Assert.Contains("[LeftShift + F8]", Host.Texts());
        // Escape cancels the capture and keeps the previous binding, while Backspace clears it to
        // an empty value.
        Do("click Debug.Toggle", "key Escape");
        Assert.Contains("[LeftShift + F8]", Host.Texts());
        Do("click Debug.Toggle", "key Backspace");
        Assert.Contains("Toggle = \n", Cfg);
        Do("click 1 Transitions.HardCut ?", "click Codex - not installed");
        Assert.Contains(Host.Texts(), t => t.StartsWith("A door or map travel that stays inside the same area doesn't fade at all"));
        Assert.Contains("Opening in your browser: Codex", Host.Texts());
        // A non-zero keyboardControl means a text field has focus, so F10 is ignored and the
        // window stays open. With it back at 0, F10 closes the window.
        GUIUtility.keyboardControl = 1;
        Do("key F10");
        Assert.Contains("Fade length", Host.Texts());
        GUIUtility.keyboardControl = 0;
        Do("key F10");
        Assert.DoesNotContain("Fade length", Host.Texts());
    }

    [Fact]
    public void J15_the_texts_follow_the_game_language()
    {
        Start(lang: "de");
        Do("key F10");
        var texts = Host.Texts();
        Assert.Contains("Übergänge", texts);
        Assert.Contains("Überblendungsdauer", texts);
    }

    [Fact]
    public void J16_unloading_unpatches_but_quitting_does_not()
    {
        Start();
        // Destroying the plugin's object removes its patches. Application.Quit leaves them, so the
        // last line unpatches by hand and later tests start unpatched.
        Object.Destroy(Chainloader.PluginInfos["gk2.fasterdoors"].Instance.gameObject);
        Assert.DoesNotContain("gk2.fasterdoors", Harmony.GetPatchInfo(Cleanup).Owners);
        Start();
        Application.Quit();
        Assert.Contains("gk2.fasterdoors", Harmony.GetPatchInfo(Cleanup).Owners);
        new Harmony("tests").UnpatchAll("gk2.fasterdoors");
    }
}
