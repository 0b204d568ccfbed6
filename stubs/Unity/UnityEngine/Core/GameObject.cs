// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour: components, activation,
// Find, SendMessage, the script messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy)
// and coroutines with their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            // Every object gets a RectTransform as its first component and transform, whereas
            // Unity gives a plain Transform unless the object is made with a RectTransform. The
            // transform property below reads components[0].
            Attach(new RectTransform());
            if (inScene) Player.roots.Add(this);
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get => active; internal set => active = value; }
        public bool activeInHierarchy => active && !destroyed && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : !isAsset);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Player.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Asking for any Transform type returns the existing transform. In Unity, adding a
            // RectTransform to an object that has a plain Transform replaces it, but that case
            // never arises here because every transform is already a RectTransform.
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            foreach (var need in type.GetCustomAttributes<RequireComponent>(true).SelectMany(r => r.types))
                if (GetComponent(need) == null) AddComponent(need);
            var c = Attach((Component)Activator.CreateInstance(type, true));
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        /// <summary>The first component of the type on this object or an ancestor.</summary>
        public T GetComponentInParent<T>()
        {
            // This climbs through every ancestor whether or not it is active, unlike Unity's
            // GetComponentInParent, which skips inactive objects unless asked to include them.
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components) if (c is T found) return found;
            return default;
        }

        /// <summary>Calls the named method on every script of this object that has one.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (var c in components.OfType<MonoBehaviour>().ToArray())
            {
                var m = Receiver(c.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            if (!received) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        static MethodInfo Receiver(Type type, string name, object value)
        {
            for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 0 || ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                        return m;
                }
            return null;
        }

        /// <summary>
        /// An active object by name, or by path: "/a/b" from a root, "a/b" under any object named a.
        /// </summary>
        public static GameObject Find(string name) => Find(name, false);

        internal static GameObject Find(string path, bool includeInactive)
        {
            bool fromRoot = path.StartsWith("/");
            var parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            var candidates = fromRoot ? Player.roots.ToList() : Player.roots.ToList().SelectMany(r => Walk(r, includeInactive));
            foreach (var g in candidates)
            {
                if (g.name != parts[0] || !(includeInactive || g.activeSelf)) continue;
                var found = parts.Length == 1 ? g.transform : g.transform.Find(parts[1]);
                if (found != null && (includeInactive || found.gameObject.activeInHierarchy)) return found.gameObject;
            }
            return null;
        }

        /// <summary>This object and its descendants in hierarchy order (only active ones unless asked).</summary>
        internal static IEnumerable<GameObject> Walk(GameObject g) => Walk(g, true);

        internal static IEnumerable<GameObject> Walk(GameObject g, bool includeInactive)
        {
            if (!includeInactive && !g.activeSelf) yield break;
            yield return g;
            foreach (var child in g.transform.children.ToArray())
                foreach (var d in Walk(child.gameObject, includeInactive)) yield return d;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; (this as MonoBehaviour)?.Sync(); }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        /// <summary>Runs the script messages that the object's state calls for: Awake, OnEnable or OnDisable.</summary>
        internal void Sync()
        {
            if (destroyed) return;
            if (!gameObject.activeInHierarchy)
            {
                Player.StopCoroutines(this, null);
                if (live) { live = false; Player.live.Remove(this); Call("OnDisable"); }
                return;
            }
            if (!awoken) { awoken = true; Call("Awake"); if (destroyed || !gameObject.activeInHierarchy) return; }
            if (enabled && !live)
            {
                live = true;
                Player.live.Add(this);
                if (!started && !Player.pendingStart.Contains(this)) Player.pendingStart.Add(this);
                Call("OnEnable");
            }
            else if (!enabled && live) { live = false; Player.live.Remove(this); Call("OnDisable"); }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls the script's own parameterless method of that name, if any, logging what it throws.</summary>
        internal void Call(string message)
        {
            var type = GetType();
            if (!messages.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = m;
            }
            if (m == null) return;
            try
            {
                // Any message method that returns an IEnumerator is run as a coroutine, including
                // Awake, OnEnable and Update. Unity does this for Start but not for those three.
                if (m.Invoke(this, null) is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Runs the routine up to its first yield now and the rest in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy || destroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Player.Start(new Coroutine(this, routine));
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Resumes in the next frame (there is no separate physics step).</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A running routine; another routine that yields it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }

    /// <summary>A yield that completes by itself, possibly on another thread; routines wait for isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This keeps only isDone. Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event, none of which exist here.
        /// </summary>
        volatile bool done;
        public bool isDone { get => done; internal set => done = value; }
    }

    /// <summary>A yield whose routine waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
}
