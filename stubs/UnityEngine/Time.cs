// Stand-in for Unity's Time: one simulated clock that moves only when PlayerLoop runs a frame
// (or when the app is away). Nothing here reads the wall clock except the clock's start value.
using System;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The wall-clock moment the simulated clock started at (UTC).</summary>
        public static readonly DateTime StartUtc = DateTime.UtcNow;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        /// <summary>Now on the simulated clock.</summary>
        public static DateTime UtcNow => StartUtc.AddSeconds(unscaledTime);

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledTime += seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
        }

        /// <summary>Time passing while the app is in the background: no frames run and game time stands.</summary>
        internal static void Skip(float seconds) => unscaledTime += seconds;
    }
}
