using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

// The rules, branches and error paths the jobs rest on, mostly in-process through the program's own
// code on the scene the player builds (EngineHost), the command launcher through the player.
public class RuleTests : IDisposable
{
    [DllImport("user32.dll")] static extern bool SetCursorPos(int x, int y);

    static readonly string Saves = Path.GetDirectoryName(Application.dataPath) + "/Saves/";
    bool loaded;

    public RuleTests() => Clean();

    public void Dispose()
    {
        if (loaded)
        {
            EngineHost.RunFrame(61); // lets a pending save timer fire, so the next test starts without one
            EngineHost.UnloadScene();
        }
        Clean();
    }

    static void Clean()
    {
        // The saved settings and desktop the program holds in statics go back to their defaults.
        foreach (Type t in new[] { typeof(ConfigSaveData), typeof(IconSaveData), typeof(GadgetSaveData) })
            t.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        MainScript.selectedElements.Clear();
        MainScript.selectedElementForContextMenu = null;
        if (Directory.Exists(Saves)) Directory.Delete(Saves, true);
    }

    // alsoBuild: a test's own addition to the scene the player builds.
    void Load(Action alsoBuild = null)
    {
        SceneBuilder.MakeBuildFolder();
        EngineHost.LoadScene(() => { SceneBuilder.Build(); alsoBuild?.Invoke(); });
        loaded = true;
        EngineHost.RunFrame(0.02f);
        EngineHost.RunFrame(0.02f);
    }

    static GameObject NewIcon(float x, float y) =>
        UnityEngine.Object.Instantiate(SceneBuilder.IconPrefab, new Vector3(x, y, 0), Quaternion.identity);

    // config.dat as SaveConfig writes it; version 1 lacks gridsEnabled and tintSelectedElement, 2 lacks the tint.
    static void WriteConfig(string file, int version, float grid, bool flags, string dsf, int powerMode, bool grids, bool tint)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (var w = new BinaryWriter(File.Create(file)))
        {
            w.Write(version);
            w.Write(grid); w.Write(grid * 2);
            w.Write(flags); w.Write(flags); // autoStart, doubleClick
            w.Write(dsf);
            w.Write(flags); w.Write(flags); w.Write(flags); // firstLaunch, settingsBtn, verticalOffset
            w.Write(powerMode);
            if (version >= 2) w.Write(grids);
            if (version >= 3) w.Write(tint);
        }
    }

    // A .dsf as SaveDesktop writes it: icons (scale 1, order 3, not aligned, texture "a", not animated)
    // and, if asked, one Cat; version 1 has no gadget name.
    static void WriteDesktop(string file, int version, (float x, float y, string cmd)[] icons, bool cat)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (var w = new BinaryWriter(File.Create(file)))
        {
            w.Write(version);
            w.Write(icons.Length);
            foreach (var i in icons)
            {
                w.Write(i.x); w.Write(i.y); w.Write(1f); w.Write(3); w.Write(false);
                w.Write(i.cmd); w.Write("a"); w.Write(false);
            }
            w.Write(cat ? 1 : 0);
            if (!cat) return;
            w.Write(3f); w.Write(-1f); w.Write(2);
            if (version == 2) w.Write("cat.bundle");
            w.Write(0.3f); w.Write(7); w.Write(false); w.Write("purr");
            w.Write(0); w.Write(1); w.Write(42); // no bools, one int
        }
    }

    [Fact]
    public void LoadConfig_ReadsVersions1To3_AndDefaultsWhatAVersionLacks()
    {
        // Version 1: every common field is read; gridsEnabled and the tint come from the defaults,
        // not from the settings held before the load.
        ConfigSaveData.Instance.gridsEnabled = ConfigSaveData.Instance.tintSelectedElement = false;
        WriteConfig(Saves + "config.dat", 1, 2.5f, false, "/d/one.dsf", 2, false, false);
        SaveLoadManager.LoadConfig();
        var c = ConfigSaveData.Instance;
        Assert.Equal((2.5f, 5f), (c.horGridSize, c.verGridSize));
        Assert.False(c.autoStart || c.doubleClick || c.firstLaunch || c.settingsBtn || c.verticalOffset);
        Assert.Equal(("/d/one.dsf", 2), (c.defSaveFile, c.powerMode));
        Assert.True(c.gridsEnabled && c.tintSelectedElement);

        // Version 2 adds gridsEnabled.
        ConfigSaveData.Instance.tintSelectedElement = false;
        WriteConfig(Saves + "config.dat", 2, 1.5f, true, "/d/two.dsf", 0, false, false);
        SaveLoadManager.LoadConfig();
        c = ConfigSaveData.Instance;
        Assert.Equal(("/d/two.dsf", 0, 3f), (c.defSaveFile, c.powerMode, c.verGridSize));
        Assert.False(c.gridsEnabled);
        Assert.True(c.tintSelectedElement);

        // Version 3 adds tintSelectedElement.
        WriteConfig(Saves + "config.dat", 3, 1.5f, true, "/d/three.dsf", 1, true, false);
        SaveLoadManager.LoadConfig();
        c = ConfigSaveData.Instance;
        Assert.Equal(("/d/three.dsf", 1), (c.defSaveFile, c.powerMode));
        Assert.True(c.gridsEnabled);
        Assert.False(c.tintSelectedElement);
    }

    [Fact]
    public void LoadDesktop_RestoresVersion1And2Files_AtStart()
    {
        // Version 1: the gadget record has no name; the reading stays in step (the icon and the
        // values after the id come out right), but no bundle is named, so no gadget is built.
        WriteConfig(Saves + "config.dat", 3, 1, true, Saves + "v1.dsf", 1, true, true);
        WriteDesktop(Saves + "v1.dsf", 1, new[] { (-3f, 1f, "first") }, true);
        Load();
        var icon = GameObject.FindGameObjectsWithTag("Icon").Single().GetComponent<Icon>();
        Assert.Equal((-3f, 1f, 1f), (icon.transform.position.x, icon.transform.position.y, icon.transform.localScale.x));
        Assert.Equal(("first", 3, false, false), (icon.Shortcut, icon.SortingOrder, icon.AllignToGrid, icon.Animated));
        var g = GadgetSaveData.Instance.gadgetsList.Single();
        Assert.Equal((2, 0.3f, 7, "purr", 42), (g.gadgetId, g.scale, g.sortingOrder, g.command, g.intParamList[0]));
        EngineHost.UnloadScene();

        // Version 2: the named Cat is built from its bundle where and as it was saved.
        WriteConfig(Saves + "config.dat", 3, 1, true, Saves + "v2.dsf", 1, true, true);
        WriteDesktop(Saves + "v2.dsf", 2, new[] { (-3f, 1f, "first"), (-6f, 2f, "second") }, true);
        Load();
        Assert.Equal(new[] { "first", "second" },
            GameObject.FindGameObjectsWithTag("Icon").Select(o => o.GetComponent<Icon>().Shortcut).OrderBy(s => s));
        var cat = GameObject.FindGameObjectsWithTag("Gadget").Single().GetComponent<Cat>();
        Assert.Equal((3f, -1f, 0.3f), (cat.transform.position.x, cat.transform.position.y, cat.transform.localScale.x));
        Assert.Equal((2, "cat.bundle", "purr", 7, 42), (cat.gadgetId, cat.gadgetName, cat.Shortcut, cat.SortingOrder, cat.intParamList[0]));
    }

    [Fact]
    public void ExecuteCommand_LaunchesUrlFileAndPrograms_AndLogsAnUnclosedQuote()
    {
        var player = new PlayerProcess();
        // A shell launch first runs the whole name as a program (this Mono hands nothing on to
        // xdg-open), so a program stands on PATH under the URL's name; the file is one with a space.
        Directory.CreateDirectory(player.Path_("bin/https:/example.org"));
        foreach (string name in new[] { "https:/example.org/a b", "run me", "my app", "myprog" })
            player.FakeProgram(name);
        string[] commands = { "https://example.org/a b", player.Path_("bin/run me"), "\"my app\" -x 1", "myprog a.txt", "\"myprog b.txt" };
        // One icon per command across the middle row; single click runs a command.
        WriteConfig(player.Path_("Saves/config.dat"), 3, 1, false, player.Path_("Saves/d.dsf"), 1, true, true);
        WriteDesktop(player.Path_("Saves/d.dsf"), 2, commands.Select((c, i) => (-6f + 3 * i, 0f, c)).ToArray(), false);
        string clicks = string.Concat(commands.Select((c, i) => $"move {960 + 108 * (-6 + 3 * i)} 540\nwait 0.3\ndown\nup\nwait 0.3\n"));
        string output = player.Run("wait 1\n" + clicks + "wait 1\nquit");

        string[] launched = player.Launched().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[] { "https:/example.org/a b ", "my app -x 1", "myprog a.txt", "run me " }, launched.OrderBy(l => l, StringComparer.Ordinal));
        Assert.Contains("ExecuteCommand error: \"myprog b.txt", output);
    }

    [Fact]
    public void GadgetPresets_ABundleWhosePrefabIsNoGadgetIsSkipped_TheOthersAndTheControlsStillWork()
    {
        SceneBuilder.MakeBuildFolder();
        string bundle = Path.GetDirectoryName(Application.dataPath) + "/Gadgets/plain.bundle";
        File.WriteAllText(bundle, "assets/plain.prefab\n"); // a prefab without preview child or Gadget
        try
        {
            Load(() => EngineHost.RegisterAsset("assets/plain.prefab", SceneBuilder.IconPrefab));
            Assert.Equal(2, SceneBuilder.Settings.GetComponentsInChildren<GadgetPreset>(true).Length);
            SceneBuilder.Settings.gridToggle.isOn = false;
            Assert.False(SceneBuilder.Settings.horGridSlider.enabled);
        }
        finally { File.Delete(bundle); }
    }

    [Fact]
    public void StickToGrid_CentresInTheCell_OrHangsFromItsTopWithVerticalOffset()
    {
        Load();
        var icon = NewIcon(0.3f, 1.2f);
        EngineHost.RunFrame(0.02f); // Start records the size (2.56)
        ConfigSaveData.Instance.horGridSize = 2;
        ConfigSaveData.Instance.verGridSize = 1.5f;
        // Cells from the camera's top-left (-8.889, 5): column 4 is centred at 0.111, row 2 spans 2 .. 0.5.
        ConfigSaveData.Instance.verticalOffset = false;
        Vector3 p = Utils.StickToGrid(icon);
        Assert.Equal(0.111f, p.x, 3);
        Assert.Equal(1.25f, p.y, 3);
        ConfigSaveData.Instance.verticalOffset = true;
        p = Utils.StickToGrid(icon);
        Assert.Equal(0.111f, p.x, 3);
        Assert.Equal(2f - 1.28f, p.y, 3);
    }

    [Fact]
    public void IsOverlapping_CountsOnlyReachingTheOthersCore()
    {
        Load();
        // 2.56 wide boxes; with the threshold 0.8 a drop uses, the other's core is 0.512 wide, so
        // centres 1.536 apart just touch it.
        var other = NewIcon(0, 0);
        var dropped = NewIcon(1.50f, 0.2f);
        Assert.True(Utils.IsOverlappingWithOtherElements(dropped, 0.8f));
        dropped.transform.position = new Vector3(1.57f, 0.2f, 0);
        Assert.False(Utils.IsOverlappingWithOtherElements(dropped, 0.8f));
    }

    [Fact]
    public void SetSaveTimer_FirstRequestSetsTheDelay()
    {
        Load();
        EngineHost.RunFrame(61); // a timer armed at start fires
        File.Delete(Saves + "config.dat");

        // A later, longer request does not put the save off.
        SaveLoadManager.SetSaveTimer(1, "first");
        SaveLoadManager.SetSaveTimer(30, "later");
        EngineHost.RunFrame(0.6f);
        Assert.False(File.Exists(Saves + "config.dat"));
        EngineHost.RunFrame(0.6f);
        Assert.True(File.Exists(Saves + "config.dat"));

        // A later, shorter request does not bring it forward.
        File.Delete(Saves + "config.dat");
        SaveLoadManager.SetSaveTimer(30, "first");
        SaveLoadManager.SetSaveTimer(0.1f, "later");
        EngineHost.RunFrame(1);
        Assert.False(File.Exists(Saves + "config.dat"));
        EngineHost.RunFrame(30);
        Assert.True(File.Exists(Saves + "config.dat"));
    }

    [Fact]
    public void FrameRate_HoverAndIdleRatesFollowThePowerMode()
    {
        Load();
        NewIcon(0, 0);
        int[] hover = { 25, 45, 60 }, idle = { 15, 25, 30 };
        for (int mode = 0; mode < 3; mode++)
        {
            ConfigSaveData.Instance.powerMode = mode;
            SetCursorPos(960, 540); // over the icon
            EngineHost.RunFrame(0.02f);
            EngineHost.RunFrame(0.02f);
            Assert.Equal(hover[mode], Application.targetFrameRate);
            SetCursorPos(100, 100); // empty desktop, then five idle seconds
            EngineHost.RunFrame(0.02f);
            EngineHost.RunFrame(5);
            Assert.Equal(idle[mode], Application.targetFrameRate);
        }
    }

    [Fact]
    public void ContextMenuDelete_RemovesTheClickedElement_OrTheWholeSelection()
    {
        Load();
        GameObject a = NewIcon(-6, 0), b = NewIcon(-3, 0), c = NewIcon(0, 0), d = NewIcon(3, 0);
        EngineHost.RunFrame(0.02f);

        // One selected: the right-clicked element goes.
        Utils.SelectElement(a);
        MainScript.selectedElementForContextMenu = a;
        SceneBuilder.Menu.DeleteObject();
        EngineHost.RunFrame(0.02f);
        Assert.True(!a && b && c && d);
        Assert.Null(MainScript.selectedElementForContextMenu);

        // Several selected: all of them go, the others stay.
        Utils.SelectElement(b);
        c.GetComponent<ElementBase>().Selected = true;
        MainScript.selectedElements.Add(c);
        MainScript.selectedElementForContextMenu = b;
        SceneBuilder.Menu.DeleteObject();
        EngineHost.RunFrame(0.02f);
        Assert.True(!b && !c && d);
    }

    [Fact]
    public void SelectElement_KeepsASelectedGroup_AndMakesAnUnselectedOneTheOnlySelection()
    {
        Load();
        GameObject a = NewIcon(-2, 0), b = NewIcon(2, 1), c = NewIcon(5, -2);
        SetCursorPos(700, 400);
        EngineHost.RunFrame(0.02f);
        foreach (var go in new[] { a, b })
        {
            go.GetComponent<ElementBase>().Selected = true;
            MainScript.selectedElements.Add(go);
        }

        // Pressing a selected element keeps the group, and each member's offset is taken anew,
        // so a drag starting here leaves them where they are.
        Utils.SelectElement(a);
        Assert.Equal(new[] { a, b }, MainScript.selectedElements);
        Assert.True(a.GetComponent<ElementBase>().Selected && b.GetComponent<ElementBase>().Selected);
        b.GetComponent<ElementBase>().Move();
        Assert.Equal(2f, b.transform.position.x, 3);
        Assert.Equal(1f, b.transform.position.y, 3);

        // Pressing an unselected element makes it the only one.
        Utils.SelectElement(c);
        Assert.Equal(new[] { c }, MainScript.selectedElements);
        Assert.False(a.GetComponent<ElementBase>().Selected || b.GetComponent<ElementBase>().Selected);
        Assert.True(c.GetComponent<ElementBase>().Selected);
        c.GetComponent<ElementBase>().Move();
        Assert.Equal(5f, c.transform.position.x, 3);
    }
}
