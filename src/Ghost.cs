/*
 * Drives a ghost element that, while flight mode is on and grid alignment is off, drifts toward
 * the mouse cursor and turns to face it. It carries two leaf sprites that sit outside its
 * hierarchy. Start pulls the leaves out of the object's children. A FlipTowardsMouse call once per
 * second samples the cursor, mirrors the ghost and picks which side of the cursor to aim for, and
 * Update then eases the ghost toward that stored target every frame. The leaves are found lazily
 * by name, so sorting, scaling and the selection tint are applied to them separately, and they are
 * destroyed explicitly.
 */
using UnityEngine;
using ODDGames.FollowTail;
using UnityEngine.UI;


public class Ghost : Gadget
{
    /// <summary>
    /// Seeded from boolParamList[0] in Start and changed later through the context menu toggle.
    /// </summary>
    bool flightMode = false;
    public bool FlightMode { get { return flightMode; } set { flightMode = value; } }

    /// <summary>
    /// Lerp factor per second; at 60 fps the ghost covers about 0.2% (0.12 × 0.0167) of the
    /// remaining distance each frame, so it trails slowly.
    /// </summary>
    float speed = 0.12f;
    /// <summary>
    /// Offset from the cursor that the ghost aims for. FlipTowardsMouse rewrites its signs, while
    /// targetOffsetX/Y keep the unsigned magnitudes captured in Start.
    /// </summary>
    Vector3 targetOffset = new Vector3(1, 1, 0);

    Vector2 globalMousePos = new Vector2();

    GameObject leaf1 = null;
    GameObject leaf2 = null;

    Vector3 scale = new Vector3();

    /// <summary>
    /// Cursor world position, refreshed only once per second by FlipTowardsMouse.
    /// </summary>
    Vector3 cursorPos = new Vector3();
    float targetOffsetX = 0f;
    float targetOffsetY = 0f;
    protected override void OnEnable() {
        base.OnEnable();
	MouseHook.OnGlobalMouseMove += GlobalMousePosition;
	ContextMenu.OnAllignToGridToggleEvent += OnAllignToGridToggleEvent;

	ContextMenu.OnToggle_0_ChangedEvent += OnSetFlightModeEvent;
    }

    protected override void OnDisable() {
        base.OnDisable();
	MouseHook.OnGlobalMouseMove -= GlobalMousePosition;
	ContextMenu.OnAllignToGridToggleEvent -= OnAllignToGridToggleEvent;

	ContextMenu.OnToggle_0_ChangedEvent -= OnSetFlightModeEvent;
    }
    void Start()
    {
	base.Start();

	
	// Flight mode comes from the first bool parameter, the same slot OnSetFlightModeEvent writes.
	flightMode = boolParamList[0];

	scale = transform.localScale;

        // The leaves are unparented so they can trail on their own; after this they no longer move
        // with the ghost's transform.
        DetachLeaves();

	// From here on, facing and target are re-evaluated once per second rather than every frame.
	InvokeRepeating("FlipTowardsMouse", 0f, 1f);

	targetOffsetX = targetOffset.x;
	targetOffsetY = targetOffset.y;

	scale.y = transform.localScale.y;
	// Keeps the ghost upright: y is forced positive while x keeps the sign that marks its facing.
	scale.y = Mathf.Abs(scale.y);
	transform.localScale = scale;
	// The leaves start on the side matching the initial facing; a negative x scale means flipped.
	leaf1.GetComponent<FollowSmoothDamp>().FlipTargetOffset(scale.x < 0);
	leaf2.GetComponent<FollowSmoothDamp>().FlipTargetOffset(scale.x < 0);
	ScaleLeaves(scale.x);
    }

    void Update()
    {
        // FollowCursor relies on a cursorPos set by FlipTowardsMouse, which runs under the same
        // two conditions.
        if (AllignToGrid == false) {
	    if (flightMode) {
		FollowCursor();
	    }
	}
    }


    void OnDestroy()
    {
	// Detached leaves are no longer children, so they would outlive the ghost without these calls.
	Destroy(leaf1);
	Destroy(leaf2);
    }

    protected override void OnSelect(bool selected) {
	if (selected) {
	    // Selection is shown on the leaves with a 70% grey tint; white restores their normal
	    // colour.
	    leaf1.gameObject.GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f);	
	    leaf2.gameObject.GetComponent<SpriteRenderer>().color = new Color(0.7f, 0.7f, 0.7f);	
	} else {
	    leaf1.gameObject.GetComponent<SpriteRenderer>().color = Color.white;	
	    leaf2.gameObject.GetComponent<SpriteRenderer>().color = Color.white;	
	}
    }
    public override void UpdateScale(float scale) {
	base.UpdateScale(scale);
	ScaleLeaves(scale);
    }
    public override void SetSortingOrder(int sortingOrder) {
	base.SetSortingOrder(sortingOrder);

	InitLeaves();

	SpriteRenderer[] children = GetComponentsInChildren<SpriteRenderer>(); 
	// Places the leaves just above every sprite renderer under the ghost; for example, order 10
	// with 3 child renderers gives 13 and 14.
	leaf1.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder + children.Length;  
	leaf2.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder + children.Length + 1;	

	DebugText3.debug += "\n Ghost >> SetSortingOrder >> sortingOrder " + sortingOrder.ToString();
	DebugText3.debug += "\n Ghost >> SetSortingOrder >> transform.childCount " + children.Length.ToString();
    }
    void ScaleLeaves(float scale) {
	InitLeaves();
	// x and z keep the sign of scale, so the leaves mirror with the ghost, while y stays positive
	// so they never turn upside down; for example, -0.5 gives (-0.5, 0.5, -0.5).
	leaf1.gameObject.transform.localScale = new Vector3(scale, Mathf.Abs(scale), scale);
	leaf2.gameObject.transform.localScale = new Vector3(scale, Mathf.Abs(scale), scale);
    }
    void OnAllignToGridToggleEvent(bool value) {
    }
    void OnSetFlightModeEvent(bool enabled) {
        // Every element listens to this toggle event, so only a selected ghost that is also the
        // context menu's element applies it.
        if (Selected == true && MainScript.selectedElementForContextMenu.GetComponent<Ghost>() != null) {
		FlightMode = enabled;
                // Keeps the slot that Start reads in step with FlightMode.
                boolParamList[0] = enabled;
        }
    }
    void DetachLeaves() {
        InitLeaves();

	// Passing true for worldPositionStays keeps each leaf where it is on screen when it leaves the
	// hierarchy.
	leaf1.transform.SetParent(null, true);  
	leaf2.transform.SetParent(null, true);

	leaf1.GetComponent<SpriteRenderer>().enabled = true;  
	leaf2.GetComponent<SpriteRenderer>().enabled = true;  
    }
    void InitLeaves() {
	// Searches by name through the whole hierarchy, but only while the reference is unset, so
	// later calls skip the search.
	if (leaf1 == null) {
	    leaf1 = Utils.FindChildRecursive(this.gameObject, "leaf01");
	}
	if (leaf2 == null) {
	    leaf2 = Utils.FindChildRecursive(this.gameObject, "leaf02");
	}
    }
    void GlobalMousePosition(int x, int y) {
	// Raised on the hook thread, so the position is set on the main thread.
	MainThreadDispatcher.Enqueue(() => {
	    globalMousePos.x = x; 
	    // Unity screen coordinates count y from the bottom, so the hook's y is flipped against the
	    // screen height.
	    globalMousePos.y = Screen.height - y;
	});
    }

    void FollowCursor() {
	// A small per-frame t eases the ghost toward cursor plus offset; assigning the Vector2 result
	// sets the position's z to 0.
	Vector2 newPos = Vector2.Lerp(transform.position, cursorPos + targetOffset, speed * Time.deltaTime);
	transform.position = newPos;
    }
    void FlipTowardsMouse() {
	if (AllignToGrid == false) {
	    if (flightMode) {

		// In the editor Unity's own mouse position is used; in a build the position from the
		// global hook is used.
		cursorPos = Camera.main.ScreenToWorldPoint(Application.isEditor == false ? globalMousePos : Input.mousePosition);

		scale = transform.localScale;
		// A cursor to the left gives a positive x scale and a cursor to the right a negative one,
		// mirroring the ghost to face it.
		scale.x = cursorPos.x < transform.position.x ? Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
		scale.y = Mathf.Abs(scale.y);
		transform.localScale = scale;

		// With the ghost at (3,2) and the cursor at (0,0), the cursor is left and below, so the
		// offset becomes (1,1) and the target (1,1); with the cursor at (5,5) the offset becomes
		// (-1,-1) and the target (4,4).
		targetOffset.Set(cursorPos.x < transform.position.x ? targetOffsetX : -targetOffsetX,targetOffset.y,0);  
		targetOffset.Set(targetOffset.x,cursorPos.y < transform.position.y ? targetOffsetY : -targetOffsetY,0);

		// The leaves mirror their own follow offsets to match the new facing.
		leaf1.GetComponent<FollowSmoothDamp>().FlipTargetOffset(scale.x < 0);
		leaf2.GetComponent<FollowSmoothDamp>().FlipTargetOffset(scale.x < 0);
	    }
	}
    }
}
