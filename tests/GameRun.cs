using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One run of the game from the host's start, in this process: the engine is reset on its own data folder.
public sealed class GameRun
{
	public readonly string Data;
	readonly StringWriter m_out = new StringWriter();
	static bool s_started;

	// Every static of the game and the stand-ins is first put back as a new process would have it (FreshProcess), so set
	// static state for a test in `setUp` (run after that, before the boot scene loads) or after this constructor.
	public GameRun(string data = null, Action setUp = null)
	{
		Data = data ?? NewData();
		if (!s_started)
		{
			UnityEngine.Engine.Reset(Data);
			FreshProcess.Snapshot();
			s_started = true;
		}
		else
		{
			string master = g_Globals.m_masterServerURL; // a test may have pointed the game at its own server (ServerOption.Start)
			FreshProcess.Restore();
			g_Globals.m_masterServerURL = master;
		}
		setUp?.Invoke();
		// Runs repeat: the engine's random numbers start from the same seed in every run.
		UnityEngine.Engine.SeedRandom(1);
		HostCommands.Start(Data, m_out);
		g_SaveData.Load();
	}

	// A new data folder for a run (or the server stand-in).
	public static string NewData() => Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	public string Output => m_out.ToString();

	// Runs host commands; returns what they printed, with the game's log (stdout in the host) among it.
	public string Do(params string[] lines)
	{
		int from = m_out.GetStringBuilder().Length;
		TextWriter stdout = System.Console.Out;
		System.Console.SetOut(m_out);
		try
		{
			foreach (string line in lines) HostCommands.Execute(line, m_out);
		}
		finally
		{
			System.Console.SetOut(stdout);
		}
		return m_out.ToString().Substring(from);
	}

	// Boot, then the main menu.
	public GameRun ToMenu()
	{
		for (int i = 0; i < 60 && UnityEngine.Application.loadedLevel != g_Globals.m_sceneMainMenu; i++) Do("wait 10");
		Assert.Equal(g_Globals.m_sceneMainMenu, UnityEngine.Application.loadedLevel);
		return this;
	}

	// From the menu down into story level (world, level) as a player taps: the map, the level's button, then the suit
	// screen: the suit's card opens its page in the store, whose play button starts the level (a suit not yet owned is
	// first unlocked there with tokens, as the suit tutorial of level 2 does for free); a first-time tutorial page
	// (scene 10) on the way is passed with its OK. The level must be open in the save and the suit on offer there (level 2
	// played the first time offers only the Arrow).
	public GameRun PlayLevel(int world, int level, Gadget suit = Gadget.None)
	{
		ToMenu();
		Do("tap ButtonPlay", "wait 200");
		for (int i = 1; i < g_Globals.m_maxWorlds; i++) Do("tap ButtonMapPrev", "wait 20");
		for (int i = 1; i < world; i++) Do("tap ButtonMapNext", "wait 20");
		Do("tap ButtonLevel" + level.ToString("00"), "wait 150");
		if (UnityEngine.Application.loadedLevel == g_Globals.m_sceneMainMenu)
		{
			Do("tap Suit" + suit + "/Buttons/Select", "wait 10");
			if (!UIStoreScreen.m_instance.m_screenSuitDetails.m_buttonSetPlay.activeInHierarchy) Do("tap ButtonSuitDetailUnlockTokens", "wait 10", "tap ButtonStoreCompletedDone", "wait 10");
			Do("tap ButtonSuitDetailPlay", "wait 200");
		}
		if (UnityEngine.Application.loadedLevel == g_Globals.m_sceneTutorials) Do("tap ButtonOk", "wait 150");
		Assert.Equal(g_Globals.m_sceneGameBase + world - 1, UnityEngine.Application.loadedLevel);
		return this;
	}
}

// What the test classes share (imported into each by `using static Play`, Tests.csproj): the save, the level's world,
// hero, enemies and tiles, what is shown, the rooms the tests play in, the hero's moves and the suit's buttons.
public static class Play
{
	public static PlayerSaveData Player => g_SaveData.m_curPlayer;
	public static GridWorld World => Camera.main.GetComponent<GridWorld>();
	public static ControlPlayer Hero => World.m_playerInstance;
	public static ControlEnemy[] Enemies => Engine.LiveComponents<ControlEnemy>().ToArray();
	public static GridTile Tile(int column, int row) => World.GetTile(new GridPos(column, row));

	// The grid cell (column, row) of an object, and the hero's: world x = column - 4, y = -row.
	public static (int, int) CellOf(Component c) => (Mathf.RoundToInt(c.transform.position.x) + 4, -Mathf.RoundToInt(c.transform.position.y));
	public static (int, int) Cell => CellOf(Hero);

	// The state of the level's HUD (a story level's or the endless run's).
	public static InGameState HudState
	{
		get
		{
			UIManagerHUD hud = Engine.LiveComponents<UIManagerHUD>().First();
			return (InGameState)hud.GetType().GetField("m_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hud);
		}
	}

	public static bool Shown(string name) => GameObject.Find(name) != null;

	public static bool Shown(GameObject screen) => screen.activeInHierarchy;

	// Runs frames until done (at most `frames`), each followed by `millisecondsAFrame` of real time where a server answers.
	public static void Until(GameRun run, Func<bool> done, int frames = 900, int millisecondsAFrame = 0)
	{
		for (int i = 0; i < frames && !done(); i++)
		{
			run.Do("wait 1");
			if (millisecondsAFrame > 0) Thread.Sleep(millisecondsAFrame);
		}
		Assert.True(done());
	}

	// A new game whose save opens the levels up to (world, level) and the worlds before it, with the suit bought (as a
	// purchase records it), then the level from the map through the suit screen; the hero lands on column 2 of the row.
	public static GameRun Room(int world, int level, Gadget suit = Gadget.None, int row = 0)
	{
		var run = new GameRun();
		for (int i = 0; i < (world - 1) * g_Globals.m_maxLevelsPerWorld + level; i++) Player.GetLevel(i).Unlock();
		for (int w = 1; w < world; w++) Player.GetWorld(w).Unlock(true);
		if (suit != Gadget.None) g_SaveData.m_game.SuitPurchase(suit, false);
		g_SaveData.Save();
		run.PlayLevel(world, level, suit);
		Assert.Equal((2, row), Cell);
		return run;
	}

	// The suit room, world 1 level 6 (see SuitTests), with the suit: the hero landed on (-2, -2), no enemy killed yet.
	public static GameRun SuitRoom(Gadget suit)
	{
		GameRun run = Room(1, 6, suit, 2);
		run.Do("wait 200");
		Assert.Equal("ControlSuit" + suit, Hero.m_controlSuit.GetType().Name);
		Assert.True(Hero.m_onGround);
		Assert.Equal(new Vector3(-2f, -2f, 0f), Hero.transform.position);
		Assert.Equal(0, GridWorld.m_killedEnemies);
		return run;
	}

	// The hero walks (a tap a cell; a turn takes a press of its own) to the column, or digs down (short presses, a tile
	// each, landing first) to the row.
	public static void Walk(GameRun run, int column)
	{
		for (int i = 0; i < 12 && Mathf.Abs(Hero.transform.position.x - (column - 4)) > 0.05f; i++)
			run.Do("hold " + (Hero.transform.position.x < column - 4 ? "right" : "left") + " 10", "wait 20");
	}

	public static void DigTo(GameRun run, int row)
	{
		for (int i = 0; i < 60 && !Hero.m_isDead && Hero.transform.position.y > 0.05f - row; i++)
		{
			run.Do("hold dig 5", "wait 10");
			for (int f = 0; f < 60 && !Hero.m_isDead && !Hero.m_onGround && !Hero.m_onWater; f++) run.Do("wait 1");   // the fall
		}
	}

	// The suit's action (the action button), and its super action (left and right held together until charged, then released).
	public static void Action(GameRun run, int frames = 60) => run.Do("press action", "wait 1", "release action", "wait " + frames);

	public static void Super(GameRun run, int frames = 60) => run.Do("press left right", "wait 70", "release left right", "wait " + frames);
}
