// Stands in for Unity's camera and 2D physics (UnityEngine: Camera, Collider2D, BoxCollider2D, Physics2D).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // Orthographic, looking along +z; sees Screen.width x Screen.height pixels.
    public class Camera : Behaviour
    {
        static Camera mainCam;
        public bool orthographic = true;
        public float orthographicSize = 5, nearClipPlane = 0.3f;

        public static Camera main
        {
            get
            {
                if (mainCam == null || !mainCam.isActiveAndEnabled || mainCam.tag != "MainCamera" || mainCam.go.asset)
                    mainCam = Engine.SceneObjects<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
                return mainCam;
            }
        }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>
        /// Always maps with the orthographic formula and ignores the camera's rotation, even when
        /// orthographic is false; Unity projects through the perspective frustum for a perspective
        /// camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            float h = orthographicSize * 2, w = h * aspect;
            return new Vector3(c.x + (s.x / pixelWidth - 0.5f) * w, c.y + (s.y / pixelHeight - 0.5f) * h, c.z + s.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize * 2, w = h * aspect;
            return new Vector3(((p.x - c.x) / w + 0.5f) * pixelWidth, ((p.y - c.y) / h + 0.5f) * pixelHeight, p.z - c.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public virtual Bounds bounds => new Bounds(transform.position + transform.TransformVector(offset), Vector3.zero);
        public bool OverlapPoint(Vector2 p) { Bounds b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
    }

    // World bounds: size times lossy scale, centred on position + offset, flat (z 0) as 2D physics is.
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale, c = transform.position + transform.TransformVector(offset);
                return new Bounds(new Vector3(c.x, c.y, 0), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0));
            }
        }
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> All() => Engine.SceneObjects<Collider2D>().Where(c => c.enabled);
        public static Collider2D[] OverlapPointAll(Vector2 point) => All().Where(c => c.OverlapPoint(point)).ToArray();
        public static Collider2D OverlapPoint(Vector2 point) => OverlapPointAll(point).FirstOrDefault();
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB)
        {
            Vector2 lo = Vector2.Min(pointA, pointB), hi = Vector2.Max(pointA, pointB);
            return All().Where(c => { Bounds b = c.bounds; return b.min.x <= hi.x && b.max.x >= lo.x && b.min.y <= hi.y && b.max.y >= lo.y; }).ToArray();
        }
    }
}
