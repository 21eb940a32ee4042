using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// Scratch explorer for helper collectjobs (removed when done).
public class CollectScratch
{
	static GridWorld World => Camera.main.GetComponent<GridWorld>();
	static ControlPlayer Player => World.m_playerInstance;

	static string Code(GridTile t) => t == null ? "." : t switch
	{
		GridTileTemp _ => "_", GridTileBonus _ => "$", GridTileEarth _ => "e", GridTileStone _ => "S", GridTileBoulder _ => "B", GridTileCrate _ => "C",
		GridTileCrystal _ => "Y", GridTileIce _ => "I", GridTileTeleport _ => "t", _ => "#"
	};

	static string Dump(bool grid)
	{
		var w = World; var sb = new StringBuilder();
		var pl = Player;
		sb.AppendLine("t " + Time.time.ToString("0.00") + " cut " + w.m_cutsceneState + " player " + (pl ? pl.transform.position.ToString() + " gnd " + pl.m_onGround + " dead " + pl.m_isDead + " super " + pl.m_isSuperTimer.ToString("0.0") : "none")
			+ " lives " + GridWorld.m_lifeCur + " gemsN " + GridWorld.m_gemsTaken + " gems " + GridWorld.m_gemsCounter + " stars " + GridWorld.m_starsTaken + " pts " + GridWorld.m_pointsCounter + " keys " + GridWorld.m_keysCounter
			+ " chests " + GridWorld.m_openedChestsCounter + " fruits " + string.Join(",", GridWorld.m_fruitsCounter) + " stamp " + GridWorld.m_isStampCollectedInGame + " tokens " + GridWorld.m_tokensCounter + " kills " + GridWorld.m_killedEnemies + " combo " + w.m_comboMultiplier + " death " + w.m_lastPlayerDeathMode);
		foreach (var c in Engine.LiveComponents<ControlBonus>()) sb.AppendLine("  " + c.GetType().Name + " " + c.transform.position);
		foreach (var c in Engine.LiveComponents<ControlEnemy>()) sb.AppendLine("  enemy " + c.transform.position);
		if (grid) for (int y = 0; y < w.m_gridH; y++)
		{
			for (int x = 0; x < w.m_gridW; x++) sb.Append(Code(w.m_grid[y, x]));
			if (w.m_waterSim) { sb.Append("  "); for (int x = 0; x < w.m_gridW; x++) sb.Append(((int)w.m_waterSim.GetWaterAmount(x, y)).ToString("00") + " "); }
			sb.AppendLine();
		}
		return sb.ToString();
	}

	[Fact]
	public void Scratch()
	{
		if (!System.IO.File.Exists("/tmp/collectjobs/cmds.txt")) return;
		var cmds = System.IO.File.ReadAllLines("/tmp/collectjobs/cmds.txt");
		string[] head = cmds[0].Split(' ');
		int world = int.Parse(head[0]), level = int.Parse(head[1]);
		var run = new GameRun();
		var p = g_SaveData.m_curPlayer;
		for (int i = 0; i < 8 * world; i++) p.GetLevel(i).Unlock();
		for (int w = 1; w < world; w++) p.GetWorld(w).Unlock(true);
		g_SaveData.Save();
		var sb = new StringBuilder();
		try
		{
			run.PlayLevel(world, level, (Gadget)Enum.Parse(typeof(Gadget), head[2]));
			sb.Append(Dump(true));
			foreach (string c in cmds.Skip(1)) { sb.AppendLine("> " + c); string o = run.Do(c); if (c.StartsWith("screen")) sb.Append(o); sb.Append(Dump(c.StartsWith("wait"))); }
		}
		catch (Exception e) { sb.AppendLine(e.ToString()); }
		System.IO.File.WriteAllText("/tmp/collectjobs/out.txt", sb + "\n=====\n" + run.Output);
	}
}

public class CollectScratch2
{
	[Fact]
	public void Bonus()
	{
		if (!System.IO.File.Exists("/tmp/collectjobs/bonus.txt")) return;
		var run = new GameRun();
		for (int i = 0; i <= 4; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		g_SaveData.m_curPlayer.AddXP(100000);
		g_SaveData.Save();
		run.ToMenu().Do("wait 30", "tap ButtonStartChallenges", "wait 120");
		var sb = new System.Text.StringBuilder();
		run.Do("tap ButtonXPBarLevelUp", "wait 260");
		foreach (string c in System.IO.File.ReadAllLines("/tmp/collectjobs/bonus.txt"))
		{
			run.Do(c);
			var w = UnityEngine.Engine.LiveComponents<GridWorld>().FirstOrDefault();
			var p = w ? w.m_playerInstance : null;
			sb.AppendLine("> " + c + " scene " + UnityEngine.Application.loadedLevel + " tokens " + g_SaveData.m_curPlayer.GetTokens() + " player " + (p ? p.transform.position.ToString() : "-") + " cut " + (w ? w.m_cutsceneState.ToString() : "-") + " chests " + GridWorld.m_openedChestsCounter);
			if (w) foreach (var b in UnityEngine.Engine.LiveComponents<ControlBonus>()) sb.AppendLine("   " + b.GetType().Name + " " + b.transform.position);
		}
		System.IO.File.WriteAllText("/tmp/collectjobs/bonus-out.txt", sb.ToString());
	}
}
