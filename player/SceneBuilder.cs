// Unity's part: the scene and prefabs of DesktopShelf built in code, and the build folder beside the exe.
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class SceneBuilder
{
    // The gadgets shipped in Gadgets/: bundle file (= gadgetName) and the asset name it holds.
    static readonly string[,] gadgets = { { "ghost.bundle", "assets/gadgets/ghost.prefab" }, { "cat.bundle", "assets/gadgets/cat.prefab" } };

    public static Canvas Canvas;
    public static MainScript Main;
    public static SettingsPanel Settings;
    public static UI_Settings UiSettings;
    public static ContextMenu Menu;
    public static ShortcutInputPanel Shortcut;
    public static SpriteButton SettingsButton;
    public static GameObject IconPrefab, TempIconPrefab, IconPresetPrefab, GadgetPresetPrefab, GhostPrefab, CatPrefab;

    // Gadgets/ with its bundles, Icons/, and the Run key Windows always has.
    public static void MakeBuildFolder()
    {
        // dataPath ends in DesktopShelf_Data, so its parent is the folder holding the exe.
        string dir = Path.GetDirectoryName(Application.dataPath);
        Directory.CreateDirectory(dir + "/Icons");
        // Bundles are written only when Gadgets/ is missing, so an existing folder is left
        // untouched.
        if (!Directory.Exists(dir + "/Gadgets"))
        {
            Directory.CreateDirectory(dir + "/Gadgets");
            for (int i = 0; i < gadgets.GetLength(0); i++)
                File.WriteAllText(dir + "/Gadgets/" + gadgets[i, 0], gadgets[i, 1] + "\n");
        }
        // CreateSubKey opens the key or creates it; the handle is closed at once.
        Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();
    }

    public static void Build()
    {
        BuildPrefabs();

        // The MainCamera tag lets Camera.main find it.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        var camera = cam.AddComponent<Camera>();
        camera.orthographic = true;
        // Size 5 shows 10 world units of height. On 1080 pixels that is 108 pixels a unit, and at
        // 16:9 the view spans about ±8.89 units across.
        camera.orthographicSize = 5;
        cam.transform.position = new Vector3(0, 0, -10);

        var cv = new GameObject("Canvas", typeof(RectTransform));
        Canvas = cv.AddComponent<Canvas>();
        Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // All pixel positions below assume this 1920 by 1080 canvas.
        Rect(cv, 960, 540, 1920, 1080);
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Transform c = cv.transform;

        // Settings panel (left), built first so its Start loads the config before the others start.
        var panel = UI("SettingsPanel", c, 340, 570, 600, 940);
        Settings = panel.AddComponent<SettingsPanel>();
        Transform p = panel.transform;
        var s = Settings;
        s.settingPanel = (RectTransform)p;
        s.iconPresetPrefab = IconPresetPrefab;
        s.gadgetPresetPrefab = GadgetPresetPrefab;
        s.versionText = Label(p, "VersionText", "", 160, 1010, 200, 40);
        var power = Btn(p, "BtnPowerMode", "Power", 360, 1010, 160, 40);
        Btn(p, "BtnClose", "Close", 540, 1010, 160, 40).onClick.AddListener(s.CloseAndSave);
        s.doubleClickToggle = Tog(p, "ToggleDoubleClick", "Double click", 195, 950);
        s.verticalOffsetToggle = Tog(p, "ToggleVerticalOffset", "Vertical offset", 485, 950);
        s.gridToggle = Tog(p, "ToggleGrid", "Grid", 195, 900);
        s.tintSelectionToggle = Tog(p, "ToggleTint", "Tint selection", 485, 900);
        var autostart = Tog(p, "ToggleAutostart", "Auto start", 195, 850);
        s.tooltip = UI("Tooltip", p, 485, 850, 270, 40);
        Label(s.tooltip.transform, "TooltipText", "Drag a preset onto the desktop", 485, 850, 260, 36);
        s.tooltip.SetActive(false);
        s.horGridSlider = Sld(p, "SliderHorGrid", 800, 0.5f, 3f);
        s.textHorGridSize = Label(p, "TextHorGrid", "", 550, 800, 140, 40);
        s.verGridSlider = Sld(p, "SliderVerGrid", 750, 0.5f, 3f);
        s.textVerGridSize = Label(p, "TextVerGrid", "", 550, 750, 140, 40);
        s.scaleSlider = Sld(p, "SliderScale", 700, 0.05f, 3f);
        s.textIconScale = Label(p, "TextScale", "", 550, 700, 140, 40);
        Set(s, "btnTabIcons", Btn(p, "BtnTabIcons", "Icons", 130, 640, 140, 40));
        Set(s, "btnTabItems", Btn(p, "BtnTabGadgets", "Gadgets", 290, 640, 140, 40));
        Set(s, "btnOpenFolder", Btn(p, "BtnOpenFolder", "Open Icon Folder", 195, 580, 270, 40));
        Set(s, "btnReload", Btn(p, "BtnReload", "Reload Icons", 485, 580, 270, 40));
        Set(s, "scrollViewIcons", Scroll(p, "ScrollViewIcons"));
        Set(s, "scrollViewGadgets", Scroll(p, "ScrollViewGadgets"));
        s.tutorial = UI("Tutorial", p, 930, 970, 500, 120);
        Label(s.tutorial.transform, "TutorialText", "Drag icons from the panel onto the desktop. Right click an icon for its menu.", 930, 970, 480, 110);

        // UI_Settings shares the panel's controls; its handlers are the controls' listeners.
        var ui = new GameObject("UI_Settings");
        ui.transform.SetParent(p, false);
        UiSettings = ui.AddComponent<UI_Settings>();
        Set(UiSettings, "chbAutostart", autostart);
        Set(UiSettings, "chbLeftClick", s.doubleClickToggle);
        Set(UiSettings, "chbVerticalOffset", s.verticalOffsetToggle);
        Set(UiSettings, "verGridSize", s.verGridSlider);
        Set(UiSettings, "horGridSize", s.horGridSlider);
        Set(UiSettings, "verGridSizeTxt", s.textVerGridSize);
        Set(UiSettings, "horGridSizeTxt", s.textHorGridSize);
        Set(UiSettings, "chbGridsEnabled", s.gridToggle);
        Set(UiSettings, "chElementSelect", s.tintSelectionToggle);
        Set(UiSettings, "txtPowerMode", power.GetComponentInChildren<Text>());
        // The handlers take no argument, so the new value is dropped.
        autostart.onValueChanged.AddListener(v => UiSettings.OnChange_Autostart());
        s.doubleClickToggle.onValueChanged.AddListener(v => UiSettings.OnChange_LeftClick());
        s.verticalOffsetToggle.onValueChanged.AddListener(v => UiSettings.OnChange_VerticalOffset());
        s.gridToggle.onValueChanged.AddListener(v => UiSettings.OnChange_chbGridsEnabled());
        s.tintSelectionToggle.onValueChanged.AddListener(v => UiSettings.OnChange_chElementSelect());
        s.horGridSlider.onValueChanged.AddListener(v => UiSettings.OnChange_horGridSize());
        s.verGridSlider.onValueChanged.AddListener(v => UiSettings.OnChange_verGridSize());
        power.onClick.AddListener(UiSettings.OnClick_PowerMode);

        // Context menu: pivot in the middle, its top at the cursor (MainScript lowers it by half its height).
        var menu = UI("ContextMenu", c, 1500, 600, 220, 264);
        Menu = menu.AddComponent<ContextMenu>();
        Transform m = menu.transform;
        // Rows step down by 42 pixels from 705, inside the menu's span of 600±132.
        Menu.toggleAllignToGrid = Tog(m, "ToggleAllignToGrid", "Align to grid", 1500, 705, 200);
        Menu.toggle0 = Tog(m, "Toggle0", "Animated", 1500, 663, 200);
        Menu.textSortingOrder = Label(m, "TextSortingOrder", "Order", 1445, 621, 90, 36);
        Menu.inputFieldSortingOrder = Field(m, "InputSortingOrder", 1555, 621, 90, 36);
        Menu.btnDecSortingOrder = Btn(m, "BtnDec", "-", 1445, 579, 90, 36);
        Menu.btnIncSortingOrder = Btn(m, "BtnInc", "+", 1555, 579, 90, 36);
        Menu.btnDecSortingOrder.onClick.AddListener(Menu.DecreaseSortingOrder);
        Menu.btnIncSortingOrder.onClick.AddListener(Menu.IncreaseSortingOrder);
        var btnShortcut = Btn(m, "BtnShortcut", "Shortcut...", 1500, 537, 200, 36);
        var btnDelete = Btn(m, "BtnDelete", "Delete", 1500, 495, 200, 36);
        btnDelete.onClick.AddListener(Menu.DeleteObject);
        // Listeners run in the order added, so the object is deleted before the menu closes.
        btnDelete.onClick.AddListener(Menu.Close);

        // Shortcut panel (middle of the screen).
        var sp = UI("ShortcutInputPanel", c, 960, 540, 600, 160);
        Shortcut = sp.AddComponent<ShortcutInputPanel>();
        Label(sp.transform, "ShortcutTitle", "Command, file or URL", 960, 595, 560, 30);
        Shortcut.inputField = Field(sp.transform, "InputCommand", 960, 545, 560, 40);
        Btn(sp.transform, "BtnCancel", "Cancel", 880, 490, 140, 40).onClick.AddListener(Shortcut.Close);
        Btn(sp.transform, "BtnSubmit", "OK", 1040, 490, 140, 40).onClick.AddListener(Shortcut.SubmitCommand);
        btnShortcut.onClick.AddListener(() => { sp.SetActive(true); menu.SetActive(false); });

        var warning = UI("WarningPanel", c, 940, 800, 480, 100);
        Label(warning.transform, "WarningText", "Warning: this is a test version.", 940, 800, 460, 90);

        var box = UI("SelectionBox", c, 960, 540, 0, 0);
        var rt = (RectTransform)box.transform;
        // The pivot is at the lower-left corner, so changing sizeDelta grows the box up and right
        // from its position.
        rt.pivot = Vector2.zero;
        // Raycasts pass through, so the box never takes clicks meant for what is under it.
        box.GetComponent<Image>().raycastTarget = false;
        box.GetComponent<Image>().color = new Color(0.5f, 0.7f, 1f, 0.3f);

        // Settings sprite button (world space, bottom right; SpriteButton lifts it above the taskbar).
        var sb = Sprite2D("SettingsButton", null, new Vector3(8.3f, -4.55f, 0), 64, 0);
        sb.AddComponent<BoxCollider2D>().size = new Vector2(0.64f, 0.64f);
        SettingsButton = sb.AddComponent<SpriteButton>();
        // Sorting order 1 draws the indicator above the button.
        SettingsButton.btnIncicator = Sprite2D("Indicator", sb.transform, new Vector3(0.28f, 0.28f, 0), 16, 1);

        var main = new GameObject("MainScript");
        Main = main.AddComponent<MainScript>();
        Main.canvas = Canvas;
        Main.iconPrefab = IconPrefab;
        Main.tempIconPrefab = TempIconPrefab;
        Main.shortcutInputPanel = sp;
        Main.settingsPanel = panel;
        Main.iconContexMenu = menu;
        Main.settingsButton = sb;
        Main.warningPanel = warning;
        Main.AppVersion = "1.0";
        // Program overwrites this with the -debug switch after Build returns.
        Main.Debug = false;
        Main.Warning = false;
        // myEvent must exist before AddListener, which would throw on null.
        SettingsButton.myEvent = new SpriteButton.OnClickEvent();
        SettingsButton.myEvent.AddListener(Main.SetEditMode);

        new GameObject("SaveLoadManager").AddComponent<SaveLoadManager>();
        new GameObject("MouseHook").AddComponent<MouseHook>();
        new GameObject("TrayManager").AddComponent<TrayManager>();
        new GameObject("AutoStartManager").AddComponent<AutoStartManager>();
        var sel = new GameObject("SelectionManager").AddComponent<SelectionManager>();
        sel.selectionBox = rt;
        sel.canvas = Canvas;
        new GameObject("GridDrawer").AddComponent<GridDrawer>();
        new GameObject("DragDetector").AddComponent<DragDetector>();
        new GameObject("GlobalKeyMonitor").AddComponent<GlobalKeyMonitor>();
        new GameObject("AllignToGridController").AddComponent<AllignToGridController>();
        new GameObject("FullscreenDetector").AddComponent<FullscreenDetector>();
        new GameObject("FullScreenMonitor").AddComponent<FullScreenMonitor>();
        new GameObject("ForegroundWindowWatcher").AddComponent<ForegroundWindowWatcher>();

        // Debug readouts (right side), after MainScript so they see its Debug flag on Start.
        var t1 = Label(c, "DebugText1", "", 1600, 1050, 600, 30);
        t1.gameObject.AddComponent<DebugText1>().debugText1 = t1;
        var t2 = Label(c, "DebugText2", "", 1600, 1015, 600, 30);
        t2.gameObject.AddComponent<DebugText2>().debugText2 = t2;
        var t5 = Label(c, "DebugText5", "", 1600, 980, 600, 30);
        t5.gameObject.AddComponent<DebugText5>().debugText5 = t5;
        var t3 = Label(c, "DebugText3", "", 1600, 600, 600, 700);
        t3.gameObject.AddComponent<DebugText3>().debuText3 = t3;
    }

    static void BuildPrefabs()
    {
        // A 256-pixel sprite is 2.56 units, matching the collider.
        IconPrefab = Sprite2D("Icon", null, Vector3.zero, 256, 0);
        IconPrefab.tag = "Icon";
        IconPrefab.AddComponent<BoxCollider2D>().size = new Vector2(2.56f, 2.56f);
        IconPrefab.AddComponent<Icon>();

        TempIconPrefab = new GameObject("TempIcon", typeof(RectTransform)) { tag = "TempIcon" };
        TempIconPrefab.AddComponent<Image>();

        IconPresetPrefab = UI("IconPreset", null, 0, 0, 100, 100);
        IconPresetPrefab.AddComponent<IconPreset>();
        GadgetPresetPrefab = UI("GadgetPreset", null, 0, 0, 100, 100);
        GadgetPresetPrefab.AddComponent<GadgetPreset>();

        // Id 1, one bool parameter, bundle row 0.
        var ghost = NewGadget<Ghost>("Ghost", 1, 1, 0);
        foreach (var (name, pos, offset) in new[] { ("leaf01", new Vector3(-1.8f, 2.2f, 0), new Vector3(-0.35f, 0.4f, 0)),
                                                    ("leaf02", new Vector3(-2.4f, 0.6f, 0), new Vector3(-0.45f, 0.1f, 0)) })
        {
            var f = Sprite2D(name, ghost.transform, pos, 128, 1).AddComponent<FollowSmoothDamp>();
            f.parentTransform = ghost.transform;
            f.targetOffset = offset;
            f.speed = 3f;
        }
        GhostPrefab = ghost.gameObject;

        // Id 2, no bool parameters, bundle row 1.
        var cat = NewGadget<Cat>("Cat", 2, 0, 1);
        // preview is the child that NewGadget creates, so this must follow NewGadget.
        Utils.FindChildRecursive(cat.gameObject, "preview").AddComponent<Animator>();
        cat.pupils = Sprite2D("pupils", cat.transform, new Vector3(0, 0.6f, 0), 128, 1);
        cat.mouth = Sprite2D("mouth", cat.transform, new Vector3(0, -0.9f, 0), 96, 2);
        CatPrefab = cat.gameObject;

        // Children count as assets through their parent's flag, so marking the roots covers each
        // whole prefab.
        foreach (var go in new[] { IconPrefab, TempIconPrefab, IconPresetPrefab, GadgetPresetPrefab, GhostPrefab, CatPrefab })
            EngineHost.MarkAsset(go);
        // Each prefab is registered under the asset name its bundle file holds, taken from the
        // same table rows.
        EngineHost.RegisterAsset(gadgets[0, 1], GhostPrefab);
        EngineHost.RegisterAsset(gadgets[1, 1], CatPrefab);
    }

    static T NewGadget<T>(string name, int id, int bools, int bundle) where T : Gadget
    {
        var go = new GameObject(name) { tag = "Gadget" };
        // A 512-pixel preview is 5.12 units, the collider's size.
        go.AddComponent<BoxCollider2D>().size = new Vector2(5.12f, 5.12f);
        var g = go.AddComponent<T>();
        g.gadgetId = id;
        // gadgetName is the bundle file name, not the asset name.
        g.gadgetName = gadgets[bundle, 0];
        g.boolParamCount = bools;
        g.intParamCount = 0;
        g.boolParamList = new bool[bools];
        // An empty list, matching intParamCount 0.
        g.intParamList = new int[0];
        g.guiUpdateTime = 0.2f;
        Sprite2D("preview", go.transform, Vector3.zero, 512, 0);
        return g;
    }

    // Missing art: a blank texture of that many pixels, 100 pixels per world unit.
    static Sprite Blank(string name, int px)
    {
        var t = new Texture2D(px, px) { name = name };
        // The pivot is in the middle, and 100 pixels per unit makes a 256-pixel sprite 2.56 units
        // wide.
        return Sprite.Create(t, new Rect(0, 0, px, px), new Vector2(0.5f, 0.5f), 100);
    }

    static GameObject Sprite2D(string name, Transform parent, Vector3 localPos, int px, int order)
    {
        var go = new GameObject(name);
        // false keeps local values, so localPosition below is relative to the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = Blank(name, px);
        sr.sortingOrder = order;
        return go;
    }

    // A UI object whose centre is at screen pixel (x, y), origin bottom-left.
    static GameObject UI(string name, Transform parent, float x, float y, float w, float h, bool image = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        // Placed after parenting, since Rect sets the world position.
        Rect(go, x, y, w, h);
        if (image) go.AddComponent<Image>();
        return go;
    }

    static void Rect(GameObject go, float x, float y, float w, float h)
    {
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(w, h);
        // This sets the world position, not anchoredPosition. On an overlay canvas that is screen
        // pixels, so a child's x and y are absolute, not relative to its parent.
        rt.position = new Vector3(x, y, 0);
    }

    static Text Label(Transform parent, string name, string text, float x, float y, float w, float h)
    {
        var t = UI(name, parent, x, y, w, h, false).AddComponent<Text>();
        t.text = text;
        t.raycastTarget = false;
        return t;
    }

    static Button Btn(Transform parent, string name, string text, float x, float y, float w, float h)
    {
        var b = UI(name, parent, x, y, w, h).AddComponent<Button>();
        // The label gets the button's own centre and size, so it covers the button.
        Label(b.transform, "Text", text, x, y, w, h);
        return b;
    }

    // Toggles start on and sliders at 1, as the config's defaults, so the panel's first SetUI changes nothing.
    static Toggle Tog(Transform parent, string name, string text, float x, float y, float w = 270)
    {
        var t = UI(name, parent, x, y, w, 40).AddComponent<Toggle>();
        t.isOn = true;
        Label(t.transform, "Label", text, x, y, w, 36);
        return t;
    }

    static Slider Sld(Transform parent, string name, float y, float min, float max)
    {
        // All sliders span x 60 to 460; their value labels sit at 550.
        var go = UI(name, parent, 260, y, 400, 30);
        go.AddComponent<CanvasGroup>();
        var s = go.AddComponent<Slider>();
        s.minValue = min;
        s.maxValue = max;
        // The range is set first because Unity's Slider clamps value to its range, so 1 must
        // already fall inside it.
        s.value = 1;
        return s;
    }

    static InputField Field(Transform parent, string name, float x, float y, float w, float h)
    {
        var f = UI(name, parent, x, y, w, h).AddComponent<InputField>();
        // The text area is 10 pixels narrower and 4 pixels shorter than the field.
        f.textComponent = Label(f.transform, "Text", "", x, y, w - 10, h - 4);
        return f;
    }

    // A scroll view below the tabs whose content lays the preset buttons out in a grid.
    static GameObject Scroll(Transform parent, string name)
    {
        var go = UI(name, parent, 340, 340, 560, 400);
        var content = UI("Content", go.transform, 340, 340, 560, 400, false);
        var grid = content.AddComponent<GridLayoutGroup>();
        // Cells of 100 with spacing 10 fit five to a 560-pixel row: 5×100 + 4×10 = 540.
        grid.cellSize = new Vector2(100, 100);
        grid.spacing = new Vector2(10, 10);
        go.AddComponent<ScrollRect>().content = (RectTransform)content.transform;
        return go;
    }

    /// <summary>
    /// Reaches private fields by name. A misspelt name makes GetField return null, and SetValue
    /// then throws NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
