// Stands in for Unity's player loop (scene load, frames, messages, coroutines, Instantiate, Destroy) plus the stand-in-only EngineHost API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Runs each frame after coroutines and Invokes, before LateUpdate (the DOTween stand-in plays its tweens here).
        public static event Action AfterUpdate;

        public static void LoadScene(Action buildScene) => Engine.LoadScene(buildScene);
        public static void RunFrame(float deltaTime) => Engine.RunFrame(deltaTime);
        public static bool QuitRequested => Application.quitRequested;
        public static void UnloadScene() => Engine.Unload();
        public static void MarkAsset(GameObject prefab) { prefab.assetFlag = true; Engine.RefreshTree(prefab); }
        public static void RegisterAsset(string name, Object asset)
        {
            Engine.assets[name] = asset;
            if (asset is GameObject g) MarkAsset(g);
        }
        public static int VirtualKey(KeyCode key) => (int)key;
        public static void TypeText(string text) => Input.Type(text);
        public static string Picture() => Engine.Picture();

        // Real-time loop paced by Application.targetFrameRate (<= 0: 60); returns once Application.Quit() was handled.
        public static void Run(Action beforeFrame)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (true)
            {
                double start = clock.Elapsed.TotalSeconds;
                beforeFrame?.Invoke();
                RunFrame((float)(start - last));
                last = start;
                if (QuitRequested) return;
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = start + 1.0 / fps - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep((int)(wait * 1000));
            }
        }

        internal static void FireAfterUpdate()
        {
            try { AfterUpdate?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal static class Engine
    {
        class Invocation { public MonoBehaviour b; public string method; public float at, repeat; public bool dead; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly List<Object> pending = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool loaded, quitHandled;
        static int cloning;
        static Collider2D hover;

        internal static Object GetAsset(string name) => assets.TryGetValue(name, out Object a) ? a : null;

        static bool InScene(GameObject g) => !g.destroyed && !g.dying && !g.asset && g.activeInHierarchy;
        internal static IEnumerable<GameObject> Roots() => objects.Where(g => g.tr.parentT == null && !g.asset && !g.dying).ToList();
        internal static IEnumerable<T> SceneObjects<T>()
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (!InScene(g)) continue;
                if (g is T t) yield return t;
                foreach (Component c in g.comps.ToArray()) if (c is T tc && !c.destroyed) yield return tc;
            }
        }

        // ---- messages ----
        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        internal static bool Send(MonoBehaviour b, string message)
        {
            MethodInfo m = Find(b.GetType(), message);
            if (m == null) return false;
            try
            {
                if (m.Invoke(b, null) is IEnumerator routine) StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray()) if (b.live && b.started) Send(b, message);
        }

        static void Starts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && !b.started) { b.started = true; Send(b, "Start"); }
        }

        static bool Active(MonoBehaviour b) =>
            loaded && cloning == 0 && !b.destroyed && !b.dying && b.go != null && InScene(b.go);

        // Brings one behaviour's Awake / OnEnable / OnDisable up to date with its object's state.
        internal static void Refresh(MonoBehaviour b)
        {
            if (Active(b) && !b.awoken) { b.awoken = true; Send(b, "Awake"); }
            bool live = Active(b) && b.enabled;
            if (live == b.live) return;
            b.live = live;
            if (!live && (b.dying || !b.go.activeInHierarchy)) StopCoroutines(b);
            Send(b, live ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject g)
        {
            if (g == null) return;
            foreach (Component c in g.comps.ToArray()) if (c is MonoBehaviour b) Refresh(b);
            foreach (Transform t in g.tr.children.ToArray()) RefreshTree(t.go);
        }

        // ---- scene ----
        internal static void LoadScene(Action build)
        {
            // Loading again unloads first, which also clears registered assets and resets static
            // settings such as Time.timeScale and Application.targetFrameRate. In Unity these
            // settings persist across scene loads.
            if (loaded) Unload();
            Input.Poll();
            // This stub runs the initializers on every LoadScene, while Unity calls
            // RuntimeInitializeOnLoadMethod methods once, at startup.
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            build?.Invoke();
            loaded = true;
            foreach (GameObject g in objects.ToArray()) if (g.tr.parentT == null) RefreshTree(g);
            Layout();
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInitializers(RuntimeInitializeLoadType when)
        {
            try { Assembly.Load("Assembly-CSharp"); } catch { }
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !asm.GetReferencedAssemblies().Any(n => n.Name == "UnityStandIn")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (a == null || a.loadType != when || m.GetParameters().Length > 0) continue;
                        try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    }
            }
        }

        internal static void Unload()
        {
            foreach (GameObject g in objects.ToArray()) if (!g.asset && g.tr.parentT == null) DestroyNow(g);
            foreach (GameObject g in objects.ToArray()) { g.destroyed = true; foreach (Component c in g.comps) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); pending.Clear(); coroutines.Clear(); invokes.Clear(); assets.Clear();
            hover = null;
            loaded = quitHandled = false;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1;
            Time.frameCount = 0;
            Application.targetFrameRate = -1;
            Application.runInBackground = false;
            Application.quitRequested = false;
            Input.Reset();
            EventSystem.current = null;
            AssetBundle.Reset();
        }

        // ---- one frame ----
        internal static void RunFrame(float dt)
        {
            if (!loaded) throw new InvalidOperationException("EngineHost.LoadScene first");
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.Poll();
            Starts();
            // Here FixedUpdate runs exactly once per frame, whatever dt is. Unity steps it on a
            // fixed timestep, so one frame may hold no FixedUpdate calls or several.
            if (Time.timeScale > 0) Each("FixedUpdate"); // no fixed step while game time is stopped
            EventSystem es = EventSystem.current;
            if (es != null && es.isActiveAndEnabled && !es.go.asset)
                try { es.Process(); } catch (Exception e) { Debug.LogException(e); }
            MouseMessages();
            Starts();
            Each("Update");
            RunCoroutines();
            RunInvokes();
            EngineHost.FireAfterUpdate();
            Each("LateUpdate");
            FlushDestroys();
            Layout();
            if (Application.quitRequested && !quitHandled) Quit();
        }

        static void Quit()
        {
            quitHandled = true;
            foreach (MonoBehaviour b in behaviours.ToArray()) if (b.live) Send(b, "OnApplicationQuit");
            foreach (GameObject g in Roots()) DestroyNow(g);
        }

        /// <summary>
        /// This stub sends only OnMouseEnter, OnMouseOver and OnMouseExit; Unity also sends
        /// OnMouseDown, OnMouseDrag, OnMouseUp and OnMouseUpAsButton.
        /// </summary>
        static void MouseMessages()
        {
            Camera cam = Camera.main;
            Collider2D hit = null;
            if (cam != null)
                hit = Physics2D.OverlapPointAll(cam.ScreenToWorldPoint(Input.mousePosition))
                    .OrderByDescending(c => c.GetComponent<SpriteRenderer>()?.sortingOrder ?? int.MinValue).FirstOrDefault();
            if (hit != hover)
            {
                Collider2D old = hover;
                hover = hit;
                if (old) SendTo(old.go, "OnMouseExit");
                if (hit) SendTo(hit.go, "OnMouseEnter");
            }
            if (hover) SendTo(hover.go, "OnMouseOver");
        }

        static void SendTo(GameObject g, string message)
        {
            foreach (Component c in g.comps.ToArray()) if (c is MonoBehaviour b && b.live) Send(b, message);
        }

        static void Layout()
        {
            foreach (GridLayoutGroup g in SceneObjects<GridLayoutGroup>()) if (g.enabled) g.Layout();
        }

        // ---- coroutines and Invoke ----
        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (!b.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e) { Debug.LogException(e); c.done = true; return; }
            c.frame = Time.frameCount + 1;
            // Here any yielded value other than WaitForSeconds resumes on the next frame,
            // including a Coroutine returned by a nested StartCoroutine. Unity waits for such a
            // nested coroutine to finish.
            c.wake = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        internal static void StopCoroutines(MonoBehaviour b)
        {
            foreach (Coroutine c in coroutines) if (c.owner == (object)b) c.done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.owner && Time.frameCount >= c.frame && Time.time >= c.wake) Step(c);
            coroutines.RemoveAll(c => c.done || !c.owner);
        }

        internal static void AddInvoke(MonoBehaviour b, string method, float time, float repeat) =>
            invokes.Add(new Invocation { b = b, method = method, at = Time.time + time, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour b, string method)
        {
            foreach (Invocation i in invokes) if (i.b == (object)b && (method == null || i.method == method)) i.dead = true;
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.dead || !i.b) { i.dead = true; continue; }
                if (Time.time < i.at || !i.b.go.activeInHierarchy) continue;
                if (i.repeat > 0) i.at += i.repeat; else i.dead = true;
                if (!Send(i.b, i.method)) Debug.LogError("Trying to Invoke method: " + i.b.GetType().Name + "." + i.method + " couldn't be called.");
            }
            invokes.RemoveAll(i => i.dead);
        }

        // ---- destroy ----
        internal static void Destroy(Object o)
        {
            if (o && !pending.Contains(o)) pending.Add(o);
        }

        static void FlushDestroys()
        {
            while (pending.Count > 0) DestroyNow(pending[0]);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null) return;
            pending.Remove(o);
            if (o.destroyed || o.dying) return;
            if (o is GameObject g)
            {
                var all = g.GetComponentsInChildren<Transform>(true).Select(t => t.go).ToList();
                foreach (GameObject x in all) x.dying = true;
                var mbs = all.SelectMany(x => x.comps.OfType<MonoBehaviour>()).ToList();
                foreach (MonoBehaviour b in mbs) Refresh(b);
                foreach (MonoBehaviour b in mbs) if (b.awoken) Send(b, "OnDestroy");
                g.tr.parentT?.children.Remove(g.tr);
                foreach (GameObject x in all)
                {
                    x.destroyed = true;
                    foreach (Component c in x.comps) { c.destroyed = true; if (c is MonoBehaviour b) behaviours.Remove(b); }
                    objects.Remove(x);
                }
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c)
            {
                c.dying = true;
                if (c is MonoBehaviour b)
                {
                    Refresh(b);
                    if (b.awoken) Send(b, "OnDestroy");
                    behaviours.Remove(b);
                }
                c.go.comps.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        // ---- Instantiate: deep copy of the hierarchy; serialized fields copied, references inside it remapped ----
        internal static T Instantiate<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null) throw new NotSupportedException("Instantiate of " + original.GetType().Name);
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject root;
            cloning++;
            try
            {
                root = Clone(src, map, pairs);
                root.name = src.name + "(Clone)";
                foreach (var (a, b) in pairs) CopyFields(a, b, map);
                if (parent != null) root.tr.SetParent(parent, false);
                if (position.HasValue) root.tr.position = position.Value;
            }
            finally { cloning--; }
            RefreshTree(root);
            return (T)map[original];
        }

        static GameObject Clone(GameObject s, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(s.name) { tag = s.tag, activeSelf = s.activeSelf };
            if (s.tr is RectTransform sr) { RectTransform r = g.EnsureRect(); r.sizeDelta = sr.sizeDelta; r.pivot = sr.pivot; }
            g.tr.lp = s.tr.lp; g.tr.ls = s.tr.ls;
            map[s] = g;
            map[s.tr] = g.tr;
            foreach (Component c in s.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform t in s.tr.children)
            {
                GameObject child = Clone(t.go, map, pairs);
                child.tr.parentT = g.tr;
                g.tr.children.Add(child.tr);
            }
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType)) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map));
                }
        }

        static bool Serializable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsArray) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>);
            return t.IsSerializable;
        }

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object r) ? r : o;
                case string _: case ValueType _: case Delegate _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) list.Add(Copy(e, map));
                    return list;
                default:
                    object n = Activator.CreateInstance(v.GetType(), true);
                    CopyFields(v, n, map);
                    return n;
            }
        }

        // ---- the text picture ----
        internal static string Picture()
        {
            var sb = new StringBuilder();
            foreach (GameObject g in Roots()) Picture(g.tr, "", sb);
            return sb.ToString();
        }

        static void Picture(Transform t, string prefix, StringBuilder sb)
        {
            GameObject g = t.go;
            if (!g.activeSelf) return;
            string path = prefix + g.name;
            sb.Append(path);
            if (t is RectTransform rt) sb.Append(" rect=").Append(rt.ScreenRect());
            else sb.Append(" pos=").Append(t.position).Append(" scale=").Append(t.lossyScale);
            foreach (Component c in g.comps) Describe(c, sb);
            sb.Append('\n');
            foreach (Transform c in t.children) Picture(c, path + "/", sb);
        }

        static void Describe(Component c, StringBuilder sb)
        {
            string Tint(Color col) => col == Color.white ? "" : " color=" + col;
            string Tex(Sprite s) => s == null ? "none" : "'" + s.texture?.name + "' " + s.rect.width + "x" + s.rect.height;
            switch (c)
            {
                case SpriteRenderer s:
                    sb.Append(" | sprite ").Append(Tex(s.sprite)).Append(" order=").Append(s.sortingOrder).Append(Tint(s.color)).Append(s.enabled ? "" : " hidden");
                    break;
                case LineRenderer l:
                    sb.Append(" | line");
                    for (int i = 0; i < l.positionCount; i++) sb.Append(' ').Append(l.GetPosition(i));
                    sb.Append(" width=").Append(Mathf.F(l.startWidth)).Append(Tint(l.startColor)).Append(l.enabled ? "" : " hidden");
                    break;
                case Image i: sb.Append(" | image ").Append(Tex(i.sprite)).Append(Tint(i.color)).Append(i.enabled ? "" : " hidden"); break;
                case Text x:
                    string s2 = x.text.Replace("\n", "\\n");
                    sb.Append(" | text \"").Append(s2.Length > 160 ? "..." + s2.Substring(s2.Length - 157) : s2).Append('"').Append(x.enabled ? "" : " hidden");
                    break;
                case Toggle tg: sb.Append(" | toggle ").Append(tg.isOn ? "on" : "off").Append(tg.IsInteractable() ? "" : " disabled"); break;
                case Slider sl:
                    sb.Append(" | slider ").Append(Mathf.F(sl.value)).Append(" [").Append(Mathf.F(sl.minValue)).Append("..").Append(Mathf.F(sl.maxValue)).Append(']')
                      .Append(sl.IsInteractable() ? "" : " disabled");
                    break;
                case InputField f: sb.Append(" | input \"").Append(f.text).Append('"').Append(f.isFocused ? " focused" : ""); break;
                case Button b: sb.Append(" | button").Append(b.IsInteractable() ? "" : " disabled"); break;
                case CanvasGroup cg: if (cg.alpha != 1) sb.Append(" | alpha=").Append(Mathf.F(cg.alpha)); break;
                case Camera cam: sb.Append(" | camera size=").Append(Mathf.F(cam.orthographicSize)); break;
            }
        }
    }
}
