/*
 * Drives a player process with scripts of mouse, keyboard and wait commands, and checks the scene
 * dumps printed by each script's `screen` commands. The tests cover gadget placement, selection,
 * moving, launching commands, the context menu, the shortcut panel, the Delete key and hover
 * growth. Each Run gets one script built from the string helpers below, and Screens splits the
 * output so that s[i] is the i-th `screen` of that run; Line and Tinted then pick a dump line by
 * its prefix. Every coordinate is a fixed screen pixel, so the scripts only work while the
 * player's buttons, menus and grid cells sit where these numbers expect. The restart test expects
 * a second Run on the same player to show what the first left.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// Jobs 9-16 (placing, selecting, moving, running and editing elements), through the player as a user does.
public class EditJobTests
{
    /// <summary>
    /// Presses the settings button with no pause after the move; the trailing half second lets the
    /// panel open before the next command.
    /// </summary>
    const string OpenSettings = "move 1856 982\ndown\nup\nwait 0.5\n";
    const string GadgetsTab = "move 290 440\ndown\nup\nwait 0.5\n";
    static readonly string CloseSettings = Click(540, 70);
    // Icons dropped at (960, 400) and (1400, 400) snap to these cells (screen 918,378 and 1350,378).
    const string IconA = "Icon(Clone) pos=(-0.39, 1.50", IconB = "Icon(Clone) pos=(3.61, 1.50";
    /// <summary>
    /// Leaves the settings panel open, so tests that need to leave edit mode append CloseSettings
    /// after it.
    /// </summary>
    static readonly string TwoIcons = OpenSettings + Drag(110, 590, 960, 400) + Drag(110, 590, 1400, 400);

    /// <summary>
    /// The pause after the move comes before the press, and press and release follow each other
    /// directly; one click adds 0.4 s of script time.
    /// </summary>
    static string Click(int x, int y) => $"move {x} {y}\nwait 0.1\ndown\nup\nwait 0.3\n";
    /// <summary>
    /// The 0.4 s wait after the release gives the context menu time to appear before the next
    /// command clicks into it.
    /// </summary>
    static string RightClick(int x, int y) => $"move {x} {y}\nwait 0.1\nrdown\nrup\nwait 0.4\n";
    /// <summary>
    /// The two press-release pairs have no wait between them, so they count as one double click
    /// whatever the interval.
    /// </summary>
    static string DoubleClick(int x, int y) => $"move {x} {y}\nwait 0.2\ndown\nup\ndown\nup\nwait 0.5\n";
    /// <summary>
    /// Moves 20 px right of the start before jumping to the target, then releases there; passing ""
    /// as after drops the trailing wait, so the next command acts at the drop point at once.
    /// </summary>
    static string Drag(int x0, int y0, int x1, int y1, string after = "wait 0.6\n") =>
        $"move {x0} {y0}\ndown\nwait 0.2\nmove {x0 + 20} {y0}\nwait 0.1\nmove {x1} {y1}\nwait 0.2\nup\n{after}";
    // The context menu's top sits at the cursor; its Shortcut... button is 195 px below the click.
    static string SetCommand(int x, int y, string text) =>
        RightClick(x, y) + Click(x, y + 195) + Click(960, 535) + $"type {text}\nwait 0.2\n" + Click(1040, 590);

    // What each `screen` command printed, in order.
    static string[] Screens(string output) =>
        output.Split(new[] { "\nMainThreadDispatcher pos" }, StringSplitOptions.None).Skip(1).ToArray();
    /// <summary>
    /// Gives "" when no line of the dump starts with start, so assertions on a missing line fail
    /// instead of throwing.
    /// </summary>
    static string Line(string screen, string start) =>
        screen.Split('\n').FirstOrDefault(l => l.StartsWith(start)) ?? "";
    /// <summary>
    /// A line counts as tinted when its text holds an RGBA colour beginning 0.700; a line that is
    /// absent is never tinted.
    /// </summary>
    static bool Tinted(string screen, string start) => Line(screen, start).Contains("RGBA(0.700");

    // A player whose Gadgets/ holds only one of the shipped bundles.
    static PlayerProcess WithOnlyGadget(string bundle)
    {
        // Directory.Delete and GetFiles throw on a missing folder, so this first run, which only
        // quits, must come before the folders are touched.
        var player = new PlayerProcess();
        player.Run("quit");
        Directory.Delete(player.Path_("Saves"), true);
        foreach (string f in Directory.GetFiles(player.Path_("Gadgets")))
            if (Path.GetFileName(f) != bundle) File.Delete(f);
        return player;
    }

    [Fact]
    public void DragGadgetPreset_PlacesANewCatAndGhost()
    {
        var player = new PlayerProcess();
        string output = player.Run(OpenSettings + GadgetsTab + "screen\n" +
            Drag(110, 590, 960, 400) + Drag(220, 590, 1400, 300) + "screen\nquit");
        var s = Screens(output);
        // The first dump is taken with the Gadgets tab open; it must list exactly two preset
        // clones, from which the drags at x 110 and x 220 take a Cat and a Ghost.
        Assert.Equal(2, s[0].Split('\n').Count(l => l.Contains("/GadgetPreset(Clone)")));
        Assert.Contains("Cat(Clone)/preview", s[1]);
        Assert.Contains("Ghost(Clone)/preview", s[1]);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void Select_ByClickAndBox_TintedWhileSelected_ClearedOnEmptySpace()
    {
        var player = new PlayerProcess();
        player.AddIcon("a");
        // Dumps in order: after clicking icon A; during a box drag from (800, 200) to (1500, 600);
        // after releasing it; after a click on empty space at (1200, 800); and after the press at
        // (485, 180) followed by a click on A again.
        string output = player.Run(TwoIcons + Click(918, 378) + "screen\n" +
            "move 800 200\ndown\nwait 0.1\nmove 1000 400\nwait 0.1\nmove 1500 600\nwait 0.3\nscreen\nup\nwait 0.3\nscreen\n" +
            Click(1200, 800) + "screen\n" + Click(485, 180) + Click(918, 378) + "screen\nquit");
        var s = Screens(output);
        Assert.True(Tinted(s[0], IconA) && !Tinted(s[0], IconB));
        // With corners (800, 200) and (1500, 600), the box is 700 wide and 400 high; its y of 480
        // is the lower edge, measured from the bottom of the screen.
        Assert.Contains("Canvas/SelectionBox rect=(x:800.00, y:480.00, width:700.00, height:400.00)", s[1]);
        // After the release, the box has gone and both icons inside it are selected.
        Assert.True(Tinted(s[2], IconA) && Tinted(s[2], IconB));
        Assert.DoesNotContain("SelectionBox", s[2]);
        Assert.False(Tinted(s[3], IconA) || Tinted(s[3], IconB));
        Assert.False(Tinted(s[4], IconA)); // tint setting turned off
    }

    [Fact]
    public void Move_SnapsToGrid_ReturnsWhenDroppedOnAnother_StaysOnScreen()
    {
        var player = new PlayerProcess();
        player.AddIcon("a");
        // Grabs A at its cell and drops it at (700, 700), tries to drop it onto B's cell, then
        // drags it towards (0, 0); finally it hovers B and drags from the settings button.
        string output = player.Run(TwoIcons + CloseSettings +
            Drag(918, 378, 700, 700) + "screen\n" + Drag(700, 700, 1350, 378) + "screen\n" +
            Drag(700, 700, 0, 0) + "screen\n" +
            "move 1350 378\nwait 0.3\n" + Drag(1856, 982, 1700, 900) + "screen\nquit");
        var s = Screens(output);
        // A and B are 4 units apart at screen x 918 and 1350, so one unit is 108 px; (-2.39,
        // -1.50) is 2 units left of and 3 below A's first cell, near (702, 702), the cell nearest
        // the (700, 700) drop.
        Assert.Contains("Icon(Clone) pos=(-2.39, -1.50", s[0]);
        // Dropped on B's cell, A returns to the cell it was dragged from, and B stays where it
        // was.
        Assert.Contains("Icon(Clone) pos=(-2.39, -1.50", s[1]);
        Assert.Contains(IconB, s[1]);
        // (-8.39, 4.50) is 8 units left of and 3 above the first cell, near (54, 54): the cell
        // nearest (0, 0) that keeps the icon on screen.
        Assert.Contains("Icon(Clone) pos=(-8.39, 4.50", s[2]);
        Assert.Contains(IconB, s[3]); // hovered last, it stays when the settings button is pressed
    }

    [Fact]
    public void Command_RunsOnDoubleClick_OrSingleClick_NotInEditMode()
    {
        var player = new PlayerProcess();
        player.AddIcon("a");
        player.FakeProgram("fakeprog");
        // The first double click happens with settings open, so it must launch nothing; launches
        // come from the double click after CloseSettings and from the single click after the
        // option at (195, 130) is turned off.
        player.Run(OpenSettings + Drag(110, 590, 960, 400) +
            SetCommand(918, 378, "fakeprog one two") + DoubleClick(918, 378) + CloseSettings +
            DoubleClick(918, 378) + "wait 0.5\n" +
            OpenSettings + Click(195, 130) + CloseSettings + // double click off: a single click runs
            Click(918, 378) + "wait 1\nquit");
        string[] launched = player.Launched().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        // Exactly two launches, both with the arguments typed into the shortcut panel; a third
        // line would mean the double click in edit mode ran the command.
        Assert.Equal(new[] { "fakeprog one two", "fakeprog one two" }, launched.Select(l => l.Trim()));
    }

    [Fact]
    public void ContextMenu_AlignAnimatedOrderDeleteAndGhostFlightMode()
    {
        // With only the Ghost bundle left, the preset at (110, 590) on the Gadgets tab is the
        // Ghost; the drag with an empty after string lets the right click land at its drop point.
        var player = WithOnlyGadget("ghost.bundle");
        player.AddIcon("a");
        string output = player.Run(OpenSettings + GadgetsTab + Drag(110, 590, 1400, 300, "") +
            "rdown\nrup\nwait 0.3\nscreen\n" + Click(1400, 369) + Click(1800, 900) + "wait 0.5\nscreen\nwait 1\nscreen\n" +
            RightClick(1323, 340) + Click(1323, 367) + Click(1800, 900) + // the Ghost's Align on
            "move 130 440\ndown\nup\nwait 0.5\n" + Drag(110, 590, 960, 400) + CloseSettings +
            RightClick(918, 378) + "screen\n" + Click(918, 405) + Click(918, 447) +
            Click(973, 531) + Click(973, 531) + Click(863, 531) + "screen\n" +
            Click(973, 489) + "type 7\nwait 0.3\nscreen\n" + Click(1500, 900) + "move 918 378\nwait 0.5\nscreen\n" +
            "move 800 200\ndown\nwait 0.1\nmove 1000 300\nwait 0.1\nmove 1500 500\nwait 0.3\nup\nwait 0.3\n" + // box: icon and Ghost
            RightClick(1323, 340) + Click(1800, 900) + RightClick(918, 378) + "screen\n" + Click(918, 615) + "screen\n" +
            RightClick(1323, 340) + Click(1323, 367) + "screen\nquit");
        var s = Screens(output);
        Assert.Contains("text \"Flight Mode\"", s[0]);
        // s[1] and s[2] are taken a second apart, so equal position lines show that the Ghost did
        // not move.
        string ghost = Line(s[1], "Ghost(Clone) pos");
        Assert.NotEqual("", ghost);
        Assert.Equal(ghost, Line(s[2], "Ghost(Clone) pos")); // flight mode off: it stays
        // s[3] is the menu of a fresh icon, before any of its toggles were pressed.
        Assert.Contains("ToggleAllignToGrid rect=(x:818.00, y:655.00, width:200.00, height:40.00) | image none | toggle on", s[3]);
        Assert.Contains("text \"Animated\"", s[3]);
        // The presses at (918, 405) and (918, 447) land on ToggleAllignToGrid and Toggle0, and
        // this dump shows both turned off.
        Assert.Contains("ToggleAllignToGrid rect=(x:818.00, y:655.00, width:200.00, height:40.00) | image none | toggle off", s[4]);
        Assert.Contains("Toggle0 rect=(x:818.00, y:613.00, width:200.00, height:40.00) | image none | toggle off", s[4]);
        // Two presses at (973, 531) and one at (863, 531) leave order=1.
        Assert.Contains("order=1", Line(s[4], IconA));
        // The press at (973, 489) selects the field, and a press that selects an InputField
        // selects all its text, so typing 7 replaces the 1 instead of giving 17.
        Assert.Contains("order=7", Line(s[5], IconA));
        Assert.DoesNotContain("Canvas/ContextMenu", s[6]);
        Assert.Contains("scale=(1.56, 1.56", Line(s[6], IconA)); // not animated: no hover growth
        // Opening the Ghost's menu with both selected left the icon's own Align (off) as it was.
        Assert.Contains("ToggleAllignToGrid rect=(x:818.00, y:655.00, width:200.00, height:40.00) | image none | toggle off", s[7]);
        // The press at (918, 615) in the icon's menu deletes it.
        Assert.DoesNotContain("Icon(Clone)", s[8]);
        // The Ghost's menu opened with Align on: unticking it shows the Ghost's own Flight Mode (off).
        Assert.Contains("Toggle0 rect=(x:1223.00, y:651.00, width:200.00, height:40.00) | image none | toggle off", s[9]);
        Assert.Contains("text \"Flight Mode\"", Line(s[9], "Canvas/ContextMenu/Toggle0/Label"));
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void ContextMenu_CatRaisedTwiceLoweredOnce_SpritesAtAuthoredOrderPlusLevel_AsAfterRestart()
    {
        var player = WithOnlyGadget("cat.bundle");
        string output = player.Run(OpenSettings + GadgetsTab + Drag(110, 590, 960, 400) + CloseSettings +
            RightClick(960, 400) + Click(1015, 553) + Click(1015, 553) + Click(905, 553) + "wait 1.5\nscreen\nquit");
        // The second Run edits nothing; it must print the same sprite orders, so the level set in
        // the first run has to survive the restart.
        string restarted = player.Run("wait 0.5\nscreen\nquit");
        foreach (string s in new[] { Screens(output)[0], Screens(restarted)[0] })
        {
            Assert.Contains("sprite 'preview' 512x512 order=3", s);
            Assert.Contains("sprite 'pupils' 128x128 order=4", s);
        }
        Assert.DoesNotContain("Exception", output + restarted);
        // The mouth opens on a press: it too sits at its authored order (2) plus the level.
        string pressed = player.Run("move 960 400\nwait 0.2\ndown\nwait 0.3\nscreen\nup\nquit");
        Assert.Contains("sprite 'mouth' 96x96 order=5", Screens(pressed)[0]);
    }

    [Fact]
    public void ShortcutPanel_SetsCommand_EmptyFieldChangesNothing()
    {
        var player = new PlayerProcess();
        player.AddIcon("a");
        player.FakeProgram("fakeprog");
        // The press at (918, 573) in the icon's menu opens the shortcut panel; the press into the
        // field selects all its text, so Backspace leaves the field empty before the confirm at
        // (1040, 590).
        string output = player.Run(OpenSettings + Drag(110, 590, 960, 400) + CloseSettings +
            SetCommand(918, 378, "fakeprog first") + RightClick(918, 378) + Click(918, 573) + "screen\n" +
            Click(960, 535) + "key Backspace down\nkey Backspace up\nwait 0.2\n" + Click(1040, 590) +
            DoubleClick(918, 378) + "wait 0.5\nquit");
        Assert.Contains("InputCommand rect=(x:680.00, y:525.00, width:560.00, height:40.00) | image none | input \"fakeprog first\"", Screens(output)[0]);
        // The empty field kept the command: the double click still launches "fakeprog first".
        Assert.Equal("fakeprog first", player.Launched().Trim());
    }

    [Fact]
    public void DeleteKey_DeletesTheSelection()
    {
        var player = new PlayerProcess();
        player.AddIcon("a");
        // The first Delete removes the selected icon A; the second follows the press on the
        // settings button, which must not leave anything selected to delete.
        string output = player.Run(TwoIcons + CloseSettings + Click(918, 378) +
            "key Delete down\nwait 0.1\nkey Delete up\nwait 0.5\nscreen\n" +
            OpenSettings + "key Delete down\nwait 0.1\nkey Delete up\nwait 0.5\nscreen\nquit");
        var s = Screens(output);
        Assert.DoesNotContain(IconA, s[0]);
        Assert.Contains(IconB, s[0]);
        Assert.Contains("SettingsButton pos", s[1]); // a click on it selects nothing to delete
    }

    [Fact]
    public void IconHover_GrowsOnEnterAndBackOnExit_NotInEditMode()
    {
        var player = new PlayerProcess();
        player.AddIcon("a");
        string output = player.Run(OpenSettings + Drag(110, 590, 960, 400) + CloseSettings +
            "move 918 378\nwait 0.5\nscreen\nmove 1200 900\nwait 0.5\nscreen\n" +
            OpenSettings + "move 918 378\nwait 0.5\nscreen\nquit");
        var s = Screens(output);
        // 1.80 / 1.56 ≈ 1.15, the factor the z scale shows, so hovering scales every axis by about
        // 1.15.
        Assert.Contains("scale=(1.80, 1.80, 1.15)", Line(s[0], IconA));
        Assert.Contains("scale=(1.56, 1.56, 1.00)", Line(s[1], IconA));
        // With settings open, hovering leaves the icon at its resting scale.
        Assert.Contains("scale=(1.56, 1.56, 1.00)", Line(s[2], IconA));
    }
}
