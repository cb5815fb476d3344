// Stands in for Unity's object model (UnityEngine: Object, GameObject, Component, Behaviour, MonoBehaviour, Debug, Application, Time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { loadType = t; }
    }

    public class Object
    {
        internal bool destroyed, dying;
        string objName = "";
        static int nextId;
        readonly int id = ++nextId;

        public virtual string name { get => objName; set => objName = value; }

        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool x = Alive(a), y = Alive(b);
            return x && y ? ReferenceEquals(a, b) : x == y;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent, null);
        /// <summary>
        /// This stub ignores the rotation argument, because Engine.Instantiate takes only a
        /// position; Unity applies the rotation to the clone.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Instantiate(original, null, position);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Instantiate(original, parent, position);
        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// This body is empty, unlike Unity, where the object survives scene loads. Here a second
        /// EngineHost.LoadScene destroys every non-asset root, whether or not it was passed in.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        /// <summary>
        /// This stub ignores the sort mode, and results follow the order in which the GameObjects
        /// were created. Unity sorts by instance ID when given FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Engine.SceneObjects<T>().ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.SceneObjects<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => Engine.SceneObjects<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool assetFlag;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(tr = new Transform());
            Engine.objects.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        /// <summary>
        /// This stub accepts any string as a tag, unlike Unity, which throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (tr.parentT == null || tr.parentT.go.activeInHierarchy);
        internal bool asset => assetFlag || (tr.parentT != null && tr.parentT.go.asset);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform)) return tr;
            if (t == typeof(RectTransform)) return EnsureRect();
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            c.OnAdded();
            if (c is MonoBehaviour b) Engine.Refresh(b);
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            comps.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
        }

        internal RectTransform EnsureRect()
        {
            if (tr is RectTransform rt) return rt;
            var r = new RectTransform { go = this, lp = tr.lp, ls = tr.ls, parentT = tr.parentT };
            r.children.AddRange(tr.children);
            foreach (Transform c in r.children) c.parentT = r;
            if (tr.parentT != null) tr.parentT.children[tr.parentT.children.IndexOf(tr)] = r;
            tr.destroyed = true;
            comps[0] = tr = r;
            return r;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(tr, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            if (!inactive && !t.go.activeSelf) return;
            list.AddRange(t.go.GetComponents<T>());
            foreach (Transform c in t.children) Collect(c, inactive, list);
        }

        /// <summary>
        /// This stub matches on the name alone, while Unity treats a name containing '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.SceneObjects<GameObject>().FirstOrDefault(g => g.name == name);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.SceneObjects<GameObject>().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go?.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        internal virtual void OnAdded() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour b) Engine.Refresh(b); }
        }
        public bool isActiveAndEnabled => m_Enabled && go != null && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal float wake;
        internal bool done;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.Error.WriteLine(message ?? "Null");
        public static void LogError(object message) => Console.Error.WriteLine(message ?? "Null");
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        internal static volatile bool quitRequested;
        public static bool isEditor => false;
        public static string dataPath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + "/DesktopShelf_Data";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static void Quit() => quitRequested = true;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }
}

namespace Unity.VisualScripting
{
    internal sealed class StandInPlaceholder { }
}
