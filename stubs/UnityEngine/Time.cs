// Stand-in for Unity's Time: one simulated clock that moves only when PlayerLoop runs a frame
// (or when the app is away). Nothing here reads the wall clock except the clock's start value.
using System;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The wall-clock moment the simulated clock started at (UTC).</summary>
        public static readonly DateTime StartUtc = DateTime.UtcNow;

        // Kept in double (as Unity keeps its clocks), so that frames still add up a day into a run.
        static double clock, unscaledClock;

        public static float time => (float)clock;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)unscaledClock;
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        /// <summary>Now on the simulated clock.</summary>
        public static DateTime UtcNow => StartUtc.AddSeconds(unscaledClock);

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            unscaledClock += seconds;
            deltaTime = seconds * timeScale;
            clock += deltaTime;
        }

        /// <summary>Time passing while the app is in the background: no frames run and game time stands.</summary>
        internal static void Skip(float seconds) => unscaledClock += seconds;
    }
}
