/*
 * Checks the rules behind the jobs one at a time: when the full clean-up runs, which transitions
 * get the quick fades, the limits on fade length and black pause, the sleep and low-RAM clean-ups,
 * and walk-in doors. It also covers hotkeys, settings moved from old names, text fallbacks, the
 * settings sheet and shared screenshots. Where a rule lives in a helper of the mod, Call reaches
 * it by class and method name with the given arguments, and the test asserts on the returned
 * value.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on.</summary>
public class Rules : Play
{
    [Fact]
    public void Clean_up_runs_in_full_on_the_first_door_every_nth_door_after_growth_and_on_scene_loads()
    {
        // With a period of 3, the first door (gate) runs the full clean-up. Exit and gate are then
        // skipped (1 and 2 since), and the next exit is door 3 of 3 and runs it again.
        Start("[2 Memory clean-up]\nFullCleanupEveryDoors = 3\n");
        PressE("gate");
        Assert.Contains("full clean-up (first door)", LastDoor);
        Do("door exit", "door gate");
        Assert.Contains("clean-up skipped (2 since", LastDoor);
        Do("door exit");
        Assert.Contains("full clean-up (door 3 of 3)", LastDoor);
        // 400 MB of growth passes the default +300 MB limit, so the door runs the full clean-up
        // even though the count has not reached 3.
        Do("frames 240", "grow 400", "door gate");
        Assert.Contains("full clean-up (memory +400 MB)", LastDoor);
        Do("load church");
        // 2 scene-load clean-ups: one from the start and one from loading the church.
        Assert.Equal(2, Count("full clean-up (scene load) took"));
    }

    [Fact]
    public void Clean_up_runs_in_full_on_every_door_while_skipping_or_the_mod_is_off()
    {
        Start("[2 Memory clean-up]\nSkipCleanup = false\n");
        Do("door gate");
        Assert.Contains("full clean-up (off)", LastDoor);
        Start("[Debug]\nToggle = F8\n");
        // When F8 switches the mod off, every door runs the full clean-up, the same as with
        // SkipCleanup false.
        Do("key F8", "door gate");
        Assert.Contains("full clean-up (switched off)", LastDoor);
    }

    [Fact]
    public void Only_moves_the_player_starts_are_faster()
    {
        Start();
        // Fights, doors with a window open, cutscenes and transitions started by scripts keep the
        // game's fades and its 0.30 s fade back. Map travel and plain doors get the quick fades.
        Do("fight");
        Assert.Contains("game's fades (fight)", LastDoor);
        Assert.Equal("fade back 0.30 s", Game.Last());
        Do("map church");
        Assert.Contains("quick fades (map)", LastDoor);
        Do("window open", "door exit", "window close");
        Assert.Contains("game's fades (a window is open)", LastDoor);
        // The cutscene control is handed back before the next step, so that only "script" decides
        // that door.
        Player.TakeControl(TakenControlType.Cutscene);
        Do("door gate");
        Assert.Contains("game's fades (cutscene)", LastDoor);
        Player.ReturnControl(TakenControlType.Cutscene);
        Do("script");
        Assert.Contains("game's fades (not started by the player)", LastDoor);
        Do("cutscene");
        Assert.Contains("no fade", LastDoor);
    }

    [Fact]
    public void Fades_are_clamped_and_other_fades_during_a_door_keep_their_length()
    {
        // 0.01 is below the 0.05 minimum of the slider range, so the door fades at 0.05 s. The
        // second fade started during the door keeps its 0.30 s.
        Start("[1 Transitions]\nFadeSeconds = 0.01\n");
        Player.PlayerInteractionComponent.WgoUnderInteraction = Door("gate");
        Engine.Press(KeyCode.E);
        Engine.Frame();
        new GameObject("another fade").AddComponent<UIFade>().FadeIn(0.3f, null);
        Do("frames 1");
        Assert.Equal(new[] { "fade to black 0.05 s", "fade to black 0.30 s" }, Game.Where(e => e.StartsWith("fade to")));
        Assert.Equal("fade back 0.05 s", Game.Last());
    }

    [Fact]
    public void The_black_pause_is_only_shortened_and_put_back()
    {
        Start();
        // A pause already shorter than 0.10 s is left at 0.05 and not raised. Exit keeps the
        // game's 0.3 afterwards, because the value is only changed for the length of the door.
        Door("gate").Target.delayInFade = 0.05f;
        Do("door gate", "door exit");
        Assert.Equal(new[] { "black pause 0.05 s", "black pause 0.10 s" }, Game.Where(e => e.StartsWith("black")));
        Assert.Equal(0.05f, Door("gate").Target.delayInFade);
        Assert.Equal(0.3f, Door("exit").Target.delayInFade);
    }

    [Fact]
    public void Sleep_cleans_up_once_per_sleep_and_300_s_after_any_full_run()
    {
        Start();
        // The first sleep comes before 300 s have passed since the start's scene-load clean-up, so
        // nothing runs.
        Do("sleep", "wake");
        Assert.Equal(0, Count("(while sleeping)"));
        Engine.Frame(300f);
        Do("sleep", "frames 60");
        Assert.Equal(1, Count("(while sleeping)"));
        // The sleep clean-up ran about 300 s in, so 298 s later the 300 s gap is not yet over and
        // the new sleep does nothing.
        Engine.Frame(298f);
        Do("wake", "sleep");
        Assert.Equal(1, Count("(while sleeping)"));
    }

    [Fact]
    public void Ram_is_low_only_with_a_baseline_1000_MB_of_growth_and_little_RAM_left()
    {
        Start();
        // The first door has no baseline yet, so 1100 MB of growth with 32 MB free still cuts.
        Do("grow 1100", "ram 32");
        PressE("shed");
        Assert.Contains("cut (door)", LastDoor);
        // Next, 900 MB is under the 1000 MB needed, and 16384 MB of RAM is not low. Only 1100 MB
        // of growth together with 32 MB free sends the fourth shed door through black.
        Do("frames 240", "grow 900", "door shed");
        Assert.Contains("cut (door)", LastDoor);
        Do("frames 240", "ram 16384", "grow 1100", "door shed");
        Assert.Contains("cut (door)", LastDoor);
        Do("frames 240", "ram 32", "grow 1100", "door shed");
        Assert.Contains("through black to clean up (RAM low)", LastDoor);
        Assert.Contains(Log, l => l.Contains("game ") && l.Contains(" of 32 MB, grown 1100 MB"));
    }

    [Fact]
    public void Walk_in_leaves_blocked_doors_alone_and_waits_after_arriving()
    {
        Start("[4 Doors]\nWalkIn = true\n[Debug]\nVerbose = true\n");
        var shed = Door("shed");
        // Each pair blocks walk-in one way and then clears it, and the reason text must appear in
        // the log entry for the left-alone door.
        var blockers = new (System.Action block, System.Action clear, string why)[]
        {
            (() => Do("window open"), () => Do("window close"), "a window is open"),
            (() => shed.Data.Events.Add("talk"), () => shed.Data.Events.Clear(), "an interaction event is waiting on it"),
            (() => MainGame.Instance.GameSave.questSystemData.ReadyToFinish.Add("shed"), () => MainGame.Instance.GameSave.questSystemData.ReadyToFinish.Clear(), "a quest is ready to hand in there"),
            (() => Do("carry body"), () => Do("carry none"), "carrying a body or a zombie"),
            (() => shed.Data.locked = true, () => shed.Data.locked = false, "the door is not usable now"),
        };
        foreach (var blocker in blockers)
        {
            blocker.block();
            Do("walk shed");
            Assert.Contains(Log, l => l.EndsWith("walk-in: shed left alone (" + blocker.why + ")"));
            blocker.clear();
        }
        Assert.Equal(0, Count("used without E"));
        // The last walk is still pending, so one frame after the last blocker is cleared the shed
        // is used.
        Do("frames 1");
        Assert.Equal(1, Count("used without E"));
        // Once the player stands in the shed, walk-in waits: nothing happens within 60 frames, and
        // another use comes after 20 more.
        Player.PlayerInteractionComponent.WgoUnderInteraction = shed;
        Do("frames 60");
        Assert.Equal(1, Count("used without E"));
        Do("frames 20");
        Assert.Equal(2, Count("used without E"));
    }

    [Fact]
    public void A_hotkey_needs_its_key_and_gives_way_to_a_binding_with_more_modifiers()
    {
        Start();
        // No Toggle is set by default, so F8 alone gives no notice.
        Do("key F8");
        Assert.DoesNotContain(Game, e => e.StartsWith("notice"));
        var keys = new ConfigFile(Path.Combine(Path.GetDirectoryName(ConfigPath), "keys.cfg"), false);
        var plain = keys.Bind("Keys", "Plain", new KeyboardShortcut(KeyCode.F));
        var ctrl = keys.Bind("Keys", "Ctrl", new KeyboardShortcut(KeyCode.F, KeyCode.LeftControl));
        // While Ctrl+F is down, the plain F binding gives way to the Ctrl+F binding, which has
        // more modifiers. With only F down, the Ctrl binding is not pressed.
        Engine.Press(KeyCode.F, KeyCode.LeftControl);
        Assert.False((bool) Call("Hotkey", "Down", plain, new[] { ctrl }));
        Assert.True((bool) Call("Hotkey", "Down", ctrl, new[] { plain }));
        Engine.Frame();
        Engine.Press(KeyCode.F);
        Assert.True((bool) Call("Hotkey", "Down", plain, new[] { ctrl }));
        Assert.False((bool) Call("Hotkey", "Down", ctrl, new[] { plain }));
    }

    [Fact]
    public void A_value_already_under_the_new_name_wins_over_the_old_one()
    {
        // When both the old and the new section hold FadeSeconds, the new value (0.25) is kept and
        // the old section is dropped.
        Start("[Transitions]\nFadeSeconds = 0.2\n\n[1 Transitions]\nFadeSeconds = 0.25\n");
        Assert.Contains("FadeSeconds = 0.25", Cfg);
        Assert.DoesNotContain("[Transitions]", Cfg);
    }

    [Fact]
    public void Section_titles_fall_back_by_tag_then_to_English()
    {
        Start();
        // Lookup tries the full tag, then the language part alone, then English. So de-AT gives
        // German and xx gives English. An unknown section gives its name without the leading
        // number.
        Assert.Equal("过场", Call("SectionNames", "Title", "1 Transitions", "zh-CN"));
        Assert.Equal("Transições", Call("SectionNames", "Title", "1 Transitions", "pt"));
        Assert.Equal("Übergänge", Call("SectionNames", "Title", "1 Transitions", "de-AT"));
        Assert.Equal("Transitions", Call("SectionNames", "Title", "1 Transitions", "xx"));
        Assert.Equal("Extra", Call("SectionNames", "Title", "7 Extra", "de"));
    }

    [Fact]
    public void Texts_fall_back_to_English()
    {
        Start();
        // pt-br falls back to Portuguese, while xx and null give the English text. A text with no
        // entry in the table comes back unchanged.
        Assert.Equal("Duração do escurecimento", Call("FwText", "At", "Fade length", "pt-br"));
        Assert.Equal("Fade length", Call("FwText", "At", "Fade length", "xx"));
        Assert.Equal("Fade length", Call("FwText", "At", "Fade length", null));
        Assert.Equal("Not in the table", Call("FwText", "At", "Not in the table", "de"));
    }

    [Fact]
    public void The_sheet_offers_the_bound_settings_in_order_with_steps_where_they_slide()
    {
        Start();
        // The sheet offers 13 keys in order, from FasterTransitions to Verbose, without
        // Diagnostics. Only sliders have a control with a step, so the boolean HardCut and an
        // unknown key give null.
        var keys = (string[]) Call("SaLink", "Keys");
        Assert.Equal(13, keys.Length);
        Assert.Equal("1 Transitions.FasterTransitions", keys.First());
        Assert.Equal("Debug.Verbose", keys.Last());
        Assert.DoesNotContain("Debug.Diagnostics", keys);
        Assert.Equal(0.01f, ((Dictionary<string, object>) Call("SaLink", "Control", "1 Transitions.FadeSeconds"))["step"]);
        Assert.Equal(50f, ((Dictionary<string, object>) Call("SaLink", "Control", "2 Memory clean-up.FullCleanupAfterGrowthMB"))["step"]);
        Assert.Null(Call("SaLink", "Control", "1 Transitions.HardCut"));
        Assert.Null(Call("SaLink", "Control", "Nowhere.Nothing"));
    }

    [Fact]
    public void A_second_screenshot_while_one_is_pending_shares_it_and_calls_back()
    {
        Start();
        int first = 0, second = 0;
        // The second Capture arrives while the first is pending, so it joins that capture, and
        // each callback runs exactly once within two frames.
        BugReportScreenshot.Capture(() => first++);
        BugReportScreenshot.Capture(() => second++);
        Do("frames 2");
        Assert.Equal(1, first);
        Assert.Equal(1, second);
    }
}
