// Stand-in for the Unity engine: time, input, application, logging, player prefs, audio, animation, sprites,
// camera and a point hit test for 2D colliders. Audio and Animator only record what was asked.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type[] _types;
        public RequireComponent(Type type) { _types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { _types = new[] { type, type2 }; }
    }

    public static class Time
    {
        public static float time { get { return Engine._time; } }
        public static float deltaTime { get { return Engine._deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode { None = 0, Escape = 27, Return = 13 }

    public static class Input
    {
        public static Vector3 mousePosition { get { return Engine._mouse; } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && Engine._mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && Engine._mouseUp; }
        public static bool GetMouseButton(int button) { return button == 0 && Engine._mouseHeld && !Engine._mouseUp; }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static bool runInBackground { get; set; }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string persistentDataPath { get { return System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Syrevia")).FullName; } }
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        /// <summary>What the game asked the system to open (nothing is opened here).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); OpenedUrls.Add(url); }
        public static void Quit() { }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class Handheld
    {
        public static int Vibrations { get; private set; }
        public static void Vibrate() { Vibrations++; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> _prefs = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) { object v; return _prefs.TryGetValue(key, out v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { _prefs[key] = value; }
        public static float GetFloat(string key, float defaultValue = 0) { object v; return _prefs.TryGetValue(key, out v) && v is float f ? f : defaultValue; }
        public static void SetFloat(string key, float value) { _prefs[key] = value; }
        public static string GetString(string key, string defaultValue = "") { object v; return _prefs.TryGetValue(key, out v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { _prefs[key] = value; }
        public static bool HasKey(string key) { return _prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { _prefs.Remove(key); }
        public static void DeleteAll() { _prefs.Clear(); }
        public static void Save() { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute, loop;
        /// <summary>Every clip asked to play, in order.</summary>
        public readonly List<string> Played = new List<string>();
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; Played.Add(clip == null ? "" : clip.name); }
        public void PlayOneShot(AudioClip c) { Played.Add(c == null ? "" : c.name); }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour
    {
        /// <summary>Every trigger set, in order.</summary>
        public readonly List<string> Triggers = new List<string>();
        public void SetTrigger(string name) { Triggers.Add(name); }
        public void Play(string stateName) { Triggers.Add(stateName); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public static Camera main
        {
            get
            {
                GameObject g = GameObject.FindGameObjectWithTag("MainCamera");
                return g == null ? null : g.GetComponent<Camera>();
            }
        }
        // The screen maps 1:1 to the world.
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
        public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public virtual Bounds bounds { get { return new Bounds(transform.position + (Vector3)offset, Vector3.zero); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override Bounds bounds { get { return new Bounds(transform.position + (Vector3)offset, Vector3.Scale(size, transform.lossyScale)); } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Vector2 point { get; internal set; }
        public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
    }

    public static class Physics2D
    {
        // Only a point hit test: every enabled collider whose bounds hold the start point.
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled && c.bounds.Contains(start)) hits.Add(new RaycastHit2D { collider = c, point = start });
            return hits.ToArray();
        }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            RaycastHit2D[] hits = LinecastAll(origin, origin);
            return hits.Length > 0 ? hits[hits.Length - 1] : new RaycastHit2D();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
        public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveScene }; }
    }
}
