// Stand-in for the Unity engine (not served by any registry): only the members the project calls,
// plus the host's calls MonoBehaviour.PlayFrame and Application.ReportEngineError.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool destroyed;

        /// <summary>
        /// Marks the object and everything under it destroyed at once and accepts only a
        /// GameObject; Unity defers destruction to the end of the frame and can also destroy a
        /// single component.
        /// </summary>
        public static void Destroy(Object obj)                         //Уничтожает обьект вместе с дочерними
        {
            foreach (Component c in ((GameObject)obj).GetComponentsInChildren<Component>())
                c.destroyed = c.gameObject.destroyed = true;
        }
        public static implicit operator bool(Object obj)               //false, если обьект уничтожен
        {
            return obj is object && !obj.destroyed;
        }
    }

    public class GameObject : Object
    {
        private List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }
        /// <summary>
        /// Only sets the flag, while Unity also deactivates the children and calls OnDisable on the
        /// object's scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }
        /// <summary>
        /// Awake and OnEnable are not called here, while Unity runs both as soon as a MonoBehaviour
        /// is added; Start waits for the next PlayFrame.
        /// </summary>
        public Component AddComponent(System.Type type)
        {
            Component c = (Component)System.Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour)
                MonoBehaviour.added.Add((MonoBehaviour)c);
            return c;
        }
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }
        public T GetComponent<T>()
        {
            return GetComponents<T>().FirstOrDefault();
        }
        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }
        public T[] GetComponentsInChildren<T>()
        {
            return GetComponents<T>().Concat(transform.children.SelectMany(o => o.gameObject.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }
        /// <summary>
        /// Only adds the positions, ignoring the parent's rotation and scale, which Unity applies
        /// to world positions.
        /// </summary>
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }
    }

    public class Collider2D : Component { }

    public class MonoBehaviour : Component
    {
        internal static List<MonoBehaviour> added = new List<MonoBehaviour>();
        private static List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();

        /// <summary>
        /// Each yield waits exactly one frame, whatever it returns, while Unity honours
        /// WaitForSeconds and other yield instructions; Unity also returns a Coroutine, where this
        /// returns null.
        /// </summary>
        public object StartCoroutine(IEnumerator routine)          //Идет до первого yield, дальше по шагу за кадр
        {
            if (this && routine.MoveNext())
                coroutines.Add((this, routine));
            return null;
        }
        public static void PlayFrame()                              //Для хоста: играет один кадр
        {
            var running = coroutines.ToArray();
            MonoBehaviour[] fresh = added.ToArray();
            added.Clear();
            foreach (MonoBehaviour b in fresh)
                if (b)
                    b.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
            foreach (var c in running)
                if (!c.owner || !c.routine.MoveNext())
                    coroutines.Remove(c);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 one = new Vector3(1, 1, 1);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return a + b * -1; }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Color
    {
        public float r, g, b;
        public static readonly Color green = new Color { g = 1 };
        public static readonly Color white = new Color { r = 1, g = 1, b = 1 };
    }

    public static class Random
    {
        private static System.Random random = new System.Random();
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static Logger logger = new Logger();
        public static void Log(object message)
        {
            if (logger.logEnabled)
                System.Console.WriteLine(message);
        }
    }

    public enum LogType { Error }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static void ReportEngineError(string condition)     //Для хоста: ошибка движка доходит и при выключенном логгере
        {
            logMessageReceived?.Invoke(condition, "", LogType.Error);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string key) { return strings.GetValueOrDefault(key, ""); }
        public static void SetString(string key, string value) { strings[key] = value; }
    }

    public class WWW                                                //Настоящий HTTP GET
    {
        private static HttpClient client = new HttpClient();
        private Task<string> request;

        public WWW(string url) { request = client.GetStringAsync(url); }
        public bool isDone { get { return request.IsCompleted; } }
        public string text { get { return request.Result; } }
    }

    public static class JsonUtility
    {
        private static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, options); }
    }

    public static class Physics2D
    {
        private static HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { ignored.Add((collider1, collider2)); }
        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            return ignored.Contains((collider1, collider2)) || ignored.Contains((collider2, collider1));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static string requestedScene;                         //Сцена, которую попросили загрузить
        /// <summary>
        /// Records the name only, while Unity loads the scene.
        /// </summary>
        public static void LoadSceneAsync(string sceneName) { requestedScene = sceneName; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component { }
}
