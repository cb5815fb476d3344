// Stands in for Unity's rendering and assets (UnityEngine: Texture2D, Sprite, renderers, Material, Animator, Canvas, Resources, AssetBundle).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Takes the size from the PNG header (IHDR); false for data that is not a PNG.
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also takes JPG and decodes the pixels; here JPG data gives false,
            // and a PNG sets only width and height.
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig)) return false;
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            return true;
        }
        static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
            return new Sprite
            {
                name = texture.name, texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                bounds = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0), size),
            };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new Shader with the given name, unlike Unity, which returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder;
        public Material material;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] points = new Vector3[0];
        public float startWidth = 1, endWidth = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // Overlay canvas: its rect is the screen (world units are screen pixels).
    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;
        internal override void OnAdded()
        {
            RectTransform r = go.EnsureRect();
            r.sizeDelta = new Vector2(Screen.width, Screen.height);
            r.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }

    public static class Resources
    {
        // <dataPath>/Resources/<path>.png as a Texture2D; null when missing.
        public static T Load<T>(string path) where T : Object
        {
            string file = Application.dataPath + "/Resources/" + path + ".png";
            // Unity loads any asset type from the build's Resources; here only a Texture2D read
            // from a PNG file comes back, and any T that is not Texture2D or a base of it gives
            // null.
            if (!typeof(T).IsAssignableFrom(typeof(Texture2D)) || !File.Exists(file)) return null;
            var t = new Texture2D(2, 2) { name = Path.GetFileName(path) };
            t.LoadImage(File.ReadAllBytes(file));
            return t as T;
        }
    }

    // A bundle file names its assets, one a line; the assets themselves are registered by EngineHost.RegisterAsset.
    public class AssetBundle : Object
    {
        static readonly HashSet<string> open = new HashSet<string>();
        string path;
        string[] names;

        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            if (!File.Exists(full)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            if (!open.Add(full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var lines = File.ReadAllLines(full).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            return new AssetBundle { path = full, names = lines, name = Path.GetFileName(path) };
        }
        public string[] GetAllAssetNames() => (string[])names.Clone();
        public T LoadAsset<T>(string name) where T : Object =>
            names.Contains(name, StringComparer.OrdinalIgnoreCase) ? Engine.GetAsset(name) as T : null;
        public void Unload(bool unloadAllLoadedObjects) { open.Remove(path); destroyed = true; }
        internal static void Reset() => open.Clear();
    }
}
