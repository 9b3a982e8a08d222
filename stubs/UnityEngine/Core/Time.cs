// Stand-in for Unity's Time and Debug: simulated clocks advanced by the frame loop; Debug writes to stdout.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        static float frameDelta;
        internal static bool inFixedStep;

        // The clocks run in double so that waits end on the same frame however long the game has run.
        internal static double timeExact, realtimeExact;

        public static float time { get { return (float)timeExact; } }
        public static float realtimeSinceStartup { get { return (float)realtimeExact; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        public static float timeScale
        {
            get { return scale; }
            set { if (value < 0f) throw new ArgumentException("timeScale must be 0 or above"); scale = value; }
        }

        internal static void BeginFrame(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            realtimeExact += unscaled;
            frameDelta = unscaled * scale;
            timeExact += (double)unscaled * scale;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
        /// <summary>
        /// These draw calls do nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
