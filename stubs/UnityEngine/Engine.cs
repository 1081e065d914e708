// Stand-in for the Unity player's frame loop, time, input devices, cursor, PlayerPrefs and console.
// The host program (example/) calls FrameLoop.RunFrame and feeds the keyboard and mouse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    internal static class FrameLoop
    {
        /// <summary>Raised once a frame, after the physics step: the network library's tick.</summary>
        public static event Action NetworkTick;

        public static void RunFrame()
        {
            Input.BeginFrame();
            Messages.RunStarts();
            // FixedUpdate runs exactly once a frame here. Unity runs it zero or more times a frame
            // to keep pace with fixedDeltaTime.
            Messages.Broadcast("FixedUpdate");
            Physics.Step();
            NetworkTick?.Invoke();
            Messages.RunStarts();
            Messages.Broadcast("Update");
            Messages.Broadcast("LateUpdate");
            Object.ProcessDestroyQueue();
            Input.EndFrame();
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed sixtieth of a second every frame, unlike Unity, where deltaTime is the measured
        /// length of the last frame.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float fixedDeltaTime => 1f / 60f;
    }

    public enum KeyCode
    {
        None, Space, Escape, Return, Tab, LeftShift, LeftControl,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new(), down = new(), queued = new(), pressOnly = new();
        static Vector2 mouse, queuedMouse;

        /// <summary>Key down next frame and held until Release.</summary>
        internal static void Hold(KeyCode key) { if (!held.Contains(key)) queued.Add(key); }
        /// <summary>Key down next frame for that frame only.</summary>
        internal static void Press(KeyCode key) { queued.Add(key); pressOnly.Add(key); }
        internal static void Release(KeyCode key) => held.Remove(key);
        /// <summary>Mouse movement of the next frame.</summary>
        internal static void MoveMouse(float dx, float dy) => queuedMouse += new Vector2(dx, dy);

        internal static void BeginFrame()
        {
            down.UnionWith(queued);
            held.UnionWith(queued);
            queued.Clear();
            mouse = queuedMouse;
            queuedMouse = Vector2.zero;
        }

        internal static void EndFrame()
        {
            down.Clear();
            held.ExceptWith(pressOnly);
            pressOnly.Clear();
            mouse = Vector2.zero;
        }

        internal static KeyCode KeyFromName(string name) =>
            name.Length == 1 && char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') : Enum.Parse<KeyCode>(name, true);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static float GetAxisRaw(string axis) => axis switch
        {
            "Mouse X" => mouse.x,
            "Mouse Y" => mouse.y,
            _ => throw new ArgumentException("Input Axis " + axis + " is not setup.")
        };
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    /// <summary>Settings kept in a file: $PLAYERPREFS_FILE, else PlayerPrefs.txt in the user's config folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, float> values;

        static string Path => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is { Length: > 0 } p ? p
            : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity-standin", "PlayerPrefs.txt");

        static Dictionary<string, float> Values => values ??= File.Exists(Path)
            ? File.ReadAllLines(Path).Select(l => l.Split('=', 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => float.Parse(p[1], CultureInfo.InvariantCulture))
            : new Dictionary<string, float>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static float GetFloat(string key) => Values.TryGetValue(key, out float v) ? v : 0f;
        /// <summary>
        /// Each call writes the whole file at once. Unity keeps changes in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
            File.WriteAllLines(Path, Values.Select(p => p.Key + "=" + p.Value.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}
