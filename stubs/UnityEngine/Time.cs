// Stand-in for Unity (absent here): Time, the clock that StandIn.Tick advances.
namespace UnityEngine
{
    public static partial class Time
    {
        internal static bool s_InFixedStep;
        static float s_DeltaTime = 0.02f;

        public static float time { get; internal set; }
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }

        internal static void BeginFrame(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            realtimeSinceStartup += delta;
            s_DeltaTime = delta * timeScale;
            time += s_DeltaTime;
            timeSinceLevelLoad += s_DeltaTime;
            // Each frame's delta overwrites fixedDeltaTime here, unlike Unity, where
            // fixedDeltaTime keeps its set value until code changes it.
            fixedDeltaTime = delta;
        }

        internal static void AdvanceFixed()
        {
            fixedTime += fixedDeltaTime;
            fixedUnscaledTime += fixedDeltaTime;
        }
    }
}
