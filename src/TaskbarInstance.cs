using System;
using System.Runtime.InteropServices;

public partial class TaskbarManager
{
    /// <summary>
    /// The shell's taskbar list (CLSID_TaskbarList). `new TaskbarInstance()` makes COM create it.
    /// </summary>
    [ComImport]
    [Guid("56FDF344-FD6D-11d0-958A-006097C9A090")]
    [ClassInterface(ClassInterfaceType.None)]
    private class TaskbarInstance
    {
    }
}

public static class TaskbarUtility
{
    private const int SM_CYSCREEN = 1;
    private const uint SPI_GETWORKAREA = 0x0030;

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int nIndex);

    [DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref RECT pvParam, uint fWinIni);

    /// <summary>
    /// The taskbar's thickness in pixels: the screen height less the work area's height (assumes
    /// the taskbar sits at the top or bottom of the primary monitor).
    /// </summary>
    public static int GetTaskbarThickness()
    {
        RECT workArea = new RECT();
        if (!SystemParametersInfo(SPI_GETWORKAREA, 0, ref workArea, 0)) return 0;
        return GetSystemMetrics(SM_CYSCREEN) - (workArea.Bottom - workArea.Top);
    }
}
