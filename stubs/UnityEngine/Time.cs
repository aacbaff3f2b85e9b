// Stand-in for Unity's Time: simulated clocks advanced only by EngineLoop.Frame, never by a real clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time, s_unscaled, s_realtime;
        static float s_deltaTime, s_unscaledDeltaTime, s_timeScale = 1f;
        static int s_frameCount;

        /// <summary>Scaled game time of this frame (sum of deltaTime).</summary>
        public static float time => (float)s_time;
        public static double timeAsDouble => s_time;
        public static float deltaTime => s_deltaTime;
        public static double unscaledTimeAsDouble => s_unscaled;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        /// <summary>Loop time ignoring timeScale (the loop's "real" time).</summary>
        public static float realtimeSinceStartup => (float)s_realtime;
        public static int frameCount => s_frameCount;

        public static float timeScale
        {
            get => s_timeScale;
            set => s_timeScale = value < 0f ? 0f : value;
        }

        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            s_unscaledDeltaTime = dt;
            s_deltaTime = dt * s_timeScale;
            s_time += s_deltaTime;
            s_unscaled += dt;
            s_realtime += dt;
            s_frameCount++;
        }

        internal static void Reset()
        {
            s_time = s_unscaled = s_realtime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_timeScale = 1f;
            s_frameCount = 0;
        }
    }
}
