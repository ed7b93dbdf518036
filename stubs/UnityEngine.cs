// Stand-in for the Unity engine, not the engine: the plain part of its API that the game's scripts,
// the iTween replacement, the example and the tests call, with a real frame loop. There is no
// physics, rendering or sound output. Parents move their children but neither turn nor scale them;
// rotations are kept as Euler angles. The host (the example) drives it through Engine. An exception
// in a script stops the host, where Unity would log it and go on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal virtual bool Dead => destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null || a.Dead) && (b is null || b.Dead);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Engine.toDestroy.Add(obj);
        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject copy = Engine.Clone(original, parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Component =>
            Engine.objects.Where(o => includeInactive || o.activeInHierarchy).SelectMany(o => o.components.Prepend(o.transform)).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        public Transform transform;
        internal List<Component> components = new List<Component>();
        internal bool active = true, kept;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T GetComponent<T>() where T : class => transform as T ?? components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Searches inactive children too; Unity by default returns only components on active
        /// objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Add(component);
            return component;
        }

        internal void Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            // Awake goes out whether or not the object is active; Unity holds it back until an
            // inactive object is first activated.
            if (component is MonoBehaviour behaviour) Engine.Awake(behaviour);
        }

        // Reaches private methods too, on every script of this object.
        public void SendMessage(string methodName, object value = null)
        {
            // A name that no script defines is skipped silently, where Unity by default logs an
            // error for a message with no receiver.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList()) Engine.Send(behaviour, methodName, value);
        }

        /// <summary>
        /// Matches the whole name only; Unity also reads a name containing '/' as a path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        internal override bool Dead => destroyed || gameObject.destroyed;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal virtual Component Copy(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Engine.Send(this, methodName, null));
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Quaternion rotation
        {
            get => new Quaternion { eulerAngles = eulerAngles };
            set => eulerAngles = value.eulerAngles;
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public void SetAsLastSibling()
        {
            parentTransform?.children.Remove(this);
            parentTransform?.children.Add(this);
        }

        internal override Component Copy(GameObject owner)
        {
            Transform copy = (Transform)base.Copy(owner);
            copy.parentTransform = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    // The host's side: Start builds the scene, Frame runs one frame of 1/60 s.
    public static class Engine
    {
        public static bool quit;
        // Raised when a new launch starts, so that stand-ins drop what a process would not keep.
        public static event Action Launching;
        internal static int frame;
        internal static bool loadPending, quitPending;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static List<Action> later = new List<Action>();
        static List<(MonoBehaviour owner, IEnumerator routine, float wake, int frame)> routines = new List<(MonoBehaviour, IEnumerator, float, int)>();
        static List<MonoBehaviour> toAwake = new List<MonoBehaviour>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        static Action buildScene;

        public static void Start(Action sceneBuilder)
        {
            foreach (GameObject o in objects.ToList()) Kill(o);
            toDestroy.Clear(); invokes.Clear(); routines.Clear(); toAwake.Clear(); later.Clear();
            frame = 0;
            quit = quitPending = loadPending = false;
            RemoteSettings.Reset();
            Launching?.Invoke();
            buildScene = sceneBuilder;
            Load();
        }

        public static void Frame()
        {
            if (quit) return;
            frame++;
            foreach (Action action in later.ToList()) { later.Remove(action); action(); }
            foreach (MonoBehaviour m in Live().Where(m => !m.started)) { m.started = true; Send(m, "Start", null); }
            if (frame == 1) RemoteSettings.Fetch();
            foreach (MonoBehaviour m in Live().Where(m => m.started)) Send(m, "Update", null);
            foreach (var call in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (call.owner != null) Send(call.owner, call.method, null);
            }
            foreach (var routine in routines.ToList())
            {
                // A routine keeps running while its owner's object is inactive; Unity stops a
                // script's coroutines when its object is deactivated.
                if (routine.owner == null) routines.Remove(routine);
                else if (routine.frame < frame && routine.wake <= Time.time) Step(routine);
            }
            foreach (MonoBehaviour m in Live().Where(m => m.started)) Send(m, "LateUpdate", null);
            DestroyPending();
            if (loadPending) Load();
            if (quitPending)
            {
                foreach (MonoBehaviour m in Live()) Send(m, "OnApplicationQuit", null);
                quit = true;
            }
            Input.key = null;
            Input.mouseHeld = false;
            Input.mouseX = 0;
        }

        static List<MonoBehaviour> Live() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(m => m.enabled && !m.destroyed).ToList();

        // Every object that DontDestroyOnLoad did not keep goes; the scene is built again, then
        // its scripts wake.
        static void Load()
        {
            loadPending = false;
            foreach (GameObject o in objects.Where(o => o.transform.parent == null && !o.kept).ToList()) Kill(o);
            building = true;
            buildScene();
            building = false;
            foreach (MonoBehaviour m in toAwake.ToList()) Send(m, "Awake", null);
            toAwake.Clear();
            DestroyPending();
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            if (building) toAwake.Add(behaviour);
            else Send(behaviour, "Awake", null);
        }

        static void DestroyPending()
        {
            foreach (Object target in toDestroy.ToList())
            {
                if (target is GameObject o)
                {
                    o.transform.SetParent(null, false);
                    Kill(o);
                }
                else if (target is Component c)
                {
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
            }
            toDestroy.Clear();
        }

        static void Kill(GameObject o)
        {
            o.destroyed = true;
            objects.Remove(o);
            // Objects go without OnDisable or OnDestroy messages, which Unity sends to their
            // scripts.
            foreach (Transform child in o.transform.children) Kill(child.gameObject);
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            // The copy keeps the original's name, where Unity appends "(Clone)".
            GameObject copy = new GameObject(original.name) { active = original.active };
            copy.transform = (Transform)original.transform.Copy(copy);
            copy.transform.SetParent(parent, false);
            // Copies are shallow, so a field that refers to an object inside the original still
            // refers to it, where Unity redirects it to the matching copy; each copied script also
            // gets Awake before the children exist, while Unity wakes the clone once it is
            // complete.
            foreach (Component component in original.components) copy.Add(component.Copy(copy));
            foreach (Transform child in original.transform.children) Clone(child.gameObject, copy.transform);
            return copy;
        }

        internal static object Send(MonoBehaviour target, string methodName, object value)
        {
            (Type, string) key = (target.GetType(), methodName);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                methods[key] = method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName);
            }
            try
            {
                return method?.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // Runs to the first yield at once, as Unity does; then after Update in later frames.
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine) => Step((owner, routine, 0, 0));

        static void Step((MonoBehaviour owner, IEnumerator routine, float wake, int frame) r)
        {
            routines.Remove(r);
            if (!r.routine.MoveNext()) return;
            float wake = r.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
            routines.Add((r.owner, r.routine, wake, frame));
        }
    }

    public class WaitForSeconds
    {
        public float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 toTarget = target - current;
            float distance = toTarget.magnitude;
            return distance <= maxDistanceDelta || distance == 0 ? target : current + toTarget * (maxDistanceDelta / distance);
        }
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        /// <summary>
        /// The maximum is never returned, while Unity's float Range can return it.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime => 1f / 60;
        public static float time => Engine.frame / 60f;
    }

    public enum KeyCode { R, Escape }

    // Set by the host for one frame.
    public static class Input
    {
        public static KeyCode? key;
        public static bool mouseHeld;
        public static float mouseX;
        public static bool GetKeyDown(KeyCode k) => key == k;
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouseX : 0;
    }

    public enum SystemLanguage { English, Russian, Ukrainian }

    public static class Application
    {
        public static string persistentDataPath = ".";
        public static string identifier = "";
        public static int targetFrameRate;
        public static void Quit() => Engine.quitPending = true;
        /// <summary>
        /// Only logs the address; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Taken from the LANG environment variable, with anything but Russian or Ukrainian
                // reported as English; Unity asks the device and knows many more languages.
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                return lang.StartsWith("ru") ? SystemLanguage.Russian : lang.StartsWith("uk") ? SystemLanguage.Ukrainian : SystemLanguage.English;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // Kept in a file in persistentDataPath, so they outlive a launch.
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, int> Read() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(FilePath)) : new Dictionary<string, int>();

        /// <summary>
        /// Only ints are kept; Unity's PlayerPrefs also holds floats and strings.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Read().TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Read();
            prefs[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
        public static void DeleteAll() => File.Delete(FilePath);
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// System.Text.Json writes public properties too and skips private fields, while Unity's
        /// JsonUtility writes public fields and [SerializeField] private ones but no properties.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    // Replacement of the remote-config server: numbers from RemoteSettings.json in
    // persistentDataPath, fetched once after the first frame's Start calls.
    public static class RemoteSettings
    {
        public static event Action<bool, bool, int> Completed;
        static Dictionary<string, float> values = new Dictionary<string, float>();

        public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out float value) ? value : defaultValue;

        internal static void Reset() => Completed = null;

        internal static void Fetch()
        {
            string path = Path.Combine(Application.persistentDataPath, "RemoteSettings.json");
            bool found = File.Exists(path);
            values = found ? JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(path)) : new Dictionary<string, float>();
            Completed?.Invoke(found, found, found ? 200 : 0);
        }
    }

    public class AudioClip : Object
    {
        public float length;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    // Silent: isPlaying holds while music plays or a one-shot's length runs.
    public class AudioSource : Behaviour
    {
        public float volume = 1;
        bool playing;
        float oneShotEnd = -1;
        public bool isPlaying => playing || Time.time < oneShotEnd;
        public void Play() => playing = true;
        public void Stop() { playing = false; oneShotEnd = -1; }
        public void PlayOneShot(AudioClip clip, float volumeScale) => oneShotEnd = Math.Max(oneShotEnd, Time.time + clip.length);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public float mass = 1;
    }

    public class BoxCollider : Component
    {
        public bool isTrigger;
    }

    public class Material
    {
        public Color color;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();

        internal override Component Copy(GameObject owner)
        {
            MeshRenderer copy = (MeshRenderer)base.Copy(owner);
            copy.material = new Material { color = material.color };
            return copy;
        }
    }

    public class Texture2D : Object { }

    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    public static class Physics
    {
        // True when the segment enters an active box collider (position and scale, rotation
        // ignored) that does not hold its start.
        public static bool Linecast(Vector3 start, Vector3 end)
        {
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                Vector3 half = box.transform.localScale * 0.5f, min = box.transform.position - half, max = box.transform.position + half;
                float enter = 0, exit = 1;
                bool inside = true;
                for (int i = 0; i < 3; i++)
                {
                    inside &= start[i] > min[i] && start[i] < max[i];
                    float d = end[i] - start[i];
                    if (d == 0)
                    {
                        if (start[i] < min[i] || start[i] > max[i]) exit = -1;
                        continue;
                    }
                    float t1 = (min[i] - start[i]) / d, t2 = (max[i] - start[i]) / d;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (!inside && enter <= exit) return true;
            }
            return false;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    // The game has one scene, "scene" at build index 0; a load takes effect at the end of the frame.
    public static class SceneManager
    {
        /// <summary>
        /// The name or index is ignored and the one scene reloads; Unity loads the scene that is
        /// asked for.
        /// </summary>
        public static void LoadScene(string sceneName) => Engine.loadPending = true;
        public static void LoadScene(int sceneBuildIndex) => Engine.loadPending = true;
        public static Scene GetActiveScene() => new Scene { name = "scene", buildIndex = 0 };
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (UnityAction call in calls.ToList()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text = ""; }
    /// <summary>
    /// Setting isOn raises no event, and there is no onValueChanged, unlike Unity's Toggle.
    /// </summary>
    public class Toggle : Behaviour { public bool isOn; }
    public class Image : Behaviour { }
    public class RawImage : Behaviour { public Texture2D texture; }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IScore
    {
        string userID { get; }
        string formattedValue { get; }
    }

    public interface IUserProfile
    {
        string userName { get; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color;
    }
}
