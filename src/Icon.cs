/*
 * Keeps saved icon data in a lazily created singleton list of IconData and gives each icon a hover
 * animation. Outside edit mode, an Icon scales up by 15% when the cursor enters and back to
 * DefScale on exit. A context menu toggle can switch that animation off.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class IconSaveData
{
    private static IconSaveData instance;

    public List<IconData> iconsList = new List<IconData>();

    private IconSaveData() { }
    /// <summary>
    /// Created on first access. SetInstance replaces it, while CreateNew returns a separate empty
    /// object without installing it.
    /// </summary>
    public static IconSaveData Instance { 
	get {
	    	if (instance == null) {
	    	    instance = new IconSaveData();
	    	}
	    	return instance;
	} 
    }
    internal static IconSaveData CreateNew() {
	return new IconSaveData();
    }
    internal static void SetInstance(IconSaveData data) {
	instance = data;
    }
}

[System.Serializable]
public class IconData
{
    public float x;
    public float y;
    public float scale;
    public int sortingOrder;
    public string command;
    public string texture;

    /// <summary>
    /// New entries default to grid-aligned and animated.
    /// </summary>
    public bool allignTogrid = true;

    public bool animated = true;
}

public class Icon : ElementBase
{
    public bool Animated { get { return animated; } set { animated = value; } } 
    bool animated = true;

    protected override void Start()
    {
	   base.Start();
    }
    protected override void OnEnable() {
	base.OnEnable();

	ContextMenu.OnToggle_0_ChangedEvent += SetAnimation;
    }
    protected override void OnDisable() {
	base.OnDisable();

	ContextMenu.OnToggle_0_ChangedEvent -= SetAnimation;
    }

    Sequence iconAnimation;
    /// <summary>
    /// Cleared when the grow starts and set again only when the shrink on exit finishes, so a new
    /// hover cannot start mid-animation.
    /// </summary>
    bool onCursorEnterAnimationFinished = true;
    protected override void OnMouseEnter()
    {
        base.OnMouseEnter();
	if (MainScript.editMode == false) {
	    // Also requires the icon to be at exactly its default width; for example, a DefScale of 1
	    // grows to 1.15 over 0.1 s.
	    if (onCursorEnterAnimationFinished == true && Animated && transform.localScale.x == DefScale.x) {
		onCursorEnterAnimationFinished = false;
	        Vector3 animationTargetScale = DefScale;
        	iconAnimation = DOTween.Sequence();
		iconAnimation.Append(transform.DOScale(animationTargetScale * 1.15f, 0.1f));
	    }
	}
    }
    
    protected override void OnMouseExit() {
	base.OnMouseExit();
	if (MainScript.editMode == false) {
	    iconAnimation = DOTween.Sequence();
	    // Runs even if no grow played, and its callback re-enables the hover animation.
	    iconAnimation.Append(transform.DOScale(DefScale, 0.1f)).AppendCallback(OnCursorEnterAnimationFinished);
	}
    }
    private void OnCursorEnterAnimationFinished() {
	onCursorEnterAnimationFinished = true;
    }
    void SetAnimation(bool animated) {
        // Every element listens to this toggle, so it applies only when this icon is selected and
        // is the menu's element.
        if (Selected == true && MainScript.selectedElementForContextMenu.GetComponent<Icon>() != null) {
	    Animated = animated;
        }
    }

}
