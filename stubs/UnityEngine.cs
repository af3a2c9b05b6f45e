// Stand-in for the Unity engine, which is not on these machines: only the members the game
// scripts call, a flat scene and a frame loop that the host program runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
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
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Object
    {
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>
        /// Only null converts to false here, while in Unity a destroyed object also converts to
        /// false.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;

        /// <summary>
        /// In this stub only a GameObject can be instantiated and the rotation is ignored. Cloned
        /// components keep their old references, whereas Unity points references inside the copied
        /// hierarchy at the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = Copy(original as GameObject, null);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            return copy as T;
        }

        static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.SetParent(parent, false);
            foreach (Component component in original.components)
            {
                Component c = (Component)component.MemberwiseClone();
                c.gameObject = copy;
                if (c is MonoBehaviour script)
                    script.started = false;
                copy.components.Add(c);
            }
            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, copy.transform);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // In this stub only a GameObject can be destroyed, because the cast fails for a
            // component; Unity also destroys components.
            Engine.destroyed.Add((GameObject)obj);
        }
    }

    public class Sprite : Object
    {
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        //inScene false makes an asset such as a prefab, which the scene does not see
        public GameObject(string name, bool inScene = true)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            if (inScene)
                Engine.objects.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// The transform is not among the components, so GetComponent&lt;Transform&gt;() gives null
        /// in this stub, unlike Unity.
        /// </summary>
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => Engine.Active().FirstOrDefault(o => o.name == name);

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active().Where(o => o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 position
        {
            // World position in this stub is only the sum of local positions; Unity also applies
            // the parents' rotation and scale.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class SpriteRenderer : Component
    {
        public Color color;
        public Sprite sprite;
    }

    public class BoxCollider2D : Component
    {
        public bool isTrigger;
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public Vector3 force;           //the forces added so far: there is no physics

        public void AddForce(Vector3 add)
        {
            if (!isKinematic)
                force = force + add;
        }
    }

    public class AudioSource : Component
    {
        public float volume = 1;
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class PlayerPrefs
    {
        public const string file = "PlayerPrefs.txt";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value.ToString();

        public static void SetFloat(string key, float value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);

        public static void Save() => File.WriteAllLines(file, Values.Select(p => p.Key + "=" + p.Value));

        public static void DeleteAll() => Values.Clear();
    }

    public static class Social
    {
        public static Dictionary<string, long> leaderboards = new Dictionary<string, long>();    //best score of each board

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            leaderboards[board] = Math.Max(score, leaderboards.GetValueOrDefault(board));
            callback(true);
        }
    }

    //the frame loop that the host runs, one call a frame
    public static class Engine
    {
        public const float frameTime = 1 / 64f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> destroyed = new List<GameObject>();
        static int frameCount;

        internal static IEnumerable<GameObject> Active() => objects.Where(o => o.activeInHierarchy);

        public static void Reset()
        {
            objects.Clear();
            destroyed.Clear();
            frameCount = 0;
            Time.time = 0;
        }

        public static void Frame()
        {
            List<MonoBehaviour> scripts = Active().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour script in scripts.Where(s => !s.started))
            {
                script.started = true;
                Call(script, "Start");
            }
            foreach (string method in new[] { "Update", "OnGUI" })
                foreach (MonoBehaviour script in scripts)
                    Call(script, method);
            foreach (GameObject o in destroyed)
            {
                o.transform.SetParent(null);
                objects.RemoveAll(x => x == o || IsChildOf(x.transform, o.transform));
            }
            destroyed.Clear();
            Time.time = ++frameCount * frameTime;
        }

        static bool IsChildOf(Transform t, Transform root) => t.parent != null && (t.parent == root || IsChildOf(t.parent, root));

        //calls a script's method; what it throws is printed and the game goes on
        public static void Call(object target, string method)
        {
            try
            {
                target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " in " + target.GetType().Name + "." + method);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static string loadedScene;     //the last scene asked for

        /// <summary>
        /// This stub only records the name, while Unity unloads the current scene's objects and
        /// loads the named scene.
        /// </summary>
        public static void LoadScene(string name)
        {
            loadedScene = name;
            Debug.Log("LoadScene " + name);
        }
    }
}
