// Stand-in for Unity's values, time, input, audio and application calls: a plain replacement
// written from what src/Game.cs calls. No sound plays and no browser opens; what was asked is kept.
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 down { get { return new Vector3(0, -1, 0); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public struct Rect
    {
        public float xMin, yMin, xMax, yMax;

        public bool Overlaps(Rect other)
        {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }
    }

    public static class Mathf
    {
        public static float Sin(float f) { return (float)System.Math.Sin(f); }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        // The upper bound is left out.
        public static int Range(int min, int max) { return random.Next(min, max); }
        /// <summary>
        /// NextDouble stays below 1, so this never returns max, whereas Unity's float Range can
        /// return either bound.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    public enum KeyCode
    {
        Backspace, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, float> fed = new Dictionary<KeyCode, float>();
        static readonly Dictionary<KeyCode, float> heldUntil = new Dictionary<KeyCode, float>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static string typed = "";
        public static string inputString { get; private set; } = "";
        public static bool anyKeyDown { get; private set; }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKey(KeyCode key) { return heldUntil.TryGetValue(key, out float until) && Time.time <= until; }

        // Feeds a key for the next frame: it goes down then, unless it is still held, and is held
        // for holdSeconds after.
        public static void Press(KeyCode key, float holdSeconds = 0)
        {
            fed[key] = holdSeconds;
        }

        // Feeds the characters typed for the next frame; typing is a key going down.
        public static void Type(string characters)
        {
            typed += characters;
        }

        internal static void NextFrame()
        {
            down.Clear();
            foreach (KeyValuePair<KeyCode, float> press in fed)
            {
                if (!GetKey(press.Key))
                {
                    down.Add(press.Key);
                }
                heldUntil[press.Key] = Time.time + press.Value;
            }
            fed.Clear();
            inputString = typed;
            typed = "";
            anyKeyDown = down.Count > 0 || inputString.Length > 0;
        }
    }

    public static class Application
    {
        public static event System.Action quitting;

        // There is no browser here: the last address given to OpenURL is kept.
        public static string openedURL { get; private set; }

        /// <summary>
        /// Quit only raises quitting, which Program uses to end its loop; Unity's Quit also closes
        /// the player.
        /// </summary>
        public static void Quit() { quitting?.Invoke(); }
        public static void OpenURL(string url) { openedURL = url; }
    }

    // A blank clip with a name.
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        // Every clip played, the latest last.
        public readonly List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip) { played.Add(clip); }
        /// <summary>
        /// Stop does nothing and played keeps every clip, while Unity's Stop halts the source's
        /// playback.
        /// </summary>
        public void Stop() { }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class TextAreaAttribute : System.Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }
}
