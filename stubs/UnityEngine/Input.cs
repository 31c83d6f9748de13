// Stand-in for the Unity engine's Input, Touch, KeyCode and DeviceOrientation. No device:
// no touches, orientation Unknown; SimulateKeyDown and SimulateScroll (not engine members) feed one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }

    public enum DeviceOrientation { Unknown = 0 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_NextKeys = new HashSet<KeyCode>(), s_Keys = new HashSet<KeyCode>();
        static float s_NextScroll;

        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key);
        public static Vector2 mouseScrollDelta { get; private set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;

        /// <summary>The key counts as pressed during the next frame only.</summary>
        public static void SimulateKeyDown(KeyCode key) => s_NextKeys.Add(key);

        /// <summary>mouseScrollDelta.y is y during the next frame only.</summary>
        public static void SimulateScroll(float y) => s_NextScroll += y;

        internal static void BeginFrame()
        {
            s_Keys.UnionWith(s_NextKeys);
            s_NextKeys.Clear();
            mouseScrollDelta = new Vector2(0, s_NextScroll);
            s_NextScroll = 0;
        }

        internal static void EndFrame()
        {
            s_Keys.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            s_NextKeys.Clear();
            s_NextScroll = 0;
        }
    }
}
