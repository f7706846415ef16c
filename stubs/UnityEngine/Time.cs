// Stand-in for UnityEngine's Time: the clock that EngineLoop advances by each frame's step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double scaledTime, realTime, fixedTime;
        internal static float step;
        internal static bool inFixedUpdate;

        /// <summary>The frame's step times timeScale; fixedDeltaTime inside FixedUpdate.</summary>
        public static float deltaTime => inFixedUpdate ? fixedDeltaTime : step * timeScale;
        public static float unscaledDeltaTime => step;
        public static float time => (float)(inFixedUpdate ? fixedTime : scaledTime);
        public static float unscaledTime => (float)realTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Reset()
        {
            scaledTime = realTime = fixedTime = 0;
            step = 0f;
            inFixedUpdate = false;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
