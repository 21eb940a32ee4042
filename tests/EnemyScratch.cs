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

	static string W(int x, int y) => World.m_waterSim.GetWaterAmount(x, y).ToString("0.00");
	string State()
	{
		var es = Engine.LiveComponents<ControlEnemy>().Select(e => $"{e.name}({e.transform.position.x:0.00},{e.transform.position.y:0.00})");
		return $"f hero=({Hero?.transform.position.x:0.00},{Hero?.transform.position.y:0.00}) dead={Hero?.m_isDead} pts={GridWorld.m_pointsCounter} k={GridWorld.m_killedEnemies} save={g_SaveData.m_curPlayer.GetKilledEnemies()} cm={World.m_comboMsg} dm={World.m_lastPlayerDeathMode} L={W(2,3)},{W(3,3)},{W(3,4)},{W(3,2)} " + string.Join(" ", es) + " saws=" + string.Join(",", Engine.LiveComponents<ControlTrapSaw>().Select(t => t.transform.position.ToString() + t.enabled)) + " crate=" + string.Join(",", World.m_grid.Cast<GridTile>().Where(t => t is GridTileCrate).Select(t => t.m_gridPos.x));
	}

	[Theory]
	[InlineData(1, "")]
	[InlineData(2, "")]
	[InlineData(3, "")]
	[InlineData(4, "")]
	[InlineData(5, "")]
	[InlineData(6, "")]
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
public class EnemyScratch2
{
	readonly ITestOutputHelper o;
	public EnemyScratch2(ITestOutputHelper o) { this.o = o; }
	[Fact]
	public void Bomb()
	{
		var run = new GameRun();
		for (int i = 0; i < 6; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		g_SaveData.m_game.SuitPurchase(Gadget.Bomb, false);
		run.PlayLevel(1, 6, Gadget.Bomb).Do("wait 200");
		run.Do("press left right", "wait 70", "release left right");
		for (int i = 0; i < 12; i++) { string s = run.Do("wait 10", "screen"); o.WriteLine(i + " k=" + GridWorld.m_killedEnemies + " pts=" + GridWorld.m_pointsCounter + " " + string.Join(" | ", s.Split('\n').Where(l => !l.StartsWith(">") && l.Length > 0))); }
	}
}
public class EnemyScratch3
{
	readonly ITestOutputHelper o;
	public EnemyScratch3(ITestOutputHelper o) { this.o = o; }
	[Fact]
	public void Mucus()
	{
		var run = new GameRun();
		for (int i = 0; i < 6; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		run.PlayLevel(1, 6, Gadget.None).Do("wait 200");
		var World = Camera.main.GetComponent<GridWorld>(); var Hero = World.m_playerInstance;
		GameObject mucus = GamePrefabs.Obj("Mucus", "Capsule:0.2,0.4 Body ControlMucus", "Visual:MeshRenderer");
		mucus.transform.position = Hero.transform.position + new Vector3(0.5f, 0f, 0f);
		mucus.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
		Physics.IgnoreCollision(Hero.GetComponent<Collider>(), mucus.GetComponent<Collider>(), true);
		mucus.GetComponent<ControlMucus>().Launch(1, 0, Hero, World, Vector3.zero);
		for (int i = 0; i < 20 && mucus != null; i++) { o.WriteLine(mucus.transform.position.ToString()); run.Do("wait 1"); }
		foreach (var t in Engine.LiveComponents<Transform>().Where(t => t.name.Contains("HitFX"))) o.WriteLine("fx " + t.position);
	}
}
