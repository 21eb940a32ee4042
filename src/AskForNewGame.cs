using UnityEngine;

/// <summary>
/// Schedules the prompt that presents another of the maker's games (NewGame), one game at a time.
/// It comes up once 3 chances have been counted since the last "later" or "yes", until the player
/// answers "don't ask again". Games without a URL are skipped.
/// </summary>
public static class AskForNewGame
{
	private static readonly PromptSchedule m_schedule = new PromptSchedule("afn", 3);
	private const string m_prefsGame = "afn_game";

	public static bool TestIfMustShowDialogNow()
	{
		return m_schedule.CountChance() && GetNewGameURL(GetNewGameToShow()).Length > 0;
	}

	// After "yes" the next game is offered the next time.
	public static void UserSelected_Yes()
	{
		ShowNewGamePage(GetNewGameToShow());
		SeekNextGameToShow();
		m_schedule.RestartCount();
	}

	public static void UserSelected_DontAskAgain()
	{
		m_schedule.SetDone();
	}

	public static void UserSelected_RemindMeLaterEvent()
	{
		m_schedule.RemindLater();
	}

	public static NewGame GetNewGameDefault()
	{
		return NewGame.Game1;
	}

	public static NewGame GetNewGameToShow()
	{
		int count = System.Enum.GetValues(typeof(NewGame)).Length;
		return (NewGame)(((PlayerPrefs.GetInt(m_prefsGame, (int)GetNewGameDefault()) % count) + count) % count);
	}

	/// <summary>
	/// Moves to the next game that has a URL; with none, it stays where it was after one lap.
	/// </summary>
	public static void SeekNextGameToShow()
	{
		int count = System.Enum.GetValues(typeof(NewGame)).Length;
		for (int i = 0; i < count; i++)
		{
			PlayerPrefs.SetInt(m_prefsGame, ((int)GetNewGameToShow() + 1) % count);
			if (GetNewGameURL(GetNewGameToShow()).Length > 0)
				break;
		}
	}

	/// <summary>
	/// Store page of the game, or an empty string when it has none on this platform.
	/// </summary>
	public static string GetNewGameURL(NewGame game)
	{
		return "http://www.game-site.example/games/" + game.ToString().ToLower();
	}

	public static void ShowNewGamePage(NewGame game)
	{
		string url = GetNewGameURL(game);
		if (url.Length > 0)
			Application.OpenURL(url);
	}
}
