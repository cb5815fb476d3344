// Stands in for Unity's UI event system (UnityEngine.EventSystems): raycast over UI graphics, pointer down/drag/click, selection.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped, so nothing on the event data links back to it;
        /// Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position, pressPosition, delta;
        public InputButton button;
        public bool dragging;
        public RaycastResult pointerCurrentRaycast;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class UIBehaviour : MonoBehaviour
    {
        internal override void OnAdded() => go.EnsureRect();
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public int pixelDragThreshold = 10;
        public GameObject currentSelectedGameObject { get; private set; }
        PointerEventData press;
        GameObject pressGo, dragGo;
        bool eligible;

        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
        /// <summary>
        /// Only stores the object; Unity's SetSelectedGameObject also sends OnDeselect to the old
        /// selection and OnSelect to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        // Active graphics with raycastTarget under a canvas whose rect holds the point, top-most first
        // (later in hierarchy order is drawn on top); a CanvasGroup with blocksRaycasts off hides its subtree.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Hits come only from each graphic's screen rect and hierarchy order, with no camera,
            // canvas sort order or depth, which Unity's graphic raycaster does take into account
            // when it orders results.
            raycastResults.Clear();
            var found = new List<Graphic>();
            foreach (GameObject root in Engine.Roots()) Collect(root.transform, false, found);
            for (int i = found.Count - 1; i >= 0; i--)
                if (((RectTransform)found[i].transform).ScreenRect().Contains(eventData.position))
                    raycastResults.Add(new RaycastResult { gameObject = found[i].gameObject });
        }

        static void Collect(Transform t, bool inCanvas, List<Graphic> found)
        {
            GameObject g = t.gameObject;
            if (!g.activeSelf) return;
            CanvasGroup group = g.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && !group.blocksRaycasts) return;
            Canvas canvas = g.GetComponent<Canvas>();
            inCanvas |= canvas != null && canvas.enabled;
            Graphic graphic = g.GetComponent<Graphic>();
            if (inCanvas && graphic != null && graphic.enabled && graphic.raycastTarget && t is RectTransform) found.Add(graphic);
            foreach (Transform c in t.children) Collect(c, inCanvas, found);
        }

        GameObject Top(Vector2 pos)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = pos }, hits);
            return hits.Count > 0 ? hits[0].gameObject : null;
        }

        // The first object from go up its parents with an active T handler.
        internal static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go ? go.transform : null; t != null; t = t.parent)
                foreach (Component c in t.gameObject.GetComponents<Component>())
                    if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }

        static bool Execute<T>(GameObject go, Action<T> call)
        {
            if (!go) return false;
            bool any = false;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T h) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                any = true;
                try { call(h); } catch (Exception e) { Debug.LogException(e); }
            }
            return any;
        }

        // Left button only, once a frame: press, drag (10 px threshold, none on sliders), click on release.
        internal void Process()
        {
            Vector2 pos = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                GameObject hit = Top(pos);
                press = new PointerEventData(this) { position = pos, pressPosition = pos, button = PointerEventData.InputButton.Left };
                press.pointerCurrentRaycast = new RaycastResult { gameObject = hit };
                GameObject selectable = Handler<Selectable>(hit);
                if (selectable != currentSelectedGameObject) SetSelectedGameObject(null);
                GameObject down = Handler<IPointerDownHandler>(hit);
                Execute<IPointerDownHandler>(down, h => h.OnPointerDown(press));
                pressGo = down ?? Handler<IPointerClickHandler>(hit);
                dragGo = Handler<IDragHandler>(hit);
                eligible = true;
            }
            else if (press != null && Input.GetMouseButton(0))
            {
                press.delta = pos - press.position;
                press.position = pos;
                if (dragGo && !press.dragging && (dragGo.GetComponent<Slider>() != null || (pos - press.pressPosition).magnitude >= pixelDragThreshold))
                {
                    press.dragging = true;
                    if (pressGo != dragGo) { eligible = false; pressGo = null; }
                }
                if (press.dragging && press.delta != Vector2.zero) Execute<IDragHandler>(dragGo, h => h.OnDrag(press));
            }
            // Release sends no OnPointerUp, OnEndDrag or OnDrop, which Unity's standalone input
            // module does send.
            if (press != null && !Input.GetMouseButton(0))
            {
                press.position = pos;
                press.pointerCurrentRaycast = new RaycastResult { gameObject = Top(pos) };
                if (pressGo && eligible && pressGo == Handler<IPointerClickHandler>(press.pointerCurrentRaycast.gameObject))
                    Execute<IPointerClickHandler>(pressGo, h => h.OnPointerClick(press));
                press = null;
                pressGo = dragGo = null;
            }
        }
    }
}
