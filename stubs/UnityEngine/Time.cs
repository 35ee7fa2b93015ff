// Stand-in for the Unity engine's Time: a fixed-step clock driven by StandIn.Step (StandIn.FrameDelta per
// frame, scaled by timeScale; timeScale 0 stalls scaled time, WaitForSeconds, Invoke and tweens).
namespace UnityEngine
{
    public static class Time
    {
        // Kept in double so long runs stay exact enough for "after n seconds" checks.
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_TimeScale = 1f;
        internal static int s_FrameCount;
        internal static double s_LevelLoadTime;

        public static float time { get { return (float)s_Time; } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        /// <summary>
        /// In this stub realtimeSinceStartup follows the stepped unscaled clock, unlike Unity,
        /// where it is real wall-clock time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }
        public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoadTime); } }
        public static float deltaTime { get { return s_DeltaTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        /// <summary>
        /// This stub returns the plain deltaTime, unlike Unity, which smooths the value over recent
        /// frames.
        /// </summary>
        public static float smoothDeltaTime { get { return s_DeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get { return s_FrameCount; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0 ? 0 : value; }
        }

        internal static void Advance(float frameDelta)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = frameDelta;
            s_DeltaTime = frameDelta * s_TimeScale;
            s_UnscaledTime += frameDelta;
            s_Time += s_DeltaTime;
        }

        internal static void Reset(float frameDelta)
        {
            s_Time = 0;
            s_UnscaledTime = 0;
            s_LevelLoadTime = 0;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_DeltaTime = frameDelta;
            s_UnscaledDeltaTime = frameDelta;
            fixedDeltaTime = 0.02f;
        }
    }
}
