/*
 * Polls the Windows key state every frame for the keys in keysToMonitor and raises static down and
 * up events on each change. Because GetAsyncKeyState reads the global keyboard state, these
 * hotkeys work even when the application does not have focus.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using System;
using System.Collections.Generic;

public class GlobalKeyMonitor : MonoBehaviour
{

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    public static event Action<GlobalKey> OnGlobalKeyDown;
    public static event Action<GlobalKey> OnGlobalKeyUp;

    /// <summary>
    /// Values are Windows virtual-key codes, passed unchanged to GetAsyncKeyState.
    /// </summary>
    public enum GlobalKey
    {
        Delete = 0x2E,
        F1 = 0x70,
        F2 = 0x71,
        F3 = 0x72,
        F4 = 0x73,
        F5 = 0x74,
        F6 = 0x75,
        F7 = 0x76,
        F8 = 0x77,
        F9 = 0x78,
        F10 = 0x79,
        F11 = 0x7A,
        F12 = 0x7B,
        A = 0x41,
        S = 0x53,
        D = 0x44,
        W = 0x57,
        Escape = 0x1B
    }

    /// <summary>
    /// Last seen pressed state per key; comparing against it turns the polled state into one event
    /// per press and one per release.
    /// </summary>
    private Dictionary<GlobalKey, bool> keyStates = new();

    public List<GlobalKey> keysToMonitor = new List<GlobalKey>
    {
        GlobalKey.Delete,
        GlobalKey.F1
    };

    void Start()
    {
    	foreach(GlobalKey vk in keysToMonitor)
        {
		// Every monitored key starts as released, so a key already held at startup fires KeyDown
		// on the first Update.
		keyStates[vk] = false;
    	}
    }

    void Update()
    {
    	foreach (GlobalKey vk in keysToMonitor)
    	{
        	// The high bit 0x8000 of the result is set while the key is down at the moment of the
        	// call.
        	bool isPressed = (GetAsyncKeyState((int)vk) & 0x8000) != 0;
	        bool wasPressed = keyStates[vk];

        	if (isPressed && !wasPressed)
        	{
		    keyStates[vk] = true;
		    OnGlobalKeyDown?.Invoke(vk);
		    Debug.Log($"[GlobalHotkey] KeyDown: {vk}");
        	}
	        else if (!isPressed && wasPressed)
       		{
		    keyStates[vk] = false;
		    OnGlobalKeyUp?.Invoke(vk);
        	    Debug.Log($"[GlobalHotkey] KeyUp: {vk}");
	        }
    	}
    }

}
