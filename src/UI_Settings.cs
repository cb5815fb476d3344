/*
 * Connects the settings panel to ConfigSaveData. Start copies the stored values into the toggles,
 * sliders and labels. Each change handler writes one field back and persists it, either at once
 * through SaveConfig or later through SaveLoadManager's shared save timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Settings : MonoBehaviour
{
    [SerializeField] Toggle chbAutostart;
    [SerializeField] Toggle chbLeftClick;

    [SerializeField] Toggle chbVerticalOffset;

    [SerializeField] Slider verGridSize;
    [SerializeField] Slider horGridSize;

    [SerializeField] Text verGridSizeTxt;
    [SerializeField] Text horGridSizeTxt;



    [SerializeField] Toggle chbGridsEnabled;

    [SerializeField] Toggle chElementSelect;

    [SerializeField] Text txtPowerMode;

    void Start()
    {
        chbAutostart.isOn = ConfigSaveData.Instance.autoStart;
        chbLeftClick.isOn = ConfigSaveData.Instance.doubleClick;

        chbVerticalOffset.isOn = ConfigSaveData.Instance.verticalOffset;

        // The sliders are set before UpdateTexts, so the labels show the loaded sizes instead of
        // the slider defaults.
        verGridSize.value = ConfigSaveData.Instance.verGridSize;
        horGridSize.value = ConfigSaveData.Instance.horGridSize;

        UpdateTexts();

        chbGridsEnabled.isOn = ConfigSaveData.Instance.gridsEnabled;
        chElementSelect.isOn = ConfigSaveData.Instance.tintSelectedElement;
        UpdatePowerMode();
    }

    /// <summary>
    /// The grid and tint toggles write the config file immediately, without touching the desktop
    /// file.
    /// </summary>
    public void OnChange_chbGridsEnabled()
    {
        ConfigSaveData.Instance.gridsEnabled = chbGridsEnabled.isOn;

        SaveLoadManager.SaveConfig("UI_Settings  >  OnChange_chbGridsEnabled ");
    }

    public void OnChange_chElementSelect()
    {
        ConfigSaveData.Instance.tintSelectedElement = chElementSelect.isOn;

        SaveLoadManager.SaveConfig("UI_Settings  >  chElementSelect ");
    }

    /// <summary>
    /// Cycles 0 → 1 → 2 → 0. The new value is saved immediately rather than through the timer.
    /// </summary>
    public void OnClick_PowerMode()
    {
        ConfigSaveData.Instance.powerMode++;

        if (ConfigSaveData.Instance.powerMode > 2)
        {
            ConfigSaveData.Instance.powerMode = 0;
        }

        UpdatePowerMode();
        SaveLoadManager.SaveConfig("UI_Settings  >  OnClick_PowerMode ");
    }


    /// <summary>
    /// These toggles ask for a 0.6 s delayed save. If a timed save is already pending, its
    /// remaining time is kept instead.
    /// </summary>
    public void OnChange_VerticalOffset()
    {
        ConfigSaveData.Instance.verticalOffset = chbVerticalOffset.isOn;
        SaveLoadManager.SetSaveTimer(0.6f, "UI_Settings.OnChange_VerticalOffset()");
    }

    public void OnChange_Autostart()
    {
        ConfigSaveData.Instance.autoStart = chbAutostart.isOn;
        SaveLoadManager.SetSaveTimer(0.6f, "UI_Settings.OnChange_Autostart()");
    }

    public void OnChange_LeftClick()
    {
        ConfigSaveData.Instance.doubleClick = chbLeftClick.isOn;
        SaveLoadManager.SetSaveTimer(0.6f, "UI_Settings.OnChange_LeftClick()");
    }

    /// <summary>
    /// The 3 s delay lets a slider drag settle before saving. N2 shows two decimals, for example
    /// 1.5 becomes "1.50".
    /// </summary>
    public void OnChange_verGridSize()
    {
        ConfigSaveData.Instance.verGridSize = verGridSize.value;
        verGridSizeTxt.text = verGridSize.value.ToString("N2");
        SaveLoadManager.SetSaveTimer(3, "UI_Settings.OnChange_verGridSize()");
    }

    public void OnChange_horGridSize()
    {
        ConfigSaveData.Instance.horGridSize = horGridSize.value;
        horGridSizeTxt.text = horGridSize.value.ToString("N2");
        SaveLoadManager.SetSaveTimer(3, "UI_Settings.OnChange_horGridSize()");
    }

    void UpdateTexts()
    {
        verGridSizeTxt.text = verGridSize.value.ToString("N2");
        horGridSizeTxt.text = horGridSize.value.ToString("N2");
    }

    /// <summary>
    /// Shows the raw mode number (0, 1 or 2) after the label.
    /// </summary>
    void UpdatePowerMode()
    {
        txtPowerMode.text = "Power: " + ConfigSaveData.Instance.powerMode;
    }


}
