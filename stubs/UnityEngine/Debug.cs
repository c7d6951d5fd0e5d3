// Stand-in for UnityEngine.Debug: log to stdout; isDebugBuild from env GAME_DEVELOPMENT_BUILD=1.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_lock = new object();
        public static bool isDebugBuild { get { return Environment.GetEnvironmentVariable("GAME_DEVELOPMENT_BUILD") == "1"; } }
        static void Write(string prefix, object message)
        {
            lock (s_lock) Console.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
        /// <summary>
        /// These overloads draw nothing in this stub, unlike Unity, which draws the ray in the
        /// Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
