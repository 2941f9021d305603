// Stand-in for Unity's Debug, Application, PlayerPrefs, Screen, SystemInfo, Input and small device classes: headless, settings from env vars.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public interface ILogger { bool logEnabled { get; set; } }

    public static class Debug
    {
        class Logger : ILogger { public bool logEnabled { get; set; } = true; }
        static readonly Logger s_Logger = new Logger();
        public static ILogger logger { get { return s_Logger; } }
        public static bool isDebugBuild { get { return Env.Str("UNITY_DEBUG_BUILD", "0") == "1"; } }

        static void Write(string prefix, object message)
        {
            if (!s_Logger.logEnabled) return;
            // Messages go to standard output with a plain prefix, and the context object is
            // ignored; Unity's console uses the context to highlight that object.
            Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception e) { Write("Exception: ", e); }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static string version { get { return Env.Str("UNITY_APP_VERSION", "1.0.0"); } }
        public static string identifier { get { return Env.Str("UNITY_APP_IDENTIFIER", "com.talrevex.mekuru"); } }
        public static string productName { get { return Env.Str("UNITY_PRODUCT_NAME", "JumpBall"); } }
        /// <summary>
        /// Always Android in this stub, whatever the host machine is; Unity reports the platform
        /// the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage
        {
            get { SystemLanguage l; return Enum.TryParse(Env.Str("UNITY_SYSTEM_LANGUAGE", "English"), out l) ? l : SystemLanguage.English; }
        }
        /// <summary>UNITY_DATA_PATH (default ~/.jumpball-standin).</summary>
        internal static string dataRoot
        {
            get { return Env.Str("UNITY_DATA_PATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jumpball-standin")); }
        }
        public static string persistentDataPath { get { var p = Path.Combine(dataRoot, "persistent"); Directory.CreateDirectory(p); return p; } }
        public static string streamingAssetsPath { get { return Path.Combine(Engine.DataFolder ?? dataRoot, "StreamingAssets"); } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        /// <summary>
        /// Only logs the URL; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[Application.OpenURL] " + url); }
        public static void Quit() { Engine.Quit(); }
    }

    /// <summary>Kept in &lt;UNITY_DATA_PATH&gt;/PlayerPrefs.json; written at frame end, Save and Quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_File;
        static bool s_Dirty;

        static Dictionary<string, object> Values { get { if (s_Values == null) Reload(); return s_Values; } }
        internal static void Reload()
        {
            Flush();
            s_File = Path.Combine(Application.dataRoot, "PlayerPrefs.json");
            s_Values = new Dictionary<string, object>();
            if (!File.Exists(s_File)) return;
            try
            {
                using (var doc = JsonDocument.Parse(File.ReadAllText(s_File)))
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        var v = p.Value;
                        string t = v.GetProperty("t").GetString();
                        var x = v.GetProperty("v");
                        s_Values[p.Name] = t == "i" ? x.GetInt32() : t == "f" ? (object)x.GetSingle() : x.GetString();
                    }
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
        }
        internal static void Flush()
        {
            if (!s_Dirty || s_File == null) return;
            s_Dirty = false;
            var o = new Dictionary<string, object>();
            foreach (var kv in s_Values)
                o[kv.Key] = new Dictionary<string, object> { { "t", kv.Value is int ? "i" : kv.Value is float ? "f" : "s" }, { "v", kv.Value } };
            Directory.CreateDirectory(Path.GetDirectoryName(s_File));
            File.WriteAllText(s_File, JsonSerializer.Serialize(o));
        }
        static T Get<T>(string key, T def) { object v; return Values.TryGetValue(key, out v) && v is T ? (T)v : def; }
        static void Set(string key, object value) { Values[key] = value; s_Dirty = true; }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) s_Dirty = true; }
        public static void DeleteAll() { Values.Clear(); s_Dirty = true; }
        public static void Save() { Flush(); }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1080 by 1920 that code may set; Unity's Screen.width and height report the real
        /// display and have no public setters.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed strings here; Unity reports the actual device and operating system.
        /// </summary>
        public static string deviceModel { get { return "Stand-in Device"; } }
        public static string operatingSystem { get { return "Android OS (stand-in)"; } }
    }

    public enum KeyCode { None = 0, Space = 32, Escape = 27 }

    /// <summary>Nothing is pressed unless a host sets it: SetKey(key, true) reports GetKeyDown on the next frame, SetKey(key, false) GetKeyUp.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> s_Pending = new List<KeyValuePair<KeyCode, bool>>();
        public static void SetKey(KeyCode key, bool pressed) { s_Pending.Add(new KeyValuePair<KeyCode, bool>(key, pressed)); }
        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            foreach (var p in s_Pending)
                if (p.Value) { if (s_Held.Add(p.Key)) s_Down.Add(p.Key); }
                else if (s_Held.Remove(p.Key)) s_Up.Add(p.Key);
            s_Pending.Clear();
        }
        internal static void Clear() { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Pending.Clear(); }
    }

    public static class Caching
    {
        /// <summary>
        /// Deletes nothing, only logs and returns true; Unity clears the asset-bundle cache.
        /// </summary>
        public static bool CleanCache() { Debug.Log("[Caching.CleanCache]"); return true; }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain in-memory string here, not the system clipboard as in Unity.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
