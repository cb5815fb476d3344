using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using UnityEngine;
using Application = UnityEngine.Application;

/// <summary>
/// The tray icon and its menu. Windows Forms runs on its own STA thread with its own message loop;
/// every menu action is queued onto Unity's main thread through MainThreadDispatcher.
/// </summary>
public class TrayManager : MonoBehaviour
{
    public static event Action<bool> OnToggleSettingsBtn;
    public static event Action<bool> OnToggleAutoStart;

    private Thread trayThread;
    private readonly ManualResetEvent trayReady = new ManualResetEvent(false);
    private NotifyIcon notifyIcon;
    private ContextMenuStrip contextMenu;
    private ToolStripMenuItem settingsBtnItem;
    private ToolStripMenuItem autoStartItem;

    // The config values the menu shows, as last seen on the main thread.
    private volatile bool settingsBtnChecked;
    private volatile bool autoStartChecked;

    void Start()
    {
        settingsBtnChecked = ConfigSaveData.Instance.settingsBtn;
        autoStartChecked = ConfigSaveData.Instance.autoStart;

        trayThread = new Thread(RunTray);
        trayThread.Name = "TrayIcon";
        trayThread.IsBackground = true;
        trayThread.SetApartmentState(ApartmentState.STA);
        trayThread.Start();
        // The menu is built before the first frame, so it can be used from then on.
        trayReady.WaitOne(5000);
    }

    void Update()
    {
        // The config is loaded (or replaced by a load) after this Start may have run, so the check
        // marks follow it.
        ConfigSaveData config = ConfigSaveData.Instance;
        if (settingsBtnChecked != config.settingsBtn || autoStartChecked != config.autoStart)
        {
            bool settingsBtn = settingsBtnChecked = config.settingsBtn;
            bool autoStart = autoStartChecked = config.autoStart;
            RunOnTrayThread(() =>
            {
                settingsBtnItem.Checked = settingsBtn;
                autoStartItem.Checked = autoStart;
            });
        }
    }

    void OnApplicationQuit()
    {
        CloseTray();
    }

    void OnDestroy()
    {
        CloseTray();
    }

    private void RunTray()
    {
        contextMenu = new ContextMenuStrip();
        contextMenu.Items.Add(Item("Settings", () =>
        {
            MainScript[] mainScripts = FindObjectsByType<MainScript>(FindObjectsSortMode.None);
            if (mainScripts.Length > 0)
                mainScripts[0].SetEditMode();
        }));

        settingsBtnItem = new ToolStripMenuItem("Settings button") { CheckOnClick = true, Checked = settingsBtnChecked };
        // CheckOnClick has already flipped the mark when Click is raised.
        settingsBtnItem.Click += (s, e) => { bool on = settingsBtnItem.Checked; MainThreadDispatcher.Enqueue(() => ToggleSettingsBtn(on)); };
        contextMenu.Items.Add(settingsBtnItem);

        autoStartItem = new ToolStripMenuItem("Auto start") { CheckOnClick = true, Checked = autoStartChecked };
        autoStartItem.Click += (s, e) => { bool on = autoStartItem.Checked; MainThreadDispatcher.Enqueue(() => ToggleAutoStart(on)); };
        contextMenu.Items.Add(autoStartItem);

        contextMenu.Items.Add(Item("Save desktop...", SaveLoadManager.SaveDesktopWithDialog));
        contextMenu.Items.Add(Item("Load desktop...", SaveLoadManager.LoadDesktopWithDialog));
        contextMenu.Items.Add(Item("Exit", () => Application.Quit()));

        // Invoke / BeginInvoke from other threads need the handle.
        IntPtr handle = contextMenu.Handle;

        notifyIcon = new NotifyIcon();
        notifyIcon.Icon = SystemIcons.Application;
        notifyIcon.Text = "DesktopShelf";
        notifyIcon.ContextMenuStrip = contextMenu;
        notifyIcon.Visible = true;

        trayReady.Set();
        System.Windows.Forms.Application.Run();
    }

    private ToolStripMenuItem Item(string text, Action onMainThread)
    {
        ToolStripMenuItem item = new ToolStripMenuItem(text);
        item.Click += (s, e) => MainThreadDispatcher.Enqueue(onMainThread);
        return item;
    }

    private void ToggleSettingsBtn(bool on)
    {
        ConfigSaveData.Instance.settingsBtn = on;
        SaveLoadManager.SaveConfig("TrayManager >> Settings button");
        OnToggleSettingsBtn?.Invoke(on);
    }

    private void ToggleAutoStart(bool on)
    {
        ConfigSaveData.Instance.autoStart = on;
        SaveLoadManager.SaveConfig("TrayManager >> Auto start");
        OnToggleAutoStart?.Invoke(on);
    }

    private void RunOnTrayThread(Action action)
    {
        ContextMenuStrip menu = contextMenu;
        if (menu == null || trayThread == null)
            return;
        menu.BeginInvoke(action);
    }

    /// <summary>
    /// Removes the icon and ends the menu thread's message loop.
    /// </summary>
    private void CloseTray()
    {
        if (trayThread == null)
            return;

        RunOnTrayThread(() =>
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            contextMenu.Dispose();
            System.Windows.Forms.Application.ExitThread();
        });
        trayThread.Join(2000);
        trayThread = null;
    }
}
