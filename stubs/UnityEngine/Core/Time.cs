// Stand-in for UnityEngine (engine core): Time, advanced by EngineLoop.Step() by a fixed step per frame.
namespace UnityEngine
{
    public static class Time
    {
        static float s_deltaTime, s_timeScale = 1f;
        static bool s_inFixed;

        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;
        /// <summary>
        /// smoothDeltaTime is the plain scaled step here, unlike Unity, which smooths deltaTime
        /// over recent frames.
        /// </summary>
        public static float smoothDeltaTime => s_deltaTime;
        public static float timeScale { get => s_timeScale; set => s_timeScale = value < 0 ? 0 : value; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; private set; }
        public static float fixedUnscaledTime { get; private set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep => s_inFixed;

        /// <summary>
        /// BeginFrame never caps the step at maximumDeltaTime, unlike Unity, which limits deltaTime
        /// to it.
        /// </summary>
        internal static void BeginFrame(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            s_deltaTime = step * s_timeScale;
            time += s_deltaTime;
            unscaledTime += step;
            realtimeSinceStartup += step;
            timeSinceLevelLoad += s_deltaTime;
        }

        internal static void BeginFixed() { s_inFixed = true; fixedTime += fixedDeltaTime; fixedUnscaledTime += fixedDeltaTime; }
        internal static void EndFixed() => s_inFixed = false;
        internal static void LevelLoaded() => timeSinceLevelLoad = 0;

        internal static void Reset()
        {
            frameCount = 0;
            time = unscaledTime = unscaledDeltaTime = s_deltaTime = fixedTime = fixedUnscaledTime = realtimeSinceStartup = timeSinceLevelLoad = 0;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_inFixed = false;
        }
    }
}
