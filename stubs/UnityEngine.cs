// Stand-in for the Unity engine, a host these machines lack: its scripting API as the scripts in src/
// call it, the player loop, plain 2D box physics and triggers, scenes and keyboard input. It renders
// nothing: what a device is asked to do is printed, one line each. Written from what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public static Vector2 right => new Vector2(1, 0);
        public static Vector2 left => new Vector2(-1, 0);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
        public static Color white => new Color(1, 1, 1);
        public static Color green => new Color(0, 1, 0);
        public static Color red => new Color(1, 0, 0);
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        // Rounds half to even, as the engine does.
        public static int RoundToInt(float f) => (int)Math.Round(f);

        // A critically damped spring toward target that settles in about smoothTime, stepped exactly over
        // one frame: the offset c and velocity v follow (c + (v + w c) t) e^(-w t) with w = 2 / smoothTime.
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            // Unlike Unity's SmoothDamp, there is no maxSpeed cap and no check that keeps the
            // result from passing the target.
            float omega = 2f / Math.Max(0.0001f, smoothTime);
            float decay = MathF.Exp(-omega * Time.deltaTime);
            float change = current - target;
            float temp = (currentVelocity + omega * change) * Time.deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * decay;
            return target + (change + temp) * decay;
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive is never returned, whereas Unity's float Range
        /// can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 1/60 s in this stub; Unity measures each frame's real length.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time { get; internal set; }
    }

    public enum KeyCode { None, Space, R, LeftArrow, RightArrow, Mouse0 }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        /// <summary>
        /// The axis name is ignored, so any name reads the arrow keys; Unity reads the named axis
        /// and reports an error for an unknown one.
        /// </summary>
        public static float GetAxisRaw(string axisName) => (held.Contains(KeyCode.RightArrow) ? 1 : 0) - (held.Contains(KeyCode.LeftArrow) ? 1 : 0);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game");
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath).FullName;
            // Unity's persistentDataPath is read-only; this stub lets it be set, and its getter
            // creates the folder.
            set => dataPath = value;
        }

        // OnApplicationQuit to every script, then everything is destroyed, so the next load starts clean.
        public static void Quit()
        {
            foreach (GameObject g in GameObject.all.ToList())
            {
                Engine.Send(g, "OnApplicationQuit");
            }
            GameObject.all.ToList().ForEach(Engine.Remove);
            Engine.coroutines.Clear();
            SceneManager.pending = -1;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Unlike Unity's JsonUtility, this also writes public properties and skips private fields
        /// marked SerializeField.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public struct LayerMask
    {
        public int value;
        // The project's layer names, index for index; the start sets them.
        public static string[] names = { "Default" };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class HideInInspectorAttribute : Attribute { }

    public class SerializeField : Attribute { }

    public class Object
    {
        public string name;
        internal virtual bool destroyed => false;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        // Copies the object with its components and children under parent, and wakes the copy.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { layer = original.layer };
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            foreach (Component c in original.components.Where(c => c is not Transform))
            {
                // MemberwiseClone is shallow, so a reference field in the copy still points at the
                // original's objects; Unity remaps references inside the copied hierarchy to the
                // copies.
                copy.components.Add(c.CloneTo(copy));
            }
            foreach (Transform child in original.transform.children.ToList())
            {
                Instantiate(child.gameObject, copy.transform);
            }
            if (!Engine.loading) Engine.Wake();
            return copy;
        }

        // From t seconds on the object gets no more messages; it is removed at the end of that frame.
        public static void Destroy(GameObject obj, float t = 0f) => obj.destroyAt = Math.Min(obj.destroyAt, Time.time + t);

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).keep = true;
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal float destroyAt = float.MaxValue;
        internal bool keep, removed;
        public int layer;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        internal override bool destroyed => removed;
        internal bool live => !removed && destroyAt > Time.time;
        internal bool kept => keep || transform.parent != null && transform.parent.gameObject.kept;

        /// <summary>
        /// Inactive objects are found too; Unity's Find returns only active ones.
        /// </summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.live && g.name == name);

        /// <summary>
        /// Only the flag changes: no OnDisable or OnEnable is sent and Update keeps running, unlike
        /// Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (!Engine.loading) Engine.Wake();
            return c;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) where T : class => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>() where T : class => GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();

        // Sends one message to every script of the object, the value as its argument if given.
        public void SendMessage(string methodName, object value = null) => Engine.Send(this, methodName, value);
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal override bool destroyed => gameObject.removed;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();

        internal Component CloneTo(GameObject owner)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            c.awoken = c.started = false;
            return c;
        }
    }

    // Positions only: the world position is the parent's plus localPosition, with no rotation or scale.
    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;

        // Setting the parent keeps localPosition.
        public Transform parent
        {
            get => parentTransform;
            // Unity's parent setter instead keeps the world position and changes localPosition.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        // Runs the routine up to its first yield now, then frame by frame.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            if (!coroutine.Step()) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        // Invokes the named method, and runs what it returns as a coroutine when it is one.
        public Coroutine StartCoroutine(string methodName) =>
            GetType().GetMethod(methodName, Engine.Flags).Invoke(this, null) is IEnumerator routine ? StartCoroutine(routine) : null;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        object wait;

        // Advances to the next yield unless what it waits for is not there yet; true once it has ended.
        internal bool Step()
        {
            if (wait is Coroutine c && !c.done) return false;
            if (routine.MoveNext()) wait = routine.Current;
            else done = true;
            return done;
        }
    }

    public class Camera : Component
    {
        public Color backgroundColor;
        /// <summary>
        /// Any live camera qualifies; Unity's main is the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.Live<Camera>().FirstOrDefault();
    }

    public enum ForceMode2D { Force }

    // A mass of 1: a force adds force * deltaTime to the velocity.
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += force * Time.deltaTime;
    }

    // An axis-aligned box.
    public class Collider2D : Component
    {
        public Vector2 size = new Vector2(1, 1);
        public bool isTrigger;
        internal Vector2 center => transform.position;
        internal Rigidbody2D body => GetComponentInParent<Rigidbody2D>();

        // Touching is not overlapping: the boxes must reach into each other by more than a hair.
        internal bool Overlaps(Vector2 otherCenter, Vector2 otherSize) =>
            Math.Abs(center.x - otherCenter.x) < (size.x + otherSize.x) / 2 - 0.001f && Math.Abs(center.y - otherCenter.y) < (size.y + otherSize.y) / 2 - 0.001f;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);

        // The first collider on the mask's layers that the box touches once moved by direction * distance.
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, LayerMask layerMask) =>
            new RaycastHit2D { collider = Engine.Live<Collider2D>().FirstOrDefault(c => (layerMask.value >> c.gameObject.layer & 1) == 1 && c.Overlaps(origin + direction * distance, size)) };
    }

    public class SpriteRenderer : Component
    {
        public bool flipX;
    }

    public class Animator : Component
    {
        public void SetTrigger(string name) => Console.WriteLine($"animator {gameObject.name} trigger {name}");
    }

    public class ParticleSystem : Component
    {
        bool looping = true;
        public MainModule main => new MainModule { system = this };
        public void Play() => Console.WriteLine($"particles {gameObject.name} play");

        public struct MainModule
        {
            internal ParticleSystem system;
            public bool loop
            {
                get => system.looping;
                set
                {
                    system.looping = value;
                    Console.WriteLine($"particles {system.gameObject.name} loop {value}");
                }
            }
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        public void Play() => Console.WriteLine($"sound {clip.name}");
    }

    public static class Gizmos
    {
        public static Color color;
        /// <summary>
        /// Draws nothing; Unity draws the cube in the editor's scene view.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    // The player loop, run by the start one frame at a time.
    public static class Engine
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        // Set while a scene is built or objects wake: components added then wait for the Wake loop.
        internal static bool loading;
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        // One frame of 1/60 s with these keys held, pressed on this frame when press is set: Start for new
        // scripts, physics and triggers, Update, coroutines, then delayed destroys and a pending scene load.
        public static void Frame(bool press, params KeyCode[] keys)
        {
            Time.time += Time.deltaTime;
            Input.held = new HashSet<KeyCode>(keys);
            Input.down = press ? Input.held : new HashSet<KeyCode>();
            foreach (MonoBehaviour m in Live<MonoBehaviour>().Where(m => m.awoken && !m.started))
            {
                m.started = true;
                Call(m, "Start");
            }
            // Scripts never get FixedUpdate or LateUpdate, and physics runs once per frame; Unity
            // calls both and steps physics on a fixed timestep.
            Physics();
            foreach (MonoBehaviour m in Live<MonoBehaviour>().Where(m => m.started))
            {
                Call(m, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.owner.gameObject.live || c.Step()) coroutines.Remove(c);
            }
            GameObject.all.Where(g => g.destroyAt <= Time.time).ToList().ForEach(Remove);
            if (SceneManager.pending >= 0) SceneManager.Load();
        }

        internal static List<T> Live<T>() => GameObject.all.Where(g => g.live).SelectMany(g => g.components.OfType<T>()).ToList();

        // Awake then OnEnable for every component not woken yet, those added meanwhile included.
        internal static void Wake()
        {
            loading = true;
            for (Component c; (c = GameObject.all.SelectMany(g => g.components).FirstOrDefault(n => !n.awoken)) != null;)
            {
                c.awoken = true;
                Call(c, "Awake");
                Call(c, "OnEnable");
            }
            loading = false;
        }

        internal static void Send(GameObject g, string message, params object[] args)
        {
            foreach (Component c in g.components.ToList())
            {
                Call(c, message, args);
            }
        }

        static void Call(Component c, string message, params object[] args)
        {
            if (c.gameObject.live) Invoke(c, message, args);
        }

        // A script's message, public or private; what it throws is printed and the frame goes on.
        static void Invoke(Component c, string message, params object[] args)
        {
            MethodInfo method = c is MonoBehaviour ? c.GetType().GetMethod(message, Flags) : null;
            try
            {
                method?.Invoke(c, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{c.GetType().Name}.{message}: {e.InnerException.GetType().Name}: {e.InnerException.Message}");
            }
        }

        internal static void Remove(GameObject g)
        {
            if (g.removed) return;
            g.transform.children.ToList().ForEach(child => Remove(child.gameObject));
            foreach (Component c in g.components.Where(c => c.awoken))
            {
                // Only OnDisable is sent; Unity follows it with OnDestroy.
                Invoke(c, "OnDisable");
            }
            g.removed = true;
            GameObject.all.Remove(g);
        }

        static void Physics()
        {
            List<Collider2D> colliders = Live<Collider2D>();
            foreach (Rigidbody2D body in Live<Rigidbody2D>())
            {
                body.velocity += Physics2D.gravity * Time.deltaTime;
                Move(body, Vector2.right, colliders);
                Move(body, Vector2.up, colliders);
            }
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && (a.body ?? b.body) != null && a.body != b.body && a.Overlaps(b.center, b.size)) now.Add((a, b));
                }
            }
            foreach ((Collider2D a, Collider2D b) in now.Concat(touching.Except(now)).ToList())
            {
                string message = !now.Contains((a, b)) ? "OnTriggerExit2D" : touching.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Send(a.gameObject, message, b);
                Send(b.gameObject, message, a);
            }
            touching = now;
        }

        // Moves the body along one axis by its velocity, and stops it against the solid colliders of others.
        static void Move(Rigidbody2D body, Vector2 axis, List<Collider2D> colliders)
        {
            float speed = Dot(body.velocity, axis);
            if (speed == 0) return;
            body.transform.position += (Vector3)(axis * speed * Time.deltaTime);
            foreach (Collider2D own in body.gameObject.components.OfType<Collider2D>().Where(c => !c.isTrigger))
            {
                foreach (Collider2D other in colliders.Where(c => !c.isTrigger && c.body != body && own.Overlaps(c.center, c.size)))
                {
                    float shift = Dot(other.center - own.center, axis) - Math.Sign(speed) * Dot(own.size + other.size, axis) / 2;
                    body.transform.position += (Vector3)(axis * shift);
                    body.velocity -= axis * Dot(body.velocity, axis);
                }
            }
        }

        static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        // The build list: each scene's name and the method that creates its objects; the start fills it.
        public static List<(string name, Action create)> scenes = new List<(string name, Action create)>();
        internal static int active = -1, pending = -1;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = scenes[active].name };
        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;
        /// <summary>
        /// An unknown name leaves nothing pending, so no load happens; Unity logs an error instead.
        /// </summary>
        public static void LoadScene(string sceneName) => pending = scenes.FindIndex(s => s.name == sceneName);

        // At the end of the frame: all but the DontDestroyOnLoad objects go, the new ones wake.
        internal static void Load()
        {
            GameObject.all.Where(g => !g.kept).ToList().ForEach(Engine.Remove);
            active = pending;
            pending = -1;
            Engine.loading = true;
            scenes[active].create();
            Engine.loading = false;
            Engine.Wake();
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = new Color(1, 1, 1);
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine($"video {gameObject.name} play");
        }
    }
}

// PlayerController names this namespace and uses nothing of it.
namespace UnityEngine.Rendering
{
    internal class Unused { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
