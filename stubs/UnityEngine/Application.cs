// Stand-in for UnityEngine.Application and AsyncOperation: the Android build, scene loads handed to Engine.
namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isEditor => false;
		public static string persistentDataPath => Engine.DataPath;
		public static string installerName => "host";
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static int loadedLevel => Engine.s_loadedLevel;

		// The scene is loaded at the end of the frame.
		public static void LoadLevel(int index) => Engine.s_pendingLevel = index;

		// Progress reaches 0.9 over three frames; the scene loads at the end of a frame once allowSceneActivation is set.
		public static AsyncOperation LoadLevelAsync(int index)
		{
			var op = new AsyncOperation { m_level = index };
			Engine.s_asyncOps.Add(op);
			return op;
		}

		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.QuitRequested = true;
		}
	}

	public class AsyncOperation
	{
		internal int m_level;
		internal float m_progress;
		internal bool m_done;

		public bool isDone => m_done;
		public float progress => m_progress;
		public bool allowSceneActivation { get; set; } = true;
	}
}
