using System.Runtime.InteropServices;
using System.Diagnostics;
using System;


public partial class TaskbarManager
{
   

    // Remove Task bar button
    public static void RemoveTaskbarButton()
    {
        // Outside a build the editor's own window would be the one found, so nothing is done.
        if (UnityEngine.Application.isEditor)
        {
            return;
        }

        Utils.Log("RemoveTaskbarButton");

        IntPtr hWnd = IntPtr.Zero;


        // Find window
        string processName = Process.GetCurrentProcess().ProcessName;
        Process[] processes = Process.GetProcessesByName(processName);
        if (processes.Length > 0)
        {
            // This process's own window, not that of another copy running under the same name.
            hWnd = Process.GetCurrentProcess().MainWindowHandle;

            if (hWnd != IntPtr.Zero)
            {
                Utils.Log("hWnd != IntPtr.Zero");
                DeleteTab(hWnd);
            }
            else
            {
                Utils.Log("RemoveTaskbarButton MainWindowHandle = null");
            }
        }
        else
        {
            Utils.Log("Nevar atrast procesu ar nosaukumu " + processName);
        }
    }



    private static ITaskbarList3 taskbarInstance = (ITaskbarList3)new TaskbarInstance();
    /// <summary>
    /// ITaskbarList3 exists only on Windows 7 (6.1) and later. The COM object is still created
    /// above no matter what this flag says.
    /// </summary>
    private static bool taskbarSupported = Environment.OSVersion.Version >= new Version(6, 1);

    static public void DeleteTab(IntPtr hwnd)
    {
        if (taskbarSupported)
        {
            // The list must be initialised before any other of its methods is called.
            taskbarInstance.HrInit();
            taskbarInstance.DeleteTab(hwnd);
        }
    }

    /// <summary>
    /// Vtable order must match the native interface, including its ITaskbarList/ITaskbarList2 base
    /// methods. Reordering or removing an entry would call the wrong native slot.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
    private interface ITaskbarList3
    {
        void HrInit();
        void AddTab();
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        void DeleteTab(IntPtr hwnd);

        void ActivateTab();

        void SetActiveAlt();
        void MarkFullscreenWindow();
        void SetProgressValue();
        void SetProgressState();
    }
}
