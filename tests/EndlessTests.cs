using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Endless mode from the main menu: the lobby, the suit picking, the run (scene 21) and its end.
public class EndlessTests
{
	static GridWorldEndless World => Camera.main.GetComponent<GridWorldEndless>();
	static int Row => Mathf.RoundToInt(-Hero.transform.position.y);

	// Endless opens with story level 7; tokens to unlock suits with.
	static GameRun Menu(Action setUp = null)
	{
		var run = new GameRun();
		for (int i = 0; i <= 6; i++) Player.GetLevel(i).Unlock();
		Player.AddTokensFree(500);
		setUp?.Invoke();
		return run.ToMenu();
	}

	// A suit's page from its card, unlocked with tokens when not owned, then picked (or dropped) with its select button.
	static string Pick(GameRun run, Gadget suit)
	{
		run.Do("tap Suit" + suit + "/Buttons/Select", "wait 10");
		if (g_SaveData.m_game.GetSuitState(suit) == SuitState.Locked)
			run.Do("tap ButtonSuitDetailUnlockTokens", "wait 10", "tap ButtonStoreCompletedDone", "wait 10");
		return run.Do("tap ButtonSuitDetailSelect", "wait 10");
	}

	// From the menu into a run: the lobby, its play button, Arrow and Bomb picked besides the Classic suit, play.
	static GameRun Endless(Action setUp = null)
	{
		GameRun run = Menu(setUp);
		run.Do("tap ButtonStartEndlessMode", "wait 200", "tap ButtonPlayEndless", "wait 30");
		Pick(run, Gadget.Arrow);
		Pick(run, Gadget.Bomb);
		run.Do("tap m_suitsEndlessButton", "wait 200");
		Assert.Equal(g_Globals.m_sceneEndless, Application.loadedLevel);
		return run;
	}

	// Digs down the left column (x = -3, where no block has stone) to the row; the row of an enemy's corridor is entered
	// only while its enemies are away on the right. Stops early at a death or a cutscene (the end of the stretch).
	static void DigTo(GameRun run, int row)
	{
		for (int i = 0; i < 5 && Hero.transform.position.x > -2.5f; i++) run.Do("hold left 20");
		for (int i = 0; i < 500 && Row < row && !Hero.m_isDead && World.m_cutsceneState == CutsceneState.None; i++)
		{
			bool danger = Engine.LiveComponents<ControlEnemy>().Any(e => e.enabled && Mathf.Abs(-e.transform.position.y - Row - 1.5f) < 1.2f && e.transform.position.x < 1f);
			run.Do(danger || !Hero.m_onGround ? "wait 4" : "hold dig 12"); // one dig a step, on the ground
		}
	}

	// Walks into the highest enemy below the rows yet dug: down to the row above its corridor, into the corridor and along it.
	static void MeetEnemy(GameRun run)
	{
		int row = Engine.LiveComponents<ControlEnemy>().Where(e => e.enabled).Select(e => Mathf.RoundToInt(-e.transform.position.y)).Where(r => r > GridWorld.m_distanceCounter + 1).Min();
		DigTo(run, row - 1);
		for (int i = 0; i < 100 && !Hero.m_isDead; i++) run.Do(Row < row ? "hold dig 10" : "hold right 10");
		Assert.True(Hero.m_isDead);
	}

	// One step right from the start, then down through the gem of the first row to the second (the begin block is always
	// the same).
	static void TakeTheFirstGem(GameRun run)
	{
		run.Do("hold right 3", "wait 20", "hold dig 12", "wait 20", "hold dig 12", "wait 20");
		Assert.True(GridWorld.m_gemsCounter > 0);
	}

	// Signed in to Facebook (as a login leaves the save), with a friend whose save, with this record, came in by a sync.
	static void Friend(int record)
	{
		Player.GetFacebook().SetId("1001");
		Player.GetFacebook().SetName("Me");
		var friend = new PlayerSaveData();
		friend.GetFacebook().SetName("Ann");
		friend.SetEndlessRecord(record);
		g_SaveData.SetPlayerDataByFbId("2002", friend);
	}

	static string[] Tabs(string grid) => GameObject.Find(grid).transform.Cast<Transform>().Select(t => t.GetComponent<EndlessTab>())
		.Where(t => t != null).Select(t => $"{t.m_place.text} {t.m_name.text} {t.m_distance.text}{(t.m_selfTab.gameObject.activeSelf ? " (me)" : "")}").ToArray();

	[Fact]
	public void TheLobbyListsTheFriendsRecordsBestFirst()
	{
		GameRun run = Menu(() => { Friend(90); Player.SetEndlessRecord(40); });
		run.Do("tap ButtonStartEndlessMode", "wait 200");
		Assert.Equal(new[] { "1 Ann 90 m", "2 Me 40 m (me)" }, Tabs("m_endlessModeFriendGrid"));
	}

	[Fact]
	public void PlayWantsThreeOwnedSuitsPicked()
	{
		GameRun run = Menu();
		run.Do("tap ButtonStartEndlessMode", "wait 200", "tap ButtonPlayEndless", "wait 30");
		Assert.Contains("not found: ButtonSuitDetailSelect", run.Do("tap SuitBomb/Buttons/Select", "wait 10", "tap ButtonSuitDetailSelect"));
		run.Do("tap ButtonScreenClose", "wait 10");
		Pick(run, Gadget.Arrow);
		Assert.Contains("not tappable: m_suitsEndlessButton", run.Do("tap m_suitsEndlessButton")); // Classic and Arrow
		Pick(run, Gadget.Bomb);
		run.Do("tap m_suitsEndlessButton", "wait 200");
		Assert.Equal(g_Globals.m_sceneEndless, Application.loadedLevel);
		Assert.Equal(new[] { Gadget.None, Gadget.Arrow, Gadget.Bomb }, World.m_selectedSuits);
		Assert.Contains(g_Globals.m_gadget, World.m_selectedSuits);
	}

	[Fact]
	public void TheRunIsTheBeginThenABlockOfAPickedSuitAfterEachPowerUpThenTheEnder()
	{
		Endless();
		LevelData level = g_AllLevels.GetSelLevel();
		int[,] scenery = level.GetSceneryLayer().m_tiles, entities = level.GetEntitiesLayer().m_tiles, ia = level.GetIALayer().m_tiles;
		int h = scenery.GetLength(0);
		int[] Rows(int[,] t, int from, int n) => Enumerable.Range(from, n).SelectMany(y => Enumerable.Range(0, 9).Select(x => t[y, x])).ToArray();
		Assert.Equal(Rows(g_AllLevels.m_endlessBegin.GetSceneryLayer().m_tiles, 0, 5), Rows(scenery, 0, 5));
		Assert.Equal(Rows(g_AllLevels.m_endlessEnder.GetSceneryLayer().m_tiles, 0, 5), Rows(scenery, h - 5, 5));
		// Each block comes after its power-up glue, which gives the block's suit.
		Gadget[] powers = Enumerable.Range(0, h).SelectMany(y => Enumerable.Range(0, 9).Where(x => entities[y, x] == 79).Select(x => (Gadget)(ia[y, x] - 80))).ToArray();
		Assert.Equal(World.m_numberOfBlocks, powers.Length);
		Assert.All(powers, suit => Assert.Contains(suit, World.m_selectedSuits));
		Assert.Equal(powers.Length, Engine.LiveComponents<ControlSuitsPower>().Count());
	}

	[Fact]
	public void ASuitPowerUpSwitchesTheSuit()
	{
		GameRun run = Endless();
		Gadget start = g_Globals.m_gadget;
		ControlSuitsPower power = Engine.LiveComponents<ControlSuitsPower>().OrderBy(p => p.m_suit == start).ThenByDescending(p => p.transform.position.y).First();
		Gadget suit = power.m_suit;
		ControlPlayer before = Hero;
		DigTo(run, Mathf.RoundToInt(-power.transform.position.y));
		for (int i = 0; i < 10 && Hero == before; i++) run.Do("hold right 10");
		Assert.Equal(suit, g_Globals.m_gadget);
		Assert.NotSame(before, Hero);
		Assert.Equal("ControlSuit" + suit, Hero.m_controlSuit.GetType().Name);
	}

	[Fact]
	public void TheDistanceHudCountsTheRowsDug()
	{
		GameRun run = Endless();
		DigTo(run, 10);
		run.Do("wait 60");
		Assert.Equal(Row, GridWorld.m_distanceCounter);
		Assert.Contains($"DistanceLabel: {GridWorld.m_distanceCounter} m", run.Do("screen"));
	}

	[Fact]
	public void AtTheBottomTheNextStretchIsHarderAndLaterInTheDay()
	{
		GameRun run = Endless();
		LevelData first = g_AllLevels.GetSelLevel();
		DigTo(run, 1000);
		Assert.Equal(CutsceneState.CE2_EndlessEnd, World.m_cutsceneState);
		int reached = GridWorld.m_distanceCounter;
		run.Do("wait 180");
		Assert.NotSame(first, g_AllLevels.GetSelLevel());
		Assert.Equal(reached, GridWorld.m_distanceOffset);
		Assert.Equal(0.1f, GridWorldEndless.m_endlessDifficultyLevel, 3);
		Assert.Equal(1, WorldEndlessRenderSettings.GetRenderSettingsIndex());
		Assert.Equal(Camera.main.GetComponent<WorldEndlessRenderSettings>().m_renderSettings[1].m_ambientLight, RenderSettings.ambientLight);
		DigTo(run, 4);
		run.Do("wait 30");
		Assert.Equal(reached + Row, GridWorld.m_distanceCounter);
	}

	[Fact]
	public void AStampTakenInAStretchIsAStickerPackWhenTheNextLoadsAndTheBlocksHoldNoTokens()
	{
		GameRun run = Endless();
		int tokens = Player.GetTokens();
		DigTo(run, 1000);
		Assert.True(GridWorld.m_isStampCollectedInGame);
		Until(run, () => World.m_cutsceneState == CutsceneState.None); // the next stretch has started
		Assert.Equal(1, Player.GetStickerPacksToOpen());
		run.Do("tap ButtonSettings", "tap ButtonPauseEndlessEnd"); // the run's end saves it
		Until(run, () => HudState == InGameState.EndOfLevelHighScore);
		g_SaveData.Load();
		Assert.Equal((1, 0, tokens), (Player.GetStickerPacksToOpen(), GridWorld.m_tokensCounter, Player.GetTokens()));
	}

	[Fact]
	public void AFriendsRecordIsMarkedUntilPassed()
	{
		GameRun run = Endless(() => Friend(14));
		AnimRecordTab mark = Engine.LiveComponents<AnimRecordTab>().Single();
		Assert.Equal(("Ann", "14"), (mark.m_recordNameLabel.text, mark.m_recordDistanceLabel.text));
		DigTo(run, 16);
		run.Do("wait 90");
		Assert.Empty(Engine.LiveComponents<AnimRecordTab>()); // passed: its fanfare, then it faded away
	}

	[Fact]
	public void PauseHoldsTheRunUntilResumed()
	{
		GameRun run = Endless();
		DigTo(run, 3);
		run.Do("tap ButtonSettings");
		Assert.Equal((InGameState.Pause, 0f), (HudState, Time.timeScale));
		Vector3 at = Hero.transform.position;
		run.Do("hold dig 60");
		Assert.Equal(at, Hero.transform.position);
		run.Do("tap ButtonPauseEndlessResume", "hold dig 40");
		Assert.Equal((InGameState.Playing, 1f), (HudState, Time.timeScale));
		Assert.True(Hero.transform.position.y < at.y);
	}

	[Fact]
	public void OutOfHeartsTheRunGoesOnForTokens()
	{
		GameRun run = Endless(() => g_SaveData.m_game.BuyExtraEnergy()); // three hearts
		for (int i = 0; i < 3; i++)
		{
			MeetEnemy(run);
			run.Do("wait 200");
		}
		Assert.Equal(InGameState.Continue, HudState);
		Assert.Contains("LabelPrize: 10\\token", run.Do("screen"));
		int tokens = Player.GetTokens();
		Assert.DoesNotContain("Exception", run.Do("tap ButtonContinue", "wait 90")); // past the blink of the heart lost last
		Assert.Equal(InGameState.Playing, HudState);
		Assert.Equal(tokens - 10, Player.GetTokens());
		Assert.Equal(g_SaveData.m_game.GetInitialHearts(), GridWorld.m_lifeCur);
		Assert.False(Hero.m_isDead);
	}

	// An enemy shot from the bottom of the left column (points, no gem), then the hearts lost to enemies: ended from the
	// continue screen, the count still gives the points as XP.
	[Fact]
	public void EndedOutOfHeartsTheCountStillGivesThePointsAsXp()
	{
		GameRun run = Endless();
		DigTo(run, Engine.LiveComponents<ControlEnemy>().Select(e => Mathf.RoundToInt(-e.transform.position.y)).Where(r => r > 1).Min());
		run.Do("press right", "wait 1", "release right");
		Super(run, 120);
		for (int i = 0; i < 3 && HudState != InGameState.Continue; i++)
		{
			MeetEnemy(run);
			run.Do("wait 200");
		}
		int points = GridWorld.m_pointsCounter, xp = Player.GetXP();
		Assert.True(points > 0 && GridWorld.m_gemsCounter == 0 && GridWorld.m_lifeCur == 0);
		run.Do("tap ButtonContinueEndlessEnd");
		for (int i = 0; i < 30 && HudState != InGameState.EndOfLevelHighScore; i++) run.Do("wait 30");
		Assert.Equal(xp + points, Player.GetXP());
	}

	[Fact]
	public void TheEndCountGivesTheXpSavesTheRecordAndRanksIt()
	{
		GameRun run = Endless();
		TakeTheFirstGem(run);
		int points = GridWorld.m_pointsCounter, gems = GridWorld.m_gemsCounter, hearts = GridWorld.m_lifeCur, distance = GridWorld.m_distanceCounter, xp = Player.GetXP();
		Assert.True(gems > 0 && distance > 0);
		run.Do("tap ButtonSettings", "tap ButtonPauseEndlessEnd");
		for (int i = 0; i < 30 && HudState != InGameState.EndOfLevelHighScore; i++) run.Do("wait 30");
		Assert.Equal(InGameState.EndOfLevelHighScore, HudState);
		Assert.Equal(xp + points + gems + 1000 * hearts, Player.GetXP());
		Assert.Equal(distance, Player.GetEndlessRecord());
		string screen = run.Do("screen");
		Assert.Contains($"EndOfLevelScoreLabel: {distance} m", screen);
		Assert.Contains("EndOfLevelNewHighScoreLabel: " + Localization.Localize("EndOfLevel_NewHighScore"), screen);
		Assert.Equal(new[] { $"1 {Localization.Localize("XPBar_WelcomeBack_Offline")} {distance} m (me)" }, Tabs("EndOfLevelRankingGrid"));
		run.Do("tap ButtonNext", "wait 200"); // to the start screen (the store build drops the lobby as start state)
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		run.Do("tap ButtonStartEndlessMode", "wait 200");
		Assert.Equal(new[] { $"1 {Localization.Localize("XPBar_WelcomeBack_Offline")} {distance} m (me)" }, Tabs("m_endlessModeFriendGrid"));
	}

	[Fact]
	public void RestartStartsAnewAndTheLevelSelectGoesBackToTheMenu()
	{
		GameRun run = Endless();
		GridWorldEndless first = World;
		TakeTheFirstGem(run);
		int lives = g_SaveData.m_game.GetLives();
		run.Do("tap ButtonSettings", "tap ButtonRestart", "wait 150");
		Assert.Equal(g_Globals.m_sceneEndless, Application.loadedLevel);
		Assert.NotSame(first, World);
		Assert.Equal((InGameState.Playing, 0, 0, lives - 1), (HudState, GridWorld.m_gemsCounter, GridWorld.m_distanceCounter, g_SaveData.m_game.GetLives()));
		run.Do("tap ButtonSettings", "tap ButtonInGameLevelSelect", "wait 200");
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		Assert.NotNull(GameObject.Find("ScreenStart")); // the store build opens the menu on its start screen
	}
}
