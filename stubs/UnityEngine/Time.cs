// Stand-in for UnityEngine (core module): Time — scaled and unscaled frame time, advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_Time, s_DeltaTime, s_TimeScale = 1f, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime;
        private static float s_FixedDeltaTime = 0.02f;
        private static int s_FrameCount;
        private static bool s_InFixed;

        // Inside FixedUpdate, time and deltaTime are the fixed step's, as in Unity.
        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? s_FixedDeltaTime : s_DeltaTime;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Mathf.Max(0f, value); }
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static int frameCount => s_FrameCount;
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = Mathf.Max(0.0001f, value); }
        // The accumulated unscaled time, so runs are reproducible.
        public static float realtimeSinceStartup => s_UnscaledTime;

        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            s_FrameCount++;
            s_UnscaledDeltaTime = dt;
            s_UnscaledTime += dt;
            // Unlike Unity, which caps deltaTime at Time.maximumDeltaTime, a long step here passes
            // through uncapped and is only scaled by timeScale.
            s_DeltaTime = dt * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-5f) { s_InFixed = false; return false; }
            s_FixedTime += s_FixedDeltaTime;
            s_InFixed = true;
            return true;
        }

        internal static void EndFixed() => s_InFixed = false;

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = 0f;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_FrameCount = 0;
            s_InFixed = false;
        }
    }
}
