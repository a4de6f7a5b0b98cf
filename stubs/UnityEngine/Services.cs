// Stand-in for the Unity engine's global services: Debug, Time, Input, Screen, Application, Resources.
// Time is simulated by EngineHost; input, the screen and the data folder are settings of the host.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where log lines go; the host sends them to stderr.</summary>
        public static TextWriter Output = Console.Error;
        static void write(string prefix, object message, LogType type)
        {
            string s = message == null ? "Null" : message.ToString();
            Output.WriteLine(prefix + s);
            Application.RaiseLog(s, type);
        }
        public static void Log(object message) { write("", message, LogType.Log); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { write("Warning: ", message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { write("Error: ", message, LogType.Error); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception ex) { write("Exception: ", ex, LogType.Exception); }
        public static void LogException(Exception ex, Object context) { LogException(ex); }
    }

    public static class Time
    {
        static float scaledTime, unscaled, lastDelta;
        internal static bool inFixedStep;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }
        public static float time { get { return scaledTime; } }
        public static float unscaledTime { get { return unscaled; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : lastDelta * timeScale; } }
        public static float unscaledDeltaTime { get { return lastDelta; } }
        /// <summary>
        /// realtimeSinceStartup here is the simulated unscaled time that the host advances, unlike
        /// Unity, which reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaled; } }
        internal static void Advance(float dt)
        {
            lastDelta = dt;
            unscaled += dt;
            scaledTime += dt * timeScale;
            frameCount++;
        }
        internal static void Reset()
        {
            scaledTime = unscaled = lastDelta = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, Z = 122 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), downNow = new HashSet<KeyCode>(), upNow = new HashSet<KeyCode>();
        /// <summary>The host presses a key: down this frame, held until released.</summary>
        public static void PressKey(KeyCode k) { held.Add(k); downNow.Add(k); }
        public static void ReleaseKey(KeyCode k) { if (held.Remove(k)) upNow.Add(k); }
        public static bool GetKey(KeyCode k) { return held.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return downNow.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return upNow.Contains(k); }
        internal static void EndFrame() { downNow.Clear(); upNow.Clear(); }
        internal static void Reset() { held.Clear(); downNow.Clear(); upNow.Clear(); }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class Screen
    {
        /// <summary>
        /// Screen size and orientation are plain fields that the host sets, unlike Unity, where
        /// they are read-only and follow the real window or device.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17, tvOS = 31 }

    public static class Application
    {
        /// <summary>Host settings: the data folder and the platform the game believes it runs on.</summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "slots-data");
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static void Quit() { EngineHost.QuitRequested = true; }
        /// <summary>
        /// OpenURL only logs and records the URL, unlike Unity, which opens it in a browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); OpenedUrls.Add(url); }
        public static readonly List<string> OpenedUrls = new List<string>();
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace passed to listeners is always empty, unlike Unity, which passes one for
        /// errors and exceptions.
        /// </summary>
        internal static void RaiseLog(string s, LogType t) { logMessageReceived?.Invoke(s, "", t); }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
        /// <summary>
        /// bytes re-encodes the decoded text as UTF-8, unlike Unity, which returns the file's raw
        /// bytes.
        /// </summary>
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
    }

    /// <summary>Loads assets from the Resources folder copied beside the program; null when missing, as in Unity.</summary>
    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static string find(string path, params string[] exts)
        {
            foreach (var e in exts)
            {
                var f = Path.Combine(Root, path + e);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        /// <summary>
        /// An untyped load finds only text files here, and audio clips and fonts come back as empty
        /// objects without reading the file, unlike Unity.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            Object o;
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out o) && o) return o;
            o = null;
            string f;
            if ((type == typeof(TextAsset) || type == typeof(Object)) && (f = find(path, ".json", ".txt", ".bytes")) != null)
                o = new TextAsset(File.ReadAllText(f));
            else if (typeof(Texture).IsAssignableFrom(type) && (f = find(path, ".png")) != null)
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(f));
                o = tex;
            }
            else if (type == typeof(Sprite) && (f = find(path, ".png")) != null)
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(f));
                o = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(AudioClip) && (f = find(path, ".wav", ".ogg", ".mp3")) != null)
                o = new AudioClip();
            else if (type == typeof(Font) && (f = find(path, ".ttf", ".otf")) != null)
                o = new Font();
            if (o == null) return null;
            o.name = Path.GetFileName(path);
            cache[key] = o;
            return o;
        }
    }
}
