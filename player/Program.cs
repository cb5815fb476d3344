// Unity's part: starts DesktopShelf as the Unity player does and plays the user's hands, one command a line from stdin.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using UnityEngine;
using Application = UnityEngine.Application;

static class Program
{
    [DllImport("user32.dll")] static extern bool SetCursorPos(int x, int y);
    [DllImport("user32.dll")] static extern void mouse_event(uint flags, int dx, int dy, uint data, UIntPtr extra);
    [DllImport("user32.dll")] static extern void keybd_event(byte vk, byte scan, uint flags, UIntPtr extra);
    [DllImport("user32.dll")] static extern IntPtr StandIn_OpenWindow(uint pid, string title, int fullscreen);
    [DllImport("user32.dll")] static extern void StandIn_CloseWindow();

    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    /// <summary>
    /// Written by the stdin reader thread and read by the frame loop, hence volatile.
    /// </summary>
    static volatile bool endOfInput;
    static bool quitting;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double waitUntil;

    static void Main(string[] args)
    {
        SceneBuilder.MakeBuildFolder();
        // -debug ticks MainScript's Debug field, as the inspector would.
        EngineHost.LoadScene(() => { SceneBuilder.Build(); SceneBuilder.Main.Debug = args.Contains("-debug"); });
        // A background thread, so a ReadLine still blocked on stdin does not keep the process
        // alive after quit.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
            endOfInput = true;
        }) { IsBackground = true }.Start();
        EngineHost.Run(BeforeFrame);
    }

    // Applies commands until one input event (or a wait) has been given to this frame.
    static void BeforeFrame()
    {
        // During a wait no line is applied, so later commands stay queued until it runs out.
        if (clock.Elapsed.TotalSeconds < waitUntil) return;
        while (lines.TryDequeue(out string line))
            if (Apply(line.TrimEnd('\r'))) return;
        // Quits once, and only after every line has been read and applied.
        if (endOfInput && lines.IsEmpty && !quitting)
        {
            quitting = true;
            Application.Quit();
        }
    }

    static bool Apply(string line)
    {
        string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#")) return false;
        // Everything after the command word, with inner spaces kept: "type a  b" gives "a  b".
        string rest = line.Trim().Substring(a[0].Length).Trim();
        try
        {
            switch (a[0])
            {
                // Input commands return true, which ends this frame's batch so each event gets its
                // own frame. Pick, cancel, window, screen and tray do not, so the next line runs
                // at once.
                case "move": SetCursorPos(int.Parse(a[1]), int.Parse(a[2])); return true;
                case "down": mouse_event(0x02, 0, 0, 0, UIntPtr.Zero); return true;
                case "up": mouse_event(0x04, 0, 0, 0, UIntPtr.Zero); return true;
                case "rdown": mouse_event(0x08, 0, 0, 0, UIntPtr.Zero); return true;
                case "rup": mouse_event(0x10, 0, 0, 0, UIntPtr.Zero); return true;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                    if (a[2] != "down" && a[2] != "up") throw new FormatException("down or up");
                    // Flag 2 is KEYEVENTF_KEYUP; 0 presses the key.
                    keybd_event((byte)EngineHost.VirtualKey(key), 0, a[2] == "up" ? 2u : 0u, UIntPtr.Zero);
                    return true;
                case "type": EngineHost.TypeText(rest); return true;
                case "wait":
                    waitUntil = clock.Elapsed.TotalSeconds + double.Parse(a[1], CultureInfo.InvariantCulture);
                    return true;
                case "pick": SimpleFileBrowser.FileBrowser.Pick(rest); return false;
                case "cancel": SimpleFileBrowser.FileBrowser.CancelDialog(); return false;
                case "window":
                    // The words between the pid and the last word form the title: "window 42 My
                    // App full" opens pid 42, title "My App", fullscreen.
                    if (a[1] == "close") StandIn_CloseWindow();
                    else if (a[a.Length - 1] != "full" && a[a.Length - 1] != "normal") throw new FormatException("full or normal");
                    else StandIn_OpenWindow(uint.Parse(a[1]), string.Join(" ", a, 2, a.Length - 3), a[a.Length - 1] == "full" ? 1 : 0);
                    return false;
                case "screen": Console.WriteLine(EngineHost.Picture()); return false;
                case "tray": Tray(rest); return false;
                case "quit": quitting = true; Application.Quit(); return true;
            }
            Console.WriteLine("player: unknown command: " + line);
        }
        catch (Exception e)
        {
            // A missing argument or a failed parse lands here. The line is skipped and the next
            // one runs in the same frame.
            Console.WriteLine("player: bad command: " + line + " (" + e.Message + ")");
        }
        return false;
    }

    // Clicks the tray menu item with that text, on the menu's own thread.
    static void Tray(string text)
    {
        var strip = (ContextMenuStrip)typeof(TrayManager).GetField("contextMenu", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(UnityEngine.Object.FindObjectOfType<TrayManager>());
        // Trailing dots and ellipses are ignored, so "Settings" matches "Settings…".
        var item = strip?.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == text || i.Text.TrimEnd('.', '…') == text.TrimEnd('.', '…'));
        // Control.Invoke needs the strip's handle; without it the item is reported as missing.
        if (item == null || !strip.IsHandleCreated)
            Console.WriteLine("player: no tray menu item " + text);
        else
            strip.Invoke((Action)item.PerformClick);
    }
}
