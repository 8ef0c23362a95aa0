// Stand-ins for UnityEngine.Time, Debug, Application, Screen, PlayerPrefs and the inspector attributes (headless).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    // A fixed frame step of game time, so that every run repeats exactly.
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Grows by the frame step, not by the wall clock as Unity's realtimeSinceStartup does.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = Engine.FrameStep;
        public static int frameCount { get { return Engine.FrameCount; } }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
        }

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            unscaledTime += step;
            realtimeSinceStartup += step;
            deltaTime = step * timeScale;
            time += deltaTime;
        }
    }

    // Writes to standard output.
    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        static void Write(string prefix, object message) { Console.WriteLine(prefix + (message ?? "Null")); }
        public static void Log(object message) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        /// <summary>
        /// Break, DrawLine and DrawRay do nothing; in Unity they pause the editor or draw in its
        /// Scene view.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static string version { get; set; } = "1.0";
        public static string bundleIdentifier { get; set; } = "com.example.worldrescue";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isLoadingLevel { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool QuitRequested { get; private set; }
        /// <summary>
        /// Unity closes the player; here it only sets QuitRequested and prints a line.
        /// </summary>
        public static void Quit() { QuitRequested = true; Console.WriteLine("Application.Quit"); }
        /// <summary>
        /// Prints the link instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        /// <summary>
        /// Settable here, starting at 1280 by 720; Unity's Screen.width and height are read-only
        /// and give the window size.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; }
    }

    // Kept in one JSON file (FilePath), written on every change, so that a later run sees what an earlier one saved.
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string path;

        public static string FilePath
        {
            get { return path ?? (path = Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.json")); }
            set { path = value; values = null; }
        }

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

        /// <summary>
        /// Each set rewrites the whole file, whereas Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetInt(string key, int value) { Set(key, new[] { "i", value.ToString(System.Globalization.CultureInfo.InvariantCulture) }); }
        public static void SetFloat(string key, float value) { Set(key, new[] { "f", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) }); }
        public static void SetString(string key, string value) { Set(key, new[] { "s", value }); }

        static string Get(string key, string type)
        {
            JsonElement e;
            if (!Values.TryGetValue(key, out e) || e[0].GetString() != type) return null;
            return e[1].GetString();
        }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { var s = Get(key, "i"); return s == null ? defaultValue : int.Parse(s); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            var s = Get(key, "f");
            return s == null ? defaultValue : float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, "s") ?? defaultValue; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public class PropertyAttribute : Attribute { public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    /// <summary>
    /// The line counts are dropped; Unity's TextAreaAttribute keeps them as minLines and maxLines.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}
