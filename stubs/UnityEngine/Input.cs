// Stand-in for Unity's Input: the device's keys are its back button (Escape), which the host presses
// (Release: up during the next frame); no finger is down (the host reaches the game through its UI).
using System;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static int touchCount => 0;
        public static Vector2 mouseScrollDelta => Vector2.zero;

        static KeyCode released;
        static int releasedFrame = -1;

        /// <summary>The stand-in's own: the user lets go of that key; GetKeyUp answers true during the next frame.</summary>
        public static void Release(KeyCode key)
        {
            released = key;
            releasedFrame = Time.frameCount + 1;
        }

        public static bool GetKeyUp(KeyCode key) => key == released && Time.frameCount == releasedFrame;

        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
    }
}
