// Stand-in for the Unity engine, not the engine: the objects, components and frame loop that the
// game's scripts call, written plainly from what they call. No rendering, audio or real physics;
// the host program builds the scenes in code and steps the frames, and the screen prints what changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>Clones the object with its components' fields and its children, at the scene's root.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = original.Clone(null);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            Engine.Print("made " + clone.name + " at " + position);
            Engine.Wake(clone);
            return clone;
        }

        /// <summary>Removes the object at the end of the step.</summary>
        public static void Destroy(GameObject obj)
        {
            Engine.doomed.Add(obj);
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.Print((value ? "shown " : "hidden ") + name);
            if (value) Engine.Wake(this);
            else Engine.Sleep(this);
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name) { tag = tag, active = active };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.rotation = transform.rotation;
            foreach (Component component in components.Skip(1))
            {
                Component c = component.Copy();
                c.gameObject = copy;
                copy.components.Add(c);
            }
            foreach (Transform child in transform.children.ToList()) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        /// <summary>
        /// The copy is member by member, so a field that points at another object or component of
        /// the original still points there in the clone; Unity's Instantiate points such references
        /// at the clone's own copies.
        /// </summary>
        internal virtual Component Copy() => (Component)MemberwiseClone();
        /// <summary>The engine's own work for this component each step.</summary>
        internal virtual void Tick() { }
    }

    /// <summary>For this 2D game a child's position is its parent's position plus its localPosition.</summary>
    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        /// <summary>Setting the parent keeps the world position.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Vector3 right
        {
            set => rotation = Quaternion.Euler(0, 0, MathF.Atan2(value.y, value.x) * 180f / MathF.PI);
        }

        public Transform GetChild(int index) => children[index];
    }

    public class Behaviour : Component
    {
        private bool on = true;
        internal bool awoken, enableCalled, started;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (value) Engine.Wake(gameObject);
                else enableCalled = false;
            }
        }

        public bool isActiveAndEnabled => on && gameObject.activeInHierarchy;

        internal override Component Copy()
        {
            var copy = (Behaviour)base.Copy();
            copy.awoken = copy.enableCalled = copy.started = false;
            return copy;
        }
    }

    /// <summary>Awake, OnEnable, Start, FixedUpdate, Update and OnTriggerEnter2D are found by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs up to the first yield at once.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.Resume();
            if (!coroutine.done) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((this, methodName, Time.time + time));
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        internal bool done;
        internal float wakeAt;
        internal int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>yield null waits for the next step; WaitForSeconds for that much game time.</summary>
        internal void Resume()
        {
            frame = Time.frameCount;
            if (!routine.MoveNext())
            {
                done = true;
                return;
            }
            wakeAt = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Stand-in only: the frame loop that the host program drives, and the screen it prints to.</summary>
    public static class Engine
    {
        /// <summary>The screen: one line per visible change, with the game time; null turns it off.</summary>
        public static TextWriter Output;
        internal static bool loading;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        private static HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private const float Epsilon = 1e-4f;

        internal static void Print(string line)
        {
            if (!loading) Output?.WriteLine(FormattableString.Invariant($"[{Time.time,6:F2}] {line}"));
        }

        /// <summary>One step of Time.deltaTime: Start, FixedUpdate, triggers, Update, animators and
        /// timelines, coroutines, Invoke, then what Destroy was given.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Input.touches = Input.pending.ToArray();
            Input.pending.Clear();
            List<GameObject> live = objects.Where(o => o.activeInHierarchy).ToList();
            List<Behaviour> behaviours = live.SelectMany(o => o.components).OfType<Behaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.OfType<MonoBehaviour>())
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            Each(behaviours, "FixedUpdate");
            Triggers(live);
            Each(behaviours, "Update");
            foreach (Behaviour b in behaviours) if (b.isActiveAndEnabled) b.Tick();
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && c.owner.gameObject.activeInHierarchy && c.frame < Time.frameCount && Time.time >= c.wakeAt - Epsilon) c.Resume();
                if (c.done || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
            }
            foreach (var call in invokes.Where(i => Time.time >= i.time - Epsilon).ToList())
            {
                invokes.Remove(call);
                if (!call.target.gameObject.destroyed) Send(call.target, call.method);
            }
            // Removal only unlinks the object and marks it destroyed. OnDestroy is never sent,
            // unlike in Unity, which calls it on each destroyed behaviour.
            foreach (GameObject o in doomed.ToList()) Remove(o, true);
            doomed.Clear();
        }

        /// <summary>Empties the scene, as a scene load does.</summary>
        internal static void Clear()
        {
            objects.ForEach(o => o.destroyed = true);
            objects.Clear();
            doomed.Clear();
            coroutines.Clear();
            invokes.Clear();
            touching.Clear();
        }

        /// <summary>Awake once, and OnEnable at each activation, for the object and its children.</summary>
        internal static void Wake(GameObject go)
        {
            if (loading || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                if (b.enabled && !b.enableCalled)
                {
                    b.enableCalled = true;
                    Send(b, "OnEnable");
                }
            }
            foreach (Transform child in go.transform.children.ToList()) Wake(child.gameObject);
        }

        /// <summary>
        /// Only the flag is cleared, so that OnEnable can run again. No OnDisable is sent here or
        /// anywhere in this stub, unlike in Unity, which calls OnDisable when a behaviour or its
        /// object is turned off.
        /// </summary>
        internal static void Sleep(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>()) b.enableCalled = false;
            foreach (Transform child in go.transform.children) Sleep(child.gameObject);
        }

        /// <summary>Calls the method of that name on every behaviour of the object, as SendMessage does.</summary>
        internal static void Message(GameObject go, string method, params object[] args)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!go.destroyed) Send(b, method, args);
            }
        }

        private static void Each(List<Behaviour> behaviours, string method)
        {
            foreach (MonoBehaviour b in behaviours.OfType<MonoBehaviour>())
            {
                if (b.isActiveAndEnabled) Send(b, method);
            }
        }

        private static void Send(MonoBehaviour b, string name, params object[] args)
        {
            var key = (b.GetType(), name, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                method = b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                methods[key] = method;
            }
            method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        /// <summary>OnTriggerEnter2D to both objects when two enabled boxes begin to overlap; as in the
        /// engine, one of the two needs a Rigidbody2D.</summary>
        private static void Triggers(List<GameObject> live)
        {
            List<BoxCollider2D> boxes = live.SelectMany(o => o.components).OfType<BoxCollider2D>().Where(c => c.enabled).ToList();
            var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            var entered = new List<(BoxCollider2D a, BoxCollider2D b)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider2D a = boxes[i], b = boxes[j];
                    // Any overlap of two enabled boxes counts, since this stub has no isTrigger.
                    // Unity sends trigger messages only when one collider is a trigger. Unity also
                    // sends OnTriggerStay2D and OnTriggerExit2D, which this stub never sends.
                    if (a.GetComponent<Rigidbody2D>() == null && b.GetComponent<Rigidbody2D>() == null) continue;
                    Vector3 d = a.transform.position - b.transform.position;
                    if (Math.Abs(d.x) >= (a.size.x + b.size.x) / 2 || Math.Abs(d.y) >= (a.size.y + b.size.y) / 2) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b))) entered.Add((a, b));
                }
            }
            touching = now;
            foreach (var (a, b) in entered)
            {
                Message(a.gameObject, "OnTriggerEnter2D", b);
                Message(b.gameObject, "OnTriggerEnter2D", a);
            }
        }

        private static void Remove(GameObject o, bool print)
        {
            if (o.destroyed) return;
            if (print) Print("destroyed " + o.name);
            o.transform.parent?.children.Remove(o.transform);
            foreach (Transform child in o.transform.children.ToList()) Remove(child.gameObject, false);
            o.destroyed = true;
            objects.Remove(o);
        }
    }
}
