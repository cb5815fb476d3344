// Stands in for Unity's Transform and RectTransform (UnityEngine); no rotation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);
        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Vector3 TransformVector(Vector3 v) => Vector3.Scale(v, lossyScale);
        public Vector3 TransformPoint(Vector3 p) => position + TransformVector(p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, d = p - position;
            return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Transform parent { get => parentT; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (Transform t = p; t != null; t = t.parentT) if (t == this) { Debug.LogError("Cannot parent a transform to itself or a child"); return; }
            Vector3 wp = position, ws = lossyScale;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (p == null) { Engine.objects.Remove(go); Engine.objects.Add(go); }
            if (worldPositionStays)
            {
                position = wp;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Engine.RefreshTree(go);
        }

        public void SetAsLastSibling()
        {
            if (parentT != null) { parentT.children.Remove(this); parentT.children.Add(this); }
            else { Engine.objects.Remove(go); Engine.objects.Add(go); }
        }
    }

    // A screen-space rect on an overlay canvas: position is the pivot point in screen pixels; anchors sit at
    // the parent's pivot, so anchoredPosition is localPosition.
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get => lp; set => lp = new Vector3(value.x, value.y, lp.z); }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        internal Rect ScreenRect()
        {
            Vector3 s = lossyScale, p = position;
            float w = sizeDelta.x * s.x, h = sizeDelta.y * s.y;
            return new Rect(p.x - pivot.x * w, p.y - pivot.y * h, w, h);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Ignores cam and always returns true; Unity projects through cam for camera-space
            // canvases and returns false when the point misses the rect's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
