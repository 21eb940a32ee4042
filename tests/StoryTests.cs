using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Story levels from the main menu to their end: each job from the host's start, typed to the host.
public class StoryTests
{
	// A new game whose save opens the first `levels` story levels (setUp changes the save first), at the main menu.
	static GameRun Game(int levels = 0, Action setUp = null)
	{
		var run = new GameRun();
		for (int i = 0; i < levels; i++) Player.GetLevel(i).Unlock();
		setUp?.Invoke();
		g_SaveData.Save();
		return run.ToMenu();
	}

	// The level at this index played once, with these stars taken.
	static void Played(int index, params int[] stars)
	{
		Player.GetLevel(index).SetNewScore(1000, Gadget.None, SuitType.Unlocked);
		foreach (int s in stars) Player.GetLevel(index).SetStar(s);
	}

	static T[] Live<T>() where T : Component => Engine.LiveComponents<T>().ToArray();

	static bool Checked(string path) => GameObject.Find(path).GetComponent<UICheckbox>().isChecked;

	[Fact]
	public void PlayGoesDownToTheMapWhoseWorldsTurnAndWhoseLevelsShowTheirStarsAndLocks()
	{
		var run = Game(2, () => Played(0, 0, 2));
		string map = run.Do("tap ButtonPlay", "wait 200", "screen");
		Assert.Contains("m_mapWorldName: " + Localization.Localize("Map_World_Name_1"), map);
		Assert.True(Checked("ButtonLevel01/Unlocked/Star_1") && !Checked("ButtonLevel01/Unlocked/Star_2") && Checked("ButtonLevel01/Unlocked/Star_3"));
		Assert.True(Shown("ButtonLevel03/Locked"));
		Assert.Contains("not tappable", run.Do("tap ButtonLevel03"));

		Assert.Contains("m_mapWorldName: " + Localization.Localize("Map_World_Name_2"), run.Do("tap ButtonMapNext", "wait 60", "screen"));
		Assert.True(Shown("PanelLevelLocked") && !Shown("PanelLevelList"));
		Assert.Contains("m_mapWorldName: " + Localization.Localize("Map_World_Name_1"), run.Do("tap ButtonMapPrev", "wait 60", "screen"));
		run.Do("tap ButtonLevel02", "wait 60");
		Assert.Equal(1, g_AllLevels.GetSelLevelIndex());
		Assert.True(Shown("ScreenSuits"));
	}

	[Fact]
	public void TheNextWorldOpensOnTheMapOnceItsLastLevelHasAStarAndTheStarsPayItsPrice()
	{
		// Every star of world 1 but its last level's: enough normal stars, one golden star of the two asked.
		var run = Game(9, () => { for (int i = 0; i < 7; i++) for (int j = 0; j < 3; j++) Player.GetLevel(i).SetStar(j); });
		string locked = run.Do("tap ButtonPlay", "wait 200", "tap ButtonMapNext", "wait 60", "screen");
		Assert.Contains("Counter: " + g_Globals.m_worldStarPrice[1], locked);
		Assert.Contains("CounterGold: " + g_Globals.m_worldGoldenStarPrice[1], locked);
		Assert.Equal(WorldState.Locked, Player.GetWorld(1).GetState());

		run.Do("tap ButtonMapPrev", "wait 60", "tap ButtonScreenMapReturn", "wait 60");
		Player.GetLevel(7).SetStar(2);   // its golden star
		run.Do("tap ButtonPlay", "wait 200");
		Assert.Equal(WorldState.UnlockedNew, Player.GetWorld(1).GetState());
		run.Do("wait 150");    // the map turns to the new world by itself
		Assert.Equal(2, g_AllWorlds.GetSelWorldNum());
		Assert.True(Shown("PanelLevelUnlock"));
		run.Do("tap ButtonUnlockWorld", "wait 70");   // its first level's button opens after a second
		Assert.True(Shown("PanelLevelList") && Shown("ButtonLevel01/Unlocked") && !Shown("ButtonLevel01/Locked"));
		run.Do("tap ButtonLevel01", "wait 60");
		Assert.Equal(8, g_AllLevels.GetSelLevelIndex());
	}

	[Fact]
	public void ASuitIsPickedBeforeALevelAndWornInItButWithNoLivesLeftTheStoreOpensOnOutOfLives()
	{
		var run = Game(6, () =>
		{
			Player.SuitUnlock(Gadget.Arrow, true);
			while (g_SaveData.m_game.GetLives() > 0) g_SaveData.m_game.UseLife();
		});
		UIStoreScreen store = UIStoreScreen.m_instance;
		run.Do("tap ButtonPlay", "wait 200", "tap ButtonLevel06", "wait 60", "tap SuitArrow/Buttons/Select", "wait 5");
		Assert.True(store.m_screenSuitDetails.m_buttonSetPlay.activeInHierarchy);
		run.Do("tap ButtonSuitDetailPlay", "wait 60");
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		Assert.True(store.m_screenGetLives.m_base.activeInHierarchy);

		run.Do("tap m_items0/ButtonPress", "wait 5");   // a refill for tokens
		Assert.Equal(g_SaveData.m_game.GetMaxLives(), g_SaveData.m_game.GetLives());
		run.Do("tap SuitArrow/Buttons/Select", "wait 5", "tap ButtonSuitDetailPlay", "wait 200");
		Assert.Equal(g_Globals.m_sceneGameBase, Application.loadedLevel);
		Assert.NotNull(World.m_playerInstance.GetComponent<ControlSuitArrow>());
		Assert.Equal(Gadget.Arrow, g_SaveData.m_game.GetLastSelSuit());
		Assert.Equal(g_SaveData.m_game.GetMaxLives() - 1, g_SaveData.m_game.GetLives());
	}

	[Fact]
	public void WithNoLivesLeftTheFirstLevelStaysOnTheMapWhenTheOutOfLivesStoreIsClosed()
	{
		// Level 1 the first time starts from its map button, without the suit screen.
		var run = Game(0, () => { while (g_SaveData.m_game.GetLives() > 0) g_SaveData.m_game.UseLife(); });
		run.Do("tap ButtonPlay", "wait 200", "tap ButtonLevel01", "wait 30");
		Assert.True(UIStoreScreen.m_instance.m_screenGetLives.m_base.activeInHierarchy);
		run.Do("tap ButtonScreenClose", "wait 200");
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
	}

	[Fact]
	public void ALevelIsBuiltFromItsDataAndOpensWithItsIntroBeforeTheCameraFollowsThePlayer()
	{
		// World 1 level 2 holds every kind of tile and pickup.
		var run = Game(3);
		run.Do("tap ButtonPlay", "wait 200", "tap ButtonLevel02", "wait 60", "tap SuitNone/Buttons/Select", "wait 5", "tap ButtonSuitDetailPlay");
		for (int i = 0; i < 100 && Application.loadedLevel != g_Globals.m_sceneGameBase; i++) run.Do("wait 1");
		run.Do("wait 1");
		Assert.Equal((9, 42), (World.m_gridW, World.m_gridH));
		Assert.StartsWith("CubeBoulder", Tile(3, 5).m_cube.name);
		Assert.StartsWith("CubeCrate", Tile(6, 7).m_cube.name);
		Assert.IsType<GridTileSpikesUp>(Tile(2, 11));
		Assert.Null(Tile(3, 3));
		Assert.NotNull(Tile(3, 8).m_bonusPrefab);   // a gem inside the earth
		Assert.Equal(new[] { false, true, false }, Live<ControlBonusStar>().OrderByDescending(s => s.transform.position.y).Select(s => s.m_isGolden));
		Assert.Equal(2, Live<ControlEnemy>().Length);
		Assert.Equal(new Vector3(0f, -23f, 0f), Assert.Single(Live<ControlCheckpoint>()).transform.position);
		Assert.Equal((1, 1, 4, 3), (Live<ControlBonusKey>().Length, Live<ControlBonusChest>().Length, Live<ControlTeleport>().Length, Live<ControlCloud>().Length));
		Assert.Equal(-42f, Assert.Single(Live<EndingDetector>()).transform.position.y);

		// The intro: the camera takes, the player falls in; the HUD comes after it with the level's title.
		Assert.NotEqual(CutsceneState.None, World.m_cutsceneState);
		Assert.False(Shown("InGameButtons"));
		for (int i = 0; i < 600 && World.m_cutsceneState != CutsceneState.None; i++) run.Do("wait 1");
		Assert.Equal(CutsceneState.None, World.m_cutsceneState);
		string hud = run.Do("wait 2", "screen");
		Assert.True(Shown("InGameButtons"));
		Assert.Contains("InGameTitle: Level 2", hud);

		float camera = Camera.main.transform.position.y;
		run.Do("hold dig 120", "wait 60");
		float player = World.m_playerInstance.transform.position.y;
		Assert.True(player < -5f);
		Assert.InRange(Camera.main.transform.position.y, player - 3f, player + 3f);
		Assert.True(Camera.main.transform.position.y < camera - 3f);
	}

	[Fact]
	public void AtTheBottomTheEndingPlaysThenTheCountAndTheResultIsSavedAndTheNextLevelOpens()
	{
		// World 1 level 3 (no enemies): down to its first air row, a step right onto a star, then down to the bottom.
		var run = Game(3);
		run.PlayLevel(1, 3).Do("wait 200");
		DigTo(run, 4);
		Walk(run, 3);
		var ending = new System.Collections.Generic.List<CutsceneState>();
		run.Do("press dig");
		Until(run, () =>
		{
			if (!ending.Contains(World.m_cutsceneState)) ending.Add(World.m_cutsceneState);
			return HudState == InGameState.EndOfLevelCount;
		});
		run.Do("release dig");
		Assert.Equal(new[] { CutsceneState.None, CutsceneState.C2_Move, CutsceneState.C2_Dig, CutsceneState.C2_Open, CutsceneState.C2_End, CutsceneState.C2_Wait }, ending);
		Assert.True(Shown("ScreenLevelCleared"));
		Until(run, () => HudState == InGameState.EndOfLevelHighScore);
		// 250 for the star, 1000 for each of the two hearts left: a new high score.
		string screen = run.Do("screen");
		Assert.Contains("EndOfLevelScoreLabel: 2,250 pts", screen);
		Assert.Contains("EndOfLevelNewHighScoreLabel: " + Localization.Localize("EndOfLevel_NewHighScore"), screen);
		LevelSaveData level = Player.GetLevel(2);
		Assert.Equal((true, 2250, 1), (level.HasStar(0), level.GetHighScore(), level.GetPlayedTimes()));
		Assert.True(Player.GetLevel(3).IsUnlocked());
		Assert.Equal(2250, Player.GetXP());

		// The first star brings its tutorial page, whose OK goes back to the menu (the store build opens it on its start
		// screen), where Play shows the map with the star and level 4 open.
		run.Do("tap ButtonNext", "wait 100");
		Assert.Equal(g_Globals.m_sceneTutorials, Application.loadedLevel);
		run.Do("tap ButtonOk", "wait 200", "tap ButtonPlay", "wait 200");
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		Assert.Contains("[checkbox] Star_1: on", run.Do("screen"));
		run.Do("wait 100", "tap ButtonLevel04", "wait 60");
		Assert.True(Shown("ScreenSuits"));
	}

	[Fact]
	public void TheHudButtonsWalkDigAndPushAndTheLevelsTutorialGoesOnceTheyAreUsed()
	{
		var run = Game(3);
		run.PlayLevel(1, 2).Do("wait 200");
		Assert.True(Shown("TutorialBasicButtons"));
		Assert.Equal((2, 0), Cell);

		Walk(run, 4);
		Assert.Equal((4, 0), Cell);
		DigTo(run, 5);   // beside the boulder, over the ice left of it
		Assert.Null(Tile(4, 1));
		Assert.Equal((4, 5), Cell);
		run.Do("wait 60");
		Assert.False(Shown("TutorialBasicButtons"));

		// Facing left, a push breaks the ice past the boulder, the next moves it and the hero steps after it.
		run.Do("hold left 10", "wait 20", "hold left 10", "wait 20");
		Assert.Null(Tile(2, 5));
		run.Do("hold left 10", "wait 30", "hold left 10", "wait 30");
		Assert.IsType<GridTileBoulder>(Tile(2, 5));
		Assert.Equal((3, 5), Cell);
	}

	// World 1 level 2 from its start (levels 1-3 open) down to its checkpoint: its first star on the way, the gem of the
	// rows under the moving clouds, then a side step round the teleport under them.
	static GameRun DownToTheCheckpoint()
	{
		var run = Game(3);
		run.PlayLevel(1, 2).Do("wait 200");
		Walk(run, 4);
		DigTo(run, 16);
		Walk(run, 5);
		DigTo(run, 23);
		Walk(run, 4);
		return run;
	}

	// World 1 level 2: going down column 4 the hero falls onto a drifting cloud, which settles with him in the open row
	// above the clouds; digging, he leaves it alive.
	[Fact]
	public void ACloudCarriesTheHeroInTheOpenAndDiggingHeLeavesItAlive()
	{
		var run = Game(3);
		run.PlayLevel(1, 2).Do("wait 404");
		Walk(run, 4);
		DigTo(run, 11);
		run.Do("hold dig 5", "wait 200");
		Assert.True(Hero.IsSnappedToObject());
		Assert.Equal(13, Cell.Item2);
		Assert.True(Tile(Cell.Item1, 13) is null or GridTileTemp { m_owner: ControlPlayer }); // nothing there but the hero's own place
		run.Do("hold dig 5", "wait 120");
		Assert.False(Hero.m_isDead);
	}

	[Fact]
	public void StarsNormalAndGoldenAndGemsAddToTheScore()
	{
		var run = DownToTheCheckpoint();
		Assert.Equal((1, 250, 30), (GridWorld.m_starsTaken, GridWorld.m_pointsCounter, GridWorld.m_gemsCounter));
		DigTo(run, 29);   // into the pool, where the golden star floats
		run.Do("wait 30");
		Assert.Equal((1 | 2, 250 + 1000), (GridWorld.m_starsTaken, GridWorld.m_pointsCounter));
		string hud = run.Do("wait 60", "screen");
		Assert.Contains("ScoreLabel: 1,250 pts", hud);
		Assert.Contains("GemsLabel: 30 \\c", hud);
	}

	[Fact]
	public void EnemiesKilledWithinTwoSecondsOfEachOtherMultiplyTheirPoints()
	{
		// World 1 level 6: three enemies side by side on a ledge; the classic suit's super throw (left and right held
		// until charged) takes them all.
		var run = Game(6);
		run.PlayLevel(1, 6).Do("wait 200");
		run.Do("press left right", "wait 70", "release left right");
		Until(run, () => GridWorld.m_killedEnemies == 3, 120);
		Assert.Equal(100 * (1 + 2 + 3), GridWorld.m_pointsCounter);
		Assert.Equal(3, World.m_comboMultiplier);
		Assert.Contains("ComboLabel: Combo x3", run.Do("wait 2", "screen"));
	}

	[Fact]
	public void DeathRespawnsAtTheLastCheckpointUntilTheHeartsAreGoneThenTokensBuyAContinue()
	{
		var run = DownToTheCheckpoint();
		DigTo(run, 25);   // stepping off the checkpoint turns it on
		Assert.Equal(1, World.m_checkpointCounter);
		Assert.Equal(new Vector3(0f, -23f, 0f), World.m_lastPlayerPos);

		// Under the pool two saws run round the walls of row 35.
		int hearts = GridWorld.m_lifeCur;
		DigTo(run, 36);
		Assert.True(Hero.m_isDead);
		Assert.Equal(hearts - 1, GridWorld.m_lifeCur);
		Until(run, () => !Hero.m_isDead);
		Assert.Equal((4, 23), Cell);

		for (int i = 0; i < 5 && GridWorld.m_lifeCur > 0; i++) { DigTo(run, 36); Until(run, () => World.m_gameOver || !Hero.m_isDead); }
		Until(run, () => HudState == InGameState.Continue);
		Assert.Contains("LabelPrize: 10\\token", run.Do("screen"));
		run.Do("tap ButtonContinue");
		Assert.Equal((4, 23), Cell);   // back at the checkpoint
		Assert.False(Hero.m_isDead);
		Assert.Equal(InGameState.Playing, HudState);
		Assert.Equal((g_SaveData.m_game.GetInitialHearts(), 20 - 10), (GridWorld.m_lifeCur, Player.GetTokens()));
	}

	[Fact]
	public void PauseStopsTheLevelTillResumedRestartTakesALifeAndQuitGoesBackToTheMenu()
	{
		var run = Game(3);
		run.PlayLevel(1, 3).Do("wait 200", "hold dig 10", "wait 30");
		int lives = g_SaveData.m_game.GetLives();
		GridWorld world = World;
		Assert.Equal((2, 1), Cell);

		run.Do("tap ButtonSettings", "wait 5");
		Assert.Equal((InGameState.Pause, 0f), (HudState, Time.timeScale));
		Assert.True(Shown("InGamePause"));
		run.Do("hold dig 10", "wait 30");
		Assert.Equal((2, 1), Cell);
		run.Do("key Escape", "wait 5");   // the back key resumes
		Assert.Equal((InGameState.Playing, 1f), (HudState, Time.timeScale));
		Assert.False(Shown("InGamePause"));
		run.Do("focus off", "wait 150", "focus on", "wait 5");   // back after 2.5 s away: paused
		Assert.Equal((InGameState.Pause, 0f), (HudState, Time.timeScale));
		run.Do("key Escape", "wait 5");

		run.Do("tap ButtonSettings", "wait 5", "tap ButtonRestart", "wait 200");
		Assert.NotSame(world, World);
		Assert.Equal((2, 0), Cell);
		Assert.Equal(lives - 1, g_SaveData.m_game.GetLives());

		// Quit: the menu (in the store build on its start screen), from which Play is the map.
		run.Do("tap ButtonSettings", "wait 5", "tap ButtonInGameLevelSelect", "wait 200");
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		Assert.Contains("m_mapWorldName: " + Localization.Localize("Map_World_Name_1"), run.Do("tap ButtonPlay", "wait 200", "screen"));
	}
}
