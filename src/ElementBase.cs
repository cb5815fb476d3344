/*
 * Shared behaviour for desktop elements: selection with a grey tint, dragging kept inside the
 * screen area, grid snapping, layered sorting order, and running the element's shortcut on click.
 * MouseHook presses and releases are queued onto MainThreadDispatcher and then call the
 * OnMouseLeftDown and OnMouseLeftUp hooks that subclasses override. A press on a selected element
 * records its position. The release runs the shortcut check and, if a selected grid-aligned
 * element overlaps others, tweens it back there. Dragging expects CalculateOffset at grab time,
 * then Move each frame.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

public class ElementBase : MonoBehaviour {

    private bool selected;
    protected BoxCollider2D bc;
    private string shortcut = "";
    private Vector3 offset;
    private int sortingOrder;
    private Vector3 defPos;
    private bool cursorOver;
    private float lastClickTime;
    /// <summary>
    /// Release times closer than catchTime, 0.25 s, count as a double click in ExecuteCommand.
    /// </summary>
    private float catchTime = 0.25f;
    private bool allignToGrid = true;
    private Vector3 posBeforeMoving;
    private Vector2 defSize;
    private Vector3 defScale;
    public Vector3 DefScale { get { return defScale; } }
    public Vector2 DefSize { get { return defSize; } }
    private Collider2D myCollider;
    /// <summary>
    /// Each child renderer's own sortingOrder, captured on the first multi-renderer SetSortingOrder
    /// call and indexed like GetComponentsInChildren's result.
    /// </summary>
    private List<int> defSortingOrderList = new List<int>();

    public bool Selected 
    { 
        get { return selected; }
        set
        {
            Select(value);

            StackTrace stackTrace = new StackTrace();
            MethodBase caller = stackTrace.GetFrame(1).GetMethod();    // tā izsaucēfunkcijas vārds
            Utils.Log("ElementBase >> Selected(" + value + ")" + "  Called from: " + caller.Name);
        }
    }
    public bool AllignToGrid { get { return allignToGrid; } set { allignToGrid = value; } }
    public int SortingOrder { get { return sortingOrder; } set { SetSortingOrder(value); } }
    public string Shortcut { get { return shortcut; } set { shortcut = value; } }

    // Start is called before the first frame update
    protected virtual void Start() 
    { 
        posBeforeMoving = transform.position;
        // Collider bounds are in world units, so defSize already includes the current scale.
        defSize = GetComponent<BoxCollider2D>().bounds.size;
        defScale = transform.localScale;

        myCollider = GetComponent<Collider2D>();
    }
    //Peles ievietošana vai iziešana no icona displeja robežām
    protected virtual void OnMouseEnter() { cursorOver = true; }
    protected virtual void OnMouseExit() { cursorOver = false; }

    protected virtual void OnEnable()
    {
        MouseHook.OnGlobalMouseLeftUp += OnGlobalMouseLeftUp;
        MouseHook.OnGlobalMouseLeftDown += OnGlobalMouseLeftDown;
    }
    protected virtual void OnDisable()
    {
        MouseHook.OnGlobalMouseLeftUp -= OnGlobalMouseLeftUp;
        MouseHook.OnGlobalMouseLeftDown -= OnGlobalMouseLeftDown;
    }
    protected virtual void OnMouseLeftDown() { }

    protected virtual void OnMouseLeftUp() { }
    protected virtual void OnSelect(bool selected) { }

    #region Pele

    /// <summary>
    /// Each subscribed element gets every global release, wherever it happens; cursorOver inside
    /// ExecuteCommand decides whether this element was the one clicked.
    /// </summary>
    private void OnGlobalMouseLeftUp()
    {
        // Izpilde uz 1 frame
         MainThreadDispatcher.Enqueue(() => 
         {
             OnMouseLeftUp();

             ExecuteCommand();            

             if (selected)
             {
                 if (allignToGrid)
                 {
                     // Paskatas vai selektees objekts nepārklājas ar citiem objektiem                         
                     if (Utils.IsOverlappingWithOtherElements(gameObject, 0.8f))
                     {                              
                         // The 0.3 s OutBack tween returns the element to where the press found
                         // it.
                         transform.DOMove(posBeforeMoving, 0.3f).SetEase(Ease.OutBack);
                     }
                 }
            }            
         });
    }

    private void OnGlobalMouseLeftDown()
    {
        // Izpilde uz 1 frame
        MainThreadDispatcher.Enqueue(() => 
        {
            OnMouseLeftDown();

            // Only selected elements record a start position, which the overlap rollback on
            // release uses.
            if(selected)
                posBeforeMoving = transform.position;           
        });
    }

    #endregion

    #region Kustināšana

    public void CalculateOffset()
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = 4; // Detach objects from one another due to perspective errors
        // Keeping the grab offset stops the element jumping to put its pivot under the cursor.
        offset = transform.position - Camera.main.ScreenToWorldPoint(mousePosition);
    }
    public void Move()
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = 4;  // Detach objects from one another due to perspective errors

        offset.z = 0;
        transform.position = Camera.main.ScreenToWorldPoint(mousePosition) + offset;
        // Uzturam objektu ekrānā
        if (bc == null) { bc = GetComponent<BoxCollider2D>(); }
        Vector2 size = bc.bounds.size;
        // Example: a collider 2 units wide gives shiftX 0.6, so the position stays at least 0.6
        // inside screenRect.x on the left and screenRect.width * 0.5 on the right.
        float shiftX = size.x * 0.3f;// Maksimālās X robežās vienmērīgi uztur 60% no izmēra ekrānā
        float shiftY = size.y * 0.1f;// Maksimālās Y robežās vienmērīgi novietotu apakšējo samrazinātā izmēra daļu -10% ekrānā

        if (transform.position.x - shiftX < MainScript.screenRect.x)
        {
            transform.position = new Vector3(MainScript.screenRect.x + shiftX, transform.position.y, offset.z);
        }
        if (transform.position.x + shiftX > MainScript.screenRect.width * 0.5f)
        {
            transform.position = new Vector3(MainScript.screenRect.width * 0.5f - shiftX, transform.position.y, offset.z);
        }
        if (transform.position.y - shiftY < MainScript.screenRect.y)
        {
            transform.position = new Vector3(transform.position.x, MainScript.screenRect.y + shiftY, offset.z);
        }
        if (transform.position.y + shiftY > MainScript.screenRect.height * 0.5f)
        {
            transform.position = new Vector3(transform.position.x, MainScript.screenRect.height * 0.5f - shiftY, offset.z);
        }
    }

    #endregion

    #region Mainīt izmēru

    public virtual void UpdateScale(float scale)
    {
        gameObject.transform.localScale = new Vector3(scale, scale, scale);
        // Size and scale are recaptured so DefSize and DefScale match the new scale.
        defSize = GetComponent<BoxCollider2D>().bounds.size;       
        defScale = transform.localScale;
    }

    #endregion

    #region SortingOrder

    public virtual void SetSortingOrder(int sortingOrder)
    {
        this.sortingOrder = sortingOrder;
        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();

        // A single renderer takes the order as given; with no renderers only the field changes.
        if (spriteRenderers.Length == 1)
            spriteRenderers[0].sortingOrder = sortingOrder;

        if (spriteRenderers.Length > 1)
        {
            // Example: children at 0, 1, 2 become 5, 6, 7 for order 5, and later 3, 4, 5 for order
            // 3. The base is always the cached values, not the current ones.
            if (defSortingOrderList.Count == 0)
            {
                foreach (SpriteRenderer spriteRenderer in spriteRenderers)            
                    defSortingOrderList.Add(spriteRenderer.sortingOrder);
            }

            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                spriteRenderers[i].sortingOrder = defSortingOrderList[i] + sortingOrder;              
            }
        }
    }
    public void IncreaseSortingOrder(int value)
    {
        SetSortingOrder(sortingOrder + value);
    }
    public void DecreaseSortingOrder(int value)
    {
        // The level never goes below 0.
        SetSortingOrder(Mathf.Max(0, sortingOrder - value));
    }

    #endregion

    #region Alignment

    public void SetVisible(bool isVisible)
    {
        SpriteRenderer[] spriteRenderers = transform.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            spriteRenderer.enabled = isVisible;
        }
    }
    private int gridMode;
    public void SetGridMode(int mode) { gridMode = mode; } // -1: not snapped (Shift held or grids off)
    public void CorrectGridPos()
    {
        // Snaps only if this element aligns to grid, its grid mode is not -1 and grids are enabled
        // in the config.
        if (AllignToGrid && gridMode != -1 && ConfigSaveData.Instance.gridsEnabled)
        {
            if (bc == null)
                bc = GetComponent<BoxCollider2D>();

            Vector2 size = bc.bounds.size;
            float shiftY = size.y * 0.3f; // Ievērojam lai nemainītu poziciju ja Y pārsniedz ekrāna LIKTENĪGO robežu

            // An element whose position minus 30% of its height falls below screenRect.y is left
            // where it is instead of being snapped.
            if (transform.position.y - shiftY < MainScript.screenRect.y)
            {
                return;
            }
            else
            {
                // defPos takes the grid point from Utils.StickToGrid, and the element tweens there
                // over 0.3 s.
                defPos = Utils.StickToGrid(gameObject);
                transform.DOMove(defPos, 0.3f).SetEase(Ease.OutBack);
                return;
            }
        }
        else
        {
            return;
        }
    }

    #endregion

    #region Select, Color

    private void Select(bool selected)
    {
        this.selected = selected;
        OnSelect(selected);

        // The tint is a 70% grey when the element is selected and tintSelectedElement is on; every
        // other case resets the tint to white.
        if (ConfigSaveData.Instance.tintSelectedElement)
            SetColor(selected ? new Color(0.7f, 0.7f, 0.7f) : Color.white);
        else
            SetColor(Color.white);
    }
    private void SetColor(Color color)
    {
        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            spriteRenderer.color = color;
        }
    }

    #endregion

    private void ExecuteCommand()
    {
        // Nothing runs unless the cursor is over this element's collider and WindowDetector
        // reports it over the desktop.
        if (cursorOver && WindowDetector.IsCursorOverDesktop())
        {
            // Single-click mode runs the shortcut on every such release. It is refused in edit
            // mode or when a UI object is under the cursor.
            if(!ConfigSaveData.Instance.doubleClick)
            {
                if (!MainScript.editMode && MainScript.UI_object_under_cursor == null)
                {
                    Utils.ExecuteCommand(shortcut);
                }
                else
                {
                    ExecuteCommandErrorMsg();
                }
            }
            else
            {
                // Example: releases at 10.00 and 10.20 differ by 0.20, below 0.25, so the shortcut
                // runs. A third release at 10.40 is also 0.20 after the second, so it runs the
                // shortcut again.
                if (Time.time - lastClickTime < catchTime)
                {
                    if (!MainScript.editMode && MainScript.UI_object_under_cursor == null)
                    {
                        Utils.ExecuteCommand(shortcut);
                    }
                    else
                    {
                        ExecuteCommandErrorMsg();
                    }
                }
                // Updated on every qualifying release, whether or not the shortcut ran.
                lastClickTime = Time.time;
            }            
        }
    }
    private void ExecuteCommandErrorMsg()
    {
        // Reasons go to the on-screen DebugText3 log, one line per condition found.
        DebugText3.debug += "\n !!! Nevar izpildīt kmandu >>> " + shortcut;
        DebugText3.debug += "\n !!! jo...";

        if (MainScript.editMode)
            DebugText3.debug += "\n !!!  MainScript.editMode = true ";

        if (MainScript.UI_object_under_cursor != null)
            DebugText3.debug += "\n!!! MainScript.UI_object_under_cursor != null";
    }
}
