// Stand-in for UnityEngine.Time (Unity engine): simulated time, 1/30 s a frame, advanced by Host.Frame.
namespace UnityEngine
{
    public static class Time
    {
        const double Step = 1.0 / 30;
        static double scaled, unscaled, levelStart;
        static int frames;

        public static float time => (float)scaled;
        public static float deltaTime => (float)(Step * timeScale);
        public static float fixedDeltaTime => (float)Step;
        public static float unscaledTime => (float)unscaled;
        /// <summary>
        /// Follows the simulated clock in this stub, unlike Unity, where it reads the real time
        /// elapsed since startup.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaled;
        public static float timeSinceLevelLoad => (float)(scaled - levelStart);
        public static int frameCount => frames;
        public static float timeScale { get; set; } = 1;

        internal static void Advance()
        {
            frames++;
            unscaled += Step;
            scaled += Step * timeScale;
        }

        internal static void LevelLoaded() => levelStart = scaled;

        internal static void Reset()
        {
            scaled = unscaled = levelStart = 0;
            frames = 0;
            timeScale = 1;
        }
    }
}
