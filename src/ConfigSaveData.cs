/*
 * Holds the app's settings as one shared, serializable object. Instance creates a default object
 * on first read, and SetInstance swaps in another object that every later Instance read returns.
 */
using UnityEngine;

[System.Serializable]
public class ConfigSaveData
{
    private static ConfigSaveData instance;

    public float horGridSize = 1;
    public float verGridSize = 1;
    public bool autoStart = true;
    public bool doubleClick = true;
    public string defSaveFile = "";
    public bool firstLaunch = true;
    public bool settingsBtn = true;
    public bool verticalOffset = true;
    public int powerMode = 1; // 0 - power save, 1 - normal, 2 - performance
    public bool gridsEnabled = true;
    public bool tintSelectedElement = true;

    /// <summary>
    /// Private, so new copies come only from Instance or CreateNew.
    /// </summary>
    private ConfigSaveData() { }

    public static ConfigSaveData Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ConfigSaveData();
            }
            return instance;
        }
    }

    // Unity serializācijai (nav obligāta, bet var noderēt)
    internal static ConfigSaveData CreateNew()
    {
        return new ConfigSaveData();
    }

    // Viegla metode instanču piešķiršanai no citām klasēm
    internal static void SetInstance(ConfigSaveData data)
    {
        // Passing null makes the next Instance read build a fresh default.
        instance = data;
    }
}
