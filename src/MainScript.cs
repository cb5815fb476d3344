/*
 * Runs a desktop overlay in a Unity window. Start extends the window frame over the client area
 * and removes the taskbar button, and every FixedUpdate turns click-through on or off, so the
 * mouse reaches the windows below unless the cursor is over a world element or UI. Global
 * mouse-hook handlers queue their work on MainThreadDispatcher, and it runs those actions in its
 * own Update. A click on a preset spawns a temporary UI icon; a drag that starts over that icon
 * creates the real element, hidden, which Update moves until release shows it and snaps it to the
 * grid. Frame rate rises while an element is hovered, falls after five idle seconds, and pauses
 * when a fullscreen window is reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static MouseHook;

/// <summary>
/// Scene controller whose static fields are shared with other scripts. Most of them (selection,
/// cursor hits, drag target, edit mode) are written here every frame or by hook callbacks.
/// </summary>
public class MainScript : MonoBehaviour
{ 
    /// <summary>
    /// Static copies of the inspector values Debug and AppVersion, set once in Start so other code
    /// can read them without a reference to this component.
    /// </summary>
    public static bool DEBUG = false;
    public static string APP_VERSION;
    public bool Debug;
    public bool Warning;
    public string AppVersion;
    public Canvas canvas;
    public GameObject iconPrefab;
    public GameObject tempIconPrefab;
    public GameObject shortcutInputPanel;
    public GameObject settingsPanel;
    public GameObject iconContexMenu;
    public GameObject settingsButton;
    public GameObject warningPanel;
    public static GameObject commandInputField;
    public static GameObject selectedElementForContextMenu;
    /// <summary>
    /// Elements that move together during a drag and snap together on release.
    /// </summary>
    public static List<GameObject> selectedElements = new List<GameObject>();
    /// <summary>
    /// Set in Start from the orthographic camera size, centred on the world origin.
    /// </summary>
    public static Rect screenRect; //Copy from main camera
    public static Vector2 globalMousePos;
    /// <summary>
    /// Win32 index of the extended window style. The flag constants below are combined and written
    /// through SetWindowLong.
    /// </summary>
    private const int GWL_EXSTYLE = -20;
    private const uint WS_EX_LAYERED = 0x00080000;
    private const uint WS_EX_TRANSPARENT = 0x00000020;
    private const uint LWA_COLORKEY = 0x00000001;
    /// <summary>
    /// Handle of this app's window, captured in Start and used by every SetClickthrough call.
    /// </summary>
    private IntPtr hWnd;

    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();
    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
    [DllImport("Dwmapi.dll")]
    private static extern uint DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS margins);
    #region MY_VARIABLES
    public static Vector3 offset; //offset to where icon where we clicked on icon
    public static bool editMode = false;
    public static Collider2D objColliderUnderCursor;// obj underCursor
    private Cat character;
    static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
    private Vector3 mousePosition;
    /// <summary>
    /// The element being dragged. It is non-null from a spawn until left mouse up, and while it is
    /// set Update moves every selected element.
    /// </summary>
    public static GameObject elementUnderPressedCursor;
    public static GameObject UI_object_under_cursor;
    private GameObject tempUI_Icon;
    /// <summary>
    /// Seconds since the cursor last hovered an icon or gadget. It counts up to 5 and is reset to 0
    /// when it gets there, or by FixedUpdate while hovering.
    /// </summary>
    public static float dropFPStimer = 0;

    /// <summary>
    /// Preset data stored by SpawnTempIconForGadget and read later by SpawnGadget, so the click
    /// handler must run before the drag handler.
    /// </summary>
    private int selectedGadgetPresetId;
    private string selectedGadgetPresetName;
    private int selectedGadgetPresetBoolParamCont;
    private int selectedGadgetPresetIntParamCont;
    private bool dragging;
    private GameObject objectUnderCursor;

    //<<<<<< ACTIONS
    public static event Action OnTempUIIconSpawn;
    public static event Action OnClikedOnEmptyPlaceEvent;
    #endregion
    //##########################################################################################################
    //####### START 
    //########################################################################################################## 
    void Start()
    {               
        DEBUG = Debug;
        APP_VERSION = AppVersion;
        editMode = false;
        
        settingsPanel.gameObject.SetActive(false);
        commandInputField = shortcutInputPanel;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        commandInputField.SetActive(false);        
        globalMousePos = default;
        UiElementsUnderCursor.Start();
        warningPanel.gameObject.SetActive(Warning);
        
        // The DWM call below needs the handle, so it is read first. A negative margin extends the
        // frame over the whole client area.
        hWnd = GetActiveWindow();
        MARGINS margins = new MARGINS { cxLeftWidth = -1 };
        DwmExtendFrameIntoClientArea(hWnd, ref margins);

        TaskbarManager.RemoveTaskbarButton();
        Application.runInBackground = true;

        Utils.SetMinFPSByPowerMode();
        // Example: a 19.2 by 10.8 unit camera view gives x = -9.6, y = -5.4, width 19.2, height
        // 10.8.
        screenRect = new Rect(
                -Utils.GetOrthoCamWidth() / 2f,
                -Utils.GetOrthoCamHeight() / 2f,
                Utils.GetOrthoCamWidth(),
                Utils.GetOrthoCamHeight()
            );
        Utils.Log("screenRect " + screenRect.ToString());
    }

    //##########################################################################################################
    //####### OnEnable OnDisable
    //##########################################################################################################
    private void OnEnable()
    {
        // The events are static, so each subscription here has a matching removal in OnDisable. A
        // handler added to only one side would keep a reference to this object after it is
        // disabled.
        MouseHook.OnGlobalMouseLeftDown += OnGlobalMouseLeftDown;
        MouseHook.OnGlobalMouseLeftUp += OnGlobalMouseLeftUp;
        MouseHook.OnGlobalMouseMove += GlobalMousePosition;
        MouseHook.OnGlobalMouseRightDown += OnGlobalMouseRightDown;

        ShortcutInputPanel.OnUpdateCommandEvent += SetIconsShortcut;
        SaveLoadManager.OnLoadSceneFromDialog += CreateDesktop;
        SaveLoadManager.OnSaveFileLoaded += CreateDesktop;

        GadgetPreset.onGadgetPresetDragDetected += SpawnGadget;
        GadgetPreset.onGadgetPresetClicked += SpawnTempIconForGadget;
        IconPreset.onIconPresetDragDetected += SpawnIcon;
        IconPreset.onIconPresetClicked += SpawnTempIcon;
        DragDetector.OnDragStarted += OnDragStarted;

        TrayManager.OnToggleSettingsBtn += SetSettingsButton;

        FullScreenMonitor.OnFullscreenChanged += PauseUnpauseApp;
        FullscreenDetector.OnFullscreenStateChanged += OnFullscreenStateChanged;
        ForegroundWindowWatcher.OnForegroundWindowChanged += OnForegroundWindowChanged;
    }
    private void OnDisable()
    {
        MouseHook.OnGlobalMouseLeftDown -= OnGlobalMouseLeftDown;
        MouseHook.OnGlobalMouseLeftUp -= OnGlobalMouseLeftUp;
        MouseHook.OnGlobalMouseMove -= GlobalMousePosition;
        MouseHook.OnGlobalMouseRightDown -= OnGlobalMouseRightDown;

        ShortcutInputPanel.OnUpdateCommandEvent -= SetIconsShortcut;
        SaveLoadManager.OnLoadSceneFromDialog -= CreateDesktop;
        SaveLoadManager.OnSaveFileLoaded -= CreateDesktop;

        GadgetPreset.onGadgetPresetDragDetected -= SpawnGadget;
        GadgetPreset.onGadgetPresetClicked -= SpawnTempIconForGadget;
        IconPreset.onIconPresetDragDetected -= SpawnIcon;
        IconPreset.onIconPresetClicked -= SpawnTempIcon;        
        DragDetector.OnDragStarted -= OnDragStarted;

        TrayManager.OnToggleSettingsBtn -= SetSettingsButton;

        FullScreenMonitor.OnFullscreenChanged -= PauseUnpauseApp;
        FullscreenDetector.OnFullscreenStateChanged -= OnFullscreenStateChanged;
        ForegroundWindowWatcher.OnForegroundWindowChanged -= OnForegroundWindowChanged;
    }

    //##########################################################################################################
    //####### UPDATE 
    //##########################################################################################################
    void Update()
    {
        // The shortcut input panel takes keyboard text, so Delete only removes icons while that
        // panel is hidden.
        if (Input.GetKeyDown(KeyCode.Delete) && !commandInputField.activeSelf)
        {
            Utils.DeleteSelectedIcons();
        }
        if( dropFPStimer < 5 )
        {
            dropFPStimer += Time.deltaTime;
        }
        
        //SET NORMAL FPS IF MOUSE ISNT HOVERING ICONS
        if (dropFPStimer >= 5 && !editMode && !iconContexMenu.activeSelf && !shortcutInputPanel.activeSelf)
        {
            dropFPStimer = 0;
            if (!objColliderUnderCursor) {Utils.SetMinFPSByPowerMode();}                   
        } 

        // MOVE ICON
        if (elementUnderPressedCursor && UI_object_under_cursor == null)
        {
            foreach(GameObject element in selectedElements)
            {
                element.GetComponent<ElementBase>().Move();
            }
        }

        //open context menu        
        if (Input.GetMouseButtonDown(1) && objColliderUnderCursor)
        {
            GameObject clickedObject = objColliderUnderCursor.transform.gameObject;
            if (clickedObject.GetComponent<ElementBase>() != null)
            {
                selectedElementForContextMenu = clickedObject;
                Utils.SelectElement(clickedObject);
                OpenElementContextMenu();
            }            
        }
    }
    //##########################################################################################################
    //####### FIXED UPDATE 
    //########################################################################################################## 
    void FixedUpdate()
    {
        // The mouse is converted to world space and every 2D collider at that point is collected.
        Collider2D[] hits = Physics2D.OverlapPointAll(
                 Camera.main.ScreenToWorldPoint(Input.mousePosition)
             );
        if (hits.Length > 0)
        {
            // Colliders without ElementBase are dropped, and the rest are sorted ascending by
            // SortingOrder. For example, orders 3 and 7 give the order-7 element as the last item.
            List<Collider2D> sortedColliders = hits
                .Where(c => c.GetComponent<ElementBase>() != null) // Filtrē tikai ar ElementBase
                .OrderBy(c => c.GetComponent<ElementBase>().SortingOrder) // Sakārto pēc Order
                .ToList();

            // The topmost element wins. If there were hits but none had an ElementBase, this
            // becomes null.
            objColliderUnderCursor = sortedColliders.LastOrDefault(); // Lielākais Order kļūst par pirmo
        }
        else
        {
            objColliderUnderCursor = null;
        }
        UI_object_under_cursor = UiElementsUnderCursor.GetFirstUIElementUnderCursor();

        // Click-through is on only when neither a world element nor a UI element is under the
        // cursor, so the desktop below gets the clicks. It is re-applied every fixed step.
        SetClickthrough(objColliderUnderCursor == null && UI_object_under_cursor == null);

        // FPS is raised only while hovering an Icon- or Gadget-tagged object and the rate is not
        // already at maximum. Hovering also restarts the idle timer that Update uses to lower it
        // again.
        if(objColliderUnderCursor != null && Application.targetFrameRate != Utils.GetMaxFPSByPowerMode())
        {
            objectUnderCursor = objColliderUnderCursor.transform.gameObject;
            if (objectUnderCursor.tag == "Icon" || objectUnderCursor.tag == "Gadget")
            {
                dropFPStimer = 0;
                if (!editMode)
                {
                    Utils.SetMaxFPSByPowerMode();
                }
            }
        }
    }
    //##########################################################################################################
    //####### GLOBAL EVENTS
    //########################################################################################################## 
    void OnGlobalMouseLeftDown()
    {
        // The checks read the cursor hit fields that FixedUpdate fills in, and they run later
        // inside the dispatcher's Update.
        MainThreadDispatcher.Enqueue(() =>
        {            
            // Clicking empty space notifies listeners and clears the selection.
            if (!objColliderUnderCursor && UI_object_under_cursor == null)
            {
                OnClikedOnEmptyPlaceEvent?.Invoke();
                Utils.DeSelectAllelements("MainScriopt >> OnGlobalMouseLeftDown()");
                DebugText3.debug += "\n MainScript >>> Clicked on empty place!";
            }
            // Selection is then handled for any click over the desktop that is not on UI,
            // including clicks on elements.
            if (UI_object_under_cursor == null && WindowDetector.IsCursorOverDesktop())
            {
                Utils.SelectElement();
            }
        });        
    }
    void OnGlobalMouseLeftUp()
    {
        // Ends a drag. One last Move puts the pressed element at the release point, and it becomes
        // visible because spawns hide it. Then every selected element snaps to the grid.
        MainThreadDispatcher.Enqueue(() =>
        {
            if (elementUnderPressedCursor != null)
            {
                elementUnderPressedCursor.GetComponent<ElementBase>().Move();
                elementUnderPressedCursor.GetComponent<ElementBase>().SetVisible(true);
                foreach (GameObject element in selectedElements)
                {
                    element.GetComponent<ElementBase>().CorrectGridPos();
                }

            }
            // The drag state and the temporary preset icon are cleared whether or not an element
            // was being dragged.
            dragging = false;
            elementUnderPressedCursor = null;
            Destroy(tempUI_Icon);
            tempUI_Icon = null;
        });
    }
    void OnGlobalMouseRightDown()
    {
        MainThreadDispatcher.Enqueue(() =>
        {
            if (!objColliderUnderCursor && UI_object_under_cursor == null)
            {
                OnClikedOnEmptyPlaceEvent?.Invoke();
                Utils.DeSelectAllelements("MainScriopt >> OnGlobalMouseLeftDown()");
                DebugText3.debug += "\n MainScript >>> Clicked on empty place!";
            }
        });
    }
    void GlobalMousePosition(int x, int y)
    {
        // Raised on the hook thread: Screen is read, and the position set, on the main thread.
        MainThreadDispatcher.Enqueue(() =>
        {
            globalMousePos.x = x;
            // The y value is flipped into Unity's bottom-up screen space. For example, a screen
            // height of 1080 and a hook y of 100 give 980.
            globalMousePos.y = Screen.height - y;
        });
    }

    // ########## 

    private void OnForegroundWindowChanged(string window)
    {        
        DebugText3.debug += "\n OnForegroundWindowChanged >>>>>>>>>>>>>> "+ window;
    }
    void OnFullscreenStateChanged(bool fullscreen, string foregrounfProcessName)
    {
        // A fullscreen window sets 1 FPS and stops game time; otherwise 60 FPS and normal time
        // return.
        MainThreadDispatcher.Enqueue(() =>
        {
            if (fullscreen)
            {
                Utils.SetFPS1();
                Time.timeScale = 0;
            } 
            else
            {
                Utils.SetFPS60();
                Time.timeScale = 1;
            }
            DebugText3.debug += "\n OnFullscreenStateChanged |"+ foregrounfProcessName +"| " + fullscreen + " [" + DateTime.Now.ToString() + "]";
        });
    }
    private void PauseUnpauseApp(bool fullscreen)
    {
        MainThreadDispatcher.Enqueue(() =>
        {
            // Only the non-fullscreen case is handled here: 60 FPS and normal time are restored.
            if (!fullscreen)
            {
                Utils.SetFPS60();
                Time.timeScale = 1;
            }
            
            DebugText3.debug += "\n PauseUnpauseApp " + fullscreen + "[" + DateTime.Now.ToString() + "]";
        });
    }
    void SetSettingsButton(bool active)
    {
        settingsButton.SetActive(active);
    }
    void SetIconsShortcut(string shortcut)
    {
        // The shortcut goes to the element whose context menu was opened last, through its
        // concrete Icon or Gadget component.
        if (selectedElementForContextMenu != null)
        {
            Utils.Log("SetIconsShortcut");
            Utils.Log("selectedElementForContextMenu " + selectedElementForContextMenu);
            ElementBase element = selectedElementForContextMenu.GetComponent<ElementBase>();
            if (element is Icon)
            {
                selectedElementForContextMenu.GetComponent<Icon>().Shortcut = shortcut;
            }
            else if (element is Gadget)
            {
                selectedElementForContextMenu.GetComponent <Gadget>().Shortcut = shortcut;
            }
        }
    }
    void OpenElementContextMenu()
    {        
        Vector3 menuPosition = Input.mousePosition;        
        // The menu is placed at the cursor and shifted down by 132 pixels before it is shown.
        menuPosition.y -= 132;        
        iconContexMenu.transform.position = menuPosition;
        iconContexMenu.SetActive(true);
        iconContexMenu.GetComponent<ContextMenu>().Open();

        // The menu's position is then clamped by half its size on each axis, treating the position
        // as its centre. With a 200-pixel-wide menu and the cursor at x = 50, x becomes 100, so
        // the menu stays on screen.
        RectTransform menuRect = iconContexMenu.GetComponent<RectTransform>();
        Vector2 menuSize = menuRect.sizeDelta;   //UI elementa sākotnējie izmēri
        float menuWidthHalf = menuSize.x / 2;    // Platuma pusizmērs
        float menuHeightHalf = menuSize.y / 2;   // Augstuma pusizmērs

        // Noskaidro mišu pozīgu
        menuPosition.x = Mathf.Clamp(menuPosition.x, menuWidthHalf, Screen.width - menuWidthHalf);
        menuPosition.y = Mathf.Clamp(menuPosition.y, menuHeightHalf, Screen.height - menuHeightHalf);

        // Uzstāda ekrāna pozīciju UI elementam
        menuRect.position = menuPosition;
    }

    public void SetEditMode()
    {
        // Edit mode toggles, and the settings panel follows it. FPS is set to 60 either way, and
        // while edit mode is on Update and FixedUpdate leave the frame rate alone.
        editMode = !editMode;
        settingsPanel.SetActive(editMode);
        Utils.SetFPS60();
    }
    void CreateDesktop()
    {
        settingsButton.SetActive(ConfigSaveData.Instance.settingsBtn);
        // All existing elements are collected before any new ones are made, so the icons and
        // gadgets rebuilt below from save data are not destroyed.
        ElementBase[] allElements = FindObjectsByType<ElementBase>(FindObjectsSortMode.None);
        foreach (ElementBase element in allElements)
        {
            Destroy(element.gameObject);
        }

        foreach (IconData n in IconSaveData.Instance.iconsList)
        {
            CreateDesktopIcon(n.x, n.y, n.scale, n.sortingOrder, n.allignTogrid, n.command, n.texture, n.animated);            
        }
        foreach (GadgetData n in GadgetSaveData.Instance.gadgetsList)
        {
            Utils.CreateDesktopGadget(n);
        }
    }   
    GameObject CreateDesktopIcon(float x, float y, float scale, int sortingOrder, bool allignToGrid, string shortcut, string iconTexture, bool animated)
    {
        // At 100 pixels per unit, a 256-pixel texture is 2.56 world units before scaling.
        float spriteRectToWorldRatio = 100f; //ratio between sprite size and sprite rect size.
        GameObject icon = Instantiate(iconPrefab, new Vector3(x, y, 0), Quaternion.identity);
        icon.GetComponent<Icon>().Shortcut = shortcut;
        Texture2D texture = LoadIconTexture(iconTexture);
        texture.name = iconTexture;
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), spriteRectToWorldRatio);
        icon.GetComponent<SpriteRenderer>().sprite = sprite;
        icon.transform.localScale = new Vector3(scale, scale, 1);
        // The collider gets the sprite's unscaled bounds because the transform scale already
        // applies to the collider. This keeps the click area the same as the drawn sprite.
        var iconSpriteRectSize = icon.GetComponent<SpriteRenderer>().sprite.bounds.size;
        icon.GetComponent<BoxCollider2D>().size = iconSpriteRectSize;
        icon.GetComponent<Icon>().SortingOrder = sortingOrder;
        icon.GetComponent<Icon>().AllignToGrid = allignToGrid;
        icon.GetComponent<Icon>().Animated = animated;
        
        return icon;
    }
    void NormalizeElementSize(GameObject element)
    {        
        DebugText3.debug += "\n NormalizeElementSize ";
        // The target longest side is 256 pixels' worth, or 2.56 units at the 100 ratio.
        float desiredWorldIconSize = 256;
        float spriteRectToWorldRatio = 100f; //ratio between sprite size and sprite rect size.
        Vector2 spriteWorldSize = element.GetComponent<SpriteRenderer>().sprite.rect.size / spriteRectToWorldRatio;
        DebugText3.debug += "\n spriteWorldSize " +spriteWorldSize;
        
        // Example: a 512 by 256 sprite is 5.12 by 2.56 units, so scaleFactor = 2.56 / 5.12 = 0.5.
        // That factor multiplies the current scale, so the longest side becomes 2.56 units times
        // the old scale.
        float scaleFactor = desiredWorldIconSize / spriteRectToWorldRatio / Mathf.Max(spriteWorldSize.x, spriteWorldSize.y);
        DebugText3.debug += "\n scaleFactor " + scaleFactor;
        float iconScale = element.transform.localScale.x;        
        element.transform.localScale = new Vector3(scaleFactor * iconScale, scaleFactor * iconScale, 1); //korekcija lai atbilstu savam izmēram pasaulē

        var spriteSize = element.GetComponent<SpriteRenderer>().sprite.bounds.size;
        element.GetComponent<BoxCollider2D>().size = spriteSize;
    }
    GameObject CreateTempDesktopUIIcon(float x, float y, string iconTexture)
    {
        // The file name is stored on the texture. SpawnIcon later reads it back through
        // GetIconPresetTextureName to load the same file for the real icon.
        Texture2D texture = LoadIconTexture(iconTexture);
        texture.name = iconTexture;

        GameObject icon = Instantiate(tempIconPrefab);
        // The sprite pivot is at the bottom-left corner, and the image is a fixed 110 by 110
        // pixels. It stays a raycast target so the cursor can detect it by its TempIcon tag.
        icon.GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        icon.GetComponent<Image>().raycastTarget = true;
        RectTransform rectTransform = icon.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(110, 110);
        icon.transform.SetParent(canvas.transform);

        Vector2 mousePosition = UnityEngine.InputSystem.Mouse.current.position.ReadValue();        
        Vector2 localPosition;
        // The mouse screen point is converted into the canvas's local space. A camera is passed
        // only in ScreenSpaceCamera mode; overlay canvases take null.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.GetComponent<RectTransform>(),
            mousePosition,
            canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null,
            out localPosition
        );
        rectTransform.localPosition = localPosition;
               
        // OnTempUIIconSpawn is raised on the next frame, not inside the call that creates the
        // icon.
        StartCoroutine(InvokeAfterFrame());        
        return icon;
    }
    /// <summary>
    /// Gadget variant that takes a ready texture instead of loading one from the icon folder. Its
    /// placement and notification are the same.
    /// </summary>
    GameObject CreateTempDesktopUIIcon(float x, float y, Texture2D gadgetPresetTexture)
    {        
        GameObject icon = Instantiate(tempIconPrefab);
        icon.GetComponent<Image>().sprite = Sprite.Create(gadgetPresetTexture, new Rect(0, 0, gadgetPresetTexture.width, gadgetPresetTexture.height), new Vector2(0, 0));
        icon.GetComponent<Image>().raycastTarget = true;
        RectTransform rectTransform = icon.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(110, 110);
        icon.transform.SetParent(canvas.transform);

        Vector2 mousePosition = UnityEngine.InputSystem.Mouse.current.position.ReadValue();        
        Vector2 localPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.GetComponent<RectTransform>(),
            mousePosition,
            canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null,
            out localPosition
        );
        rectTransform.localPosition = localPosition;
        StartCoroutine(InvokeAfterFrame());
        return icon;
    }
    IEnumerator InvokeAfterFrame()
    {
        yield return null;
        OnTempUIIconSpawn?.Invoke();
    }  
    Texture2D LoadIconTexture(string iconTextureName)
    {
        // The file is looked up as the icon directory plus the name plus ".png".
        string path = Utils.GetIconDir() +iconTextureName+ ".png";
        // LoadImage resizes this placeholder to the decoded image's size. If the file is missing,
        // the placeholder is replaced by the "icon_error" resource.
        Texture2D texture = new Texture2D(2, 2);          //tukša tekstūra
        if (System.IO.File.Exists(path))
        {
            byte[] fileData = System.IO.File.ReadAllBytes(path);
            texture.LoadImage(fileData);
            DebugText3.debug += "\nIkona ielādēta veiksmīgi! " + iconTextureName;            
        }
        else
        {
            DebugText3.debug += "\nNeizdevās ielādēt ikonu."+path;            
            Utils.LogToFile("Can't load icon." + path);
            texture = Resources.Load<Texture2D>("icon_error");
        }
        return texture;
    }
    private Texture2D LoadGadgetPresetTexture(string iconTextureName)
    {
        // Iegūstam tekstūru no Resources faila
        Texture2D texture = Resources.Load<Texture2D>("GadgetIcons/" + iconTextureName);

        // Pārbaudām, vai tekstūra tika ielādēta veiksmīgi
        if (texture != null)
        {
            DebugText3.debug += "\nIkona ielādēta veiksmīgi! " + iconTextureName;
        }
        else
        {
            DebugText3.debug += "\nNeizdevās ielādēt ikonu." + iconTextureName;
            Utils.LogToFile("Can't load gadget icon." + iconTextureName);
            texture = Resources.Load<Texture2D>("icon_error");
        }

        return texture;
    }
    /// <summary>
    /// Returns the texture name of the UI Image's sprite. For a preset that is its resource or file
    /// name, and for a temporary icon it is the name CreateTempDesktopUIIcon stored.
    /// </summary>
    string GetIconPresetTextureName(GameObject icon)
    {
        DebugText3.debug += "\nMainScript >>>  GetIconPresetTextureName...";
        Texture2D iconTexture = null;        
        var iconImage = icon.GetComponent<UnityEngine.UI.Image>();
        if (iconImage!= null && iconImage.sprite != null)
        {
            iconTexture = iconImage.sprite.texture;
            DebugText3.debug += "\nMainScript >>>  Icon preset texture name..."+ iconTexture.name;
        }
        return iconTexture.name;
    }
    void OnDragStarted()
    {
        // Dragging an existing element sets the save timer to 60.
        if (elementUnderPressedCursor)
        {
            SaveLoadManager.SetSaveTimer(60, "MainScript >> OnDragStarted");
        }        
        dragging = true;
    }
    void SpawnTempIcon()
    {
        Vector3 mousePos = Input.mousePosition;
        // A z of 4 sets the distance in front of the camera used for the screen-to-world
        // conversion.
        mousePos.z = 4f;
        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);

        tempUI_Icon =
        CreateTempDesktopUIIcon(mouseWorldPos.x, mouseWorldPos.y, GetIconPresetTextureName(UI_object_under_cursor));
        //overlay temporary icon in the middle of draging icon        
    }
    void SpawnTempIconForGadget(int gadgetId, string gadgetName, int gadgetBoolParamCount, int gadgetIntParamCount, Texture2D gadgetPresetTexture )
    {
        Vector3 mousePos = Input.mousePosition;
        mousePos.z = 4f;
        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);


        tempUI_Icon =
        CreateTempDesktopUIIcon(mouseWorldPos.x, mouseWorldPos.y, gadgetPresetTexture);
        //overlay temporary icon in the middle of draging icon        
        selectedGadgetPresetId = gadgetId;
        // Kept so that a drag from this gadget preset can build its GadgetData in SpawnGadget.
        selectedGadgetPresetName = gadgetName;
        selectedGadgetPresetBoolParamCont = gadgetBoolParamCount;
        selectedGadgetPresetIntParamCont = gadgetIntParamCount;
    }
    void SpawnIcon()
    {
        // A real icon is created only when a temporary icon exists and the cursor is over it,
        // tagged TempIcon.
        if (tempUI_Icon != null && UI_object_under_cursor.tag == "TempIcon")
        {            
            DebugText3.debug += "\n Instantiate Icon   >>>>>>>> ";

            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 4f;
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);

            float iconSize = ConfigSaveData.Instance.horGridSize;
            float iconVerSize = ConfigSaveData.Instance.verGridSize;
            // The smaller grid dimension is used. For example, horizontal 1.2 and vertical 1.0
            // give 1.0.
            float desiredIconSize = iconSize < iconVerSize ? iconSize : iconVerSize;


            DebugText3.debug += "\n iconSize " + desiredIconSize;

            // The new icon gets sorting order 0, grid alignment, an empty shortcut and animation.
            // It becomes the drag target, so Update moves it until release.
            elementUnderPressedCursor =
            CreateDesktopIcon(
                mouseWorldPos.x,
                mouseWorldPos.y,
                desiredIconSize,
                0,
                true,
                "",
                GetIconPresetTextureName(UI_object_under_cursor),
                true
                );
            //resize 
            FitIconToWorldSize(
                elementUnderPressedCursor,
                desiredIconSize
                );
            Utils.SelectElement(elementUnderPressedCursor);
            // The icon stays hidden until OnGlobalMouseLeftUp makes it visible.
            elementUnderPressedCursor.GetComponent<ElementBase>().SetVisible(false);

        }      
    }
    void SpawnGadget()
    {
        // Uses the same TempIcon check as SpawnIcon. The preset fields come from
        // SpawnTempIconForGadget.
        if (tempUI_Icon != null && UI_object_under_cursor.tag == "TempIcon")
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 4f;
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(mousePos);

            GadgetData n = new GadgetData();
            n.x = mouseWorldPos.x;
            n.y = mouseWorldPos.y;
            n.gadgetId = selectedGadgetPresetId;
            n.gadgetName = selectedGadgetPresetName;
            n.scale = 0.18f;
            if (selectedGadgetPresetId == 2)
            {
                n.scale = 0.3f;
            }
            // Two above the current largest gadget order, so the new gadget sorts above the
            // others.
            n.sortingOrder = Utils.GetLargestSortingOrderForGadget() + 2;
            n.allignTogrid = false;
            n.command = "";
            n.boolParamCnt = selectedGadgetPresetBoolParamCont;
            n.intParamCnt = selectedGadgetPresetIntParamCont;
            // The parameter arrays are sized from the preset's counts and start all false or zero.
            n.boolParamList = new bool[selectedGadgetPresetBoolParamCont];
            n.intParamList = new int[selectedGadgetPresetIntParamCont];

            if (selectedGadgetPresetId == 1)
            {
                n.boolParamList[0] = true; //Rotating cat
            }

            elementUnderPressedCursor = Utils.CreateDesktopGadget(n);
            Utils.SelectElement(elementUnderPressedCursor);
            elementUnderPressedCursor.GetComponent<ElementBase>().SetVisible(false);
        }
    }

    //<<<<<<<<<<<<<<<<< WORLD -> UI    >>>>>>>>>>>>>>>>>>>
    void FitIconToWorldSize(GameObject icon, float targetWorldSize)
    {
        // Objects without a SpriteRenderer are left as they are.
        SpriteRenderer spriteRenderer = icon.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            return;
        }

        Vector2 spriteSize = spriteRenderer.sprite.bounds.size;
        // The scale is set so the sprite's longest side equals the target. Example: a
        // 2.56-unit-square sprite with target 1.0 gets scale 0.390625.
        float targetScale = targetWorldSize / Mathf.Max(spriteSize.x, spriteSize.y);
        icon.transform.localScale = new Vector3(targetScale, targetScale, 1);        
        icon.GetComponent<BoxCollider2D>().size = spriteRenderer.sprite.bounds.size; 
    }
    private void SetClickthrough(bool clickthrough)
    {
        if (clickthrough)
        {
            // SetWindowLong replaces the whole extended style. Both branches keep WS_EX_LAYERED,
            // and adding WS_EX_TRANSPARENT lets mouse input pass through to the windows below.
            SetWindowLong(hWnd, GWL_EXSTYLE, (WS_EX_LAYERED | WS_EX_TRANSPARENT));
        }
        else
        {
            SetWindowLong(hWnd, GWL_EXSTYLE, WS_EX_LAYERED);
        }
    }    
    /// <summary>
    /// The fields follow the Win32 MARGINS layout (left, right, top, bottom) so the struct can be
    /// passed by reference to DwmExtendFrameIntoClientArea.
    /// </summary>
    private struct MARGINS
    {
        public int cxLeftWidth;
        public int cxRightWidth;
        public int cyTopHeight;
        public int cyBottomHeight;
    }

    
}

/// <summary>
/// Runs queued actions on Unity's main thread. Any thread can enqueue, and the single instance
/// drains the queue each frame.
/// </summary>
public class MainThreadDispatcher : MonoBehaviour
{
    private static MainThreadDispatcher _instance;    
    private static readonly Queue<System.Action> _executionQueue = new Queue<System.Action>();

    /// <summary>
    /// Runs automatically before the first scene loads. The object survives scene changes, so the
    /// queue is always drained.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        if (_instance == null)
        {
            GameObject obj = new GameObject("MainThreadDispatcher");
            _instance = obj.AddComponent<MainThreadDispatcher>();
            DontDestroyOnLoad(obj);
        }
    }

    public static void Enqueue(System.Action action)
    {
        // Null actions are ignored, so the queue only holds callable work.
        if (action == null) return;

        lock (_executionQueue)
        {
            _executionQueue.Enqueue(action);
        }
    }

    private void Update()
    {
        // The lock is held while the actions run. Actions that enqueue more work from the main
        // thread re-enter the same lock and run in this same pass. Other threads wait until the
        // whole queue is empty.
        lock (_executionQueue)
        {
            while (_executionQueue.Count > 0)
            {
                _executionQueue.Dequeue()?.Invoke();
            }
        }
    }
}
