// Stands in for Unity's input and screen (UnityEngine: Input, KeyCode, Screen; UnityEngine.InputSystem: Mouse), read from the Windows stand-in.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    // Values are the Windows virtual-key codes (EngineHost.VirtualKey returns them as they are).
    public enum KeyCode
    {
        /// <summary>
        /// Unity's own KeyCode numbers differ, for example A is 97 and Mouse0 is 323 there, so ints
        /// cast from these keys do not match Unity's.
        /// </summary>
        None = 0, Mouse0 = 0x01, Mouse1 = 0x02, Mouse2 = 0x04, Backspace = 0x08, Tab = 0x09, Return = 0x0D,
        Escape = 0x1B, Space = 0x20, PageUp = 0x21, PageDown = 0x22, End = 0x23, Home = 0x24,
        LeftArrow = 0x25, UpArrow = 0x26, RightArrow = 0x27, DownArrow = 0x28, Insert = 0x2D, Delete = 0x2E,
        Alpha0 = 0x30, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 0xA0, RightShift = 0xA1, LeftControl = 0xA2, RightControl = 0xA3, LeftAlt = 0xA4, RightAlt = 0xA5,
    }

    internal static class Native
    {
        [DllImport("user32.dll")] internal static extern bool GetCursorPos(out Vector2Int point);
        [DllImport("user32.dll")] internal static extern short GetAsyncKeyState(int vKey);
        [DllImport("user32.dll")] internal static extern int GetSystemMetrics(int index);
    }

    public static class Input
    {
        static readonly bool[] now = new bool[256], before = new bool[256];
        static bool noNative;
        static string typed = "";

        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get; private set; } = "";
        public static bool GetKey(KeyCode key) => now[(int)key & 255];
        public static bool GetKeyDown(KeyCode key) => now[(int)key & 255] && !before[(int)key & 255];
        public static bool GetKeyUp(KeyCode key) => !now[(int)key & 255] && before[(int)key & 255];
        public static bool GetMouseButton(int button) => GetKey(Mouse(button));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(Mouse(button));
        public static bool GetMouseButtonUp(int button) => GetKeyUp(Mouse(button));
        static KeyCode Mouse(int b) => b == 0 ? KeyCode.Mouse0 : b == 1 ? KeyCode.Mouse1 : KeyCode.Mouse2;

        // Once per frame: cursor, buttons and keys from the Windows stand-in; text given by EngineHost.TypeText.
        internal static void Poll()
        {
            Array.Copy(now, before, 256);
            if (!noNative)
            {
                try
                {
                    Screen.Read();
                    Native.GetCursorPos(out Vector2Int p);
                    // The cursor is read on the whole screen, with y flipped by the screen height,
                    // not inside the game window as in Unity.
                    mousePosition = new Vector3(p.x, Screen.height - p.y, 0);
                    for (int vk = 1; vk < 256; vk++) now[vk] = (Native.GetAsyncKeyState(vk) & 0x8000) != 0;
                }
                catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
                {
                    noNative = true;
                    Debug.LogWarning("Input: no Windows stand-in (" + e.Message + ")");
                }
            }
            lock (now) { inputString = typed; typed = ""; }
        }

        internal static void Type(string text) { lock (now) typed += text; }

        internal static void Reset()
        {
            Array.Clear(now, 0, 256);
            Array.Clear(before, 0, 256);
            lock (now) typed = "";
            inputString = "";
        }
    }

    public struct Resolution { public int width, height, refreshRate; }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// The refresh rate is always 60 here, while Unity reports the display's own rate.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        internal static void Read()
        {
            // These metrics give the size of the primary display, not the game window size that
            // Unity's Screen.width and height report.
            int w = Native.GetSystemMetrics(0), h = Native.GetSystemMetrics(1);
            if (w > 0 && h > 0) { width = w; height = h; }
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class Vector2Control { public Vector2 ReadValue() => Input.mousePosition; }
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
    }
}
