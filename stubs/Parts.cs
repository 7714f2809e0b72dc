// Stand-in for the Unity engine and TextMesh Pro, not the engine: the components, values and services
// that the game's scripts call, written plainly from what they call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        /// <summary>
        /// Only x and y are printed, unlike Unity, whose Vector3.ToString also prints z.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    /// <summary>2D only: a turn about z, in degrees.</summary>
    public struct Quaternion
    {
        public float z;

        public static Quaternion identity => default;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { z = z };
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { z = (a.z + b.z) % 360f };
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    /// <summary>Seedable with InitState, so a run repeats.</summary>
    public static class Random
    {
        private static System.Random random = new System.Random(0);

        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector3 v = insideUnitSphere;
                return new Vector2(v.x, v.y);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.x * v.x + v.y * v.y + v.z * v.z <= 1f) return v;
                }
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    /// <summary>Game time runs in fixed steps of deltaTime, one FixedUpdate and one Update a step.</summary>
    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// The step is fixed at 0.02, so game time is exactly frameCount times 0.02. In Unity,
        /// deltaTime is measured from each real frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time => frameCount * deltaTime;
    }

    public enum TouchPhase
    {
        Began
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        internal static readonly List<Touch> pending = new List<Touch>();
        public static Touch[] touches { get; internal set; } = new Touch[0];

        /// <summary>Stand-in only: a touch that begins on the next step.</summary>
        public static void AddTouch(float x, float y) => pending.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(x, y) });
    }

    public static class Screen
    {
        /// <summary>
        /// A settable field here, unlike Unity's read-only width of the actual screen or window.
        /// </summary>
        public static int width = 1080;
    }

    public static class Application
    {
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print("log: " + message);
        public static void LogError(object message) => Engine.Print("error: " + message);
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    /// <summary>Plays a state, keeps its bools and speed, and sends the events that the scene gives a
    /// state to the behaviours on its object when the state's time reaches them.</summary>
    public class Animator : Behaviour
    {
        public float speed = 1f;
        private string state;
        private float stateTime;
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, List<(float time, string method, object[] args)>> events = new Dictionary<string, List<(float, string, object[])>>();

        public void Play(string stateName)
        {
            state = stateName;
            stateTime = 0f;
            Engine.Print(gameObject.name + " plays " + stateName);
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        public void SetBool(string name, bool value)
        {
            if (GetBool(name) == value) return;
            bools[name] = value;
            Engine.Print(gameObject.name + " " + name + " = " + value);
        }

        /// <summary>Stand-in only: an animation event of a state, with an int where the method takes one.</summary>
        public void AddEvent(string stateName, float time, string method, params object[] args)
        {
            if (!events.ContainsKey(stateName)) events[stateName] = new List<(float, string, object[])>();
            events[stateName].Add((time, method, args));
        }

        internal override Component Copy()
        {
            var copy = (Animator)base.Copy();
            copy.bools = new Dictionary<string, bool>(bools);
            return copy;
        }

        internal override void Tick()
        {
            if (state == null) return;
            float before = stateTime;
            stateTime += Time.deltaTime * speed;
            if (!events.TryGetValue(state, out var list)) return;
            foreach (var e in list)
            {
                if (e.time >= before && e.time < stateTime) Engine.Message(gameObject, e.method, e.args);
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(string name)
        {
            this.name = name;
        }

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetFloat(string name, float value)
        {
            if (GetFloat(name) == value) return;
            floats[name] = value;
            Engine.Print(FormattableString.Invariant($"material {this.name} {name} = {value}"));
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Material sharedMaterial;
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Only a line is printed; no particles are emitted.
        /// </summary>
        public void Play() => Engine.Print("particles " + gameObject.name + " played");
    }

    public class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public void PlayOneShot(AudioClip clip) => Engine.Print("sound " + clip.name + " played");
    }

    public class Collider2D : Behaviour
    {
    }

    /// <summary>A box of size around the object's position.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
    }

    public class Rigidbody2D : Component
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string activeScene = "";

        /// <summary>Stand-in only: the host's builder for a scene name.</summary>
        public static void Register(string sceneName, Action build) => builders[sceneName] = build;

        public static Scene GetActiveScene() => new Scene { name = activeScene };

        /// <summary>Empties the scene, sets the active scene's name and builds the new one.</summary>
        public static void LoadScene(string sceneName)
        {
            // The new scene is built at once, inside this call, unlike Unity's LoadScene, which
            // finishes loading on the next frame.
            Engine.Clear();
            activeScene = sceneName;
            Engine.Print("scene " + sceneName + " loaded");
            Engine.loading = true;
            try
            {
                builders[sceneName]();
            }
            finally
            {
                Engine.loading = false;
            }
            foreach (GameObject o in Engine.objects.FindAll(o => o.transform.parent == null)) Engine.Wake(o);
        }
    }
}

namespace UnityEngine.Playables
{
    /// <summary>A timeline: Play starts its time from zero, and the signals that the scene hangs on
    /// it run when its time reaches them.</summary>
    public class PlayableDirector : Behaviour
    {
        public double time;
        private bool playing;
        private readonly List<(double time, UnityAction action)> signals = new List<(double, UnityAction)>();

        public void Play()
        {
            time = 0;
            playing = true;
            Engine.Print("timeline " + gameObject.name + " played");
        }

        /// <summary>Stand-in only: a signal of the timeline.</summary>
        public void AddSignal(double at, UnityAction action) => signals.Add((at, action));

        /// <summary>
        /// With no duration, a played timeline keeps advancing and never stops, unlike Unity's
        /// director, which stops or loops at the end.
        /// </summary>
        internal override void Tick()
        {
            if (!playing) return;
            double before = time;
            time += Time.deltaTime;
            foreach (var signal in signals)
            {
                if (signal.time >= before && signal.time < time) signal.action();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Reads the file at the path; a missing file gives empty text.</summary>
    public class UnityWebRequest
    {
        private readonly string path;
        public bool isDone { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(string path)
        {
            this.path = path;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>
        /// The file is read at once and isDone is set before returning. Unity's SendWebRequest
        /// returns an operation that completes later.
        /// </summary>
        public void SendWebRequest()
        {
            downloadHandler.text = File.Exists(path) ? File.ReadAllText(path) : "";
            isDone = true;
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        private string value = "";
        private Color tint = new Color(1f, 1f, 1f);

        public string text
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                Engine.Print("text " + gameObject.name + ": " + value);
            }
        }

        public Color color
        {
            get => tint;
            set
            {
                if (tint.Equals(value)) return;
                tint = value;
                Engine.Print("text " + gameObject.name + " colour " + value);
            }
        }
    }
}
