// Stand-in for UnityEngine.Time: the frame clock advanced by the engine loop.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static float s_TimeSinceLevelLoad;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        public static float timeSinceLevelLoad
        {
            get { return s_TimeSinceLevelLoad; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_Clock.Elapsed.TotalSeconds; }
        }

        public static double realtimeSinceStartupAsDouble
        {
            get { return s_Clock.Elapsed.TotalSeconds; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // Unlike Unity, no maximumDeltaTime cap applies, and deltaTime stays the frame delta
            // inside FixedUpdate instead of becoming fixedDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            s_TimeSinceLevelLoad += deltaTime;
        }
    }
}
