// Stand-in for the Unity engine (UnityEngine): objects, components, the lifecycle, coroutines and the frame loop,
// maths, PlayerPrefs, Resources and the platform classes that src/ calls. Rendering, physics, animation and audio
// have no device here: their components keep the values set on them and simulate nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // ---------------------------------------------------------------- the frame loop (driven by the host and tests)
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly Queue<Action> s_posted = new Queue<Action>();
        static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();
        static double s_lastFrame;
        internal static bool s_loading;
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static bool QuitRequested { get; internal set; }
        public static int MainThreadId { get; private set; } = Environment.CurrentManagedThreadId;

        /// A prefab (or a part of one): outside the scene.
        public static bool IsAsset(GameObject go) => go.IsAsset;

        /// Every object of the world, prefabs included.
        public static GameObject[] Objects => s_objects.ToArray();

        internal static float Now => (float)s_clock.Elapsed.TotalSeconds;

        /// Runs the methods marked [RuntimeInitializeOnLoadMethod] in the given assembly, as Unity does at start.
        public static void Init(Assembly game)
        {
            MainThreadId = Environment.CurrentManagedThreadId;
            // Every static method marked [RuntimeInitializeOnLoadMethod] runs here at once, in the
            // order reflection lists the types, and its load type is ignored. Unity runs
            // BeforeSceneLoad methods before the first scene loads and AfterSceneLoad ones after
            // it.
            foreach (var t in game.GetTypes())
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                        m.Invoke(null, null);
        }

        /// Queues an action for the frame loop's thread (network events are raised there, as on Unity's main thread).
        public static void Post(Action a) { lock (s_posted) s_posted.Enqueue(a); }

        /// One frame: Start, Update, coroutines, invokes, LateUpdate, the frame's destroys, then posted events and loads.
        public static void Step()
        {
            double now = s_clock.Elapsed.TotalSeconds;
            // Each frame's deltaTime is capped at 0.1 s here. Unity caps it at
            // Time.maximumDeltaTime, which is a third of a second by default.
            Time.deltaTime = (float)Math.Min(now - s_lastFrame, 0.1);
            s_lastFrame = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            var behaviours = LiveBehaviours();
            foreach (var b in behaviours)
                if (b.IsRunning && !b.m_started) { b.m_started = true; b.Call("Start"); }
            foreach (var b in behaviours)
                if (b.IsRunning && b.m_started) b.Call("Update");
            foreach (var b in behaviours)
                if (b.IsRunning) { b.StepCoroutines(); b.StepInvokes(); }
            foreach (var b in behaviours)
                if (b.IsRunning && b.m_started) b.Call("LateUpdate");
            FlushDestroys();
            // end of frame: network events and scene loads, as Unity delivers them between frames
            while (true)
            {
                Action a;
                lock (s_posted) { if (s_posted.Count == 0) break; a = s_posted.Dequeue(); }
                Guard(a);
            }
        }

        /// Runs frames in real time for the given seconds.
        public static void Run(float seconds, Func<bool> until = null)
        {
            var end = s_clock.Elapsed.TotalSeconds + seconds;
            while (s_clock.Elapsed.TotalSeconds < end && !QuitRequested)
            {
                Step();
                if (until != null && until()) return;
                System.Threading.Thread.Sleep(10);
            }
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in s_objects.ToArray())
                if (go.IsLive)
                    foreach (var c in go.m_components)
                        if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void FlushDestroys()
        {
            while (s_destroyQueue.Count > 0)
            {
                var list = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (var o in list) o.DestroyNow();
            }
        }

        /// Destroys every object (a fresh world for the next scene or test).
        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
                if (go.transform.parent == null) go.DestroyNow();
            s_objects.Clear();
            s_destroyQueue.Clear();
            lock (s_posted) s_posted.Clear();
            QuitRequested = false;
            SceneManagement.SceneManager.s_active = new SceneManagement.Scene();
        }

        internal static void LoadScene(string name)
        {
            foreach (var go in s_objects.ToArray())
                if (go.transform.parent == null && !go.m_dontDestroy && !go.m_asset) go.DestroyNow();
            SceneManagement.SceneManager.s_active = new SceneManagement.Scene { name = name };
            if (!SceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder registered");
                return;
            }
            s_loading = true;
            try { build(); }
            finally { s_loading = false; }
            foreach (var go in s_objects.ToArray())
                if (go.transform.parent == null && go.IsLive) go.Activate();
        }
    }

    // ---------------------------------------------------------------- objects
    public class Object
    {
        string m_name;
        internal bool m_destroyed;
        public virtual string name { get => m_name; set => m_name = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.m_destroyed, bn = ReferenceEquals(b, null) || b.m_destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals compares references only, so a destroyed object's Equals(null) is false here. In
        /// Unity it is true, just as with ==.
        /// </summary>
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// ToString gives the bare name here. Unity's adds the type, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj)
        {
            if (obj && !Engine.s_destroyQueue.Contains(obj)) Engine.s_destroyQueue.Add(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
        }

        internal virtual void DestroyNow() { m_destroyed = true; }

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object
        {
            foreach (var go in Engine.s_objects)
            {
                if (go.m_asset || go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (var c in go.m_components)
                    if (c is T t && !c.m_destroyed) return t;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var srcGo = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<object, object>();
            var copy = CloneTree(srcGo, map);
            foreach (var pair in map)
                if (pair.Key is Component src) CopyFields(src, pair.Value, map);
            copy.m_dontDestroy = false;
            if (parent != null) copy.transform.SetParent(parent, false);
            if (copy.IsLive) copy.Activate();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name + (map.Count == 0 ? "(Clone)" : ""), true);
            go.m_activeSelf = src.m_activeSelf;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            var t = go.transform;
            t.m_localPosition = src.transform.m_localPosition;
            t.m_localRotation = src.transform.m_localRotation;
            t.m_localScale = src.transform.m_localScale;
            foreach (var c in src.m_components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.m_children.ToArray())
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(t, false);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var type = src.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Component) && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, f.GetValue(dst)));
                }
        }

        /// Unity's rule: public or [SerializeField], not [NonSerialized], readonly or const.
        public static bool IsSerialized(FieldInfo f)
        {
            // Compiler-generated backing fields are never copied here, so an auto-property marked
            // [field: SerializeField] loses its value in a clone. Unity serializes such fields.
            if (f.IsInitOnly || f.IsLiteral || f.GetCustomAttribute<NonSerializedAttribute>() != null || f.Name.Contains("k__BackingField")) return false;
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        static object CopyValue(object v, Type type, Dictionary<object, object> map, object existing)
        {
            // A null field of a [Serializable] class stays null in the clone here. Unity's
            // serializer does not keep null for such fields and gives them a new instance.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (type.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), type.GetElementType(), map, null), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) l.Add(CopyValue(e, type.GetGenericArguments()[0], map, null));
                return l;
            }
            if (type.IsClass && type != typeof(string) && type.GetCustomAttribute<SerializableAttribute>() != null && !typeof(Delegate).IsAssignableFrom(type))
            {
                var n = existing ?? Activator.CreateInstance(type, true);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerialized(f)) f.SetValue(n, CopyValue(f.GetValue(v), f.FieldType, map, null));
                return n;
            }
            return v;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true, m_dontDestroy, m_asset;
        public int layer;
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool cloning)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.s_objects.Add(this);
        }

        /// A prefab: an asset outside the scene that Instantiate copies; its components never run.
        public static GameObject CreateAsset(string name)
        {
            var go = new GameObject(name);
            go.m_asset = true;
            return go;
        }

        internal bool IsAsset => transform.root.gameObject.m_asset;
        internal bool IsLive => !m_destroyed && !IsAsset && activeInHierarchy;

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void Attach(Component c)
        {
            c.gameObject = this;
            m_components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // While a scene builder runs (s_loading), AddComponent calls neither Awake nor
            // OnEnable; they come only when LoadScene activates the roots after the builder
            // returns. Unity calls Awake at once on an active object.
            if (IsLive && !Engine.s_loading && c is MonoBehaviour mb) { mb.DoAwake(); if (mb.enabled) mb.Call("OnEnable"); }
            return c;
        }

        public T GetComponent<T>() => (T)(object)m_components.FirstOrDefault(c => c is T && !c.m_destroyed);
        public Component GetComponent(Type t) => m_components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.m_destroyed);
        public Component GetComponent(string t) => m_components.FirstOrDefault(c => c.GetType().Name == t && !c.m_destroyed);
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_components) if (c is T t && !c.m_destroyed) list.Add(t);
            foreach (var ch in go.transform.m_children) Collect(ch.gameObject, list, includeInactive);
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool wasLive = IsLive;
            m_activeSelf = value;
            if (!Engine.s_loading)
            {
                if (!wasLive && IsLive) Activate();
                else if (wasLive && !IsLive) Deactivate();
            }
        }

        internal void Activate()
        {
            if (!m_activeSelf) return;
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed)
                {
                    mb.DoAwake();
                    if (mb.enabled && IsLive) mb.Call("OnEnable");
                }
            foreach (var ch in transform.m_children.ToArray()) ch.gameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && mb.m_awoken)
                {
                    mb.StopAllCoroutines();
                    if (mb.enabled) mb.Call("OnDisable");
                }
            foreach (var ch in transform.m_children.ToArray())
                if (ch.gameObject.m_activeSelf) ch.gameObject.Deactivate();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                // A path that names only a root, such as "/Menu", ends in Transform.Find(""). That
                // call looks for a child with an empty name and so gives null here, while Unity
                // returns the root itself.
                var root = Engine.s_objects.FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.IsLive);
                return root?.transform.Find(string.Join("/", parts.Skip(1)))?.gameObject;
            }
            return Engine.s_objects.FirstOrDefault(g => g.name == name && g.IsLive);
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            foreach (var ch in transform.m_children.ToArray()) ch.gameObject.DestroyNow();
            if (IsLive) Deactivate();
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && mb.m_awoken) mb.Call("OnDestroy");
            foreach (var c in m_components) c.m_destroyed = true;
            transform.parent?.m_children.Remove(transform);
            Engine.s_objects.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        /// <summary>
        /// The tag belongs to each component here, so a tag set on one component is not seen
        /// through another component or the GameObject. In Unity, Component.tag is the GameObject's
        /// tag, and an undefined tag throws.
        /// </summary>
        public string tag { get; set; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            if (this is Transform) { gameObject.DestroyNow(); return; }
            if (this is MonoBehaviour mb && mb.m_awoken)
            {
                mb.StopAllCoroutines();
                if (gameObject.IsLive && mb.enabled) mb.Call("OnDisable");
                mb.Call("OnDestroy");
            }
            gameObject.m_components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && mb.m_awoken && gameObject.IsLive) mb.Call(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class YieldInstruction { }
    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
    }
    /// <summary>
    /// A yield of WaitForEndOfFrame falls to the default case in Advance and resumes in the next
    /// frame. Unity resumes it at the end of the same frame, after rendering.
    /// </summary>
    public class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal float m_waitUntil;
        internal Func<bool> m_waitFor;
        internal bool m_done;
        internal string m_methodName;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get => m_allow; set { m_allow = value; if (value) m_onAllow?.Invoke(); } }
        bool m_allow = true;
        internal Action m_onAllow;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
        readonly List<Coroutine> m_routines = new List<Coroutine>();
        readonly List<KeyValuePair<string, float>> m_invokes = new List<KeyValuePair<string, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        internal bool IsRunning => !m_destroyed && m_awoken && enabled && gameObject.IsLive;

        internal void DoAwake()
        {
            if (m_awoken) return;
            m_awoken = true;
            Call("Awake");
        }

        internal void Call(string method, params object[] args)
        {
            var key = (GetType(), method);
            if (!s_methods.TryGetValue(key, out var m))
            {
                for (var t = GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                s_methods[key] = m;
            }
            if (m == null) return;
            if (m.ReturnType == typeof(IEnumerator)) { Engine.Guard(() => StartCoroutine((IEnumerator)m.Invoke(this, args))); return; }
            Engine.Guard(() => m.Invoke(this, args));
        }

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine();
            co.m_stack.Push(routine);
            m_routines.Add(co);
            Advance(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var co = StartCoroutine((IEnumerator)m.Invoke(this, null));
            co.m_methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.m_done = true;
            m_routines.Remove(routine);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var co in m_routines.Where(c => c.m_methodName == methodName).ToArray()) StopCoroutine(co);
        }
        public void StopAllCoroutines()
        {
            foreach (var co in m_routines) co.m_done = true;
            m_routines.Clear();
        }

        internal void StepCoroutines()
        {
            foreach (var co in m_routines.ToArray())
            {
                if (co.m_done || !IsRunning) continue;
                if (co.m_waitFor != null) { if (co.m_waitFor()) continue; co.m_waitFor = null; }
                else if (Time.time < co.m_waitUntil) continue;
                Advance(co);
            }
        }

        void Advance(Coroutine co)
        {
            while (!co.m_done)
            {
                if (co.m_stack.Count == 0) { co.m_done = true; m_routines.Remove(co); return; }
                var top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_done = true; m_routines.Remove(co); return; }
                if (co.m_done) return;
                if (!more) { co.m_stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: co.m_waitUntil = Time.time + w.m_seconds; return;
                    case Coroutine inner: co.m_waitFor = () => !inner.m_done; return;
                    case AsyncOperation op: co.m_waitFor = () => !op.isDone; return;
                    case CustomYieldInstruction cy: co.m_waitFor = () => cy.keepWaiting; return;
                    case IEnumerator nested: co.m_stack.Push(nested); continue;
                    default: co.m_waitUntil = 0; co.m_waitFor = NextFrame(); return;
                }
            }
        }

        static Func<bool> NextFrame()
        {
            int frame = Time.frameCount;
            return () => Time.frameCount == frame;
        }

        public void Invoke(string methodName, float time) => m_invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
        public void CancelInvoke(string methodName) => m_invokes.RemoveAll(p => p.Key == methodName);
        public void CancelInvoke() => m_invokes.Clear();
        public bool IsInvoking(string methodName) => m_invokes.Any(p => p.Key == methodName);

        internal void StepInvokes()
        {
            foreach (var p in m_invokes.ToArray())
                if (Time.time >= p.Value && m_invokes.Remove(p)) Call(p.Key);
        }
    }

    // ---------------------------------------------------------------- transform
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition, m_localScale = Vector3.one;
        internal Quaternion m_localRotation = Quaternion.identity;
        Transform m_parent;

        public Transform parent { get => m_parent; set => SetParent(value); }
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => m_children.Count;
        public Transform GetChild(int i) => m_children[i];
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (m_parent == p) return;
            bool wasLive = gameObject.IsLive;
            var world = position;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            // Only the world position is kept when worldPositionStays is true. Rotation and scale
            // stay local, so they change in world space under the new parent, while Unity keeps
            // all three.
            if (worldPositionStays) position = world;
            if (!Engine.s_loading)
            {
                if (!wasLive && gameObject.IsLive) gameObject.Activate();
                else if (wasLive && !gameObject.IsLive) gameObject.Deactivate();
            }
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.m_children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
    }

    // ---------------------------------------------------------------- attributes
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    // ---------------------------------------------------------------- time, input, debug, platform
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup => Engine.Now;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32 }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        static int s_frame;
        /// The host's typed key: reported by GetKeyUp and anyKeyDown in the next frame.
        public static void PressKey(KeyCode key) { s_up.Add(key); s_frame = Time.frameCount + 1; }
        static bool Current => Time.frameCount == s_frame;
        public static bool GetKeyUp(KeyCode key) => Current && s_up.Contains(key);
        public static bool anyKeyDown => Current && s_up.Count > 0;
        public static Vector3 mousePosition { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public enum RuntimePlatform { WindowsEditor = 7, WindowsPlayer = 2, Android = 11, WebGLPlayer = 17, LinuxPlayer = 13 }

    public static class Application
    {
        public static event Func<bool> wantsToQuit;
        public static event Action<string> deepLinkActivated;
        /// <summary>
        /// The platform is always LinuxPlayer here, whatever the host. Unity reports the platform
        /// it runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// The web page's address (a referral link's ?ref=), from a setting; a test may set it.
        public static string absoluteURL { get; set; } = Environment.GetEnvironmentVariable("SOCIALDICE_PAGE_URL") ?? "";
        public static string identifier => "com.socialdice.game";
        static string s_dataPath;
        /// PlayerPrefs and saved files live here; a test may point it elsewhere.
        public static string persistentDataPath
        {
            get => s_dataPath ??= Environment.GetEnvironmentVariable("SOCIALDICE_DATA") ?? Path.Combine(Path.GetTempPath(), "SocialDice");
            set => s_dataPath = value;
        }
        /// <summary>
        /// The address is only written to the console; nothing is opened.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit()
        {
            bool quit = true;
            if (wantsToQuit != null)
                foreach (Func<bool> h in wantsToQuit.GetInvocationList())
                {
                    try { quit &= h(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            if (!quit) return;
            foreach (var go in Engine.s_objects.ToArray())
                if (go.IsLive)
                    foreach (var c in go.m_components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_awoken) mb.Call("OnApplicationQuit");
            Engine.QuitRequested = true;
        }
    }

    public struct Resolution { public int width, height; }
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
    }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class SystemInfo
    {
        /// <summary>
        /// Built from the machine and user names, so it changes with the user account. It is not
        /// the device identifier that Unity reports.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
    }

    public static class LayerMask
    {
        static readonly List<string> s_layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName)
        {
            // An unknown layer name is added and gets a new index; for example, the first
            // NameToLayer("Dice") gives 6. Unity's NameToLayer returns -1 for an undefined layer.
            if (!s_layers.Contains(layerName)) s_layers.Add(layerName);
            return s_layers.IndexOf(layerName);
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft.Json writes public fields and properties and skips private [SerializeField]
        /// fields. Unity's JsonUtility writes only serializable fields and no properties.
        /// </summary>
        public static string ToJson(object obj) => Newtonsoft.Json.JsonConvert.SerializeObject(obj);
    }

    // ---------------------------------------------------------------- PlayerPrefs (a file) and Resources (the output folder)
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_prefs;
        static string s_loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string> Prefs
        {
            get
            {
                if (s_prefs == null || s_loadedFrom != FilePath)
                {
                    s_loadedFrom = FilePath;
                    s_prefs = File.Exists(FilePath)
                        ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return s_prefs;
            }
        }
        /// <summary>
        /// Every Set and DeleteKey writes the whole file at once here. Unity keeps changes in
        /// memory until Save or quit.
        /// </summary>
        static void Set(string key, string v) { Prefs[key] = v; Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, Newtonsoft.Json.JsonConvert.SerializeObject(Prefs));
        }
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void SetInt(string key, int v) => Set(key, v.ToString());
        public static void SetFloat(string key, float v) => Set(key, v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string v) => Set(key, v);
        /// <summary>
        /// All values are stored as strings, so GetInt on a key saved with SetString("5") gives 5
        /// here. Unity keeps each key's type and gives the default on a mismatch.
        /// </summary>
        public static int GetInt(string key, int d = 0) => Prefs.TryGetValue(key, out var v) && int.TryParse(v, out var r) ? r : d;
        public static float GetFloat(string key, float d = 0) =>
            Prefs.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var r) ? r : d;
        public static string GetString(string key, string d = "") => Prefs.TryGetValue(key, out var v) ? v : d;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
            if (file == null) return null;
            // Only TextAsset loads: any other T, a prefab included, gives null. The file read is
            // the first one whose name is the path's last part plus any extension.
            if (typeof(T).IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
            return null;
        }
    }

    // ---------------------------------------------------------------- components without a device
    public class Renderer : Component { public Material material { get; set; } public bool enabled { get; set; } = true; }
    public class MeshRenderer : Renderer { }
    /// <summary>
    /// Any name gives a new Shader here, so an unknown name never yields null as it does in Unity.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }
    public class Material : Object { public Shader shader { get; set; } public Material(Shader shader) { this.shader = shader; } }
    public class Texture : Object { public int width { get; protected set; } public int height { get; protected set; } }
    public class Texture2D : Texture
    {
        public Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { }
    }
    public class Mesh : Object { public Bounds bounds { get; set; } }
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }
    public abstract class Collider : Component { public bool isTrigger { get; set; } }
    public class BoxCollider : Collider { }
    public abstract class Collider2D : Behaviour { }
    public class CircleCollider2D : Collider2D { }
    public class PolygonCollider2D : Collider2D { public Vector2[] points = new Vector2[0]; }
    public class AreaEffector2D : Behaviour { }
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 lastForce, lastTorque;
        /// <summary>
        /// Forces are only recorded as the last value given. Velocity never changes, since no
        /// physics runs.
        /// </summary>
        public void AddForce(Vector3 force) => lastForce = force;
        public void AddTorque(Vector3 torque) => lastTorque = torque;
    }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
    }
    public class ParticleSystemForceField : Behaviour { }
    public class Animator : Behaviour
    {
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<string> m_layers = new List<string> { "Base Layer" };
        readonly Dictionary<int, float> m_weights = new Dictionary<int, float>();
        public int GetLayerIndex(string layerName)
        {
            // An unknown layer name is added and gets a new index here. Unity's GetLayerIndex
            // returns -1 for it.
            if (!m_layers.Contains(layerName)) m_layers.Add(layerName);
            return m_layers.IndexOf(layerName);
        }
        public void Rebind() => parameters.Clear();
        public void SetBool(string n, bool v) => parameters[n] = v;
        public void SetFloat(string n, float v) => parameters[n] = v;
        public void SetInteger(string n, int v) => parameters[n] = v;
        public void SetTrigger(string n) => parameters[n] = true;
        public void SetLayerWeight(int layerIndex, float weight) => m_weights[layerIndex] = weight;
    }
    public class AudioClip : Object
    {
        AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip c) { }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    /// A perspective camera looking down +z from its position; screen = pixelRect, viewport = 0..1.
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 1f;
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        /// <summary>
        /// Any camera that is found first counts as main here. Unity's Camera.main is the first
        /// enabled camera tagged "MainCamera".
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = orthographic ? orthographicSize : Mathf.Max(v.z, 1e-5f) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            return new Vector3(0.5f + v.x / (2 * h * aspect), 0.5f + v.y / (2 * h), v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float z = s.z;
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((s.x / Screen.width - 0.5f) * 2 * h * aspect, (s.y / Screen.height - 0.5f) * 2 * h, z);
            return transform.position + transform.rotation * local;
        }
    }

    // ---------------------------------------------------------------- Android bridge (no Android here: calls fail as off-device)
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string m_className;
        public AndroidJavaObject(string className, params object[] args) { m_className = className; }
        Exception NoJava() => new InvalidOperationException("No Java VM on this platform: " + m_className);
        public T Call<T>(string methodName, params object[] args) => throw NoJava();
        public void Call(string methodName, params object[] args) => throw NoJava();
        public T CallStatic<T>(string methodName, params object[] args) => throw NoJava();
        public void CallStatic(string methodName, params object[] args) => throw NoJava();
        public T GetStatic<T>(string fieldName) => throw NoJava();
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public static class SceneManager
    {
        internal static Scene s_active;
        public static Scene GetActiveScene() => s_active;
        /// Loads at the end of the current frame, as Unity does.
        public static void LoadScene(string sceneName) => Engine.Post(() => Engine.LoadScene(sceneName));
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { progress = 0.9f };
            op.m_onAllow = () => Engine.Post(() => { Engine.LoadScene(sceneName); op.progress = 1f; op.isDone = true; });
            Engine.Post(() => { if (op.allowSceneActivation) op.m_onAllow(); });
            return op;
        }
    }
}

// Namespaces that src/ names in a using directive and takes nothing from.
namespace UnityEngine.Events { internal class Namespace { } }

namespace UnityEngine.SocialPlatforms { internal class Namespace { } }
