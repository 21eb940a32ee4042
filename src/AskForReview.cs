using UnityEngine;

/// <summary>
/// Schedules the prompt that asks the player to rate the game in the store. It comes up once 5
/// chances have been counted since the last "later", until the player answers yes or "don't ask
/// again".
/// </summary>
public static class AskForReview
{
	private static readonly PromptSchedule m_schedule = new PromptSchedule("afr", 5);

	public static bool TestIfMustShowDialogNow()
	{
		return m_schedule.CountChance();
	}

	public static void UserSelected_Yes()
	{
		m_schedule.SetDone();
		Application.OpenURL("market://details?id=" + g_Globals.m_gameBundleId);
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
