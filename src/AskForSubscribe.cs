using UnityEngine;

/// <summary>
/// Schedules the prompt that asks the player to subscribe to the game's news. It comes up once 12
/// chances have been counted since the last "later", until the player answers yes or "don't ask
/// again".
/// </summary>
public static class AskForSubscribe
{
	private static readonly PromptSchedule m_schedule = new PromptSchedule("afs", 12);

	public static bool TestIfMustShowDialogNow()
	{
		return m_schedule.CountChance();
	}

	public static void UserSelected_Yes()
	{
		m_schedule.SetDone();
		Application.OpenURL("http://www.game-site.example/subscribe");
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
