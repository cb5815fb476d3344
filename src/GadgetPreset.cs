using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A gadget button in the settings panel. Reports a left press with the gadget's data and the
/// preview texture, and the first drag movement of the press; a global left-up from the mouse hook
/// re-arms drag detection.
/// </summary>
public class GadgetPreset : MonoBehaviour, IDragHandler, IPointerDownHandler
{
	public int gadgetId;
	public string gadgetName = "";
	public int boolParamCount;
	public int intParamCount;

	private bool dragTriggered = false;

	public static event System.Action<int, string, int, int, Texture2D> onGadgetPresetClicked;
	public static event System.Action onGadgetPresetDragDetected;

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
			dragTriggered = false;
			Image image = GetComponent<Image>();
			Texture2D texture = (image != null && image.sprite != null) ? image.sprite.texture : null;
			onGadgetPresetClicked?.Invoke(gadgetId, gadgetName, boolParamCount, intParamCount, texture);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			if (!dragTriggered)
			{
				dragTriggered = true;
				onGadgetPresetDragDetected?.Invoke();
			}
		}
	}

	private void OnGlobalMouseLeftUp()
	{
		// Mouse hook callbacks arrive off Unity's main thread, so the reset is queued onto it.
		MainThreadDispatcher.Enqueue(() =>
		{
			dragTriggered = false;
		});
	}
}
