// Stand-in for the Unity engine's runtime services: attributes, Debug (to standard error),
// Application (paths, the names and version of ProjectSettings/ProjectSettings.json, Quit,
// OpenURL), PlayerPrefs kept in a file, Screen, Cursor, JsonUtility, and the editor-only helpers
// that do nothing in a build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
    /// <summary>
    /// The header, space and tooltip arguments are dropped in this stub; Unity keeps them in the
    /// attributes' header, height and tooltip fields.
    /// </summary>
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Only the single-type constructor exists here, so m_Type1 and m_Type2 stay null; Unity
        /// also has constructors that take two or three required types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>Errors and exceptions logged since start; the host and tests read it.</summary>
        internal static List<string> Errors = new List<string>();
        public static TextWriter Output = Console.Error;

        static void Write(LogType type, object message)
        {
            string line = (type == LogType.Log ? "" : type + ": ") + (message ?? "Null");
            if (type == LogType.Error || type == LogType.Exception) lock (Errors) Errors.Add(line);
            lock (Output) Output.WriteLine(line);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public static class Application
    {
        /// <summary>The folder that holds Assets/ and ProjectSettings/; the host sets it.</summary>
        internal static string projectRoot = Directory.GetCurrentDirectory();
        internal static string dataFolder = Path.Combine(Path.GetTempPath(), "unity-standin");
        internal static bool quitRequested;
        internal static List<string> OpenedUrls = new List<string>();

        public static string streamingAssetsPath => Path.Combine(projectRoot, "Assets", "StreamingAssets");
        /// <summary>
        /// File.ReadAllText throws when ProjectSettings/ProjectSettings.json is missing, so reading
        /// these names can throw in this stub; Unity's player never throws for them.
        /// </summary>
        public static string productName => PlayerSettings["productName"];
        public static string companyName => PlayerSettings["companyName"];
        public static string version => PlayerSettings["bundleVersion"];

        /// <summary>The player's names and version, read as Unity's player reads them from the project's settings: ProjectSettings/ProjectSettings.json.</summary>
        static Dictionary<string, string> playerSettings;
        static Dictionary<string, string> PlayerSettings => playerSettings ??=
            JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(projectRoot, "ProjectSettings", "ProjectSettings.json")));
        public static bool isPlaying => true;
        public static bool IsPlaying(Object obj) => true;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() { Quit(0); }
        /// <summary>
        /// The exit code is ignored in this stub; Unity passes it to the process as its exit
        /// status.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (quitRequested) return;
            quitRequested = true;
            Engine.Quit();
        }
        /// <summary>
        /// No browser is opened: the address is only recorded in OpenedUrls and written to standard
        /// output.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Console.Out.WriteLine("[OpenURL] " + url);
        }
    }

    /// <summary>Kept in &lt;data folder&gt;/PlayerPrefs.json, written on every change as a build flushes on quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> prefs;
        static string FilePath => Path.Combine(Application.dataFolder, "PlayerPrefs.json");
        static Dictionary<string, JToken> Prefs
        {
            get
            {
                if (prefs == null)
                    prefs = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JToken>();
                return prefs;
            }
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.dataFolder);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs, Formatting.Indented));
        }
        static void Set(string key, JToken v) { Prefs[key] = v; Save(); }
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) =>
            Prefs.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Prefs.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    /// <summary>
    /// A 1920x1080 display that the game may switch between its resolutions and modes. As Unity's
    /// player does, the last resolution and mode are kept in PlayerPrefs and used at the next start.
    /// </summary>
    public static class Screen
    {
        public static int width => PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
        public static int height => PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
        public static FullScreenMode fullScreenMode
        {
            get => (FullScreenMode)PlayerPrefs.GetInt("Screenmanager Fullscreen mode", (int)FullScreenMode.FullScreenWindow);
            set => PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int)value);
        }
        /// <summary>
        /// The new size shows in width and height at once; Unity applies a resolution change at the
        /// end of the frame.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            PlayerPrefs.SetInt("Screenmanager Resolution Width", w);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", h);
            fullScreenMode = mode;
        }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public static class Cursor
    {
        /// <summary>
        /// The body is empty, so the cursor never changes in this stub; Unity sets the hardware or
        /// software cursor to the texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Unity's JsonUtility: public and [SerializeField] fields only, no properties.</summary>
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Serializer.Fields(objectType).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type.IsPrimitive || type == typeof(string) || type.IsArray) throw new ArgumentException("JSON must represent an object type.");
            return JsonConvert.DeserializeObject(json, type, settings);
        }
    }
}
