// Stand-in for the Unity engine (UnityEngine): Debug, Time, Input, Screen, Cursor, TextAsset, Resources, Canvas and enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        // HOST: raised with every line written (tests may read errors).
        public static event Action<string> logged;

        public static void Log(object message)
        {
            Write(Console.Out, Text(message));
        }

        public static void LogWarning(object message)
        {
            Write(Console.Error, "Warning: " + Text(message));
        }

        public static void LogError(object message)
        {
            Write(Console.Error, "Error: " + Text(message));
        }

        public static void LogException(Exception exception)
        {
            Write(Console.Error, "Exception: " + exception.GetType().Name + ": " + exception.Message);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static void Write(TextWriter writer, string line)
        {
            writer.WriteLine(line);
            logged?.Invoke(line);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at one thirtieth of a second for every frame, unlike Unity's measured frame time.
        /// So time reads 1.0 after 30 completed frames.
        /// </summary>
        public static float deltaTime => 1f / 30f;

        // Frames completed since the scene began.
        public static int frameCount { get; internal set; }

        public static float time => frameCount * deltaTime;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        // HOST: settable.
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        // HOST: the key reads as pressed during the next frame.
        public static void PressKey(KeyCode key)
        {
            pressed.Add(key);
        }

        internal static void BeginFrame()
        {
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame()
        {
            down.Clear();
        }

        internal static void Clear()
        {
            pressed.Clear();
            down.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        // HOST: settable.
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }

    public enum CursorMode
    {
        Auto
    }

    public static class Cursor
    {
        // HOST: the texture last set (null: the system cursor).
        public static Texture2D texture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            // The hotspot and cursor mode are ignored; only the texture is kept for the host to
            // read.
            Cursor.texture = texture;
        }

        internal static void Clear()
        {
            texture = null;
        }
    }

    public enum KeyCode
    {
        None,
        J,
        M,
        JoystickButton8,
        JoystickButton9
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }

        public byte[] bytes => Encoding.UTF8.GetBytes(text);
    }

    public static class Resources
    {
        /// <summary>
        /// Does nothing in this stub, while Unity's version unloads assets and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public class Canvas : Behaviour
    {
    }
}
