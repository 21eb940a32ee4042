using UnityEngine;

/// <summary>
/// Schedules the prompt that asks the player to subscribe to the game's news. It comes up once 12
/// chances have been counted since the last "later", until the player answers yes or "don't ask
/// again".
/// </summary>
public static class AskForSubscribe
{
	private const string m_prefsCount = "afs_count";
	private const string m_prefsDone = "afs_done";
	private const int m_showAfter = 12;

	public static bool TestIfMustShowDialogNow()
	{
		if (PlayerPrefs.GetInt(m_prefsDone, 0) != 0)
			return false;
		int count = PlayerPrefs.GetInt(m_prefsCount, 0) + 1;
		PlayerPrefs.SetInt(m_prefsCount, count);
		return count >= m_showAfter;
	}

	public static void UserSelected_Yes()
	{
		PlayerPrefs.SetInt(m_prefsDone, 1);
		Application.OpenURL("http://www.game-site.example/subscribe");
	}

	public static void UserSelected_DontAskAgain()
	{
		PlayerPrefs.SetInt(m_prefsDone, 1);
	}

	public static void UserSelected_RemindMeLaterEvent()
	{
		PlayerPrefs.SetInt(m_prefsDone, 0);
		PlayerPrefs.SetInt(m_prefsCount, 0);
	}
}
