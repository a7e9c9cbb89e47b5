// Part of the Unity engine stand-in: Application (platform Android, paths from settings), Screen, Time, Input fed
// by the player's commands, PlayerPrefs in a file, and GUI calls recorded for the player to show and click.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return true; } }
        public static string dataPath { get { return Dir("dataPath"); } }
        public static string persistentDataPath { get { return Dir("persistentDataPath"); } }
        static string Dir(string key) { string d = Settings.GetPath(key); Directory.CreateDirectory(d); return d; }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadSceneAsync(name); }
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation { isDone = true, progress = 1 }; }
        /// <summary>The device stand-in grants the camera.</summary>
        public static bool HasUserAuthorization(UserAuthorization mode) { return true; }
        public static void Quit() { if (Engine.OnQuit != null) Engine.OnQuit(); }
    }

    public static class Screen
    {
        public static int width { get { return Settings.GetInt("screenWidth", 1080); } }
        public static int height { get { return Settings.GetInt("screenHeight", 1920); } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Time
    {
        public static float deltaTime { get { return Engine.DeltaTime; } }
        public static float time { get { return Engine.Time; } }
        public static float realtimeSinceStartup { get { return Engine.Time; } }
        public static int frameCount { get { return Engine.Frame; } }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0];
        static Vector2[] nextTouches;
        static bool release;

        internal static void Reset() { pending.Clear(); down.Clear(); up.Clear(); touchList = new Touch[0]; nextTouches = null; release = false; }

        /// <summary>The player's command: the key goes down in the next frame and up in the one after.</summary>
        public static void PressKey(KeyCode key) { pending.Add(key); }

        /// <summary>The player's command: fingers at these points from the next frame on (none: lift them).</summary>
        public static void SetTouches(params Vector2[] points)
        {
            if (points.Length == 0) release = true; else nextTouches = points;
        }

        internal static void BeginFrame()
        {
            up.Clear();
            up.UnionWith(down);
            down.Clear();
            down.UnionWith(pending);
            pending.Clear();
            if (touchList.Any(t => t.phase == TouchPhase.Ended)) touchList = new Touch[0];
            if (release) { touchList = touchList.Select(t => { t.phase = TouchPhase.Ended; t.deltaPosition = Vector2.zero; return t; }).ToArray(); release = false; }
            else if (nextTouches != null)
            {
                var old = touchList;
                touchList = nextTouches.Select((p, i) => new Touch
                {
                    fingerId = i,
                    position = p,
                    deltaPosition = i < old.Length ? p - old[i].position : Vector2.zero,
                    phase = i < old.Length ? (p == old[i].position ? TouchPhase.Stationary : TouchPhase.Moved) : TouchPhase.Began
                }).ToArray();
                nextTouches = null;
            }
            else touchList = touchList.Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(KeyCode key) { return down.Contains(key); }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string File_ { get { return Settings.GetPath("playerPrefsFile"); } }

        static Dictionary<string, string> Values()
        {
            if (values != null) return values;
            values = new Dictionary<string, string>();
            if (File.Exists(File_))
                foreach (var line in File.ReadAllLines(File_))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            return values;
        }

        /// <summary>Forgets what was read, so the next call reads the file again (a new start).</summary>
        public static void Reload() { values = null; }

        public static bool HasKey(string key) { return Values().ContainsKey(key); }
        public static void DeleteKey(string key) { Values().Remove(key); Save(); }
        public static void DeleteAll() { Values().Clear(); Save(); }
        public static string GetString(string key, string def = "") { string v; return Values().TryGetValue(key, out v) ? v : def; }
        public static int GetInt(string key, int def = 0) { int v; return int.TryParse(GetString(key), out v) ? v : def; }
        public static float GetFloat(string key, float def = 0) { float v; return float.TryParse(GetString(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : def; }
        public static void SetString(string key, string value) { Values()[key] = value.Replace("\n", " "); Save(); }
        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
        public static void SetFloat(string key, float value) { SetString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File_));
            File.WriteAllLines(File_, Values().Select(kv => kv.Key + "=" + kv.Value).ToArray());
        }
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIStyleState { public Color textColor = Color.black; }
    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
    }

    public static class GUI
    {
        /// <summary>What OnGUI drew in the last frame: "button DO", "label text", "texture name".</summary>
        public static List<string> Drawn = new List<string>();
        static List<string> current = new List<string>();
        static readonly List<string> clicks = new List<string>();

        internal static void Reset() { Drawn = new List<string>(); current.Clear(); clicks.Clear(); }
        internal static void BeginFrame() { current = new List<string>(); }
        internal static void EndFrame() { Drawn = current.Distinct().ToList(); clicks.Clear(); }

        /// <summary>The player's command: the GUI button with this label is pressed in the next frame.</summary>
        public static void Click(string label) { clicks.Add(label); }

        public static bool Button(Rect position, string text)
        {
            current.Add("button " + text);
            return clicks.Remove(text);
        }
        public static void Label(Rect position, string text) { current.Add("label " + text); }
        public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill)
        {
            current.Add("texture " + (image == null ? "null" : image.name + " " + image.width + "x" + image.height));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string name) { return Engine.LoadSceneAsync(name); }
    }
}
