// Stands in for Unity's UI (UnityEngine.UI: Graphic, Image, Text, Button, Toggle, Slider, InputField, ScrollRect, GridLayoutGroup) and UnityEngine.Events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<Delegate> calls = new List<Delegate>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable = true;

        public bool IsInteractable()
        {
            if (!interactable || !isActiveAndEnabled) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
    }

    // A press or drag sets the value from the pointer's x within the slider's rect.
    public class Slider : Selectable, IDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public float minValue = 0, maxValue = 1;
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }

        public override void OnPointerDown(PointerEventData eventData) { base.OnPointerDown(eventData); FromPointer(eventData); }
        public void OnDrag(PointerEventData eventData) => FromPointer(eventData);
        void FromPointer(PointerEventData e)
        {
            if (!IsInteractable() || e.button != PointerEventData.InputButton.Left) return;
            Rect r = ((RectTransform)transform).ScreenRect();
            // Unity's Slider also honours direction and wholeNumbers; here the value always runs
            // left to right unrounded, and a zero-width rect leaves it unchanged.
            if (r.width > 0) value = minValue + (maxValue - minValue) * Mathf.Clamp01((e.position.x - r.xMin) / r.width);
        }
    }

    // Takes typed text (Input.inputString, Backspace) while it is the selected object; a press that
    // selects it selects all its text, so the first typed text replaces it.
    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public Text textComponent;
        bool selectAll;

        public string text
        {
            get => m_Text;
            set { value = value ?? ""; if (m_Text == value) return; SetTextWithoutNotify(value); onValueChanged.Invoke(value); }
        }
        public void SetTextWithoutNotify(string value) { m_Text = value ?? ""; if (textComponent != null) textComponent.text = m_Text; }
        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        public override void OnPointerDown(PointerEventData eventData)
        {
            bool was = isFocused;
            base.OnPointerDown(eventData);
            if (!was && isFocused) selectAll = true;
        }

        void Update()
        {
            if (!isFocused || !IsInteractable()) return;
            string s = Input.inputString;
            if (Input.GetKeyDown(KeyCode.Backspace) && s.IndexOf('\b') < 0) s += "\b";
            if (s.Length == 0) return;
            string t = selectAll ? "" : m_Text;
            selectAll = false;
            // Characters are only appended and Backspace only trims the end; Unity's InputField
            // also keeps a caret, edits at it and handles Delete, arrow and clipboard keys.
            foreach (char c in s)
            {
                if (c == '\b') { if (t.Length > 0) t = t.Substring(0, t.Length - 1); }
                else if (c != '\n' && c != '\r') t += c;
            }
            text = t;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
    }

    // Lays out the active children in cells from the top-left corner of its rect, row by row.
    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize = new Vector2(100, 100), spacing;

        internal void Layout()
        {
            // Unlike Unity's GridLayoutGroup, there is no padding, start corner, constraint or
            // child alignment here; the column count is as many cells as fit the width, but never
            // less than one.
            Rect r = ((RectTransform)transform).ScreenRect();
            var items = transform.children.Where(c => c.gameObject.activeSelf && c is RectTransform).Cast<RectTransform>().ToList();
            int cols = Math.Max(1, (int)((r.width + spacing.x) / (cellSize.x + spacing.x)));
            for (int i = 0; i < items.Count; i++)
            {
                RectTransform c = items[i];
                c.sizeDelta = cellSize;
                c.localScale = Vector3.one;
                float x = r.xMin + (i % cols) * (cellSize.x + spacing.x) + c.pivot.x * cellSize.x;
                float y = r.yMax - (i / cols) * (cellSize.y + spacing.y) - (1 - c.pivot.y) * cellSize.y;
                c.position = new Vector3(x, y, 0);
            }
        }
    }
}
