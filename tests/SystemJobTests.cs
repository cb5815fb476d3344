/*
 * Tests the desktop program in two ways. Some tests script a separate player process with text
 * commands such as move, down, up, wait, key, tray, window, screen and quit, then read the object
 * dump that each "screen" command prints. Other tests load the scene inside this process and step
 * frames by hand, moving the cursor and opening windows through user32 imports. Helpers build the
 * command strings, cut the output into screens, and read positions, line matches and config.dat
 * values out of them. Many assertions depend on pixel coordinates of the settings panel and the
 * settings button, so a layout change breaks them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 17-30 and 32 (../shared/jobs.md): the player as a user starts it, or in-process where the player cannot show it.
public class SystemJobTests
{
    [DllImport("user32.dll")] static extern bool SetCursorPos(int x, int y);
    [DllImport("user32.dll")] static extern void mouse_event(uint flags, int dx, int dy, uint data, UIntPtr extra);
    [DllImport("user32.dll")] static extern IntPtr StandIn_OpenWindow(uint pid, string title, int fullscreen);
    [DllImport("user32.dll")] static extern void StandIn_CloseWindow();
    [DllImport("user32.dll")] static extern IntPtr StandIn_DeletedTab();

    /// <summary>
    /// Each script ends with a wait, so the next command runs only after the click has had time to
    /// be handled. OpenSettings clicks the settings button at (1856, 982), the same point that
    /// later tests click again to close the panel.
    /// </summary>
    const string OpenSettings = "wait 0.5\nmove 1856 982\ndown\nup\nwait 0.5\n";
    const string GadgetsTab = "move 290 440\ndown\nup\nwait 0.3\n";
    const string CloseSettings = "move 540 70\ndown\nup\nwait 0.3\n";

    // Drags the preset at (x, y) of the open settings panel onto the desktop at (tx, ty).
    static string Drag(int x, int y, int tx, int ty) =>
        $"move {x} {y}\ndown\nwait 0.2\nmove {x + 20} {y - 10}\nwait 0.1\nmove {(x + tx) / 2} {(y + ty) / 2}\nwait 0.1\nmove {tx} {ty}\nwait 0.2\nup\nwait 0.5\n";

    /// <summary>
    /// Each dump begins with this marker, and Skip(1) drops the text before the first one, so s[0]
    /// is the first screen. A segment also holds any log lines printed after its dump and before
    /// the next one. Output with no screen gives an empty array.
    /// </summary>
    static string[] Screens(string output) => output.Split(new[] { "MainThreadDispatcher pos=" }, StringSplitOptions.None).Skip(1).ToArray();

    /// <summary>
    /// The name must be followed by a space, so "Cat(Clone)" does not match "Cat(Clone)/pupils".
    /// Returns null when the object is not in the dump, which tests use to check that an object is
    /// gone.
    /// </summary>
    static string Line(string screen, string name) => screen.Split('\n').FirstOrDefault(l => l.StartsWith(name + " "));

    // pos x, pos y, scale x of the object with that path in a screen.
    static float[] Pos(string screen, string name)
    {
        // The z value of pos is matched but not captured, so the groups are pos x, pos y and scale
        // x, parsed with the invariant culture. If the line is missing, Line returns null and
        // Regex.Match throws.
        var m = Regex.Match(Line(screen, name), @"pos=\(([-\d.]+), ([-\d.]+), [-\d.]+\) scale=\(([-\d.]+)");
        return new[] { 1, 2, 3 }.Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
    }

    /// <summary>
    /// Counts non-overlapping literal matches; Regex.Escape keeps parentheses, dots and slashes in
    /// the text literal.
    /// </summary>
    static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

    // config.dat as SaveLoadManager writes it.
    static object[] Config(PlayerProcess p)
    {
        // The reads must follow the writer field by field: int, float, float, bool, bool, string,
        // three bools, int, bool, bool. One wrong type shifts every later value. Tests use index 3
        // for autostart and index 7 for the settings button.
        using (var r = new BinaryReader(File.OpenRead(p.Path_("Saves/config.dat"))))
            return new object[] { r.ReadInt32(), r.ReadSingle(), r.ReadSingle(), r.ReadBoolean(), r.ReadBoolean(), r.ReadString(),
                r.ReadBoolean(), r.ReadBoolean(), r.ReadBoolean(), r.ReadInt32(), r.ReadBoolean(), r.ReadBoolean() };
    }

    // The scene in this process (Saves/ beside the data folder cleared first); always unloaded.
    static void InScene(Action test, bool debug = false)
    {
        // Deletes Saves so that a config from an earlier run cannot load. Debug is set inside the
        // build callback, before the first frame. One 0.02 s frame runs before the test body, and
        // finally unloads the scene even when an assertion throws.
        SceneBuilder.MakeBuildFolder();
        string saves = Path.Combine(Path.GetDirectoryName(Application.dataPath), "Saves");
        if (Directory.Exists(saves)) Directory.Delete(saves, true);
        EngineHost.LoadScene(() => { SceneBuilder.Build(); SceneBuilder.Main.Debug = debug; });
        try { EngineHost.RunFrame(0.02f); test(); }
        finally { EngineHost.UnloadScene(); }
    }

    /// <summary>
    /// Simulated time is n times dt; for example, Frames(3, 0.6f) advances 1.8 s.
    /// </summary>
    static void Frames(int n, float dt) { for (int i = 0; i < n; i++) EngineHost.RunFrame(dt); }

    [Fact]
    public void Cat_PupilsFollowCursorAndMouthOpensOnPressWhileSelected()
    {
        var p = new PlayerProcess();
        // Drag(110, 590, 900, 400) passes through (130, 580) and the midpoint (505, 495) before
        // dropping the cat. The following click closes the panel. The screens are: cursor left of
        // the cat, cursor right of it, pressed over it, just released, and 1.3 s later.
        var s = Screens(p.Run(OpenSettings + GadgetsTab + Drag(110, 590, 900, 400) + "move 1856 982\ndown\nup\nwait 1.5\n" +
            "move 700 400\nwait 0.4\nscreen\nmove 1100 400\nwait 0.4\nscreen\nmove 900 400\nwait 0.2\ndown\nwait 0.4\nscreen\nup\nwait 0.3\nscreen\nwait 1.3\nscreen\nquit"));
        // The 0.02 margin requires the pupils to move clearly to the side of the cat's own x, not
        // merely to differ from it.
        float cat = Pos(s[0], "Cat(Clone)")[0];
        Assert.True(Pos(s[0], "Cat(Clone)/pupils")[0] < cat - 0.02f);
        Assert.True(Pos(s[1], "Cat(Clone)/pupils")[0] > cat + 0.02f);
        // The mouth appears on press, is still there 0.3 s after release, and is gone after a
        // further 1.3 s.
        Assert.Null(Line(s[1], "Cat(Clone)/mouth"));
        Assert.NotNull(Line(s[2], "Cat(Clone)/mouth"));
        Assert.NotNull(Line(s[3], "Cat(Clone)/mouth"));
        Assert.Null(Line(s[4], "Cat(Clone)/mouth"));

        // Far from the cursor the pupils glance at a new random point every 1 to 4 seconds (12 s: 2 to 6 glances).
        InScene(() =>
        {
            var pupils = UnityEngine.Object.Instantiate(SceneBuilder.CatPrefab).GetComponent<Cat>().pupils.transform;
            SetCursorPos(0, 0);
            var seen = new System.Collections.Generic.HashSet<(float, float)>();
            // The set holds the starting position plus one entry for each distinct glance, so
            // repeated positions within the 12 one-second frames add nothing.
            for (int i = 0; i < 12; i++) { EngineHost.RunFrame(1f); seen.Add((pupils.position.x, pupils.position.y)); }
            Assert.InRange(seen.Count, 3, 7); // not every frame
        });
    }

    [Fact]
    public void Ghost_InFlightModeFollowsAndFacesCursorWithLeavesTrailing()
    {
        var p = new PlayerProcess();
        // The ghost is dropped at (1300, 400). The cursor then goes below and to the left of it,
        // with screens at 0.3 s and 2.8 s. After that the cursor goes to the upper right.
        var s = Screens(p.Run(OpenSettings + GadgetsTab + Drag(220, 590, 1300, 400) + "move 1856 982\ndown\nup\nwait 0.3\n" +
            "move 300 800\nwait 0.3\nscreen\nwait 2.5\nscreen\nmove 1800 100\nwait 1.5\nscreen\nquit"));
        float[] before = Pos(s[0], "Ghost(Clone)"), after = Pos(s[1], "Ghost(Clone)");
        // A lower cursor on screen gives a lower world y, so both x and y must fall, x by more
        // than 0.5 units.
        Assert.True(after[0] < before[0] - 0.5f && after[1] < before[1]);
        Assert.True(after[2] > 0);
        // While the ghost moves left, leaf01 and leaf02 must have a greater x than the ghost, that
        // is, lie behind it. A negative scale x after the cursor moves right shows that it faces
        // the other way.
        Assert.True(Pos(s[1], "leaf01")[0] > after[0] && Pos(s[1], "leaf02")[0] > after[0]);
        Assert.True(Pos(s[2], "Ghost(Clone)")[2] < 0);
    }

    [Fact]
    public void GridLines_DrawnOnOpenAndSizeChange_ClearedWhenOffOrClosed()
    {
        var p = new PlayerProcess();
        // The screens are: panel opened, after the size click at (260, 280), grids switched off at
        // (195, 180), switched on again, and panel closed.
        var s = Screens(p.Run(OpenSettings + "screen\nmove 260 280\ndown\nup\nwait 0.3\nscreen\nmove 195 180\ndown\nup\nwait 0.3\nscreen\n" +
            "down\nup\nwait 0.3\nscreen\n" + CloseSettings + "screen\nquit"));
        // The count starts at 30 and drops to 23 after the size change. The checks with plain
        // "GridLine" in s[2] and s[4] catch a leftover line anywhere in the dump.
        Assert.Equal(19 + 11, Count(s[0], "GridDrawer/GridLine"));
        Assert.Equal(12 + 11, Count(s[1], "GridDrawer/GridLine"));
        Assert.Contains("(-7.14, -5.00, 0.00)", s[1]);
        Assert.Equal(0, Count(s[2], "GridLine"));
        Assert.Equal(12 + 11, Count(s[3], "GridDrawer/GridLine"));
        Assert.Equal(0, Count(s[4], "GridLine"));
    }

    [Fact]
    public void AllignToGridController_ShiftHeldOrGridsOff_ElementsNotSnapped()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        // Shift is pressed before the button is released and let go after it, so that drop happens
        // with Shift held. The second drag is plain, and the third follows the click that switches
        // the grids off.
        string shift = Drag(110, 590, 903, 411).Replace("wait 0.2\nup\n", "wait 0.2\nkey LeftShift down\nwait 0.2\nup\nwait 0.2\nkey LeftShift up\n");
        var s = Screens(p.Run(OpenSettings + shift + Drag(110, 590, 1303, 411) + "move 195 180\ndown\nup\nwait 0.3\n" +
            Drag(110, 590, 503, 711) + "screen\nquit"));
        var icons = s[0].Split('\n').Where(l => l.StartsWith("Icon(Clone) ")).ToArray();
        Assert.Contains("pos=(-0.53, 1.19,", icons[0]);
        Assert.Contains("pos=(3.61, 1.50,", icons[1]);
        Assert.Contains("pos=(-4.23, -1.58,", icons[2]);
    }

    [Fact]
    public void UISettings_StoredAndSaved_PowerModeCycles()
    {
        var p = new PlayerProcess();
        // Each click waits 0.3 s so the panel can update before the next one.
        string click(int x, int y) => $"move {x} {y}\ndown\nup\nwait 0.3\n";
        var s = Screens(p.Run(OpenSettings + click(260, 280) + click(300, 330) + click(195, 230) + click(195, 130) + click(485, 130) +
            click(195, 180) + click(485, 180) + click(360, 70) + "screen\n" + click(360, 70) + "screen\nquit"));
        // The same button at (360, 70) gives "Power: 2" and then "Power: 0" on the next click.
        // Config is read after Run returns, so it holds what the program saved.
        Assert.Contains("text \"Power: 2\"", s[0]);
        Assert.Contains("text \"Power: 0\"", s[1]);
        Assert.Contains("TextVerGrid rect=(x:480.00, y:730.00, width:140.00, height:40.00) | text \"2.00\"", s[1]);
        object[] c = Config(p);
        Assert.Equal(new object[] { 1.75f, 2f, false, false }, c.Skip(1).Take(4));
        Assert.Equal(new object[] { false, 0, false, false }, c.Skip(8));
    }

    [Fact]
    public void FullScreenProgram_FrameRate1AndTimeStopped_BackTo60WhenItCloses()
    {
        InScene(() =>
        {
            UnityEngine.Object.Instantiate(SceneBuilder.IconPrefab, Vector3.zero, Quaternion.identity);
            // The last argument, 1, opens the window as fullscreen; the Notepad test passes 0.
            StandIn_OpenWindow(1234, "Game", 1);
            Frames(3, 0.6f);
            SetCursorPos(960, 540); // over the icon and away again: the pause holds
            Frames(2, 0.6f);
            SetCursorPos(200, 200);
            Frames(3, 0.6f);
            Assert.Equal(1, Application.targetFrameRate);
            Assert.Equal(0f, Time.timeScale);
            StandIn_CloseWindow();
            Frames(3, 0.6f);
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Equal(1f, Time.timeScale);
        });
    }

    [Fact]
    public void ForegroundWindowChanges_WrittenToDebugLog()
    {
        InScene(() =>
        {
            StandIn_OpenWindow(4321, "Notepad", 0);
            Frames(2, 0.05f);
            StandIn_CloseWindow();
            Frames(2, 0.05f);
            // The two entries must be adjacent and in this order: the program sees Notepad come to
            // the front, then its own window again after the close.
            Assert.Contains("OnForegroundWindowChanged >>>>>>>>>>>>>> Notepad\n OnForegroundWindowChanged >>>>>>>>>>>>>> DesktopShelf", DebugText3.debug);
        });
    }

    [Fact]
    public void Autostart_AppliedToRunKeyAtStart_TrayToggleRemovesAndAddsIt()
    {
        var p = new PlayerProcess();
        // Mono keeps the CurrentUser Run key in this XML file. The expected value is the exe path
        // in quotes, with the slashes of Dir turned to backslashes.
        string run = p.Path_(".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run/values.xml");
        string entry = "<value name=\"DesktopShelf\"\ntype=\"string\">&quot;" + p.Dir.Replace('/', '\\') + "\\DesktopShelf.exe&quot;</value>";
        // The first launch alone must add the entry. Each "tray Auto start" then toggles it, and
        // config index 3 follows the toggle.
        p.Run("wait 0.5\nquit");
        Assert.Contains(entry, File.ReadAllText(run));
        p.Run("wait 0.5\ntray Auto start\nwait 0.5\nquit");
        Assert.DoesNotContain("DesktopShelf", File.ReadAllText(run));
        Assert.Equal(false, Config(p)[3]);
        p.Run("wait 0.5\ntray Auto start\nwait 0.5\nquit");
        Assert.Contains(entry, File.ReadAllText(run));
    }

    [Fact]
    public void Tray_SettingsButtonHiddenAndStored_ExitQuitsAndSaves()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        // Only one screen is expected because "tray Exit" ends the process before the second
        // screen command runs. The second run checks that the hidden button stays hidden after a
        // restart and that the dragged icon was saved.
        string output = p.Run("wait 0.5\ntray Settings button\nwait 0.3\nscreen\ntray Settings\nwait 0.5\n" + Drag(110, 590, 900, 400) +
            "tray Exit\nwait 3\nscreen\nquit");
        Assert.Single(Screens(output));
        Assert.DoesNotContain("SettingsButton pos", Screens(output)[0]);
        Assert.Equal(false, Config(p)[7]);
        var s = Screens(p.Run("wait 0.5\nscreen\ntray Settings button\nwait 0.3\nscreen\nquit"));
        Assert.Contains("Icon(Clone) pos=", s[0]);
        Assert.DoesNotContain("SettingsButton pos", s[0]);
        Assert.Contains("SettingsButton pos", s[1]);
    }

    [Fact]
    public void GlobalKeys_DeleteAndF1_RaiseKeyDownAndUp()
    {
        // Each key event must appear in the output with the [GlobalHotkey] prefix.
        string output = new PlayerProcess().Run("wait 0.3\nkey Delete down\nwait 0.2\nkey Delete up\nwait 0.2\nkey F1 down\nwait 0.2\nkey F1 up\nwait 0.2\nquit");
        foreach (string e in new[] { "KeyDown: Delete", "KeyUp: Delete", "KeyDown: F1", "KeyUp: F1" })
            Assert.Contains("[GlobalHotkey] " + e, output);
    }

    [Fact]
    public void DebugReadouts_ShowUIUnderCursorFrameRateLogAndCollider()
    {
        InScene(() =>
        {
            UnityEngine.Object.Instantiate(SceneBuilder.IconPrefab, Vector3.zero, Quaternion.identity);
            // With debug on, the cursor at (340, 100) lies over the settings panel, and (960, 540)
            // lies over the icon at the origin.
            SceneBuilder.Main.SetEditMode();
            SetCursorPos(340, 100);
            Frames(2, 0.05f);
            Assert.Equal("UI_object_under_cursor  SettingsPanel", UnityEngine.Object.FindObjectOfType<DebugText1>().debugText1.text);
            Assert.StartsWith("FPS 60 | timer", UnityEngine.Object.FindObjectOfType<DebugText2>().debugText2.text);
            Assert.Contains("\n SetFPS60", UnityEngine.Object.FindObjectOfType<DebugText3>().debuText3.text);
            SetCursorPos(960, 540);
            Frames(2, 0.05f);
            Assert.StartsWith("selectedObjColider Icon(Clone)", UnityEngine.Object.FindObjectOfType<DebugText5>().debugText5.text);
        }, debug: true);
    }

    [Fact]
    public void DragOfPressedElement_ArmsSaveTimer()
    {
        InScene(() =>
        {
            // One 100 s frame lets any pending timer fire first, so a stale entry cannot satisfy
            // the check below.
            Frames(1, 100f); // a timer left pending elsewhere fires
            var icon = UnityEngine.Object.Instantiate(SceneBuilder.IconPrefab, Vector3.zero, Quaternion.identity);
            foreach (bool pressedElement in new[] { false, true })
            {
                SetCursorPos(960, 540);
                // Flag 2 presses and flag 4 releases the left button. The false pass must run
                // first because DebugText3.debug is never cleared; in the other order it would
                // still hold the true pass's line.
                mouse_event(2, 0, 0, 0, UIntPtr.Zero);
                Frames(1, 0.05f);
                if (pressedElement) MainScript.elementUnderPressedCursor = icon; // what a press over the desktop selects
                SetCursorPos(1000, 540);
                Frames(1, 0.05f);
                Assert.Equal(pressedElement, DebugText3.debug.Contains("saveTimer = 60  MainScript >> OnDragStarted"));
                mouse_event(4, 0, 0, 0, UIntPtr.Zero);
                Frames(1, 0.05f);
            }
        });
    }

    [Fact]
    public void WindowDetector_AnotherProgramInFrontBlocksSelectionAndCommands()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        // After the icon is dropped and the panel closed, a right click and the clicks that follow
        // type a command into the icon's fields. The icon is then double-clicked once with a
        // Notepad window open and once after that window closes.
        string output = p.Run("wait 0.5\ntray Settings\nwait 0.5\n" + Drag(110, 590, 600, 400) + "tray Settings\nwait 0.3\nrdown\nrup\nwait 0.3\n" +
            "move 600 595\nwait 0.3\ndown\nup\nwait 0.3\nmove 960 545\ndown\nup\nwait 0.2\ntype https://example.org/\nwait 0.2\nmove 1040 590\ndown\nup\n" +
            "move 1500 300\nwait 0.3\ndown\nup\nwait 0.3\nwindow 4321 Notepad normal\nmove 600 400\nwait 0.3\ndown\nup\ndown\nup\nwait 0.5\nscreen\n" +
            "window close\nmove 601 400\nwait 0.3\ndown\nup\ndown\nup\nwait 0.5\nscreen\nquit");
        string[] s = Screens(output);
        Assert.DoesNotContain("color=", Line(s[0], "Icon(Clone)"));
        // Only the text before the first screen is checked here. Because s[0] also holds the logs
        // printed up to the second dump, the command must run on the second double-click alone,
        // while the icon shows the 0.700 tint.
        Assert.DoesNotContain("ExecuteCommand >>> https://example.org/", output.Substring(0, output.IndexOf("MainThreadDispatcher pos=")));
        Assert.Contains("color=RGBA(0.700", Line(s[1], "Icon(Clone)"));
        Assert.Contains("ExecuteCommand >>> https://example.org/", s[0]);
    }

    [Fact]
    public void Taskbar_DeleteTabRemovesTheWindowsButton()
    {
        // The test checks that DeleteTab hands this handle on unchanged; StandIn_DeletedTab
        // returns the handle it received.
        TaskbarManager.DeleteTab(new IntPtr(0x10010));
        Assert.Equal(new IntPtr(0x10010), StandIn_DeletedTab());
    }

    [Fact]
    public void SettingsSpriteButton_AboveTaskbar_PressedWhileHeld_FirstLaunchIndicator()
    {
        // The screens show the button at rest, held down for 0.3 s, and released.
        var s = Screens(new PlayerProcess().Run("wait 0.5\nscreen\nmove 1856 982\ndown\nwait 0.3\nscreen\nup\nwait 0.3\nscreen\nquit"));
        float[] rest = Pos(s[0], "SettingsButton");
        // The button's y minus 0.32 must stay above -5 + 48/108.
        Assert.True(rest[1] - 0.32f > -5f + 48 / 108f);
        Assert.NotNull(Line(s[0], "SettingsButton/Indicator"));
        float[] held = Pos(s[1], "SettingsButton");
        // While held, the button shifts by 0.01 to 0.03 on both axes. After release it is back at
        // the exact same values, and the indicator is gone after this first press.
        Assert.InRange(rest[0] - held[0], 0.01f, 0.03f);
        Assert.InRange(rest[1] - held[1], 0.01f, 0.03f);
        Assert.Equal(rest, Pos(s[2], "SettingsButton"));
        Assert.Null(Line(s[2], "SettingsButton/Indicator"));
    }
}
