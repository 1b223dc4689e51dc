// Stand-in for Unity's engine (UnityEngine): Time, Screen, Application, Debug, Handheld, PlayerPrefs, Camera, physics and particle components.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum FullScreenMovieControlMode { Hidden }

    public static class Time
    {
        public static float time { get { return (float)EngineHost.time; } }
        /// <summary>
        /// Fixed at one thirtieth of a second in this stub, unlike Unity, where it is the last
        /// frame's real duration.
        /// </summary>
        public static float deltaTime { get { return 1f / 30f; } }
        public static float fixedDeltaTime { get { return 1f / 30f; } }
        public static int frameCount { get { return EngineHost.frameCount; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 640 by 960 here, while Unity reports the actual screen size.
        /// </summary>
        public static int width { get { return 640; } }
        public static int height { get { return 960; } }
    }

    public static class Application
    {
        public static string persistentDataPath { get { return Directory.CreateDirectory(EngineHost.PersistentDataPath).FullName; } }
        public static string temporaryCachePath { get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unity-standin", "cache")).FullName; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only records the request here; Unity closes the running player.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
        /// <summary>
        /// Only records the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }
        /// <summary>Destroys the scene's objects and asks the host for the level, at the end of the frame.</summary>
        public static void LoadLevel(string name) { EngineHost.RequestLevel(name, false); }
        public static void LoadLevelAdditive(string name) { EngineHost.RequestLevel(name, true); }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("Log: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        static void Write(string kind, object message)
        {
            string line = kind + (message ?? "Null");
            EngineHost.LogLines.Add(line);
            if (EngineHost.EchoLog) Console.Error.WriteLine(line);
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// Counts the call instead of vibrating the device as Unity does.
        /// </summary>
        public static void Vibrate() { EngineHost.Vibrations++; }
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            // No movie plays in this stub: the path is recorded and true is returned.
            EngineHost.PlayedMovies.Add(path);
            return true;
        }
    }

    /// <summary>Kept in persistentDataPath/PlayerPrefs.txt, one "key TAB type TAB value" line each, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, KeyValuePair<char, string>> _prefs;
        static string _file;

        static Dictionary<string, KeyValuePair<char, string>> Prefs
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (_prefs != null && file == _file) return _prefs;
                _file = file;
                _prefs = new Dictionary<string, KeyValuePair<char, string>>();
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length == 3 && p[1].Length == 1) _prefs[Unescape(p[0])] = new KeyValuePair<char, string>(p[1][0], Unescape(p[2]));
                    }
                return _prefs;
            }
        }
        internal static void Unload() { _prefs = null; }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        static string Get(string key, char type)
        {
            return Prefs.TryGetValue(key, out KeyValuePair<char, string> v) && v.Key == type ? v.Value : null;
        }
        static void Set(string key, char type, string value)
        {
            // Every Set rewrites the whole file here, while Unity keeps changes in memory until
            // Save is called or the application quits.
            Prefs[key] = new KeyValuePair<char, string>(type, value);
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key, 'i');
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v = Get(key, 'f');
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }
        public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, 's', value ?? ""); }
        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (KeyValuePair<string, KeyValuePair<char, string>> e in Prefs)
                sb.Append(Escape(e.Key)).Append('\t').Append(e.Value.Key).Append('\t').Append(Escape(e.Value.Value)).Append('\n');
            File.WriteAllText(_file, sb.ToString(), Encoding.UTF8);
        }
    }

    /// <summary>A camera; WorldToScreenPoint maps world units orthographically (orthographic size 1: one unit = half the viewport height).</summary>
    public class Camera : Behaviour
    {
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float px = rect.x * Screen.width, py = rect.y * Screen.height;
            float pw = rect.width * Screen.width, ph = rect.height * Screen.height;
            Vector3 p = position - transform.position;
            float pixelsPerUnit = ph / 2f;
            return new Vector3(px + pw / 2f + p.x * pixelsPerUnit, py + ph / 2f + p.y * pixelsPerUnit, p.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider { }

    /// <summary>What OnCollisionEnter receives; the host makes one for the object that was hit.</summary>
    public class Collision
    {
        public Collision(GameObject other) { gameObject = other; }
        public GameObject gameObject { get; private set; }
    }

    public class Renderer : Component
    {
        Material _material;
        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }

    public class ParticleSystemRenderer : Renderer { }

    /// <summary>A particle emitter: records its settings; adding one adds its ParticleSystemRenderer, as in Unity.</summary>
    public class ParticleSystem : Component
    {
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float emissionRate { get; set; } = 10f;
    }
}
