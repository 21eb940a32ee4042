using System;
using System.IO;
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
		Data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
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
		for (int i = 0; i < 60 && UnityEngine.Application.loadedLevel != 1; i++) Do("wait 10");
		Assert.Equal(1, UnityEngine.Application.loadedLevel);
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
		for (int i = 1; i < 8; i++) Do("tap ButtonMapPrev", "wait 20");
		for (int i = 1; i < world; i++) Do("tap ButtonMapNext", "wait 20");
		Do("tap ButtonLevel" + level.ToString("00"), "wait 150");
		if (UnityEngine.Application.loadedLevel == 1)
		{
			Do("tap Suit" + suit + "/Buttons/Select", "wait 10");
			if (!UIStoreScreen.m_instance.m_screenSuitDetails.m_buttonSetPlay.activeInHierarchy) Do("tap ButtonSuitDetailUnlockTokens", "wait 10", "tap ButtonStoreCompletedDone", "wait 10");
			Do("tap ButtonSuitDetailPlay", "wait 200");
		}
		if (UnityEngine.Application.loadedLevel == 10) Do("tap ButtonOk", "wait 150");
		Assert.Equal(1 + world, UnityEngine.Application.loadedLevel);
		return this;
	}
}
