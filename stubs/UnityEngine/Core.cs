// Stand-in for Unity's value types, assets and static services that src/ calls: not Unity itself.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color gray => new Color(.5f, .5f, .5f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Rect rect;
        public Texture2D texture;

        /// <summary>
        /// Keeps only the texture and rect. The pivot, pixels per unit, extrude and mesh type,
        /// which Unity stores with a sprite, are ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
            => new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object
    {
        public Material(string name) => this.name = name;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>Set by the host.</summary>
        public static string persistentDataPath;
        /// <summary>
        /// Fixed to a local network unless the host changes it, whereas Unity reads the device's
        /// actual connection.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground;

        /// <summary>Ends the host's loop.</summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    /// <summary>Kept in a file under persistentDataPath, so a key survives a restart.</summary>
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Load()
            => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new();

        /// <summary>
        /// Each change reads the file and writes it back at once, unlike Unity, which holds changes
        /// in memory until PlayerPrefs.Save or quit.
        /// </summary>
        private static void Change(Action<Dictionary<string, string>> change)
        {
            var prefs = Load();
            change(prefs);
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }

        public static string GetString(string key) => Load().GetValueOrDefault(key, "");
        public static void SetString(string key, string value) => Change(p => p[key] = value);
        public static int GetInt(string key, int defaultValue) => int.TryParse(Load().GetValueOrDefault(key), out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Change(p => p[key] = value.ToString());
        public static void DeleteKey(string key) => Change(p => p.Remove(key));
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Uses the machine name, not the device identifier that Unity derives.
        /// </summary>
        public static string deviceUniqueIdentifier = Environment.MachineName;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new() { IncludeFields = true, NumberHandling = JsonNumberHandling.AllowReadingFromString };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Random
    {
        private static readonly System.Random random = new();

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static float Abs(float value) => Math.Abs(value);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("log: " + message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);
    }

    public static class Input
    {
        internal static readonly HashSet<string> keysDown = new();

        /// <summary>Fed by the host: the key reads as pressed during the next frame.</summary>
        public static void PressKey(string name) => keysDown.Add(name);
        public static bool GetKeyDown(string name) => keysDown.Contains(name);
    }
}
