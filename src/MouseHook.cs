using System;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// Installs a global low-level mouse hook (WH_MOUSE_LL) on its own thread, which pumps messages
/// with GetMessage as Windows requires. The events are raised from the hook callback, not on
/// Unity's main thread, so subscribers must queue any Unity work (MainThreadDispatcher).
/// </summary>
public class MouseHook : MonoBehaviour
{
    public static event Action OnGlobalMouseLeftDown;
    public static event Action OnGlobalMouseLeftUp;
    public static event Action OnGlobalMouseRightDown;
    public static event Action OnGlobalMouseLeftHeldDown;
    public static event Action<int, int> OnGlobalMouseMove;

    private const int WH_MOUSE_LL = 14;
    private const int WM_MOUSEMOVE = 0x0200;
    private const int WM_LBUTTONDOWN = 0x0201;
    private const int WM_LBUTTONUP = 0x0202;
    private const int WM_RBUTTONDOWN = 0x0204;
    private const uint WM_QUIT = 0x0012;

    private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MSLLHOOKSTRUCT
    {
        public POINT pt;
        public uint mouseData;
        public uint flags;
        public uint time;
        public IntPtr dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public POINT pt;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    [DllImport("user32.dll")]
    private static extern bool PostThreadMessage(uint idThread, uint msg, IntPtr wParam, IntPtr lParam);

    // Kept in a static field: Windows holds only a native pointer to it, so the GC must not collect it.
    private static readonly LowLevelMouseProc hookProc = HookCallback;
    private static IntPtr hookId = IntPtr.Zero;
    private static bool leftDown;

    private Thread hookThread;
    private uint hookThreadId;

    private void OnEnable()
    {
        if (hookThread != null) return;
        var installed = new ManualResetEvent(false);
        hookThread = new Thread(() => HookThread(installed)) { IsBackground = true, Name = "MouseHook" };
        hookThread.Start();
        // Wait until the hook thread has its id and the hook, so OnDisable can always stop it.
        installed.WaitOne(1000);
    }

    private void OnDisable()
    {
        RemoveHook();
    }

    private void OnApplicationQuit()
    {
        RemoveHook();
    }

    private void HookThread(ManualResetEvent installed)
    {
        hookThreadId = (uint)AppDomain.GetCurrentThreadId();
        hookId = SetWindowsHookEx(WH_MOUSE_LL, hookProc, IntPtr.Zero, 0);
        installed.Set();
        if (hookId == IntPtr.Zero)
        {
            Debug.LogError("MouseHook: SetWindowsHookEx failed " + Marshal.GetLastWin32Error());
            return;
        }
        // The low-level hook is called through this thread's message loop; it ends on WM_QUIT (0) or error (-1).
        while (GetMessage(out MSG msg, IntPtr.Zero, 0, 0) > 0)
        {
        }
    }

    private void RemoveHook()
    {
        if (hookThread == null) return;
        if (hookId != IntPtr.Zero)
        {
            UnhookWindowsHookEx(hookId);
            hookId = IntPtr.Zero;
        }
        PostThreadMessage(hookThreadId, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
        hookThread.Join(1000);
        hookThread = null;
        leftDown = false;
    }

    private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        if (nCode >= 0)
        {
            try
            {
                switch ((int)wParam)
                {
                    case WM_MOUSEMOVE:
                        MSLLHOOKSTRUCT data = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);
                        OnGlobalMouseMove?.Invoke(data.pt.x, data.pt.y);
                        if (leftDown) OnGlobalMouseLeftHeldDown?.Invoke();
                        break;
                    case WM_LBUTTONDOWN:
                        leftDown = true;
                        OnGlobalMouseLeftDown?.Invoke();
                        break;
                    case WM_LBUTTONUP:
                        leftDown = false;
                        OnGlobalMouseLeftUp?.Invoke();
                        break;
                    case WM_RBUTTONDOWN:
                        OnGlobalMouseRightDown?.Invoke();
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception must not cross back into Windows' hook chain.
                Debug.LogError("MouseHook: " + e);
            }
        }
        return CallNextHookEx(hookId, nCode, wParam, lParam);
    }
}
