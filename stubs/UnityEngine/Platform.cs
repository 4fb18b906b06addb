// Stand-in for the Unity engine's platform services: Application, Screen, PlayerPrefs (kept in a file
// in persistentDataPath), Input (set by the host each frame), Physics picking and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's platform statics driven by the host: Input holds what the host sets until
    /// EndFrame clears it, the Physics raycasts read Input.Pointed, and PlayerPrefs keeps a JSON
    /// file under persistentDataPath.
    /// </summary>
    public static class Application
    {
        static string dataDir = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        /// <summary>The host sets it (--data DIR).</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataDir); return dataDir; }
            set => dataDir = Path.GetFullPath(value);
        }
        public static string dataPath => AppContext.BaseDirectory;
        /// <summary>
        /// Fixed here; Unity returns the project's version string.
        /// </summary>
        public static string version => "1.0";
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        /// <summary>
        /// Settable with fixed defaults here; in Unity, Screen.width and height are read-only and
        /// give the real display size.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
        }
        static Store store;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (store == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    store = File.Exists(loadedFrom) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(loadedFrom)) : new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Writes the file on every set; Unity keeps changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { DeleteKey(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { DeleteKey(key); Data.floats[key] = value; Save(); }
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key);
        static void DeleteKey(string key)
        {
            Data.ints.Remove(key); Data.floats.Remove(key);
        }
        public static void DeleteAll() { store = new Store(); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Space = 32, Alpha1 = 49, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8,
        C = 99, F = 102, P = 112, R = 114
    }

    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static bool mouseDown;
        /// <summary>What lies under the pointer this frame (the host's picking), front first.</summary>
        public static readonly List<GameObject> Pointed = new List<GameObject>();
        /// <summary>Whether the pointer is on a UI object this frame.</summary>
        public static bool PointerOverUI { get; set; }

        public static Vector3 mousePosition { get; set; }
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Only button 0 answers here; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        public static void AddTouch(Touch t) => touches.Add(t);
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        public static void SetMouseDown(bool down) => mouseDown = down;

        internal static void EndFrame()
        {
            touches.Clear();
            keysDown.Clear();
            mouseDown = false;
            Pointed.Clear();
            PointerOverUI = false;
        }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Transform transform { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Ignores the ray and maxDistance and returns the colliders of Input.Pointed objects,
        /// unlike Unity, which casts the ray through the physics scene.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
            => Input.Pointed.Where(g => g && g.activeInHierarchy).Select(g => g.GetComponent<Collider>()).Where(c => c != null)
                .Select(c => new RaycastHit { transform = c.transform, collider = c }).ToArray();
    }

    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
            => Input.Pointed.Where(g => g && g.activeInHierarchy).Select(g => g.GetComponent<Collider2D>()).Where(c => c != null)
                .Select(c => new RaycastHit2D { transform = c.transform, collider = c }).ToArray();
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
