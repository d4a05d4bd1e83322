// Stand-in for the engine's Time (UnityEngine): a fixed 1/60 s frame step advanced by Host.Step, so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        public const float Step = 1f / 60f;
        internal static double now, unscaledNow, fixedNow, levelLoadNow;
        internal static bool inFixedStep;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = Step;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : Step * timeScale;
        public static float unscaledDeltaTime => Step;
        public static float time => inFixedStep ? (float)fixedNow : (float)now;
        public static float unscaledTime => (float)unscaledNow;
        public static float fixedTime => (float)fixedNow;
        public static float realtimeSinceStartup => (float)unscaledNow;
        public static float timeSinceLevelLoad => (float)(now - levelLoadNow);
        public static int frameCount { get; internal set; }

        // Counts Host.Reset calls, so input stand-ins can drop state set before the last one.
        internal static int resets;

        internal static void ResetClock()
        {
            resets++;
            now = unscaledNow = fixedNow = levelLoadNow = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = Step;
            inFixedStep = false;
        }
    }
}
