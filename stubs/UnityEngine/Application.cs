// Stand-in for UnityEngine (core module): Application, Debug, PlayerPrefs, Cursor, Screen, QualitySettings, JsonUtility and friends.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static int targetFrameRate { get; set; } = -1;

        /// persistentDataPath: $GAME_DATA_DIR, else ~/.local/share/ChurchKeeper (created on use).
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "ChurchKeeper");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        // ---- stand-in only: the host ends when the game asks to quit ----
        public static bool QuitRequested { get; private set; }
        public static event Action Quitting;

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            PlayerPrefs.Save();
            try { Quitting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManager.IsRegistered(levelName);

        internal static void ResetState() { QuitRequested = false; targetFrameRate = -1; }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// Stand-in only: every log line, for tests. Raised whether or not it is printed.
        public static event Action<LogType, string> Logged;
        /// Stand-in only: print the log to the console (default true).
        public static bool Echo { get; set; } = true;

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is dropped; Unity uses it to point at that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString() ?? "Null");
        public static void LogException(Exception exception, Object context) => LogException(exception);

        private static readonly object s_Lock = new object();

        private static void Write(LogType type, string message)
        {
            if (Echo)
            {
                string prefix = type switch { LogType.Log => "[Log] ", LogType.Warning => "[Warning] ", LogType.Error => "[Error] ", LogType.Assert => "[Assert] ", _ => "[Exception] " };
                lock (s_Lock) Console.WriteLine(prefix + message);
            }
            Logged?.Invoke(type, message);
        }
    }

    // Kept in memory, written as JSON to persistentDataPath/PlayerPrefs.json on Save() and Application.Quit().
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;
        private static string s_Path;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                s_Path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (File.Exists(s_Path))
                {
                    try
                    {
                        foreach (var p in JObject.Parse(File.ReadAllText(s_Path)).Properties())
                            s_Values[p.Name] = p.Value.Type switch
                            {
                                JTokenType.Integer => (object)p.Value.Value<int>(),
                                JTokenType.Float => p.Value.Value<float>(),
                                _ => p.Value.Value<string>()
                            };
                    }
                    catch (Exception e) { Debug.LogException(e); }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static void Save()
        {
            if (s_Values == null) return; // nothing loaded, nothing changed
            var o = new JObject();
            foreach (var kv in s_Values)
                o[kv.Key] = kv.Value switch { int i => new JValue(i), float f => new JValue((double)f), _ => new JValue((string)kv.Value) };
            try { File.WriteAllText(s_Path, o.ToString(Formatting.Indented)); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Drops the in-memory values; the file (and GAME_DATA_DIR) is read again on next use.
        internal static void ResetState() { s_Values = null; s_Path = null; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        private static int s_Width = 1920, s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        /// <summary>
        /// A fixed list of three sizes, whereas Unity lists the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 }
        };
        public static Rect safeArea => new Rect(0f, 0f, s_Width, s_Height);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size shows in width and height at once and fullscreenMode is ignored; in
            // Unity the switch takes effect only after the current frame ends.
            s_Width = width;
            s_Height = height;
        }

        internal static void ResetState() { s_Width = 1920; s_Height = 1080; }
    }

    public static class QualitySettings
    {
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;
        /// <summary>
        /// Does nothing and no current level is kept; in Unity this changes the active quality
        /// level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    // Over serialized fields (public or [SerializeField], not [NonSerialized]), as Unity's JsonUtility.
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
            => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, s_Settings);
    }
}
