// Stand-in for Unity's static services: Time, Input, Screen, Application, PlayerPrefs (kept in
// the file named by PLAYERPREFS_FILE), Debug, SystemInfo, Resources (text files from Resources/
// beside the program, blank placeholders for everything else), GUI and the no-op movie and
// batching calls. Members marked "not a Unity API" are for the host that plays Unity's part.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the static state that the Unity-shaped services read: the clock, input sets cleared
    /// each frame, player preferences cached from a JSON file, and a cache of loaded resources.
    /// Host-facing setters sit beside the Unity getters.
    /// </summary>
    public enum RuntimePlatform { OSXEditor, WindowsEditor, LinuxPlayer, IPhonePlayer, Android }

    public enum SystemLanguage { English, Chinese, French, German, Indonesian, Italian, Japanese, Portuguese, Russian, Spanish, Thai, Turkish, Vietnamese }

    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

    public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None, Escape, Space, Comma, Period }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale = 1f;
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<string> s_down = new HashSet<string>();
        static readonly HashSet<string> s_held = new HashSet<string>();
        static readonly bool[] s_mouse = new bool[3];
        static readonly bool[] s_mouseDown = new bool[3];
        static readonly bool[] s_mouseUp = new bool[3];
        static Touch[] s_touches = new Touch[0];

        public static Vector3 mousePosition;

        /// <summary>Not a Unity API: the key goes down during the next frame and up after it.</summary>
        public static void PressKey(string key)
        {
            s_down.Add(key);
        }

        /// <summary>Not a Unity API: holds a key down until released.</summary>
        public static void HoldKey(string key, bool held)
        {
            if (held && s_held.Add(key))
                s_down.Add(key);
            else if (!held)
                s_held.Remove(key);
        }

        /// <summary>Not a Unity API: presses or releases a mouse button from the next frame on.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (s_mouse[button] == down)
                return;
            s_mouse[button] = down;
            (down ? s_mouseDown : s_mouseUp)[button] = true;
        }

        /// <summary>Not a Unity API: the fingers on the screen from the next frame on.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            s_touches = touches;
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            Array.Clear(s_mouseDown, 0, 3);
            Array.Clear(s_mouseUp, 0, 3);
        }

        internal static void Clear()
        {
            EndFrame();
            s_held.Clear();
            Array.Clear(s_mouse, 0, 3);
            s_touches = new Touch[0];
            mousePosition = Vector3.zero;
        }

        static string Name(KeyCode key)
        {
            return key.ToString().ToLowerInvariant();
        }

        public static bool GetKeyDown(string name) { return s_down.Contains(name); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(Name(key)); }
        public static bool GetKey(string name) { return s_down.Contains(name) || s_held.Contains(name); }
        public static bool GetKey(KeyCode key) { return GetKey(Name(key)); }
        public static bool GetMouseButton(int button) { return s_mouse[button] || s_mouseUp[button]; }
        public static bool GetMouseButtonDown(int button) { return s_mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return s_mouseUp[button]; }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1024 by 768 that nothing here updates, unlike Unity, which reports the real
        /// window size.
        /// </summary>
        public static int width = 1024;
        public static int height = 768;
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }
        /// <summary>
        /// Fixed answers: never the editor and always playing, whatever the real state, unlike
        /// Unity.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage = SystemLanguage.English;

        /// <summary>Not a Unity API: the last address OpenURL was given, and whether Quit was called.</summary>
        public static string openedURL;
        public static bool quitting;

        public static string dataPath
        {
            // This is the program's own folder, not the game data folder Unity reports.
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static void LoadLevel(string name)
        {
            Engine.LoadLevel(name);
        }

        public static void OpenURL(string url)
        {
            openedURL = url;
            Debug.Log("OpenURL " + url);
        }

        public static void Quit()
        {
            quitting = true;
            Debug.Log("Application.Quit");
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;

        static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json"; }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        /// <summary>Not a Unity API: forgets unsaved values and reads the file again, as a new start does.</summary>
        public static void Reload()
        {
            s_values = null;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        static string Get(string key, char type)
        {
            string v;
            return Values.TryGetValue(key, out v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void SetString(string key, string value) { Values[key] = "s" + value; }
        public static void SetInt(string key, int value) { Values[key] = "i" + value.ToString(CultureInfo.InvariantCulture); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
    }

    public static class Debug
    {
        public static bool isDebugBuild = false;

        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void Log(object message, Object context) { Console.Out.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            // Gives the lowercased machine name, unlike the generated device identifier Unity
            // returns.
            get { return Environment.MachineName.ToLowerInvariant(); }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        static string Folder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        internal static void Clear()
        {
            s_assets.Clear();
        }

        static TextAsset Text(string file)
        {
            TextAsset asset = new TextAsset();
            asset.name = Path.GetFileNameWithoutExtension(file);
            asset.m_text = File.ReadAllText(file, Encoding.UTF8);
            return asset;
        }

        /// <summary>Text files are TextAssets; any other path is a blank placeholder of the asked type.</summary>
        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            Object asset;
            if (s_assets.TryGetValue(key, out asset))
                return asset;
            string file = Path.Combine(Folder, path + ".txt");
            if (type == typeof(TextAsset))
                asset = File.Exists(file) ? Text(file) : null;
            else if (type == typeof(GameObject))
                asset = new GameObject(Path.GetFileName(path), true, true);
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
            }
            s_assets[key] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>Without a type, the path tells what it is: text file, sound, texture or prefab.</summary>
        public static Object Load(string path)
        {
            if (File.Exists(Path.Combine(Folder, path + ".txt")))
                return Load(path, typeof(TextAsset));
            if (path.StartsWith("SoundFX/"))
                return Load(path, typeof(AudioClip));
            if (path.StartsWith("Textures/"))
                return Load(path, typeof(Texture2D));
            return Load(path, typeof(GameObject));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Folder, path);
            if (!Directory.Exists(dir))
                return new T[0];
            // Only .txt files are listed, so other asset kinds never appear, unlike Unity, which
            // loads every asset under the folder.
            return Directory.GetFiles(dir, "*.txt").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<T>(path + "/" + Path.GetFileNameWithoutExtension(f))).Where(a => a != null).ToArray();
        }

        /// <summary>
        /// Frees nothing and returns nothing, unlike Unity, which unloads assets and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class Handheld
    {
        public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
        }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot)
        {
        }
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public static Matrix4x4 matrix;
    }

    /// <summary>Draws nothing; Button answers true once for a label the host has clicked.</summary>
    public static class GUILayout
    {
        /// <summary>Not a Unity API: the button labels drawn by the last OnGUI, and the clicks waiting.</summary>
        public static readonly List<string> Buttons = new List<string>();
        public static readonly List<string> Clicks = new List<string>();

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            Buttons.Clear();
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Buttons.Add(text);
            return Clicks.Remove(text);
        }

        public static void Space(float pixels)
        {
        }

        /// <summary>
        /// The size is ignored, and the option carries no value; Height below does the same.
        /// </summary>
        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }
    }
}
