using UnityEngine;
using UnityEngine.UI;

public class SpriteButton : MonoBehaviour
{
    public OnClickEvent myEvent;
    public GameObject btnIncicator;

    Vector3 defPos;
    Vector3 clickPos;
   
    bool mouseOver;

    /// <summary>
    /// The button is lifted by the taskbar height so it sits above the taskbar. The pressed
    /// position is offset by 0.02 on x and y to look pushed in.
    /// </summary>
    void Start()
    {
        defPos = gameObject.transform.position;
        defPos.y = defPos.y + Utils.GetTaskbarHeightInWorldSpace() + 0.02f;
        gameObject.transform.position = defPos;
        clickPos = new Vector3(defPos.x - 0.02f, defPos.y - 0.02f, defPos.z);

        if (myEvent == null)
        {
            myEvent = new OnClickEvent();
        }

        SaveLoadManager.LoadConfig();
        btnIncicator.SetActive(ConfigSaveData.Instance.firstLaunch);
    }

    private void OnEnable()
    {
        MouseHook.OnGlobalMouseLeftDown += OnGlobalMouseLeftDown;
        MouseHook.OnGlobalMouseLeftUp += OnGlobalMouseLeftUp;
    }

    private void OnDisable()
    {
        MouseHook.OnGlobalMouseLeftDown -= OnGlobalMouseLeftDown;
        MouseHook.OnGlobalMouseLeftUp -= OnGlobalMouseLeftUp;
    }

    /// <summary>
    /// mouseOver comes from Unity's OnMouseOver and OnMouseExit, which need a collider on this
    /// object.
    /// </summary>
    private void OnGlobalMouseLeftDown()
    {
        MainThreadDispatcher.Enqueue(() =>
        {
            if (mouseOver)
            {
                DebugText3.debug += "\n SpriteButton >> OnMouseBtnClick";
                gameObject.transform.position = clickPos;
                myEvent.Invoke();
                btnIncicator.SetActive(false);
            }
        });
    }

    private void OnGlobalMouseLeftUp()
    {
        MainThreadDispatcher.Enqueue(() =>
        {
            // The position is always reset on release, whether or not this button was pressed.
            try
            {
                gameObject.transform.position = defPos;
            }
            catch { }

        });
    }

    void OnMouseOver()
    {
        mouseOver = true;
    }

    void OnMouseExit()
    {
        mouseOver = false;
    }

    [System.Serializable]
    public class OnClickEvent : UnityEngine.Events.UnityEvent { }
}
