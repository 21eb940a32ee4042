using UnityEngine;

/// <summary>
/// Schedules the prompt that asks the player to like the game's Facebook page. It comes up once 8
/// chances have been counted since the last "later", until the player answers yes or "don't ask
/// again".
/// </summary>
public static class AskForLike
{
	private const string m_prefsCount = "afl_count";
	private const string m_prefsDone = "afl_done";
	private const int m_showAfter = 8;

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
		Application.OpenURL("https://www.facebook.com/" + g_Globals.m_facebookPageId);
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
