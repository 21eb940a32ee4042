using System.Linq;
using UnityEngine;
using Xunit;

// Challenges (list, map, unlock, play) and the bonus stage.
public class ChallengeTests
{
	// The saved state of the challenge at this position of g_ChallengesConfig (challenge num - 1).
	static ChallengeState State(int index) => Player.GetChallenge(index).GetState();

	// From the start, with the story open up to level 5 (the challenges button needs it), down to the challenges list.
	// Its tabs go by order: 01 First Steps (free, world 1), 06 Free Fall 1, 07 Free Fall 2 (30 tokens), 08 world 1's boss.
	static GameRun ToChallenges(int xp = 0)
	{
		var run = new GameRun();
		for (int i = 0; i <= 4; i++) Player.GetLevel(i).Unlock();
		Player.AddXP(xp);
		g_SaveData.Save();
		run.ToMenu().Do("wait 30", "tap ButtonStartChallenges", "wait 120");
		return run;
	}

	[Fact]
	public void TheListShowsEveryChallengeAndOpensOnlyTheUnlockedOnes()
	{
		var run = ToChallenges();
		string list = run.Do("screen");
		Assert.NotNull(GameObject.Find("ChallengeTab_17"));
		Assert.Contains("m_name: First Steps", list);
		Assert.Contains("m_lockedLabel: Beat the boss of world 1 to unlock.", list);
		Assert.Contains("m_tokensLabel: 30 \\token", list);
		// The free challenges were unlocked on the way in; a world's stays locked until its boss is beaten.
		Assert.Equal(ChallengeState.UnlockedNew, State(10));
		Assert.Equal(ChallengeState.Locked, State(0));

		run.Do("tap ChallengeTab_08/Button", "wait 5");
		Assert.DoesNotContain("m_challengeMapTitle", run.Do("screen"));
		run.Do("tap ChallengeTab_01/Button", "wait 5");
		Assert.Contains("m_challengeMapTitle: First Steps", run.Do("screen"));
		// The XP bar's back button: the map to the list, the list to the start screen.
		run.Do("tap ButtonScreenMapReturn", "wait 60");
		Assert.NotNull(GameObject.Find("ChallengeTab_01"));
		run.Do("tap ButtonScreenMapReturn", "wait 60");
		Assert.NotNull(GameObject.Find("ScreenStart"));
	}

	[Fact]
	public void TheMapOpensANewChallengeAndItsFirstLevelGoesToTheSuits()
	{
		var run = ToChallenges();
		run.Do("tap ChallengeTab_01/Button", "wait 5", "tap ButtonUnlockChallenge", "wait 5");
		Assert.Equal(ChallengeState.Unlocked, State(10));
		Assert.Contains("not tappable", run.Do("tap ButtonLevel02"));

		run.Do("tap ButtonLevel01", "wait 5");
		Assert.Equal(10 * g_Globals.m_maxLevelsPerChallenge, g_AllLevels.GetSelChallengeLevelIndex());
		Assert.Contains("WorldName: Level 1", run.Do("screen"));
	}

	[Fact]
	public void ATokensChallengeSendsToTheStoreUntilThePlayerHasTheTokensThenCostsThem()
	{
		var run = ToChallenges();
		run.Do("tap ChallengeTab_07/Button", "wait 5");
		Assert.Contains("m_challengeMapUnlockTokenPriceLabel: 30 \\token", run.Do("screen"));
		run.Do("tap ButtonUnlockChallenge", "wait 5");
		Assert.True(UIStoreScreen.GetStoreState());
		Assert.Equal(ChallengeState.Locked, State(3));

		run.Do("tap ButtonScreenClose", "wait 5");
		Player.AddTokensFree(40);
		int tokens = Player.GetTokens();
		run.Do("tap ButtonUnlockChallenge", "wait 5");
		Assert.Equal(tokens - 30, Player.GetTokens());
		Assert.Equal(ChallengeState.Unlocked, State(3));
		Assert.Contains("Counter: 8", run.Do("screen"));
		new GameRun(run.Data);
		Assert.Equal(ChallengeState.Unlocked, State(3));
		Assert.Equal(tokens - 30, Player.GetTokens());
	}

	// No shipped challenge is unlocked by a suit or follows a free one: the rules, on challenges of their own.
	[Fact]
	public void ASuitChallengeNeedsItsSuitAndItsPreviousPartFinished()
	{
		new GameRun();
		var first = new ChallengeFree(0, 90, 1, 1, ChallengeMode.Normal) { m_challengeIndex = 20 };
		var second = new ChallengeForSuit(0, 90, 2, 1, ChallengeMode.Normal, Gadget.Arrow) { m_challengeIndex = 21, m_prevChallenge = first };
		for (int i = 0; i < 7; i++) Player.GetChallengeLevel(20 * g_Globals.m_maxLevelsPerChallenge + i).SetNewScore(1, Gadget.None, SuitType.Unlocked);
		Player.SuitUnlock(Gadget.Arrow, true);
		Assert.False(second.CanUnlock());
		Player.GetChallengeLevel(20 * g_Globals.m_maxLevelsPerChallenge + 7).SetNewScore(1, Gadget.None, SuitType.Unlocked);
		Assert.True(second.CanUnlock());
		Assert.False(new ChallengeForSuit(0, 91, 1, 1, ChallengeMode.Normal, Gadget.Bomb) { m_challengeIndex = 22 }.CanUnlock());
	}

	// From the list: a challenge's tab, its unlock, its first level, the classic suit and play, to the level in its world's scene.
	static void PlayFirstLevel(GameRun run, string tab)
	{
		run.Do("tap " + tab + "/Button", "wait 5", "tap ButtonUnlockChallenge", "wait 5", "tap ButtonLevel01", "wait 5",
			"tap SuitNone/Buttons/Select", "wait 5", "tap ButtonSuitDetailPlay", "wait 260");
		Assert.Equal(g_Globals.m_sceneGameBase, Application.loadedLevel); // both challenges played here are dressed as world 1
		Assert.Single(Engine.LiveComponents<ControlPlayer>());
	}

	[Fact]
	public void AChallengeLevelIsPlayedInItsWorldsSceneAndItsResultSaved()
	{
		var run = ToChallenges();
		PlayFirstLevel(run, "ChallengeTab_01");
		run.Do("hold ButtonDig 120", "wait 300");
		Assert.Contains("EndOfLevelWorldName: First Steps", run.Do("screen"));

		new GameRun(run.Data);
		Assert.True(Player.GetChallengeLevel(10 * g_Globals.m_maxLevelsPerChallenge).CheckLevelWasFinished());
		Assert.True(Player.GetChallengeLevel(10 * g_Globals.m_maxLevelsPerChallenge).GetHighScore() > 0);
		Assert.True(Player.GetChallengeLevel(10 * g_Globals.m_maxLevelsPerChallenge + 1).IsUnlocked());
	}

	[Fact]
	public void AFreeFallLevelStartsOverWhenThePlayerDies()
	{
		var run = ToChallenges();
		PlayFirstLevel(run, "ChallengeTab_06");
		// Its first level drops the player past a star onto spikes.
		run.Do("hold ButtonDig 10", "wait 10");
		Assert.Equal(1, GridWorld.m_starsTaken);
		run.Do("wait 200");
		ControlPlayer player = Assert.Single(Engine.LiveComponents<ControlPlayer>());
		Assert.False(player.m_isDead);
		Assert.Equal(0, GridWorld.m_starsTaken);
		Assert.Equal(0, GridWorld.m_pointsCounter);
	}

	[Fact]
	public void BeatingAWorldsBossUnlocksItsChallengeOnTheNextVisit()
	{
		var run = ToChallenges();
		Player.GetLevel(7).SetNewScore(100, Gadget.None, SuitType.Unlocked);
		run.Do("key Escape", "wait 5", "tap ButtonStartChallenges", "wait 120");
		Assert.Equal(ChallengeState.UnlockedNew, State(0));
		Assert.DoesNotContain("Beat the boss of world 1", run.Do("screen"));
	}

	[Fact]
	public void ALevelUpPlaysTheBonusStageToItsVictoryAndSavesItsTokens()
	{
		var run = ToChallenges(xp: 100000);
		// A first stage left down the middle and out through the bottom door, its side tokens untaken.
		run.Do("tap ButtonXPBarLevelUp", "wait 260", "hold ButtonDig 300", "wait 400");
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		int tokens = Player.GetTokens(), lives = g_SaveData.m_game.GetLives(), packs = Player.GetStickerPacksToOpen();
		run.Do("tap ButtonStartChallenges", "wait 120", "tap ButtonXPBarLevelUp", "wait 260");
		Assert.Equal(g_Globals.m_sceneBonus, Application.loadedLevel);
		Assert.Equal(2, Player.GetPlayerLevel());
		Assert.Equal(1, GridWorld.m_keysCounter);
		// The stage's two random items stand on two of its three spots: the chest (for the stage's key) and a sticker pack.
		var chest = CellOf(Engine.LiveComponents<ControlBonusChest>().Single());
		var pack = CellOf(Engine.LiveComponents<ControlBonusStamps>().Single());
		Assert.Contains(chest, new[] { (3, 2), (5, 2), (5, 5) });
		Assert.Contains(pack, new[] { (3, 2), (5, 2), (5, 5) });
		Assert.NotEqual(chest, pack);

		// Down the rows of the spots and tokens (2 and 5), each walked end to end, then to the last token, in row 8.
		foreach (int row in new[] { 2, 5 })
		{
			DigTo(run, row);
			Walk(run, 2);
			Walk(run, 6);
		}
		Assert.Equal((1, 0, 1), (GridWorld.m_openedChestsCounter, GridWorld.m_keysCounter, ControlBonusToken.m_totalTokens));
		Assert.True(GridWorld.m_isStampCollectedInGame);
		DigTo(run, 8);
		run.Do("press left");
		Until(run, () => World.m_cutsceneState == CutsceneState.C3_Victory, 120);
		run.Do("release left");
		run.Do("wait 400");
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		Assert.True(Player.GetTokens() >= tokens + 4);
		Assert.Equal(packs + 1, Player.GetStickerPacksToOpen());
		// The stage asks for the list it was left from; the store build's menu opens on Start all the same (UIManagerMain.Start).
		Assert.Equal(GameState.ChallengesList, UIManager.m_levelUpLastGameState);
		int taken = Player.GetTokens();
		new GameRun(run.Data);
		Assert.Equal((taken, packs + 1), (Player.GetTokens(), Player.GetStickerPacksToOpen()));
		Assert.Equal(2, Player.GetPlayerLevel());
		Assert.Equal(lives, g_SaveData.m_game.GetLives());
	}
}
