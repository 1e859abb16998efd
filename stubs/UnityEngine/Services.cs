// Stand-in for the Unity engine's services the scripts call: Debug, Time, Input, PlayerPrefs
// (kept in a file under persistentDataPath), Application, Resources, WWW, LayerMask, Gizmos.
// The host sets the paths, the input of each frame and the assets Resources serves.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Where log lines go; standard output unless the host says otherwise.</summary>
        public static Action<string> Sink = Console.WriteLine;
        public static void Log(object message) => Sink(message?.ToString() ?? "Null");
        public static void LogError(object message) => Sink(message?.ToString() ?? "Null");
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        internal static void Reset() { timeScale = 1f; deltaTime = 0; time = 0; realtimeSinceStartup = 0; }
        internal static void Advance(float seconds)
        {
            deltaTime = seconds * timeScale;
            time += deltaTime;
            realtimeSinceStartup += seconds;
        }
    }

    public enum KeyCode { None, Space, UpArrow, DownArrow, LeftArrow, RightArrow, Q, W }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly bool[] buttonsDown = new bool[3], buttonsUp = new bool[3];
        public static Vector3 mousePosition;

        /// <summary>Host side: the key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        /// <summary>Host side: the mouse button goes down (or up) in the next frame at the given point.</summary>
        public static void SetMouseButton(int button, bool down, Vector3 position)
        {
            mousePosition = position;
            (down ? buttonsDown : buttonsUp)[button] = true;
        }
        internal static void Clear()
        {
            keysDown.Clear();
            Array.Clear(buttonsDown);
            Array.Clear(buttonsUp);
        }

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => buttonsUp[button];
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        internal static void Reload() => values = null;
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : defaultValue;
        public static string GetString(string key, string defaultValue = "")
            => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");
        public static string dataPath = "Assets";
        public static string streamingAssetsPath = Path.Combine("Assets", "StreamingAssets");
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        /// <summary>Host side: serves an asset (a prefab, a sprite, a clip) under a path.</summary>
        public static void Register(string path, Object asset) => registered[path] = asset;
        internal static void Clear() => registered.Clear();

        /// <summary>A TextAsset from Assets/Resources/PATH.json, or what the host registered under PATH.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
                return File.Exists(file) ? (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
            }
            if (!registered.TryGetValue(path, out Object asset) && (typeof(T) == typeof(Sprite) || typeof(T) == typeof(AudioClip)))
            {
                // The game's art and sounds are not here: a blank one stands in, named by its path.
                asset = (Object)Activator.CreateInstance(typeof(T));
                asset.name = Path.GetFileName(path);
                registered[path] = asset;
            }
            return asset as T;
        }

        /// <summary>Every object of the type, inactive ones and assets too.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            Object[] found = Engine.FindAll(type, true).ToArray();
            Array typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return (Object[])typed;
        }
    }

    /// <summary>Reads a local file (file:// URL or path) at once; the engine fetched it in the background.</summary>
    public class WWW
    {
        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (File.Exists(path)) bytes = File.ReadAllBytes(path);
        }
        public byte[] bytes { get; }
        public int bytesDownloaded => bytes?.Length ?? 0;
        public bool isDone => true;
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default" };
        public static int NameToLayer(string layerName)
        {
            if (!names.Contains(layerName)) names.Add(layerName);
            return names.IndexOf(layerName);
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads the scene at the end of the current frame, through the builder the host registered.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
