using System.IO;
using Xunit;

// The start: boot splash, the main menu, Play down to the map.
public class StartTests
{
	[Fact]
	public void BootShowsTheSplashThenTheMenuAndPlayGoesDownToTheMap()
	{
		var run = new GameRun();
		string boot = run.Do("wait 3", "screen");
		Assert.Contains("V." + g_Bootstrap.VERSION_MAJOR + "." + g_Bootstrap.VERSION_MINOR, boot);
		Assert.Matches(@"\[label\] m_splashMessage: \S", boot);
		Assert.DoesNotContain("Suits_Name_", boot);

		run.ToMenu();
		Assert.Contains("[label] Label: Play", run.Do("screen"));
		run.Do("tap ButtonPlay", "wait 200");
		Assert.Contains("m_mapWorldName: " + Localization.Localize("Map_World_Name_1"), run.Do("screen"));
	}

	[Fact]
	public void TheSeedOptionMakesTwoRunsOfAScriptDrawTheSameNumbers()
	{
		new GameRun();   // the game's statics are kept for the runs after this one before Program.Main changes them
		string script = Path.GetTempFileName();
		File.WriteAllText(script, "wait 400\ntap ButtonPlay\nwait 100\n");
		int Run()
		{
			Program.Main(new[] { "--data", GameRun.NewData(), "--seed", "1", "--script", script });
			return UnityEngine.Random.Range(0, int.MaxValue);
		}
		try { Assert.Equal(Run(), Run()); }
		finally { Program.Seed = null; }
	}
}
