/*
 * Uses user32 calls to decide whether the mouse cursor is over the Windows desktop. It reads the
 * cursor position, finds the window under it and climbs to that window's top-level ancestor. It
 * then checks the owning process name and window class, and shows both in DebugText2. The last
 * names seen are kept in the static fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using System.Diagnostics;

public class WindowDetector
{
    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr WindowFromPoint(Vector2Int point);

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("user32.dll")]
    private static extern IntPtr GetParent(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

    private static string processName;
    private static string className;

    /// <summary>
    /// Returns false when no window is under the cursor. In the editor it always returns true after
    /// the lookup. Otherwise it accepts explorer windows of class Progman or WorkerW, or any window
    /// of the process named DesktopShelf.
    /// </summary>
    public static bool IsCursorOverDesktop()
    {
        POINT p;
        GetCursorPos(out p);

        IntPtr hWnd = WindowFromPoint(new Vector2Int(p.X, p.Y));
        if (hWnd == IntPtr.Zero) return false; 

        IntPtr topLevelHWnd = GetTopLevelWindow(hWnd);
        processName = GetProcessName(topLevelHWnd);
        className = GetWindowClassName(topLevelHWnd);
        DebugText2.TextValue2 = "Process name " + processName + " | Win name " + className;
        if (Application.isEditor) { return true;  }

        if (processName.Equals("explorer", StringComparison.OrdinalIgnoreCase))
        {
            if(className == "Progman" || className == "WorkerW") return true;
        }

        if (processName.Equals("DesktopShelf", StringComparison.OrdinalIgnoreCase))
        {
            return true; 
        }

        return false;
    }

    /// <summary>
    /// Follows GetParent until it returns zero; the last handle reached is the top-level window.
    /// </summary>
    private static IntPtr GetTopLevelWindow(IntPtr hWnd)
    {
        IntPtr parent;
        while ((parent = GetParent(hWnd)) != IntPtr.Zero)
        {
            hWnd = parent;
        }
        return hWnd;
    }

    /// <summary>
    /// Maps the window's process id to a process name. It returns "Unknown" when the lookup throws,
    /// for example if the process has exited.
    /// </summary>
    internal static string GetProcessName(IntPtr hWnd)
    {
        GetWindowThreadProcessId(hWnd, out uint pid);
        try
        {
            using (Process process = Process.GetProcessById((int)pid))
                return process.ProcessName;
        }
        catch
        {
            return "Unknown";
        }
    }

    private static string GetWindowClassName(IntPtr hWnd)
    {
        // The buffer holds up to 255 characters of class name plus the terminator.
        StringBuilder winClassName = new StringBuilder(256);
        GetClassName(hWnd, winClassName, winClassName.Capacity);
        return winClassName.ToString();
    }
}
