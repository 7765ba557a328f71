// Stand-in for the Unity engine (UnityEngine): the objects, components and frame loop that the project's scripts call,
// and no more. No rendering, physics or assets: Engine is the host's hook to run a frame, as Unity's player loop does.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        /// <summary>
        /// Only this conversion treats a destroyed object as missing; == and != are not overloaded
        /// here, so destroyed == null is false, unlike Unity.
        /// </summary>
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        // Deferred to the end of the frame, as in Unity.
        public static void Destroy(Object obj) => Engine.destroys.Add((GameObject)obj);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject g) return (T)(Object)GameObject.Clone(g, parent);
            var c = (Component)(Object)original;
            return (T)(Object)GameObject.Clone(c.gameObject, parent).components[c.gameObject.components.IndexOf(c)];
        }

        /// <summary>
        /// The rotation argument is ignored here; Unity applies it to the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Instantiate(original, parent);
            ((copy as GameObject)?.transform ?? ((Component)(Object)copy).transform).position = position;
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parent;
        bool active = true;
        public int layer;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public bool activeInHierarchy => active && (parent == null || parent.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            if (c is Transform t)
            {
                if (transform != null) t.localPosition = transform.localPosition;
                components.Remove(transform);
                components.Insert(0, transform = t);
            }
            else components.Add(c);
            // Awake waits for the next Engine.Frame here, while Unity calls it inside AddComponent
            // when the object is active.
            if (c is MonoBehaviour m) Engine.behaviours.Add(m);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name + "(Clone)") { layer = source.layer, active = source.active };
            copy.components.Clear();
            foreach (var c in source.components)
            {
                // A plain field copy: references inside the copy still point at the source's
                // objects, whereas Unity repoints those within the cloned hierarchy.
                var k = c.Copy();
                k.gameObject = copy;
                copy.components.Add(k);
            }
            copy.transform = (Transform)copy.components[0];
            copy.transform.SetParent(parent, false);
            // Children are cloned with this same method, so they also get "(Clone)" names, which
            // Unity gives only to the root.
            foreach (var child in source.children) Clone(child, copy.transform);
            return copy;
        }

        internal void Remove()
        {
            parent?.children.Remove(this);
            parent = null;
            MarkDestroyed();
        }

        void MarkDestroyed()
        {
            destroyed = true;
            components.ForEach(c => c.destroyed = true);
            children.ForEach(c => c.MarkDestroyed());
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;

        public Transform parent
        {
            get => gameObject.parent?.transform;
            set => SetParent(value);
        }

        public Vector3 position
        {
            // Plain sums of local positions here: the parent rotation and scale that Unity applies
            // are not modelled.
            get => parent ? parent.position + localPosition : localPosition;
            set => localPosition = parent ? value - parent.position : value;
        }

        public int childCount => gameObject.children.Count;
        public Transform GetChild(int index) => gameObject.children[index].transform;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            gameObject.parent?.children.Remove(gameObject);
            gameObject.parent = p?.gameObject;
            p?.gameObject.children.Add(gameObject);
            if (worldPositionStays) position = world;
        }

        public IEnumerator GetEnumerator() => gameObject.children.Select(c => c.transform).ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Settable here; Unity's RectTransform.rect is read-only and computed from the layout.
        /// </summary>
        public Rect rect { get; set; }
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.time + time));

        internal override Component Copy()
        {
            var m = (MonoBehaviour)base.Copy();
            m.awoken = m.started = false;
            Engine.behaviours.Add(m);
            return m;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        internal Task task;
        public bool isDone => task.IsCompleted;
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        object wait;
        int frame;
        double until;

        /// <summary>
        /// A yielded IEnumerator falls into the default case and only waits a frame without
        /// running, whereas Unity runs it as a nested coroutine.
        /// </summary>
        internal bool Ready => wait switch
        {
            WaitForSeconds _ => Engine.time >= until,
            Coroutine c => c.done,
            AsyncOperation op => op.isDone,
            _ => Engine.frame > frame,
        };

        internal void Step()
        {
            frame = Engine.frame;
            if (!Engine.Run(() => { if (routine.MoveNext()) wait = routine.Current; else done = true; })) done = true;
            if (wait is WaitForSeconds w) until = Engine.time + w.seconds;
        }
    }

    // Not Unity's API: the host's hooks. Frame runs one frame: Awake and Start once each on the first frame a behaviour's
    // object is active, Update, coroutines whose wait is over, due Invokes, posted await continuations, then deferred
    // Destroys. It returns the scene asked for with SceneManager.LoadScene, after unloading this one; the host builds it.
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        internal static readonly List<GameObject> destroys = new List<GameObject>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static string sceneToLoad;
        internal static int frame;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly FrameContext context = new FrameContext();
        internal static double time => clock.Elapsed.TotalSeconds;

        // Sets an input axis for the next frame.
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static string Frame()
        {
            var outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                frame++;
                behaviours.RemoveAll(b => !b);
                foreach (var b in behaviours.ToList().Where(b => !b.awoken && b.gameObject.activeInHierarchy)) { b.awoken = true; Call(b, "Awake"); }
                foreach (var b in behaviours.ToList().Where(b => !b.started && b.gameObject.activeInHierarchy)) { b.started = true; Call(b, "Start"); }
                foreach (var b in behaviours.ToList().Where(b => b.started && b.gameObject.activeInHierarchy)) Call(b, "Update");
                for (int i = 0; i < coroutines.Count; i++)
                {
                    var c = coroutines[i];
                    if (!c.owner) c.done = true;
                    else if (!c.done && c.Ready) c.Step();
                }
                coroutines.RemoveAll(c => c.done);
                foreach (var due in invokes.Where(i => i.at <= time).ToList())
                {
                    invokes.Remove(due);
                    if (due.owner) Call(due.owner, due.method);
                }
                while (context.posted.TryDequeue(out var p)) Run(() => p.d(p.state));
                destroys.ForEach(g => g.Remove());
                destroys.Clear();
                axes.Clear();
                var scene = sceneToLoad;
                sceneToLoad = null;
                if (scene != null)
                {
                    // The old scene's objects are not marked destroyed, so checks on them stay
                    // true, unlike Unity, which destroys them on load.
                    behaviours.Clear();
                    coroutines.Clear();
                    invokes.Clear();
                }
                return scene;
            }
            finally { SynchronizationContext.SetSynchronizationContext(outer); }
        }

        static void Call(MonoBehaviour b, string method)
        {
            var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null) Run(() => m.Invoke(b, null));
        }

        // As in Unity, an exception in a script is logged and the frame goes on.
        internal static bool Run(Action action)
        {
            try { action(); return true; }
            catch (Exception e) { Debug.LogError(e is TargetInvocationException t ? t.InnerException : e); return false; }
        }

        sealed class FrameContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback d, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}
