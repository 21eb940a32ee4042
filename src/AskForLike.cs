using UnityEngine;

/// <summary>
/// Schedules the prompt that asks the player to like the game's Facebook page. It comes up once 8
/// chances have been counted since the last "later", until the player answers yes or "don't ask
/// again".
/// </summary>
public static class AskForLike
{
	private static readonly PromptSchedule m_schedule = new PromptSchedule("afl", 8);

	public static bool TestIfMustShowDialogNow()
	{
		return m_schedule.CountChance();
	}

	public static void UserSelected_Yes()
	{
		m_schedule.SetDone();
		Application.OpenURL("https://www.facebook.com/" + g_Globals.m_facebookPageId);
	}

	public static void UserSelected_DontAskAgain()
	{
		m_schedule.SetDone();
	}

	public static void UserSelected_RemindMeLaterEvent()
	{
		m_schedule.RemindLater();
	}
}
