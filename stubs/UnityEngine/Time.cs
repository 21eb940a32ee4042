// Stand-in for UnityEngine.Time: frame-driven clocks, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal static double s_time, s_fixedTime, s_realtime, s_frameStart;
		internal static float s_deltaTime;
		internal static bool s_inFixed;
		static int s_frameCount;

		public static float time => (float)(s_inFixed ? s_fixedTime : s_time);
		public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime => (float)s_fixedTime;
		/// <summary>
		/// Unity reads the system clock for this, while here it follows only the frame deltas and
		/// AdvanceReal.
		/// </summary>
		public static float realtimeSinceStartup => (float)s_realtime;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount => s_frameCount;

		internal static void BeginFrame(float unscaledDelta)
		{
			s_frameCount++;
			s_frameStart += unscaledDelta;
			s_realtime = s_frameStart;
			s_deltaTime = unscaledDelta * timeScale;
			s_time += s_deltaTime;
		}

		// The real clock goes on while a frame runs, between its phases.
		internal static void AdvanceReal(double seconds) => s_realtime += seconds;

		internal static void Reset()
		{
			s_time = s_fixedTime = s_realtime = s_frameStart = 0;
			s_deltaTime = 0f;
			s_inFixed = false;
			s_frameCount = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
		}
	}
}
