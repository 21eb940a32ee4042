using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The boss fight of each world (issue 17): level 8 from the map, down through the boss tiles, the boss's intro, its fight
// through its weak points, and the win: the golden star, the result saved, the world's challenge, the story cutscene.
public class BossTests
{
	static ControlBoss Boss => World.m_bossFight.m_bossCharacter;
	static UIComponentBoss BossHud => Engine.LiveComponents<UIManagerGame>().First().m_bossHUD;

	// Each world's ChallengeForWorld, by its place in g_ChallengesConfig.
	static readonly int[] s_challenges = { 0, 1, 5, 13, 14, 15, 16, 17 };

	// World w's boss level open in the save (as after the world's level 7), played with its first suit, down to the fight;
	// without the shield the hero goes down by play alone.
	static GameRun ToFight(int w, bool shield = true)
	{
		var run = new GameRun();
		Player.GetWorld(w - 1).Unlock(true);
		Player.GetLevel(w * 8 - 1).Unlock();
		run.PlayLevel(w, 8);
		Assert.True(World.m_isBossLevel && !World.m_inBossFight);
		Dig(run, shield);
		Assert.Equal(CutsceneState.C4_WaitPlayer, World.m_cutsceneState);
		return run;
	}

	// Down the level's column until the hero falls out of the boss tiles' row (the level's enemy can't stop it).
	static void Dig(GameRun run, bool shield = true)
	{
		for (int i = 0; i < 150 && !World.m_inBossFight; i++)
		{
			if (shield) Shield();
			run.Do("hold dig 20");
		}
	}

	// The intro: the camera goes to the boss and back, then the boss's HUD shows its name and hit points.
	static void Intro(GameRun run, bool shield = true)
	{
		var states = new List<CutsceneState>();
		for (int i = 0; i < 300 && World.m_cutsceneState != CutsceneState.None; i++)
		{
			if (shield) Shield();
			if (!states.Contains(World.m_cutsceneState)) states.Add(World.m_cutsceneState);
			run.Do("wait 5");
		}
		Assert.Equal(new[] { CutsceneState.C4_WaitPlayer, CutsceneState.C4_FocusBoss, CutsceneState.C4_WaitBoss }, states.Take(3));
		Assert.True(BossHud.gameObject.activeInHierarchy);
		Assert.Equal((Boss.m_maxEnergy, Boss.m_curEnergy), (BossHud.maxHitPoints, BossHud.hitPoints));
		Assert.Contains("BossName: ", run.Do("screen"));
	}

	// Super mode (a grown flower's: nothing hurts the hero) on the way down and in the fight, so that the level's enemy
	// and the boss's random shots, rocks and blows don't end the run.
	static void Shield()
	{
		if (Hero != null && Hero.m_isSuperTimer < 1f) Hero.StartSuper();
	}

	// The hero drops onto the spot from just above, as from a jump.
	static void Drop(GameRun run, Vector3 spot)
	{
		Hero.transform.position = spot + new Vector3(0f, 1.1f, 0f);
		Hero.GetComponent<Rigidbody>().velocity = new Vector3(0f, -3f, 0f);
		run.Do("wait 3");
	}

	// The fight, played to its end: whenever the boss shows a weak point the hero drops onto it.
	static void Beat(GameRun run, Func<Vector3?> weakPoint)
	{
		int energy = Boss.m_curEnergy;
		bool hudFollows = true;
		for (int i = 0; i < 6000 && !World.m_bossFightWon; i++)
		{
			Shield();
			run.Do("wait 5");
			Vector3? spot = Boss != null && Boss.m_curEnergy > 0 ? weakPoint() : null;
			if (spot != null) Drop(run, spot.Value);
			if (Boss != null && Boss.m_curEnergy < energy)
			{
				hudFollows &= BossHud.hitPoints == Boss.m_curEnergy || Boss.m_curEnergy == 0;
				energy = Boss.m_curEnergy;
			}
		}
		Assert.True(World.m_bossFightWon && hudFollows);
		Assert.Equal(0, energy);
	}

	// The golden star comes 3 s after the win; the hero walks to it, which brings the victory, the result screen and, after
	// it, the world's story cutscene and the map.
	static void Win(GameRun run, int w)
	{
		ControlBonusStar star = null;
		for (int i = 0; i < 100 && star == null; i++)
		{
			run.Do("wait 10");
			star = Engine.LiveComponents<ControlBonusStar>().FirstOrDefault(s => s.m_isGolden);
		}
		Assert.NotNull(star);
		run.Do("wait 60");
		for (int i = 0; i < 40 && star != null; i++)
		{
			float dx = star.transform.position.x - Hero.transform.position.x;
			run.Do(Mathf.Abs(dx) < 0.3f ? "wait 10" : dx > 0 ? "hold right 10" : "hold left 10", "wait 10");
		}
		Assert.True(star == null);
		for (int i = 0; i < 100 && GameObject.Find("ScreenLevelCleared") == null; i++) run.Do("wait 10");
		for (int i = 0; i < 10 && Application.loadedLevel == 1 + w; i++) run.Do("tap ButtonNext", "wait 100");
		Assert.Equal(11 + w, Application.loadedLevel);

		LevelSaveData level = Player.GetLevel(w * 8 - 1);
		Assert.True(level.CheckLevelWasFinished() && Player.CheckBossWasDefeated(w - 1));
		Assert.True(Enumerable.Range(0, 3).Any(level.HasStar));
		Assert.True(Player.GetTotalGoldStars() > 0);

		for (int i = 0; i < 20 && Application.loadedLevel != 1; i++) run.Do("wait 60");
		Assert.Equal(1, Application.loadedLevel);
		Assert.True(Player.GetChallenge(s_challenges[w - 1]).IsUnlocked());
	}

	static T Field<T>(object o, string name) => (T)o.GetType().GetField(name).GetValue(o);

	static bool Glows(ControlBoss boss) => boss.m_vulnerableFX.Any(fx => fx.isPlaying);

	// Where each boss is hit: the body or the part it shows while it glows, the tentacle that stays up after a strike,
	// the head after the colour buttons were pressed in the order it showed, the eye while it is open.
	static Func<Vector3?> WeakPoint(int w) => w switch
	{
		1 or 4 => () => Glows(Boss) ? Boss.transform.position : null,
		2 => () => Glows(Boss) ? ((ControlBossW2)Boss).m_collider.position : null,
		3 => () => ((ControlBossW3)Boss).m_tentacles.Where(t => t.m_state == TentacleState.AttackStay)
			.Select(t => (Vector3?)t.m_tentacle.Find("WeakPoint").position).FirstOrDefault(),
		5 => () => Glows(Boss) ? ((ControlBossW5)Boss).m_headBase.position : null,
		6 => ColourButtonsThenHead(),
		7 => () => Glows(Boss) ? Boss.transform.Find("WeakPoint").position : null,
		_ => () => Field<bool>(Boss, "m_isVulnerable") && Field<Component>(Boss, "m_eye") != null ? Field<Component>(Boss, "m_eye").transform.position : null,
	};

	// World 6: the lit signal while the boss shows its colours, then, while it waits, a press a step on those buttons.
	static Func<Vector3?> ColourButtonsThenHead()
	{
		var shown = new List<int>();
		int pressed = 0;
		return () =>
		{
			var boss = (ControlBossW6)Boss;
			int lit = Enumerable.Range(0, 4).FirstOrDefault(i => boss.m_signals[i].gameObject.activeSelf, -1);
			if (boss.m_bossState == ControlBossW6.BossState.ShowSequence)
			{
				if (pressed > 0) (shown, pressed) = (new List<int>(), 0);
				if (lit >= 0 && (shown.Count == 0 || shown[^1] != lit)) shown.Add(lit);
			}
			else if (boss.m_bossState == ControlBossW6.BossState.WaitForPlayer && pressed < shown.Count)
				Hero.transform.position = boss.m_buttons[shown[pressed++]].transform.position + new Vector3(0f, 0.3f, 0f);
			return boss.m_bossState == ControlBossW6.BossState.ShowHead ? boss.m_head.position : null;
		};
	}

	[Fact]
	public void ADeathInTheFightEndsItAndFromTheCheckpointOnTheDugColumnTheFightStartsAnew()
	{
		GameRun run = ToFight(2);
		Intro(run);
		int hearts = GridWorld.m_lifeCur;
		for (int i = 0; i < 100 && Hero.m_isSuperTimer >= 0f; i++) run.Do("wait 10");
		for (int i = 0; i < 100 && !Hero.m_isDead; i++) // the hero runs into the boss
			run.Do((Boss.transform.position.x > Hero.transform.position.x ? "hold right" : "hold left") + " 10", "wait 5");
		Assert.True(Hero.m_isDead);
		run.Do("wait 200");
		Assert.False(World.m_inBossFight || Boss != null || BossHud.gameObject.activeSelf);
		Assert.Equal(hearts - 1, GridWorld.m_lifeCur);
		Assert.Equal(new Vector3(-2f, -18f, 0f), World.m_lastPlayerPos); // the checkpoint over the arena, on the start's column
		Assert.True(Vector3.Distance(World.m_lastPlayerPos, Hero.transform.position) < 0.5f);

		Dig(run);
		Intro(run);
		Assert.Equal(Boss.m_maxEnergy, Boss.m_curEnergy);
	}

	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	[InlineData(4)]
	[InlineData(5)]
	[InlineData(6)]
	[InlineData(8)]
	public void TheWorldsBossIsBeatenThroughItsWeakPointsThenItsStarOpensTheWorldsChallenge(int w)
	{
		GameRun run = ToFight(w);
		Intro(run);
		if (w == 3) run.Do("hold right 10", "wait 30"); // off the ledge it fell on, over the tentacles
		Beat(run, WeakPoint(w));
		Win(run, w);
	}

	// World 7 by play (issues 38, 43): the hero waits out each attack on the ledge it landed on, above the lava (raised to row
	// 78 at most) and the fireballs (which leap from the pipes on the floor, 10 rows up); once the boss glows and its lava is
	// gone it steps off onto the ledge below and off that over the boss, stomps its weak point and falls to the floor, where it
	// takes the teleport back up as the boss turns the teleports on again, before the next attack's lava.
	[Fact]
	public void TheLavaKingIsStompedByPlayFromTheLedgesAboveItsLavaAndItsFireballsLeapFromItsPipes()
	{
		GameRun run = ToFight(7, false);
		Intro(run, false);
		var boss = (ControlBossW7)Boss;
		int from = run.Output.Length;
		var seen = new HashSet<ControlBossW7Fireball>();
		bool Lava() => World.m_waterSim.TestWaterAtPosition(new Vector3(0f, -98f, 0f));
		// Frames until done; each new fireball comes out of the pipe at its column, which is shooting.
		void Wait(Func<bool> done)
		{
			for (int i = 0; i < 700 && !done(); i++)
			{
				run.Do("wait 5");
				foreach (ControlBossW7Fireball ball in Engine.LiveComponents<ControlBossW7Fireball>().Where(seen.Add))
				{
					Transform pipe = boss.m_pipes.First(p => Mathf.Abs(p.position.x - ball.transform.position.x) < 0.01f);
					Assert.True(pipe.GetComponent<Animation>().IsPlaying("Shoot") && Mathf.Abs(ball.transform.position.y - pipe.position.y) < 1f);
				}
			}
			Assert.True(done());
		}
		for (int energy = boss.m_maxEnergy; energy > 0; energy--)
		{
			Wait(() => Glows(boss) && !Lava());
			Walk(run, 3);
			Walk(run, 4);
			Wait(() => boss.m_curEnergy < energy && Hero.m_onGround);
			Assert.Equal((4, 98), Cell);
			if (energy == 1) break;
			Assert.Equal(energy - 1, BossHud.hitPoints);
			Walk(run, 2);
			Wait(() => World.m_teleportsEnabled);
			run.Do("hold dig 5", "wait 70");
			Assert.Equal((2, 77), Cell);
		}
		Assert.True(World.m_bossFightWon && seen.Count >= 3);
		Assert.DoesNotContain("Exception", run.Output.Substring(from));
		Win(run, 7);
		Assert.True(Player.GetLevel(56).IsUnlocked()); // world 8's first level (the map opens the world once its star price is paid)
	}
}
