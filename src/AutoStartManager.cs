/*
 * Keeps a per-user Windows autostart entry in line with the autoStart setting. Start loads the
 * config and adds or removes the entry once per launch. While the component is enabled it also
 * follows TrayManager.OnToggleAutoStart. The entry is a value named appName under the current
 * user's Run key, which Windows starts at logon. Nothing touches the registry in the editor.
 */
using UnityEngine;
using Microsoft.Win32;

public class AutoStartManager : MonoBehaviour
{
    public string appName = "DesktopShelf";

    void Start()
    {
        if (Application.isEditor) return;

        SaveLoadManager.LoadConfig();
        bool autoStart = ConfigSaveData.Instance.autoStart;

        if (autoStart)
        {
            EnableAutoStart(appName);
        }
        else
        {
            DisableAutoStart(appName);
        }
    }

    private void OnEnable()
    {
        TrayManager.OnToggleAutoStart += HandleAutoStartToggle;
    }

    private void OnDisable()
    {
        TrayManager.OnToggleAutoStart -= HandleAutoStartToggle;
    }

    private void HandleAutoStartToggle(bool state)
    {
        if (state)
        {
            EnableAutoStart(appName);
        }
        else
        {
            DisableAutoStart(appName);
        }
    }

    void EnableAutoStart(string appName)
    {
        if (Application.isEditor) return;

        // In a Windows build dataPath is the game's _Data folder. For example, C:/Apps/Shelf_Data
        // becomes C:/Apps/Shelf.exe and then C:\Apps\Shelf.exe; the quotes keep a path with spaces
        // whole.
        string path = Application.dataPath.Replace("_Data", ".exe");
        path = path.Replace("/", "\\");
        string quotedPath = $"\"{path}\"";

        using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
        // An existing value under this name is kept unchanged, whatever path it holds.
        if (key.GetValue(appName) == null)
        {
            key.SetValue(appName, quotedPath);
            Debug.Log("Programma pievienota automātiskai startēšanai!");
        }
        else
        {
            Debug.Log("Programma jau ir reģistrēta automātiskajai startēšanai.");
        }
    }

    void DisableAutoStart(string appName)
    {
        if (Application.isEditor) return;

        using RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
        if (key.GetValue(appName) != null)
        {
            key.DeleteValue(appName);
            Debug.Log("Programma noņemta no automātiskās startēšanas.");
        }
        else
        {
            Debug.Log("Programma nebija reģistrēta automātiskajai startēšanai.");
        }
    }
}
