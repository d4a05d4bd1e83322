// Stand-in for the engine's Debug (UnityEngine): prints to the console and keeps each line in Host.Log; drawing is a no-op.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always true here, unlike Unity, where it is false in a non-development build.
        /// </summary>
        public static bool isDebugBuild => true;

        static void Write(string kind, object message)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            Host.Log.Add(line);
            Console.WriteLine(line);
        }

        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context object is ignored, so no object is linked to the message as it is in Unity's
        /// console.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
