// Stand-in for Unity's Input: this device has no keyboard and no touch screen, so no key is ever
// released and no finger is down (the host reaches the game through its UI instead).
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

        public static bool GetKeyUp(KeyCode key) => false;

        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
    }
}
