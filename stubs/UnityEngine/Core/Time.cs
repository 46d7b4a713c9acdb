// Stand-in for UnityEngine.Time (Unity engine): simulated, deterministic time set by the engine's frame loop.
namespace UnityEngine
{
    public static class Time
    {
        internal static float timeValue;
        internal static float deltaValue;
        internal static float unscaledTimeValue;
        internal static float unscaledDeltaValue;
        internal static float fixedTimeValue;
        internal static float fixedDeltaValue = 0.02f;
        internal static float timeScaleValue = 1f;
        internal static float maximumDeltaValue = 1f / 3f;
        internal static double realtime;
        internal static double timeExact;
        internal static double unscaledTimeExact;
        internal static double fixedTimeExact;
        internal static int frame;
        internal static bool inFixedStep;

        public static float time { get { return inFixedStep ? fixedTimeValue : timeValue; } }

        public static float deltaTime { get { return inFixedStep ? fixedDeltaValue : deltaValue; } }

        public static float unscaledTime { get { return unscaledTimeValue; } }

        public static float unscaledDeltaTime { get { return unscaledDeltaValue; } }

        public static float fixedTime { get { return fixedTimeValue; } }

        /// <summary>
        /// Returns a stored value that changes only when the frame loop sets it, so it stays the
        /// same within a frame, unlike Unity, where each read gives the real time elapsed.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)realtime; } }

        public static float fixedDeltaTime
        {
            get { return fixedDeltaValue; }
            set { fixedDeltaValue = value > 0.0001f ? value : 0.0001f; }
        }

        public static float timeScale
        {
            get { return timeScaleValue; }
            set { timeScaleValue = value < 0f ? 0f : value; }
        }

        public static float maximumDeltaTime
        {
            get { return maximumDeltaValue; }
            set { maximumDeltaValue = value; }
        }
    }
}
