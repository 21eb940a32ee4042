using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One run of the game from the host's start, in this process: the engine is reset on its own data folder.
public sealed class GameRun
{
	public readonly string Data;
	readonly StringWriter m_out = new StringWriter();

	public GameRun(string data = null)
	{
		Data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		HostCommands.Start(Data, m_out);
		g_SaveData.Load();
	}

	public string Output => m_out.ToString();

	// Runs host commands; returns what they printed.
	public string Do(params string[] lines)
	{
		int from = m_out.GetStringBuilder().Length;
		foreach (string line in lines) HostCommands.Execute(line, m_out);
		return m_out.ToString().Substring(from);
	}

	// Boot, then the main menu.
	public GameRun ToMenu()
	{
		for (int i = 0; i < 60 && UnityEngine.Application.loadedLevel != 1; i++) Do("wait 10");
		Assert.Equal(1, UnityEngine.Application.loadedLevel);
		return this;
	}
}
