using UnityEngine;

/// <summary>
/// Schedules the prompt that presents another of the maker's games (NewGame), one game at a time.
/// It comes up once 3 chances have been counted since the last "later" or "yes", until the player
/// answers "don't ask again". Games without a URL are skipped.
/// </summary>
public static class AskForNewGame
{
	private const string m_prefsCount = "afn_count";
	private const string m_prefsDone = "afn_done";
	private const string m_prefsGame = "afn_game";
	private const int m_showAfter = 3;

	public static bool TestIfMustShowDialogNow()
	{
		if (PlayerPrefs.GetInt(m_prefsDone, 0) != 0)
			return false;
		int count = PlayerPrefs.GetInt(m_prefsCount, 0) + 1;
		PlayerPrefs.SetInt(m_prefsCount, count);
		return count >= m_showAfter && GetNewGameURL(GetNewGameToShow()).Length > 0;
	}

	// After "yes" the next game is offered the next time.
	public static void UserSelected_Yes()
	{
		ShowNewGamePage(GetNewGameToShow());
		SeekNextGameToShow();
		PlayerPrefs.SetInt(m_prefsCount, 0);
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
