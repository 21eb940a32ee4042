/*
 * Applies startup device settings once: the first InitQualitySettings call keeps the screen awake,
 * targets 60 frames per second and selects quality level 0, while later calls do nothing.
 */
using UnityEngine;

static public class g_Bootstrap {
	
	// Must match g_Globals.m_gameVersion.
	public const int VERSION_MAJOR = 4;
	public const int VERSION_MINOR = 0;
	
	private static bool m_initialized = false;
	
	public static void InitQualitySettings(){
		if (!m_initialized) {
			m_initialized = true;
			//force the framerate to 60
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			Application.targetFrameRate = 60;
			QualitySettings.SetQualityLevel (0, true);
		}
	}
}
