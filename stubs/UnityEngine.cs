// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): only what src/ and example/ call.
// World is not Unity's: it holds what Unity keeps per running game, so that two players run in one process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class World
    {
        public static World Current;
        public static Dictionary<string, Action> scenes = new();
        public string name, scene, level;
        public List<GameObject> objects = new();
        public Dictionary<string, object> prefs = new();
        public Dictionary<string, float> axes = new();
        public HashSet<KeyCode> down = new(), up = new();
        public Photon.Realtime.Room room;
        internal List<Action> inbox = new();
        internal List<Func<bool>> late = new();

        public IEnumerable<MonoBehaviour> Behaviours() => objects.ToList().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<MonoBehaviour>());

        // Calls a method by name, private ones too, as Unity does; an exception is one line of the log.
        public static void Call(object target, string method, params object[] args)
        {
            try {
                target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);
            } catch (Exception e) {
                var error = e.InnerException ?? e;
                Console.Error.WriteLine($"{error.GetType().Name}: {error.Message} ({target.GetType().Name}.{method})");
            }
        }

        public void Frame()
        {
            Current = this;
            if (level != null) {
                objects.Clear();
                late.Clear();
                scene = level;
                level = null;
                scenes[scene]();
            }
            for (MonoBehaviour b; (b = Behaviours().FirstOrDefault(x => !x.started)) != null; ) {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in Behaviours().ToList()) Call(b, "Update");
            foreach (var job in late.ToList()) if (!job()) late.Remove(job);
            foreach (var b in Behaviours().ToList()) Call(b, "LateUpdate");
            Photon.Pun.PhotonNetwork.Step();
            down.Clear();
            up.Clear();
        }
    }

    public class Object
    {
        public string name { get; set; }

        public Object()
        {
            if (World.Current == null) Resources.assets.Add(this);
        }

        /// <summary>
        /// Rotation is ignored and only a GameObject can be copied here; Unity applies the rotation
        /// and clones any Object.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = ((GameObject)original).Clone(null);
            copy.transform.position = position;
            return copy;
        }
    }

    public class GameObject : Object
    {
        List<Component> components = new();
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            World.Current?.objects.Add(this);
            AddComponent(typeof(Transform));
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public static GameObject Find(string name) => World.Current.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // A copy with a new component of each type, its public fields copied, as Unity serializes them.
        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(parent == null ? name + "(Clone)" : name) { activeSelf = activeSelf };
            foreach (var c in components) {
                var made = c is Transform ? copy.transform : copy.AddComponent(c.GetType());
                foreach (var field in c.GetType().GetFields()) field.SetValue(made, field.GetValue(c));
            }
            copy.transform.SetParent(parent);
            foreach (var child in transform.children) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        public Vector3 localPosition, eulerAngles;
        internal List<Transform> children = new();
        public Transform parent { get; private set; }

        /// <summary>
        /// Parent rotation and scale play no part here, unlike Unity: world position is the
        /// parent's plus localPosition.
        /// </summary>
        public Vector3 position {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>
        /// forward, right and LookAt use only yaw here, while Unity uses the whole rotation and its
        /// LookAt also tilts.
        /// </summary>
        float yaw => eulerAngles.y * MathF.PI / 180;
        public Vector3 forward => new Vector3(MathF.Sin(yaw), 0, MathF.Cos(yaw));
        public Vector3 right => new Vector3(MathF.Cos(yaw), 0, -MathF.Sin(yaw));
        public Transform Find(string name) => children.Find(c => c.gameObject.name == name);

        /// <summary>
        /// Here localPosition stays, so the world position moves, and the old parent keeps this
        /// child. Unity's SetParent keeps world position by default and detaches the child from the
        /// old parent.
        /// </summary>
        public void SetParent(Transform parent)
        {
            this.parent = parent;
            parent?.children.Add(this);
        }

        public void LookAt(Vector3 point)
        {
            var d = point - position;
            if (d.x != 0 || d.z != 0) eulerAngles = new Vector3(0, MathF.Atan2(d.x, d.z) * 180 / MathF.PI, 0);
        }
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

        public static Vector3 down => new Vector3(0, -1, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : this;
        public void Normalize() => this = normalized;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 ClampMagnitude(Vector3 v, float max) => v.magnitude > max ? v.normalized * max : v;
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 1/30 s, where Unity's follows the real frame time.
        /// </summary>
        public static float deltaTime => 1f / 30;
    }

    /// <summary>
    /// Four keys only, where Unity's KeyCode has many.
    /// </summary>
    public enum KeyCode { Space, K, O, P }

    public static class Input
    {
        public static float GetAxis(string axisName) => World.Current.axes.GetValueOrDefault(axisName);
        public static bool GetKeyDown(KeyCode key) => World.Current.down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => World.Current.up.Contains(key);
    }

    /// <summary>
    /// Kept in memory per world here; Unity saves PlayerPrefs on disk.
    /// </summary>
    public static class PlayerPrefs
    {
        public static void SetInt(string key, int value) => World.Current.prefs[key] = value;
        public static int GetInt(string key) => (int)World.Current.prefs.GetValueOrDefault(key, 0);
        public static void SetString(string key, string value) => World.Current.prefs[key] = value;
        public static string GetString(string key) => (string)World.Current.prefs.GetValueOrDefault(key, "");
    }

    public static class Resources
    {
        internal static List<Object> assets = new();
        public static Object Load(string path) => Load<Object>(path);
        public static T Load<T>(string path) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == path);
    }

    public static class Application
    {
        public static int targetFrameRate;
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    public class Animator : Component
    {
        // Set by the host: for each trigger that has a clip, the clip's events, "method" or "method argument".
        public Dictionary<string, string[]> clips = new();
        public Dictionary<string, object> values { get; } = new();

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out var value) && (bool)value;

        /// <summary>
        /// The trigger stays true here, where Unity resets it once a transition uses it. Events
        /// also fire one per frame rather than at their times in the clip.
        /// </summary>
        public void SetTrigger(string name)
        {
            values[name] = true;
            if (!clips.TryGetValue(name, out var events)) return;
            var due = new Queue<string>(events);
            World.Current.late.Add(() => {
                var e = due.Dequeue().Split(' ');
                foreach (var b in gameObject.GetComponents<MonoBehaviour>()) World.Call(b, e[0], e.Skip(1).Select(a => (object)int.Parse(a)).ToArray());
                return due.Count > 0;
            });
        }
    }

    public class CharacterController : Component
    {
        public bool isGrounded { get; private set; }

        /// <summary>
        /// Only y = 0 stops the motion here; Unity's also collides with colliders in the scene.
        /// </summary>
        public void Move(Vector3 motion)
        {
            var p = transform.position + motion;
            isGrounded = p.y <= 0;
            if (isGrounded) p.y = 0;
            transform.position = p;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        public AudioClip lastOneShot { get; private set; }
        /// <summary>
        /// isPlaying never turns false here; in Unity it does when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve { public float constant; }
        public struct MainModule { public MinMaxCurve startLifetime; }
        public MainModule main;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class ParticleSystemRenderer : Component
    {
        public Material material;
    }

    public class Material : Object
    {
        public float alpha = 1;
    }

    public class Sprite : Object { }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Slider : Component
    {
        public float value;
    }
}
