using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Finds the top-most UI element under the mouse cursor with the current EventSystem's raycasters.
/// </summary>
public static class UiElementsUnderCursor
{
    private static PointerEventData pointerEventData;
    private static EventSystem eventSystem;
    private static readonly List<RaycastResult> results = new List<RaycastResult>();

    public static void Start()
    {
        eventSystem = EventSystem.current;
        pointerEventData = new PointerEventData(eventSystem);
    }

    public static GameObject GetFirstUIElementUnderCursor()
    {
        if (EventSystem.current == null)
            return null;

        // A new EventSystem (for example after a scene load) needs its own event data.
        if (pointerEventData == null || eventSystem != EventSystem.current)
            Start();

        pointerEventData.position = Input.mousePosition;
        results.Clear();
        EventSystem.current.RaycastAll(pointerEventData, results);

        return results.Count > 0 ? results[0].gameObject : null;
    }
}
