/*
 * Reports a left-button press on an icon preset as a click and the first drag movement of that
 * press as a drag. Drag detection is rearmed when the global mouse hook reports the left button
 * released.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IconPreset : MonoBehaviour, IDragHandler, IPointerDownHandler
{
	private bool dragTriggered = false;

	public static event System.Action onIconPresetDragDetected;
	public static event System.Action onIconPresetClicked;

	private void OnEnable()
	{
		MouseHook.OnGlobalMouseLeftUp += OnGlobalMouseLeftUp;

	}

	private void OnDisable()
	{
		MouseHook.OnGlobalMouseLeftUp -= OnGlobalMouseLeftUp;
	}


	public void OnPointerDown(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			// Each new press rearms drag detection, so one drag event fires per press.
			dragTriggered = false;
			onIconPresetClicked?.Invoke();
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			if(!dragTriggered)
			{
				dragTriggered = true;
				onIconPresetDragDetected?.Invoke();
			}
		}
	}

	private void OnGlobalMouseLeftUp()
	{
		// The hook callback is moved to the main thread before it touches state.
		MainThreadDispatcher.Enqueue(() =>
		{
			dragTriggered = false;
		});
	}
}
