using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class EnemyScratch
{
	readonly ITestOutputHelper o;
	public EnemyScratch(ITestOutputHelper o) { this.o = o; }
	static GridWorld World => Camera.main.GetComponent<GridWorld>();
	static ControlPlayer Hero => World.m_playerInstance;

	string State()
	{
		var es = Engine.LiveComponents<ControlEnemy>().Select(e => $"{e.name}({e.transform.position.x:0.00},{e.transform.position.y:0.00})");
		return $"f hero=({Hero?.transform.position.x:0.00},{Hero?.transform.position.y:0.00}) dead={Hero?.m_isDead} pts={GridWorld.m_pointsCounter} k={GridWorld.m_killedEnemies} save={g_SaveData.m_curPlayer.GetKilledEnemies()} cm={World.m_comboMsg} " + string.Join(" ", es);
	}

	[Theory]
	[InlineData(1, "")]
	[InlineData(2, "")]
	[InlineData(3, "")]
	[InlineData(4, "")]
	[InlineData(5, "")]
	public void Trace(int level, string cmds)
	{
		var run = new GameRun();
		for (int i = 0; i < 40; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		for (int w = 1; w < 5; w++) g_SaveData.m_curPlayer.GetWorld(w).Unlock(true);
		run.PlayLevel(5, level);
		o.WriteLine("start " + State());
		foreach (string c in (Environment.GetEnvironmentVariable("ENEMY_CMDS") ?? cmds).Split(';', StringSplitOptions.RemoveEmptyEntries))
		{
			string outp = run.Do(c.Trim()); if (c.Contains("screen")) o.WriteLine(outp); foreach (var l in outp.Split('\n')) if (l.Contains("xception") || l.Contains("rror")) o.WriteLine("LOG " + l);
			o.WriteLine(c + " -> " + State());
		}
	}
}
