// Stand-in for the Unity engine (UnityEngine): Application, Screen, Debug, PlayerPrefs, LayerMask and platform enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public class Application
    {
        static string persistent;
        /// <summary>
        /// Read from GAME_DATA_PATH or else a Game folder under the user's local application data,
        /// and the folder is created on first read; Unity derives this path from the platform and
        /// the project's company and product names.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistent == null)
                {
                    var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    persistent = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                    Directory.CreateDirectory(persistent);
                }
                return persistent;
            }
        }
        /// <summary>
        /// The shared system temp folder, where Unity gives each app a cache folder of its own.
        /// </summary>
        public static string temporaryCachePath => Path.GetTempPath();
        public static string dataPath => Resources.RootPath;
        public static string version { get; internal set; } = "1.0";
        public static string productName => "Game";
        public static string companyName => "Gallanix";
        public static string identifier => "com.gallanix.game";
        /// <summary>
        /// Fixed at Android whatever the host, as isMobilePlatform is fixed true; Unity reports the
        /// platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;
        /// <summary>
        /// This and isFocused are fixed true; Unity's values change with play mode in the editor
        /// and with window focus.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused => true;
        // The device's network: reachable, but while GAME_SERVER_URL is set only while that server takes connections
        // (probed at most every half second of game time, again after EngineLoop.Reset). Setting it fixes the value.
        static NetworkReachability? reachability;
        static NetworkReachability probed;
        static float probedAt = float.NaN;
        static Application() => EngineLoop.OnReset += () => probedAt = float.NaN;
        /// <summary>
        /// Unity's property is read-only, while this one has a setter; a read here with a valid
        /// GAME_SERVER_URL can block for up to a second on the TCP connect.
        /// </summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                if (reachability != null) return reachability.Value;
                if (!Uri.TryCreate(Environment.GetEnvironmentVariable("GAME_SERVER_URL"), UriKind.Absolute, out var server)) return NetworkReachability.ReachableViaLocalAreaNetwork;
                if (Math.Abs(Time.unscaledTime - probedAt) < 0.5f) return probed;
                probedAt = Time.unscaledTime;
                using var client = new System.Net.Sockets.TcpClient();
                try { probed = client.ConnectAsync(server.Host, server.Port).Wait(1000) ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
                catch (AggregateException) { probed = NetworkReachability.NotReachable; }
                return probed;
            }
            set => reachability = value;
        }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Fixed at Spanish; Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.Spanish;
        public static event LogCallback logMessageReceived;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static void RaiseLog(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
        public static void Quit() => Quit(0);
        /// <summary>
        /// Only raises EngineLoop.QuitRequested and ignores the exit code, where Unity's Quit ends
        /// the player.
        /// </summary>
        public static void Quit(int exitCode) => EngineLoop.QuitRequested = true;
        /// <summary>
        /// Only logs the address, where Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public enum SystemLanguage { English = 10, Spanish = 34, Unknown = 42 }

    public sealed class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        /// <summary>
        /// Fixed at 96, where Unity reports the device's value, or 0 when that is unknown.
        /// </summary>
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class Debug
    {
        internal static int exceptionCount;
        /// <summary>
        /// Fixed true, unlike Unity, where it is false in a release player build.
        /// </summary>
        public static bool isDebugBuild => true;
        static void Emit(LogType type, object message, string stack = "")
        {
            var text = message is null ? "Null" : message.ToString();
            Console.Out.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.RaiseLog(text, stack, type);
        }
        public static void Log(object message) => Emit(LogType.Log, message);
        /// <summary>
        /// The context object is ignored, in this and in every other overload that takes one.
        /// </summary>
        public static void Log(object message, Object context) => Emit(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Emit(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Emit(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Emit(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Emit(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Emit(LogType.Error, message);
        public static void LogError(object message, Object context) => Emit(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Emit(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            exceptionCount++;
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
            Console.Out.WriteLine(exception.StackTrace);
        }
        public static void Assert(bool condition) { if (!condition) Emit(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Emit(LogType.Assert, message); }
        /// <summary>
        /// These draw nothing; Unity draws such lines in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        /// <summary>
        /// Does nothing, where Unity pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    // Kept in PlayerPrefs.json inside Application.persistentDataPath, written on every change.
    public class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints { get; set; } = new(); public Dictionary<string, float> floats { get; set; } = new(); public Dictionary<string, string> strings { get; set; } = new(); }
        static Store store;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Store Loaded
        {
            get
            {
                if (store != null) return store;
                try { store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
                catch (JsonException) { store = null; }
                return store ??= new Store();
            }
        }
        internal static void Reload() => store = null;

        static void Set<T>(Dictionary<string, T> d, string key, T value)
        {
            Loaded.ints.Remove(key); Loaded.floats.Remove(key); Loaded.strings.Remove(key);
            d[key] = value;
            Save();
        }
        public static void SetInt(string key, int value) => Set(Loaded.ints, key, value);
        public static void SetFloat(string key, float value) => Set(Loaded.floats, key, value);
        public static void SetString(string key, string value) => Set(Loaded.strings, key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Loaded.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Loaded.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Loaded.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => Loaded.ints.ContainsKey(key) || Loaded.floats.ContainsKey(key) || Loaded.strings.ContainsKey(key);
        public static void DeleteKey(string key) { Loaded.ints.Remove(key); Loaded.floats.Remove(key); Loaded.strings.Remove(key); Save(); }
        public static void DeleteAll() { store = new Store(); Save(); }
        public static void Save()
        {
            if (store == null) return;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    // Layers by name: Unity's built-in ones; a name not yet known takes the next free user layer (8..31),
    // standing in for the project's tag manager.
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
        static readonly List<string> table = names.Concat(Enumerable.Repeat<string>(null, 24)).ToList();
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? table[layer] ?? "" : "";
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = table.IndexOf(layerName);
            if (i >= 0) return i;
            i = table.FindIndex(8, n => n == null);
            if (i < 0) return -1;
            table[i] = layerName;
            return i;
        }
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
    }
}
