using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Finds the top-most UI element under the mouse cursor with the current EventSystem's raycasters.
/// </summary>
public static class UiElementsUnderCursor
{
    private static PointerEventData pointerEventData;
    private static readonly List<RaycastResult> results = new List<RaycastResult>();

    public static void Start()
    {
        pointerEventData = new PointerEventData(EventSystem.current);
    }

    public static GameObject GetFirstUIElementUnderCursor()
    {
        pointerEventData.position = Input.mousePosition;
        results.Clear();
        EventSystem.current.RaycastAll(pointerEventData, results);

        return results.Count > 0 ? results[0].gameObject : null;
    }
}
