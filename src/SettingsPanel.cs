using DG.Tweening;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The settings UI. Toggle and slider listeners write straight into ConfigSaveData.Instance, and
/// grid changes raise static events for listeners.
/// </summary>
public class SettingsPanel : MonoBehaviour
{
    public static event System.Action OnGridSizeChangedEvent;
    public static event System.Action OnCloseSettingspanelEvent;
    public static event System.Action OnOpenSettingspanelEvent;
    public static event System.Action OnGridToggleChangeEvent;

    public RectTransform settingPanel;
    public GameObject tutorial;
    public GameObject iconPresetPrefab;
    public GameObject gadgetPresetPrefab;
    public Text textHorGridSize;
    public Text textVerGridSize;
    public Text textIconScale;

    public Toggle doubleClickToggle;
    public Toggle verticalOffsetToggle;
    public Toggle gridToggle;
    public Toggle tintSelectionToggle;

    public Slider horGridSlider;
    public Slider verGridSlider;
    public Slider scaleSlider;

    public Text versionText;

    public GameObject tooltip;

    [SerializeField]
    private GameObject scrollViewIcons;
    [SerializeField]
    private GameObject scrollViewGadgets;
    [SerializeField]
    private Button btnTabIcons;
    [SerializeField]
    private Button btnTabItems;
    [SerializeField]
    private Button btnOpenFolder;
    [SerializeField]
    private Button btnReload;


    private int activeScrollViewTab;
    private string iconsFolderPath = exePath + "/Icons/";
    private string iconsFolderPathEditor = Environment.CurrentDirectory + "/Icons/";

    private string gadgetsFolderPath = exePath + "/Gadgets/";
    private string gadgetsFolderPathEditor = Environment.CurrentDirectory + "/Gadgets/";
    /// <summary>
    /// The folder fields above read exePath during initialization. This works because static
    /// initializers run before instance ones. Application.dataPath points inside the data folder,
    /// so its directory is the folder that holds the exe.
    /// </summary>
    static string exePath = Path.GetDirectoryName(Application.dataPath);


    void Start()
    {
        // The config is loaded before the tutorial reads firstLaunch.
        SaveLoadManager.LoadConfig();        
        tutorial.SetActive(ConfigSaveData.Instance.firstLaunch);

        btnTabIcons.onClick.AddListener(ShowScrollViewIcons);
        btnTabItems.onClick.AddListener(ShowScrollViewGadgets);
        btnOpenFolder.onClick.AddListener(OpenFolder);
        btnReload.onClick.AddListener(ReloadElements);

        ShowScrollViewIcons();
        LoadIconsFromFolder();
        LoadGadgetsFromFolder();

        doubleClickToggle.onValueChanged.AddListener(v =>
        {
            ConfigSaveData.Instance.doubleClick = v;
        });

        verticalOffsetToggle.onValueChanged.AddListener(v =>
        {
            ConfigSaveData.Instance.verticalOffset = v;
        });

        // Turning the grid off also disables and dims both grid sliders, matching SetUI.
        gridToggle.onValueChanged.AddListener(v =>
        {
            ConfigSaveData.Instance.gridsEnabled = v;
            OnGridToggleChangeEvent?.Invoke();
            horGridSlider.enabled = v;
            verGridSlider.enabled = v;
            horGridSlider.GetComponent<CanvasGroup>().alpha = v ? 1 : 0.5f;
            verGridSlider.GetComponent<CanvasGroup>().alpha = v ? 1 : 0.5f;        
        });

        tintSelectionToggle.onValueChanged.AddListener(v =>
        {
            ConfigSaveData.Instance.tintSelectedElement = v;
        });

        horGridSlider.onValueChanged.AddListener(v =>
        {
            ConfigSaveData.Instance.horGridSize = v;
            textHorGridSize.text = v.ToString("0.00");
            OnGridSizeChangedEvent?.Invoke();
        });

        verGridSlider.onValueChanged.AddListener(v =>
        {
            ConfigSaveData.Instance.verGridSize = v;
            textVerGridSize.text = v.ToString("0.00");
            OnGridSizeChangedEvent?.Invoke();
        });

        // The scale slider stays disabled until a selection turns it on through
        // SetScaleSliderAccordingElementCnt.
        scaleSlider.GetComponent<CanvasGroup>().alpha = 0.5f;
        scaleSlider.enabled = false;

        // One slider value is applied to every selected element, so a multi-selection ends up with
        // a uniform scale.
        scaleSlider.onValueChanged.AddListener(v =>
        {
            textIconScale.text = v.ToString("0.00");

            if (MainScript.selectedElements != null)
            {
                foreach (GameObject iconGameObject in MainScript.selectedElements)
                {
                    ElementBase element = iconGameObject.GetComponent<ElementBase>();
                    if (element != null)
                    {
                        element.UpdateScale(v);
                    }                    
                }
            }
        });

    }

    private void OnEnable()
    {
        MouseHook.OnGlobalMouseLeftDown += OnGlobalMouseLeftDown;
        MouseHook.OnGlobalMouseLeftUp += OnGlobalMouseLeftUp;
        SelectionManager.OnSelection += OnElementsSelected;

        // SetUI assigns isOn and value, which fire the listeners added in Start. Those listeners
        // write the same config values back and raise the grid events.
        SetUI();
        settingPanel.SetAsLastSibling();
        versionText.text = MainScript.APP_VERSION;
        Utils.SetFPS60();

        SetTabButtonsAppearance();
        OnOpenSettingspanelEvent?.Invoke();
    }

    private void OnDisable()
    {
        MouseHook.OnGlobalMouseLeftDown -= OnGlobalMouseLeftDown;
        MouseHook.OnGlobalMouseLeftUp -= OnGlobalMouseLeftUp;
        SelectionManager.OnSelection -= OnElementsSelected;
        // Closing the panel always leaves edit mode.
        MainScript.editMode = false;

        OnCloseSettingspanelEvent?.Invoke();

        tooltip.SetActive(false);
    }

    public void CloseAndSave()
    {
        // Saving is scheduled through a timer and does not happen right away.
        SaveLoadManager.SetSaveTimer(5, "SettingsPanel >> CloseAndSave");
        gameObject.SetActive(false);
    }

    public void OpenFolder()
    {   
        if (activeScrollViewTab == 0)
        {
            // icons folder
            Utils.ExecuteCommand(GetIconsFolder());
        }

        if (activeScrollViewTab == 1)
        {
            // gadgets folder
            Utils.ExecuteCommand(GetGadgetsFolder());
        }


        // This local exePath hides the static field of the same name.
        string exePath = Path.GetDirectoryName(Application.dataPath); // Path without exe name
        DebugText3.debug += "\n OpenFolder";
        DebugText3.debug += "\n GetIconsFolder " + GetIconsFolder();
        DebugText3.debug += "\n exePath " + exePath;
        DebugText3.debug += "\n Working directory " + Environment.CurrentDirectory; // EXE datnes direktorija
    }

    void OnGlobalMouseLeftDown()
    {
        MainThreadDispatcher.Enqueue(() =>
        {
            // Any global click dismisses the tutorial for good once the config is saved.
            ConfigSaveData.Instance.firstLaunch = false;
            tutorial.SetActive(ConfigSaveData.Instance.firstLaunch);
        });
    }

    /// <summary>
    /// The slider is updated on release as well as on OnSelection, so clicking onto an element,
    /// which fires no OnSelection, still updates it.
    /// </summary>
    void OnGlobalMouseLeftUp()
    {
        MainThreadDispatcher.Enqueue(() =>
        {
            if (MainScript.selectedElements != null && scaleSlider != null)
            {
                SetScaleSliderAccordingElementCnt(MainScript.selectedElements.Count);
            }          
        }
        );
    }

    void OnElementsSelected()
    {
        if (MainScript.selectedElements != null && scaleSlider != null)
        {
            SetScaleSliderAccordingElementCnt(MainScript.selectedElements.Count);
        }
    }

    /// <summary>
    /// A count of exactly one syncs the slider to that element's x scale. Abs is used because the x
    /// scale can be negative. With several elements the slider keeps its old value.
    /// </summary>
    void SetScaleSliderAccordingElementCnt(int elementCnt)
    {
        if (elementCnt == 0)
        {
            scaleSlider.enabled = false;
            scaleSlider.GetComponent<CanvasGroup>().alpha = 0.5f;
        }

        if (elementCnt == 1)
        {
            scaleSlider.enabled = true;
            scaleSlider.GetComponent<CanvasGroup>().alpha = 1f;
            float scaleValue = Mathf.Abs(MainScript.selectedElements[0].gameObject.transform.localScale.x);
            // SetValueWithoutNotify stops the listener from scaling the element back to the value
            // it already has.
            scaleSlider.SetValueWithoutNotify(scaleValue);
            textIconScale.text = scaleValue.ToString("0.00");

        }

        if (elementCnt > 1)
        {
            scaleSlider.enabled = true;
            scaleSlider.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }

    void ShowScrollViewIcons()
    {
        scrollViewIcons.SetActive(true);
        scrollViewGadgets.SetActive(false);
        activeScrollViewTab = 0;
        btnOpenFolder.GetComponentInChildren<Text>().text = "Open Icon Folder";
        btnReload.GetComponentInChildren<Text>().text = "Reload Icons";
        // Keeping the tab button selected in the EventSystem is what shows it as the active tab.
        if (EventSystem.current != null && btnTabIcons != null)
        {
            EventSystem.current.SetSelectedGameObject(btnTabIcons.gameObject);
        }
    }

    void ShowScrollViewGadgets()
    {        
        scrollViewIcons.SetActive(false);
        scrollViewGadgets.SetActive(true);
        activeScrollViewTab = 1;
        btnOpenFolder.GetComponentInChildren<Text>().text = "Open Gadget Folder";
        btnReload.GetComponentInChildren<Text>().text = "Reload Gadgets";
        if (EventSystem.current != null && btnTabItems != null)
        {
            EventSystem.current.SetSelectedGameObject(btnTabItems.gameObject);
        }
    }

    void SetTabButtonsAppearance()
    {
        if (EventSystem.current != null && btnTabIcons != null && btnTabItems != null)
        {
            EventSystem.current.SetSelectedGameObject(activeScrollViewTab == 0 ? btnTabIcons.gameObject : btnTabItems.gameObject);
        }
    }

    void LoadIconsFromFolder()
    {
        ScrollRect scrollCtrl = scrollViewIcons.GetComponent<ScrollRect>();

        // Old preset buttons, with the sprites and textures made for them, are destroyed before the
        // reload. Destroy is deferred, so the content is empty only after this frame ends.
        foreach (Transform child in scrollCtrl.content)
        {
            Sprite oldSprite = child.GetComponent<Image>().sprite;
            Destroy(oldSprite.texture);
            Destroy(oldSprite);
            Destroy(child.gameObject);
        }

        string Iconfolder = Utils.GetIconDir();
        string[] iconFiles = Directory.GetFiles(Iconfolder, "*.png");

        foreach (string path in iconFiles)
        {
            byte[] pngBytes = File.ReadAllBytes(path);
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's own size.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(pngBytes);

            tex.name = Path.GetFileNameWithoutExtension(path);
            DebugText3.debug += "\n Ikonas preseta tekstūras nosauums  " + tex.name;
            GameObject btnObj = Instantiate(iconPresetPrefab);
            // The pivot (0,0) puts the sprite's origin at its bottom-left corner.
            btnObj.GetComponent<Image>().sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
            btnObj.transform.SetParent(scrollCtrl.content);
        }
    }

    public void LoadGadgetsFromFolder()
    {
        ScrollRect scrollCtrl = scrollViewGadgets.GetComponent<ScrollRect>();

        foreach (Transform child in scrollCtrl.content)
            Destroy(child.gameObject);

        string[] bundleFiles = Directory.GetFiles(Utils.GetGadgetDir(), "*.bundle");

        // With no bundles the list is left empty after the clear.
        if (bundleFiles.Length == 0)
        {
            UnityEngine.Debug.LogWarning("⚠️ Netika atrasti nevieni bundle faili!");
            return;
        }

        foreach (string path in bundleFiles)
        {

            GameObject gadgetPrefab = Utils.GetGadgetPrefabFromBundle(path);

            // Each bundle prefab must have a child named "preview" and a Gadget component; a bundle
            // without them (or without a prefab) is skipped.
            Transform previewTransform = gadgetPrefab == null ? null : gadgetPrefab
                .GetComponentsInChildren<Transform>(true)
                .FirstOrDefault(t => t.name == "preview");
            if (previewTransform == null || gadgetPrefab.GetComponent<Gadget>() == null)
                continue;

            SpriteRenderer spriteRend = previewTransform.GetComponentInChildren<SpriteRenderer>();
            Sprite gadgetSprite = spriteRend ? spriteRend.sprite : null;

            int gadgetId = gadgetPrefab.GetComponent<Gadget>().gadgetId;
            int boolParamCount = gadgetPrefab.GetComponent<Gadget>().boolParamCount;
            int intParamCount = gadgetPrefab.GetComponent<Gadget>().intParamCount;
            string gadgetName = gadgetPrefab.GetComponent<Gadget>().gadgetName;

            GameObject btnObj = Instantiate(gadgetPresetPrefab);
            btnObj.GetComponent<Image>().sprite = gadgetSprite;
            btnObj.GetComponent<GadgetPreset>().gadgetId = gadgetId;            
            btnObj.GetComponent<GadgetPreset>().gadgetName = gadgetName;
            btnObj.GetComponent<GadgetPreset>().boolParamCount = boolParamCount;
            btnObj.GetComponent<GadgetPreset>().intParamCount = intParamCount;
            btnObj.transform.SetParent(scrollCtrl.content);
        }
    }
        

    void ReloadElements()
    {
        if (activeScrollViewTab == 0)
        {
            LoadIconsFromFolder();
        }
            
        if (activeScrollViewTab == 1)
        {
            LoadGadgetsFromFolder();
        }
    }

    void SetUI()
    {
        doubleClickToggle.isOn = ConfigSaveData.Instance.doubleClick;
        verticalOffsetToggle.isOn = ConfigSaveData.Instance.verticalOffset;
        gridToggle.isOn = ConfigSaveData.Instance.gridsEnabled;

        horGridSlider.value = ConfigSaveData.Instance.horGridSize;
        horGridSlider.enabled = ConfigSaveData.Instance.gridsEnabled;
        horGridSlider.GetComponent<CanvasGroup>().alpha = ConfigSaveData.Instance.gridsEnabled ? 1 : 0.5f;

        verGridSlider.value = ConfigSaveData.Instance.verGridSize;
        verGridSlider.enabled = ConfigSaveData.Instance.gridsEnabled;
        verGridSlider.GetComponent<CanvasGroup>().alpha = ConfigSaveData.Instance.gridsEnabled ? 1 : 0.5f;

        textHorGridSize.text = ConfigSaveData.Instance.horGridSize.ToString("0.00");
        textVerGridSize.text = ConfigSaveData.Instance.verGridSize.ToString("0.00");
    }

    /// <summary>
    /// The editor uses the working directory and a build uses the folder next to the exe.
    /// </summary>
    string GetIconsFolder()
    {
        string desktopFolderPath = "";

        if (!Application.isEditor)
        {
            desktopFolderPath = iconsFolderPath;
        }

        if (Application.isEditor)
        {
            desktopFolderPath = iconsFolderPathEditor;
        }

        return desktopFolderPath;
    }

    string GetGadgetsFolder()
    {
        string desktopFolderPath = "";
        if (!Application.isEditor)
        {
            desktopFolderPath = gadgetsFolderPath;
        }

        if (Application.isEditor)
        {
            desktopFolderPath = gadgetsFolderPathEditor;
        }

        return desktopFolderPath;
    }

}
