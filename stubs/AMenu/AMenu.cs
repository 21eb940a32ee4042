// Stands in for the AMenu ad/channel SDK: the store build (off_ctr), showing no ads and granting nothing.
using UnityEngine;

public class AMenu : MonoBehaviour
{
	public static bool off_ctr = true;
	public static bool debugRaycast;

	static AMenu s_instance;
	public static AMenu mInstance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new GameObject("AMenu").AddComponent<AMenu>();
				DontDestroyOnLoad(s_instance.gameObject);
			}
			return s_instance;
		}
	}

	void Awake()
	{
		if (s_instance == null)
			s_instance = this;
	}

	public static bool IsFreeToken1Aevalible() { return false; }
	public static bool IsFreeToken2Aevalible() { return false; }

	public static void showToast(string text) { Debug.Log("AMenu toast: " + text); }
	public static void LogString(string text) { Debug.Log("AMenu: " + text); }

	public void showVideo(int place, int arg) { Debug.Log("AMenu showVideo " + place + "," + arg + " (no ad, nothing granted)"); }
	public void showInterstitial(int place, int arg) { Debug.Log("AMenu showInterstitial " + place + "," + arg); }
	public void showBanner(int place, int arg) { Debug.Log("AMenu showBanner " + place + "," + arg); }
	public void hideBanner() { Debug.Log("AMenu hideBanner"); }
	public void showExit() { Debug.Log("AMenu showExit"); }
}
