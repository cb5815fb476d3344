using System;
using UnityEngine;

/// <summary>
/// Turns global left-button drags into a selection of 2D-collider elements. Mouse events come from
/// a hook thread, so every handler queues its work onto the main thread.
/// </summary>
public class SelectionManager : MonoBehaviour
{
#pragma warning disable 0067
    public static Action OnSelection;
#pragma warning restore 0067

    public RectTransform selectionBox;
    public Canvas canvas;

    /// <summary>
    /// startPos/endPos are local points in the selection box's parent and only draw the box.
    /// startScreenPos/endScreenPos are screen points from the hook and drive the physics query.
    /// </summary>
    private Vector2 startPos;
    private Vector2 startScreenPos;
    private Vector2 endPos;
    private Vector2 endScreenPos;
    private Vector2 globalMousePos;

    private Camera cam;
    private bool startSelection = false;

    void Start()
    {
        cam = Camera.main;
        selectionBox.gameObject.SetActive(false);
        globalMousePos = new Vector2();
    }

    private void OnEnable()
    {
        MouseHook.OnGlobalMouseLeftDown += OnGlobalMouseLeftDown;
        MouseHook.OnGlobalMouseLeftUp += OnGlobalMouseLeftUp;
        MouseHook.OnGlobalMouseMove += GlobalMousePosition;
        MouseHook.OnGlobalMouseLeftHeldDown += GlobalMouseLeftHeldDown;
    }

    private void OnDisable()
    {
        MouseHook.OnGlobalMouseLeftDown -= OnGlobalMouseLeftDown;
        MouseHook.OnGlobalMouseLeftUp -= OnGlobalMouseLeftUp;
        MouseHook.OnGlobalMouseMove -= GlobalMousePosition;
        MouseHook.OnGlobalMouseLeftHeldDown -= GlobalMouseLeftHeldDown;
    }

    private void OnGlobalMouseLeftDown()
    {
        // In the editor the hook handlers return at once, so no selection happens there.
        if (Application.isEditor)
        {
            return;
        }

        MainThreadDispatcher.Enqueue(() =>
        {
            DebugText3.debug += "\n SelectionManager >>> OnGlobalMouseLeftDown | selected icons>> " + MainScript.selectedElements.Count.ToString();

            // A selection only starts on empty space. A press on an element clears startSelection,
            // so the release that follows selects nothing.
            if (Utils.SelectedEmptySpace())
            {
                DebugText3.debug += "\n SelectionManager >>> OnGlobalMouseLeftDown >>> Selection started!!!";
                startSelection = true;
                startScreenPos = globalMousePos;

                // The visible box is drawn only in edit mode. Outside edit mode the drag still
                // selects, but nothing is shown.
                if (MainScript.editMode)
                {
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(selectionBox.parent as RectTransform, Input.mousePosition, null, out startPos);
                    selectionBox.gameObject.SetActive(true);
                }
                

            }
            else
            {
                startSelection = false;
            }
        });
    }

    private void GlobalMouseLeftHeldDown()
    {
        if (Application.isEditor)
        {
            return;
        }

        MainThreadDispatcher.Enqueue(() =>
        {
            // A visible box is the sign that the drag started on empty space in edit mode.
            if (MainScript.editMode && selectionBox.gameObject.activeSelf)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(selectionBox.parent as RectTransform, Input.mousePosition, null, out endPos);
                UpdateSelectionBox();
            }
        });
    }

    private void OnGlobalMouseLeftUp()
    {
        if (Application.isEditor)
        {
            return;
        }

        MainThreadDispatcher.Enqueue(() =>
        {
            // In edit mode the active box, not startSelection, decides whether the release
            // selects. startSelection is reset only outside edit mode.
            if (MainScript.editMode)
            {
                if (selectionBox.gameObject.activeSelf)
                {
                    endScreenPos = globalMousePos;
                    selectionBox.gameObject.SetActive(false);
                    HideSelectionBox();
                    SelectItems(" OnGlobalMouseLeftUp >>> selectionBox.gameObject.activeSelf");
                    OnSelection?.Invoke();
                }
            }
            else
            {
                if (startSelection)
                {
                    endScreenPos = globalMousePos;
                    SelectItems(" OnGlobalMouseLeftUp >>> startSelection");
                    OnSelection?.Invoke();
                    
                }

                startSelection = false;
            }
        });
    }

    /// <summary>
    /// The hook reports y from the top of the screen and Unity counts from the bottom, so y is
    /// flipped. With a height of 1080, hook y 100 becomes 980.
    /// </summary>
    private void GlobalMousePosition(int x, int y)
    {
        MainThreadDispatcher.Enqueue(() =>
        {
            globalMousePos.x = x;
            globalMousePos.y = Screen.height - y;
        });
    }


    void UpdateSelectionBox()
    {
        // The box is anchored at the smaller corner and sized by the absolute difference, so
        // dragging in any direction works. Dragging from (200,50) to (100,150) gives position
        // (100,50) and size (100,100).
        Vector2 bottomLeft = new Vector2(Mathf.Min(startPos.x, endPos.x), Mathf.Min(startPos.y, endPos.y));
        Vector2 size = new Vector2(Mathf.Abs(endPos.x - startPos.x), Mathf.Abs(endPos.y - startPos.y));

        selectionBox.anchoredPosition = bottomLeft;
        selectionBox.sizeDelta = size;
    }
    void HideSelectionBox()
    {
        selectionBox.sizeDelta = Vector2.zero;
        selectionBox.gameObject.SetActive(false);
    }

    void SelectItems(string info)
    {
        DebugText3.debug += "\n SelectionManager >>> SelectItems >>> " + info;

        Debug.Log($"startPos: {startScreenPos}, endPos: {endScreenPos}");

        // The z is the camera's distance to the z=0 plane, so ScreenToWorldPoint lands on the
        // plane where the 2D colliders are.
        Vector3 screenStart = new Vector3(startScreenPos.x, startScreenPos.y, -cam.transform.position.z);
        Vector3 screenEnd = new Vector3(endScreenPos.x, endScreenPos.y, -cam.transform.position.z);

        Vector2 worldStart = cam.ScreenToWorldPoint(screenStart);
        Vector2 worldEnd = cam.ScreenToWorldPoint(screenEnd);

        Vector2 worldMin = Vector2.Min(worldStart, worldEnd);
        Vector2 worldMax = Vector2.Max(worldStart, worldEnd);

        Debug.Log($"World bounds: {worldMin} to {worldMax}");

        // OverlapAreaAll takes any two opposite corners. Min/Max keeps the bounds ordered anyway.
        Collider2D[] colliders = Physics2D.OverlapAreaAll(worldMin, worldMax);

        Debug.Log($"Found {colliders.Length} colliders");


        // The old selection is always cleared first, so an empty area leaves nothing selected.
        Utils.DeSelectAllelements("SelectionManager >> SelectIcons()");
        MainScript.selectedElements.Clear();



        foreach (Collider2D collider in colliders)
        {
            if(collider.gameObject != null)
            {
                // Only desktop elements (objects with an ElementBase) join the selection.
                ElementBase element = collider.gameObject.GetComponent<ElementBase>();
                if(element != null)
                {
                    MainScript.selectedElements.Add(collider.gameObject);
                    element.Selected = true;
                }
            }

        }       
    }
}
