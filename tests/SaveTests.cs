/*
 * Fills one player's save through the game's save objects (a level's score, star and unlock, extra
 * tokens, muted music, a language and a used life), saves it, then starts a second GameRun on the
 * same data folder and checks that each value was loaded back.
 */
using Xunit;

public class SaveTests
{
	[Fact]
	public void ProgressTokensOptionsAndLivesSurviveARestart()
	{
		var run = new GameRun();
		PlayerSaveData p = g_SaveData.m_curPlayer;
		p.GetLevel(0).Unlock();
		p.GetLevel(0).SetNewScore(1234, Gadget.None, SuitType.Unlocked);
		p.GetLevel(0).SetStar(0);
		p.GetLevel(1).Unlock();
		// The expected total is read before the gift, so it is whatever the new save starts with
		// plus 77.
		int tokens = p.GetTokens() + 77;
		p.AddTokensFree(77);
		g_SaveData.m_game.SetMusicMute(true);
		g_SaveData.m_game.SetLanguageIndex(2);
		g_SaveData.m_game.UseLife();
		int lives = g_SaveData.m_game.GetLives();
		g_SaveData.Save();

		new GameRun(run.Data);
		// p is fetched again, so the checks read the player that the restart loaded.
		p = g_SaveData.m_curPlayer;
		Assert.Equal(1234, p.GetLevel(0).GetHighScore());
		Assert.True(p.GetLevel(0).HasStar(0));
		Assert.True(p.GetLevel(1).IsUnlocked());
		Assert.Equal(tokens, p.GetTokens());
		Assert.True(g_SaveData.m_game.IsMusicMute());
		Assert.Equal(2, g_SaveData.m_game.GetLanguageIndex());
		Assert.Equal(lives, g_SaveData.m_game.GetLives());
		Assert.True(lives < g_SaveData.m_game.GetMaxLives());
	}
}
