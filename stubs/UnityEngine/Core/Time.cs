// Stand-in for UnityEngine.Time (Unity engine, not available here): follows EngineLoop.RunFrame; the host gives each
// frame's length, scaled by timeScale.
namespace UnityEngine
{
    public sealed class Time
    {
        internal static double s_time;
        internal static double s_unscaledTime;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get { return (float)s_time; } }
        public static float unscaledTime { get { return (float)s_unscaledTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void BeginFrame(float frameLength)
        {
            frameCount++;
            unscaledDeltaTime = frameLength;
            deltaTime = frameLength * timeScale;
            // fixedDeltaTime follows each frame's scaled length here, whereas Unity keeps it at
            // its set value (0.02 by default) whatever the frame rate; a zero-length or paused
            // frame leaves it unchanged.
            if (deltaTime > 0f) fixedDeltaTime = deltaTime;
            s_time += deltaTime;
            s_unscaledTime += frameLength;
        }

        internal static void ResetState()
        {
            s_time = 0; s_unscaledTime = 0; deltaTime = 0; unscaledDeltaTime = 0; fixedDeltaTime = 0.02f;
            timeScale = 1f; frameCount = 0;
        }
    }
}
