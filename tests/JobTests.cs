/*
 * End-to-end tests that run the built player through PlayerProcess. Each test feeds it a script of
 * mouse moves, presses, waits, tray commands and "screen" dumps, then checks the printed scene,
 * the log and the binary save files. Scripts are built by joining the Open, Click and DragIcon
 * strings. Output with several dumps is split on "Main Camera": pictures[0] holds what was printed
 * before the first dump, and pictures[1] onward hold one dump each, in order. The last test
 * instead runs in-process through EngineHost and reads private state by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using WEACore;
using Xunit;

// One short test a job (../shared/jobs.md), through the player as a user starts it.
public class JobTests
{
    // The settings sprite button opens the panel; a click is a press and a release.
    const string Open = "move 1856 982\nwait 0.3\ndown\nwait 0.1\nup\nwait 0.5\n";
    /// <summary>
    /// Has the same press-and-release shape as Open, but at any screen point; a wait separates each
    /// step.
    /// </summary>
    static string Click(int x, int y) => $"move {x} {y}\nwait 0.2\ndown\nwait 0.1\nup\nwait 0.3\n";
    // Drags a preset (the first one unless told) onto the desktop at (x, y).
    static string DragIcon(int x, int y, int preset = 110) =>
        $"move {preset} 590\nwait 0.3\ndown\nwait 0.3\nmove {preset + 20} 590\nwait 0.1\nmove 400 500\nwait 0.1\nmove {x} {y}\nwait 0.3\nup\nwait 0.5\n";

    // config.dat's fields in the order SaveConfig writes them.
    static string Config(PlayerProcess p)
    {
        // The reads must follow the writer's order exactly, because one missing or reordered read
        // shifts every later field; each call reopens the file, so it shows the current contents.
        using (var r = new BinaryReader(File.OpenRead(p.Path_("Saves/config.dat"))))
            return $"v{r.ReadInt32()} hor={r.ReadSingle()} ver={r.ReadSingle()} auto={r.ReadBoolean()} double={r.ReadBoolean()} file={r.ReadString()} " +
                $"first={r.ReadBoolean()} button={r.ReadBoolean()} offset={r.ReadBoolean()} power={r.ReadInt32()} grids={r.ReadBoolean()} tint={r.ReadBoolean()}";
    }

    /// <summary>
    /// Escaping makes parts with "(", "." or "[" match literally; the result counts non-overlapping
    /// hits.
    /// </summary>
    static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void Start_RunsEveryScriptCleanAndSavesOnQuit()
    {
        var player = new PlayerProcess();
        string output = player.Run("wait 0.5\nscreen\nquit");
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("SettingsButton", output);
        // No setting changed, yet config.dat exists after quit, so quitting alone writes it.
        Assert.True(File.Exists(player.Path_("Saves/config.dat")));
    }

    [Fact]
    public void RestoreAtStart_IconsAndGadgetsComeBackWhereTheyWereAfterTrayExit()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        Directory.CreateDirectory(p.Path_("Gadgets"));
        File.WriteAllText(p.Path_("Gadgets/cat.bundle"), "assets/gadgets/cat.prefab\n");
        // After the Click(290, 440) step, the same first preset slot yields the cat gadget, so the
        // second drag places a Cat rather than an icon.
        p.Run(Open + DragIcon(900, 400) + Click(290, 440) + DragIcon(1300, 700) + "tray Exit\nwait 1");
        // With the PNG gone, the icon still comes back at start, while the log records the failed
        // texture load.
        File.Delete(p.Path_("Icons/a.png"));

        string output = p.Run("wait 0.5\nscreen\nquit");
        // With grid size 1 counted from the camera's top-left (-8.889, 5), as RuleTests shows: x
        // -0.39 is -8.889 + 8.5, a cell centre, and y 1.50 is the centre of the fourth row, 5 -
        // 3.5.
        Assert.Contains("Icon(Clone) pos=(-0.39, 1.50, 0.00) scale=(1.56, 1.56, 1.00)", output);
        Assert.Contains("Cat(Clone) pos=(3.15, -1.48, 0.00) scale=(0.30, 0.30, 0.30)", output);
        // The message and the path are joined with no separator, exactly as logged.
        Assert.Contains("Can't load icon." + p.Path_("Icons/a.png"), File.ReadAllText(p.Path_("log.txt")));
    }

    [Fact]
    public void Save_TimerAndQuitWriteTheDesktopAndTheConfigNamingIt()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        // Close arms a 5 s save timer; the icon dragged afterwards is saved on quit.
        string output = p.Run("tray Settings\nwait 0.5\n" + Click(540, 70) + "wait 6\nscreen\ntray Settings\nwait 0.5\n" + DragIcon(900, 400) + "quit");
        // This is everything printed before the first dump, that is during the 6 s wait, so these
        // lines prove the timer saved, not the quit. IndexOf gives -1 if no dump was printed, and
        // Substring then throws.
        string beforePicture = output.Substring(0, output.IndexOf("Main Camera"));
        Assert.Contains("SaveConfig SaveLoadManager.SaveAll()", beforePicture);
        Assert.Contains("Icons saved to " + p.Path_("Saves/MyDesktopShelf.dsf"), beforePicture);
        Assert.Contains("file=" + p.Path_("Saves/MyDesktopShelf.dsf"), Config(p));
        // Header version 2, then the icon count, then the first icon's x and y, compared to 2
        // decimals; the icon dragged after the timer fired is present, so quit saved again.
        using (var r = new BinaryReader(File.OpenRead(p.Path_("Saves/MyDesktopShelf.dsf"))))
        {
            Assert.Equal(2, r.ReadInt32()); // version
            Assert.Equal(1, r.ReadInt32()); // icons
            Assert.Equal(-0.39f, r.ReadSingle(), 2);
            Assert.Equal(1.5f, r.ReadSingle(), 2);
        }
    }

    [Fact]
    public void SaveDesktopAs_TrayDialogWritesTheFileWhichBecomesTheDefault()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        // The dialog answer has no extension; the saved name gains ".dsf".
        string output = p.Run(Open + DragIcon(900, 400) + "tray Save desktop...\nwait 0.5\npick Mine\nwait 0.5\nquit");
        Assert.Contains("[FileBrowser] Save Desktop | folder: " + p.Path_("Saves/"), output);
        // There are two saves, the dialog's and the one on quit, and both go to Mine.dsf because
        // it became the default.
        Assert.Equal(2, Count(output, "Icons saved to " + p.Path_("Saves/Mine.dsf")));
        Assert.Contains("file=" + p.Path_("Saves/Mine.dsf"), Config(p));
        // The default name is never written, so the new name replaces it rather than adding a
        // second file.
        Assert.False(File.Exists(p.Path_("Saves/MyDesktopShelf.dsf")));
    }

    [Fact]
    public void LoadDesktop_TrayDialogRebuildsTheDesktopAndCancelChangesNothing()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        // The three dumps come after the second drag, after loading Mine.dsf, and after the
        // cancelled load.
        string[] pictures = p.Run(Open + DragIcon(900, 400) + "tray Save desktop...\nwait 0.5\npick Mine.dsf\nwait 0.3\n" +
            DragIcon(1300, 700) + "screen\ntray Load desktop...\nwait 0.5\npick Mine.dsf\nwait 0.5\nscreen\n" +
            "tray Load desktop...\nwait 0.5\ncancel\nwait 0.5\nscreen\nquit").Split(new[] { "Main Camera" }, StringSplitOptions.None);
        Assert.Equal(2, Count(pictures[1], "Icon(Clone)"));
        // Loading drops the icon dragged after the save and keeps only the saved one.
        Assert.Equal(1, Count(pictures[2], "Icon(Clone)"));
        Assert.Contains("Icon(Clone) pos=(-0.39, 1.50, 0.00)", pictures[2]);
        Assert.Equal(1, Count(pictures[3], "Icon(Clone)"));
    }

    [Fact]
    public void EditMode_SettingsButtonOpensPanelWithGridVersionAndTutorialUntilAClick()
    {
        var p = new PlayerProcess();
        // The three dumps show the panel open, then the panel after a click on empty desktop at
        // (900, 300), then the panel after the close button at (540, 70).
        string[] pictures = p.Run(Open + "screen\n" + Click(900, 300) + "screen\n" + Click(540, 70) + "screen\nquit")
            .Split(new[] { "Main Camera" }, StringSplitOptions.None);
        Assert.Contains("SettingsPanel/VersionText rect=(x:60.00, y:990.00, width:200.00, height:40.00) | text \"1.0\"", pictures[1]);
        Assert.Equal(30, Count(pictures[1], "GridDrawer/GridLine"));
        Assert.Contains("SettingsPanel/Tutorial ", pictures[1]);
        Assert.DoesNotContain("SettingsPanel/Tutorial ", pictures[2]);
        Assert.DoesNotContain("SettingsPanel", pictures[3]);
        Assert.Equal(0, Count(pictures[3], "GridLine"));
        Assert.Contains("first=False", Config(p));
    }

    [Fact]
    public async Task SettingsPanelControls_ToggleGridSizeScaleTabsOpenFolderAndReload()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        // The run goes on a background task so the test can add icon b while the player is up; the
        // loop below waits for config.dat or for the run to end.
        var run = Task.Run(() => p.Run(Open + Click(195, 130) + Click(485, 130) + Click(195, 180) + Click(485, 180) + "screen\n" +
            Click(195, 180) + Click(300, 280) + DragIcon(900, 400) + Click(260, 380) + Click(290, 440) + Click(195, 500) + "screen\n" +
            "wait 1\n" + Click(130, 440) + Click(485, 500) + "screen\nquit"));
        while (!File.Exists(p.Path_("Saves/config.dat")) && !run.IsCompleted) Thread.Sleep(50);
        p.AddIcon("b"); // a new PNG while the panel is open, for Reload
        string output = await run;
        string[] pictures = output.Split(new[] { "Main Camera" }, StringSplitOptions.None);

        // Toggles off: grid sliders dimmed and disabled, grid lines gone.
        Assert.Contains("ToggleDoubleClick rect=(x:60.00, y:930.00, width:270.00, height:40.00) | image none | toggle off", pictures[1]);
        Assert.Contains("ToggleVerticalOffset rect=(x:350.00, y:930.00, width:270.00, height:40.00) | image none | toggle off", pictures[1]);
        Assert.Contains("SliderHorGrid rect=(x:60.00, y:785.00, width:400.00, height:30.00) | image none | alpha=0.50 | slider 1.00 [0.50..3.00] disabled", pictures[1]);
        // Starting the search at SliderVerGrid makes the match belong to that slider, not to the
        // horizontal one.
        Assert.Contains("| alpha=0.50 | slider 1.00 [0.50..3.00] disabled", pictures[1].Substring(pictures[1].IndexOf("SliderVerGrid")));
        Assert.Equal(0, Count(pictures[1], "GridLine"));
        // Grid back on, horizontal size 2: text and grid follow; the untinted selection scaled; Gadgets tab.
        Assert.Contains("TextHorGrid rect=(x:480.00, y:780.00, width:140.00, height:40.00) | text \"2.00\"", pictures[2]);
        Assert.Equal(10 + 11, Count(pictures[2], "GridDrawer/GridLine"));
        Assert.Contains("Icon(Clone) pos=(0.11, 1.50, -6.00) scale=(1.53, 1.53, 1.53) | sprite 'a' 64x64 order=0\n", pictures[2]);
        Assert.Contains("ScrollViewGadgets/Content/GadgetPreset(Clone)", pictures[2]);
        Assert.Contains("BtnOpenFolder/Text rect=(x:60.00, y:560.00, width:270.00, height:40.00) | text \"Open Gadget Folder\"", pictures[2]);
        // Open Folder hands the Gadgets folder to ExecuteCommand, as its log line shows.
        Assert.Contains("Utils >>> ExecuteCommand >>> " + p.Path_("Gadgets/"), output);
        // Icons tab, Reload: the new PNG has its preset.
        Assert.Contains("ScrollViewIcons/Content/IconPreset(Clone) rect=(x:170.00, y:440.00, width:100.00, height:100.00) | image 'b' 64x64", pictures[3]);
        // Both asserts read config.dat as it was written at quit.
        Assert.Contains("hor=2 ver=1 auto=True double=False", Config(p));
        Assert.Contains("offset=False power=1 grids=True tint=False", Config(p));
    }

    [Fact]
    public void DragIconPreset_MakesAnIconOfThatPngSnappedToTheGrid()
    {
        var p = new PlayerProcess();
        p.AddIcon("a");
        p.AddIcon("b");
        // Preset 220 is the second slot. (700, 820) snaps to (-2.39, -2.50): x is -8.889 + 6.5 and
        // y is 5 - 7.5.
        string output = p.Run(Open + DragIcon(700, 820, 220) + "screen\nquit");
        // The slot at x 60 shows 'a', so the drag from 220 picked 'b'.
        Assert.Contains("IconPreset(Clone) rect=(x:60.00, y:440.00, width:100.00, height:100.00) | image 'a' 64x64", output);
        // Exactly one icon of b, with z left free.
        Assert.Single(Regex.Matches(output, @"Icon\(Clone\) pos=\(-2\.39, -2\.50, [-0-9.]+\) scale=\(1\.56, 1\.56, 1\.00\) \| sprite 'b' 64x64").Cast<Match>());
        // The temporary drag image is gone after the drop.
        Assert.DoesNotContain("TempIcon", output);
    }

    [Fact]
    public void DesktopManager_RestoresSavedGadgetsFromItsPrefabAndRegistersThem()
    {
        // The in-process Saves folder is emptied so no earlier save is restored.
        string dir = Path.GetDirectoryName(Application.dataPath);
        if (Directory.Exists(dir + "/Saves")) Directory.Delete(dir + "/Saves", true);
        Directory.CreateDirectory(dir + "/Saves");
        SceneBuilder.MakeBuildFolder();
        EngineHost.LoadScene(SceneBuilder.Build);
        EngineHost.RunFrame(0.02f);
        // Every element the first scene built is removed, so the saved desktop holds only the
        // gadget made next.
        foreach (var e in UnityEngine.Object.FindObjectsByType<ElementBase>(FindObjectsSortMode.None)) UnityEngine.Object.DestroyImmediate(e.gameObject);
        Utils.CreateDesktopGadget(new GadgetData { x = 2, y = 1, gadgetId = 2, gadgetName = "cat.bundle", scale = 0.4f, sortingOrder = 4 });
        EngineHost.RunFrame(0.02f);
        SaveLoadManager.SaveDesktop();
        EngineHost.UnloadScene();

        DesktopManager manager = null;
        // DesktopManager exists before the scene builds, and its private ObjectPrefab is set by
        // reflection before any frame runs.
        EngineHost.LoadScene(() =>
        {
            manager = new GameObject("DesktopManager").AddComponent<DesktopManager>();
            SceneBuilder.Build();
            typeof(DesktopManager).GetField("ObjectPrefab", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(manager, SceneBuilder.CatPrefab);
        });
        try
        {
            // The first frame runs start-up, which loads the saved desktop.
            EngineHost.RunFrame(0.02f);
            // Reads the private list that DesktopGadgets keeps on its singleton.
            var registered = (System.Collections.Generic.List<Gadget>)typeof(DesktopGadgets)
                .GetField("gadgets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(DesktopGadgets.Instance);
            Gadget gadget = Assert.Single(registered);
            Assert.Equal(new Vector3(2, 1, 0), gadget.transform.position);
            Assert.Equal(0.4f, gadget.transform.localScale.x);
            Assert.Equal(4, gadget.SortingOrder);
            Assert.Equal("cat.bundle", gadget.gadgetName);
            // Two Cats stand at (2, 1): the manager's one and MainScript's one from the bundle.
            Assert.Equal(2, Count(EngineHost.Picture(), "Cat(Clone) pos=(2.00, 1.00, 0.00)")); // and MainScript's own from the bundle
        }
        finally
        {
            // The event is static and outlives the scene; a delegate built from the same instance
            // and method compares equal, so -= removes the manager's handler.
            SaveLoadManager.OnSaveFileLoaded -= (Action)Delegate.CreateDelegate(typeof(Action), manager, "OnSaveFileLoaded");
            EngineHost.UnloadScene();
        }
    }
}
