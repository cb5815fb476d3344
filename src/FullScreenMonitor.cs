using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Once a real second asks the shell whether the user is busy with a full-screen application,
/// a Direct3D game or a presentation, and raises OnFullscreenChanged when that changes.
/// </summary>
public class FullScreenMonitor : MonoBehaviour
{
    public static event Action<bool> OnFullscreenChanged;

    public float checkInterval = 1f;

    private enum QUERY_USER_NOTIFICATION_STATE
    {
        QUNS_NOT_PRESENT = 1,
        QUNS_BUSY = 2,
        QUNS_RUNNING_D3D_FULL_SCREEN = 3,
        QUNS_PRESENTATION_MODE = 4,
        QUNS_ACCEPTS_NOTIFICATIONS = 5,
        QUNS_QUIET_TIME = 6,
        QUNS_APP = 7
    }

    [DllImport("shell32.dll")]
    private static extern int SHQueryUserNotificationState(out QUERY_USER_NOTIFICATION_STATE state);

    private bool isFullscreen;
    private float timer;

    void Update()
    {
        timer += Time.unscaledDeltaTime;
        if (timer < checkInterval) return;
        timer = 0;

        if (SHQueryUserNotificationState(out QUERY_USER_NOTIFICATION_STATE state) != 0) return;
        bool fullscreen = state == QUERY_USER_NOTIFICATION_STATE.QUNS_BUSY
            || state == QUERY_USER_NOTIFICATION_STATE.QUNS_RUNNING_D3D_FULL_SCREEN
            || state == QUERY_USER_NOTIFICATION_STATE.QUNS_PRESENTATION_MODE;
        if (fullscreen != isFullscreen)
        {
            isFullscreen = fullscreen;
            OnFullscreenChanged?.Invoke(fullscreen);
        }
    }
}
