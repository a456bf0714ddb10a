// Stand-in for UnityEngine (the Unity engine): Time, Debug, Application, PlayerPrefs, Screen,
// Input (no key pressed; the mouse is where the host puts it) and the enums that go with them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_Unscaled, s_FixedTime;
        static float s_Delta, s_UnscaledDelta;
        static bool s_InFixed;
        static double s_LevelLoad;

        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        public static float unscaledTime => (float)s_Unscaled;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoad);

        // Each frame advances the clock by one fixed step (fixedDeltaTime, scaled by timeScale).
        internal static void BeginFrame()
        {
            frameCount++;
            s_UnscaledDelta = fixedDeltaTime;
            s_Delta = s_UnscaledDelta * timeScale;
            s_Unscaled += s_UnscaledDelta;
            s_Time += s_Delta;
        }

        internal static bool NextFixedStep()
        {
            if (s_FixedTime + fixedDeltaTime > s_Time + 1e-6) return false;
            s_FixedTime += fixedDeltaTime;
            s_InFixed = true;
            return true;
        }

        internal static void EndFixed() => s_InFixed = false;
        internal static void LevelLoaded() => s_LevelLoad = s_Time;

        internal static void Reset()
        {
            s_Time = s_Unscaled = s_FixedTime = s_LevelLoad = 0;
            s_Delta = s_UnscaledDelta = 0;
            s_InFixed = false;
            frameCount = 0;
            timeScale = 1;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }

        static void Write(LogType type, object message, string stack = null)
        {
            var text = message is null ? "Null" : message is Object o && !o ? "null" : message.ToString();
            if (type == LogType.Log) Console.WriteLine(text);
            else Console.Error.WriteLine($"[{type}] {stack ?? text}");
            Application.RaiseLog(text, stack ?? "", type);
        }
    }

    public enum RuntimePlatform { }

    public enum SystemLanguage { English, ChineseSimplified, ChineseTraditional }

    // Folders come from environment variables, read each time: GAME_DATA_PATH (persistentDataPath, default
    // <temp>/game-data), GAME_APP_DATA_PATH (dataPath, default the folder holding Resources/) and
    // GAME_STREAMING_ASSETS_PATH (streamingAssetsPath, default <dataPath>/StreamingAssets).
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine(e); }
        }
        internal static void ResetEvents() => logMessageReceived = null;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture.Name;
                if (!c.StartsWith("zh")) return SystemLanguage.English;
                return c.Contains("Hant") || c.EndsWith("TW") || c.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
            }
        }

        public static string persistentDataPath
        {
            get
            {
                var p = Folder(Environment.GetEnvironmentVariable("GAME_DATA_PATH"), Path.Combine(Path.GetTempPath(), "game-data"));
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath => Folder(Environment.GetEnvironmentVariable("GAME_APP_DATA_PATH"),
            Path.GetDirectoryName(Resources.Folder ?? Path.Combine(Path.GetTempPath(), "game-app", "Resources")));
        public static string streamingAssetsPath => Folder(Environment.GetEnvironmentVariable("GAME_STREAMING_ASSETS_PATH"), Path.Combine(dataPath, "StreamingAssets"));

        static string Folder(string setting, string fallback) =>
            Path.GetFullPath(string.IsNullOrEmpty(setting) ? fallback : setting).Replace('\\', '/');

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        // As in a player: the game quits at the end of the frame, once OnApplicationQuit is sent (EngineLoop.hasQuit).
        public static void Quit() => EngineLoop.AskQuit();
    }

    // Kept in <persistentDataPath>/PlayerPrefs.json, written on each change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string s_File;

        static Dictionary<string, string> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values != null && file == s_File) return s_Values;
                s_File = file;
                s_Values = new Dictionary<string, string>();
                try { if (File.Exists(file)) s_Values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? s_Values; }
                catch (Exception e) { Debug.LogException(e); }
                return s_Values;
            }
        }

        internal static void Reset() => s_Values = null;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
            File.WriteAllText(s_File, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 96;
    }

    // Legacy input: no key or button is ever pressed; the mouse position is what the host sets (screen pixels).
    public static class Input
    {
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static bool anyKey => false;
        public static bool anyKeyDown => false;
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta => Vector2.zero;
    }

    public enum KeyCode
    {
        None = 0,
        BackQuote = 96, A = 97, B, E, H, I, M, N, P, Q, R, T, X,
        RightArrow, LeftArrow, F2, F3,
        LeftShift, LeftAlt
    }
}
