// Stand-in for the Unity engine's object model and frame loop: only what src/ calls, and what the
// host (example/, tests/) needs to build a scene, run frames and feed input. Not Unity itself.
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>An Object tests false when it is null or destroyed, as in Unity.</summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// The copy keeps the original's name, while Unity appends "(Clone)". Its scripts are
        /// awoken on the next Frame, not during the call as in Unity.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent);

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Engine.pendingDestroy.Add(obj);
        }

        /// <summary>
        /// Does nothing here, whereas Unity moves the object to a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        private bool active = true;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, whereas Unity gives objects outside UI a plain
            // Transform.
            transform = (Transform)AddComponent(typeof(RectTransform));
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes. No OnEnable or OnDisable is sent, which Unity does whenever the
        /// active state changes.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Awake waits for the next Frame rather than running inside AddComponent as in Unity.
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return Array.Empty<T>();
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new();
        private Transform parentTransform;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Vector3 position;

        public Transform parent => parentTransform;

        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public int childCount => children.Count;

        /// <summary>Follows "A/B" by names, inactive children included.</summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.gameObject.name == part);
                if (found == null) return null;
            }
            return found;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        internal virtual void EngineUpdate(float deltaTime) { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public static void print(object message) => Debug.Log(message);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored, so nothing is added, unlike Unity, which adds the required
        /// component alongside.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Func<bool> ready = () => true;
        internal bool finished;
    }

    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> handlers;
        public bool isDone { get; private set; }

        /// <summary>A handler added after completion is called at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else handlers += value;
            }
            remove => handlers -= value;
        }

        internal void Complete()
        {
            isDone = true;
            handlers?.Invoke(this);
        }
    }

    /// <summary>
    /// The host's side of the stand-in: the frame loop, the main thread's SynchronizationContext
    /// that every continuation runs on, and a reset between scenes.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Object> pendingDestroy = new();
        private static readonly List<Coroutine> coroutines = new();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        internal static MainThreadContext context = new();

        internal static float time { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static IEnumerable<GameObject> Objects => objects.Where(o => o);

        /// <summary>Runs one frame: continuations, Awake, Start, Update, coroutines, players, destroys.</summary>
        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            float now = (float)clock.Elapsed.TotalSeconds, deltaTime = now - time;
            time = now;
            context.Drain();

            var behaviours = objects.ToList().SelectMany(o => o.components.OfType<Behaviour>()).ToList();
            var monos = behaviours.OfType<MonoBehaviour>().ToList();
            foreach (var mono in monos.Where(m => !m.awoken && m.gameObject.activeInHierarchy))
            {
                mono.awoken = true;
                SendMessage(mono, "Awake");
            }
            foreach (var mono in monos.Where(m => m.awoken && !m.started && Live(m)))
            {
                mono.started = true;
                SendMessage(mono, "Start");
            }
            foreach (var mono in monos.Where(m => m.started && Live(m)))
                SendMessage(mono, "Update");

            foreach (var coroutine in coroutines.ToList())
            {
                // A coroutine stops only when its owner is destroyed. Unity also stops it when the
                // owner's object is deactivated.
                if (!coroutine.owner) coroutines.Remove(coroutine);
                else if (coroutine.ready()) Step(coroutine);
            }

            foreach (var behaviour in behaviours.Where(Live))
                Guard(() => behaviour.EngineUpdate(deltaTime));

            Input.keysDown.Clear();
            foreach (var obj in pendingDestroy.ToList()) DestroyNow(obj);
            pendingDestroy.Clear();
        }

        /// <summary>Runs frames until the condition holds or the time runs out; tells which.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 10f)
        {
            var end = clock.Elapsed.TotalSeconds + seconds;
            while (clock.Elapsed.TotalSeconds < end && !QuitRequested)
            {
                Frame();
                if (condition()) return true;
                Thread.Sleep(5);
            }
            return condition();
        }

        public static void RunFor(float seconds) => RunUntil(() => false, seconds);

        /// <summary>Destroys every object and forgets pending work, so that a new scene starts clean.</summary>
        public static void Reset()
        {
            foreach (var obj in objects.ToList()) DestroyNow(obj);
            coroutines.Clear();
            pendingDestroy.Clear();
            Input.keysDown.Clear();
            OVRInput.Clear();
            context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            QuitRequested = false;
        }

        private static bool Live(Behaviour behaviour) => behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        private static void SendMessage(MonoBehaviour target, string message)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null) Guard(() => method.Invoke(target, null));
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException { InnerException: not null } ? e.InnerException : e);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            bool more = false;
            Guard(() => more = coroutine.routine.MoveNext());
            if (!more)
            {
                coroutine.finished = true;
                coroutines.Remove(coroutine);
                return;
            }
            float start = time;
            coroutine.ready = coroutine.routine.Current switch
            {
                WaitForSeconds wait => () => time >= start + wait.seconds,
                Coroutine other => () => other.finished,
                AsyncOperation operation => () => operation.isDone,
                _ => () => true,
            };
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null);
                foreach (Transform child in gameObject.transform) DestroyNow(child.gameObject);
                foreach (var component in gameObject.components) component.destroyed = true;
                objects.Remove(gameObject);
            }
            else if (obj is Component component)
                component.gameObject.components.Remove(component);
            obj.destroyed = true;
        }

        /// <summary>
        /// Copies the whole hierarchy with its components and their field values; references into
        /// the copied hierarchy point at the copies, and each UnityEvent starts with no listener.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            copy.transform.SetParent(parent);
            foreach (var (source, target) in map)
                if (source is Component && source is not Transform)
                    for (var type = source.GetType(); type != typeof(Component); type = type.BaseType)
                        if (type != typeof(MonoBehaviour))
                            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            {
                                // Every instance field is copied, private ones included, while
                                // Unity's Instantiate copies only serialized fields.
                                object value = field.GetValue(source);
                                // Unity keeps the listeners saved with the object and drops only
                                // those added by code.
                                if (value is Events.UnityEvent) value = Activator.CreateInstance(value.GetType());
                                else if (value is Object obj && map.TryGetValue(obj, out var mapped)) value = mapped;
                                field.SetValue(target, value);
                            }
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            var transform = (RectTransform)copy.transform;
            transform.rect = ((RectTransform)original.transform).rect;
            transform.localScale = original.transform.localScale;
            transform.position = original.transform.position;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Where(c => c is not Transform))
                map[component] = copy.AddComponent(component.GetType());
            foreach (Transform child in original.transform)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }
    }

    /// <summary>Queues every Post for the next frame on the main thread.</summary>
    internal class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new();

        public override void Post(SendOrPostCallback callback, object state) => queue.Enqueue((callback, state));
        public override void Send(SendOrPostCallback callback, object state) => callback(state);
        public override SynchronizationContext CreateCopy() => this;

        internal void Drain()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                Engine.Guard(() => item.Item1(item.Item2));
        }
    }
}
