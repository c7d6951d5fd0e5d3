// Stand-in for UnityEngine.Time: fixed 1/60 s game-time step per frame scaled by timeScale; realtimeSinceStartup is the real clock,
// kept at least one frame step ahead at every frame, as a device's clock keeps pace with its frames.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameStep = 1f / 60f;
        static Stopwatch s_clock = Stopwatch.StartNew();
        static double s_realOffset, s_lastFrameReal;
        internal static float s_time, s_deltaTime, s_levelLoadTime, s_unscaledTime;
        internal static int s_frameCount;
        static float s_timeScale = 1f;
        public static float time { get { return s_time; } }
        public static float deltaTime { get { return s_deltaTime; } }
        public static float unscaledDeltaTime { get { return FrameStep; } }
        public static float unscaledTime { get { return s_unscaledTime; } }
        public static float maximumDeltaTime = 1f / 3f;
        public static float fixedDeltaTime = FrameStep;
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = value < 0 ? 0 : value; } }
        public static int frameCount { get { return s_frameCount; } }
        public static float realtimeSinceStartup { get { return (float)(s_clock.Elapsed.TotalSeconds + s_realOffset); } }
        public static float timeSinceLevelLoad { get { return s_time - s_levelLoadTime; } }

        internal static void Reset()
        {
            s_time = s_deltaTime = s_levelLoadTime = s_unscaledTime = 0f;
            s_frameCount = 0;
            s_timeScale = 1f;
            fixedDeltaTime = FrameStep;
            s_clock.Restart();
            s_realOffset = s_lastFrameReal = 0;
        }

        internal static void Advance()
        {
            s_frameCount++;
            // Each frame advances by exactly 1/60 s times timeScale, whatever time really passed,
            // whereas Unity measures the real length of each frame.
            s_deltaTime = FrameStep * s_timeScale;
            s_time += s_deltaTime;
            s_unscaledTime += FrameStep;
            double wall = s_clock.Elapsed.TotalSeconds;
            if (wall + s_realOffset < s_lastFrameReal + FrameStep) s_realOffset = s_lastFrameReal + FrameStep - wall;
            s_lastFrameReal = wall + s_realOffset;
        }
    }
}
