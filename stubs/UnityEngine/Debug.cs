// Stand-in for Unity's Debug: log lines go to standard error with a prefix.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);

        /// <summary>
        /// Logs through LogError here; Unity logs a failed assert at its own Assert log level.
        /// </summary>
        public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + message); }

        static void Write(string level, object message) => Console.Error.WriteLine("[Unity " + level + "] " + message);
    }
}
