using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The boss fight of each world: level 8 from the map, down through the boss tiles, the boss's intro, its fight
// through its weak points, and the win: the golden star, the result saved, the world's challenge, the story cutscene, the
// next world open on the map. The bosses of worlds 3 to 8 are beaten by play: input alone, chosen from what the game shows.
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
		for (int i = 0; i < w; i++) Player.GetWorld(i).Unlock(true);
		for (int i = 0; i < w * g_Globals.m_maxLevelsPerWorld - 1; i++) for (int s = 0; s < 3; s++) Player.GetLevel(i).SetStar(s); // the stars of the levels before
		Player.GetLevel(w * g_Globals.m_maxLevelsPerWorld - 1).Unlock();
		run.PlayLevel(w, 8);
		Assert.True(World.m_isBossLevel && !World.m_inBossFight);
		int from = run.Output.Length;
		Dig(run, shield);
		Assert.DoesNotContain("Exception", run.Output.Substring(from)); // the boss appears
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
		for (int i = 0; i < 10 && Application.loadedLevel == g_Globals.m_sceneGameBase + w - 1; i++) run.Do("tap ButtonNext", "wait 100");
		Assert.Equal(g_Globals.m_cutsceneBase + w - 1, Application.loadedLevel);

		LevelSaveData level = Player.GetLevel(w * g_Globals.m_maxLevelsPerWorld - 1);
		Assert.True(level.CheckLevelWasFinished() && Player.CheckBossWasDefeated(w - 1));
		Assert.True(Enumerable.Range(0, 3).Any(level.HasStar));
		Assert.True(Player.GetTotalGoldStars() > 0);

		for (int i = 0; i < 20 && Application.loadedLevel != g_Globals.m_sceneMainMenu; i++) run.Do("wait 60");
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		Assert.True(Player.GetChallenge(s_challenges[w - 1]).IsUnlocked());
		if (w == 8) return;
		run.Do("tap ButtonPlay", "wait 200"); // the map: with the boss level's star the stars pay the next world's price
		Assert.NotEqual(WorldState.Locked, Player.GetWorld(w).GetState());
	}

	// A field of the boss's, public or not, that the tests read to choose their input.
	static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

	static bool Glows(ControlBoss boss) => boss.m_vulnerableFX.Any(fx => fx.isPlaying);

	// Where the bosses of worlds 1 and 2 are hit: the body, or the part it shows, while it glows.
	static Func<Vector3?> WeakPoint(int w) => w == 1
		? () => Glows(Boss) ? Boss.transform.position : null
		: () => Glows(Boss) ? ((ControlBossW2)Boss).m_collider.position : null;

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
	public void TheWorldsBossIsBeatenThroughItsWeakPointsThenItsStarOpensTheWorldsChallenge(int w)
	{
		GameRun run = ToFight(w);
		Intro(run);
		Beat(run, WeakPoint(w));
		Win(run, w);
	}

	// World 3 by play: the hero walks onto a tentacle's tip, steps a tile off the tentacle while it winds up, and
	// once it stands struck beside him jumps onto its weak point with a step towards it; four smashes, each in a jump.
	[Fact]
	public void TheKrakenIsBeatenByPlayJumpingOntoEachTentacleThatStruckBesideTheHero()
	{
		GameRun run = ToFight(3, false);
		int from = run.Output.Length;
		Intro(run, false);
		var boss = (ControlBossW3)Boss;
		int energy = boss.m_curEnergy;
		for (int i = 0; i < 3000 && !World.m_bossFightWon; i++)
		{
			Assert.False(Hero.m_isDead);
			run.Do(KrakenMove(boss) ?? "wait 1");
			if (boss.m_curEnergy < energy) Assert.True(!Hero.m_onGround && (--energy == 0 || BossHud.hitPoints == energy)); // a smash in a jump
		}
		Assert.Equal(0, energy);
		Assert.DoesNotContain("Exception", run.Output.Substring(from));
		Win(run, 3);
		Assert.True(Player.GetLevel(24).IsUnlocked()); // world 4's first level
	}

	// The hero's next input against the kraken (null: none this frame): in a jump, the step onto the struck tentacle; on a
	// cell, off any tentacle that winds up or strikes (a tile from it), else towards the struck one and up, else onto a tip.
	static string KrakenMove(ControlBossW3 boss)
	{
		float x = Hero.transform.position.x;
		float X(Tentacle t) => t.m_tentacle.position.x;
		Tentacle struck = boss.m_tentacles.FirstOrDefault(t => t.m_state == TentacleState.AttackStay);
		if (struck != null && !Hero.m_onGround && Hero.GetComponent<Rigidbody>().velocity.y > 0f && Mathf.Abs(X(struck) - x) > 0.9f)
			return Step(X(struck) - x);
		if (!Hero.m_onGround || Mathf.Abs(x - Mathf.Round(x)) > 0.02f) return null;
		int cell = Mathf.RoundToInt(x);
		var danger = boss.m_tentacles.Where(t => t.m_state == TentacleState.Waiting || t.m_state == TentacleState.AttackForward).Select(X).ToList();
		var up = boss.m_tentacles.Where(t => t.m_state != TentacleState.Searching && t.m_state != TentacleState.Waiting && t.m_tentacle.position.y > -29.5f).Select(X).ToList();
		bool Free(int c) => c >= -3 && c <= 3 && danger.All(d => Mathf.Abs(d - c) >= 1f) && up.All(u => Mathf.Abs(u - c) >= 0.9f);
		string Toward(float to, bool through = false) =>
			Mathf.Abs(to - cell) < 0.5f || !(through || Free(cell + (to > cell ? 1 : -1))) ? null : Step(to - cell);
		if (!Free(cell)) // through a tentacle's tile while it only winds up
			return Toward(Enumerable.Range(-3, 7).Where(Free).OrderBy(c => Mathf.Abs(c - x)).First(), true);
		if (struck != null)
		{
			float dx = X(struck) - x;
			return Mathf.Abs(dx) >= 1.85f ? Toward(cell + (dx > 0f ? 1 : -1)) : Hero.m_dir * dx < 0f ? Step(dx) : "hold action 2";
		}
		if (danger.Count > 0) return null;
		Tentacle lure = boss.m_tentacles.Where(t => t.m_state == TentacleState.Searching).OrderBy(t => Mathf.Abs(X(t) - x)).FirstOrDefault();
		if (lure == null) return null;
		int to = Mathf.Clamp(Mathf.RoundToInt(X(lure)), -3, 3);
		return to != cell ? Toward(to) : Mathf.Abs(X(lure) - x) < 0.7f ? Toward(cell + (x > X(lure) ? 1 : -1)) ?? Toward(cell + (x > X(lure) ? -1 : 1)) : null;
	}

	static string Step(float dx) => dx > 0f ? "hold right 2" : "hold left 2";

	// World 4 by play, the hero on the arena's floor: the worm runs after him, and he jumps as its head comes at him along
	// the floor or down the next column, to come down on it (a hit, then 2.5 s in which the worm hurts no one); while it is
	// stunned he walks back along its body to the far wall, out of the dash that follows; a head over him he steps aside from.
	[Fact]
	public void World4sWormIsBeatenByJumpsOntoItsHeadThenItsStarOpensWorld5()
	{
		GameRun run = ToFight(4, false);
		Intro(run, false);
		var bursts = new List<float>(); // the double-speed dash each stun ends with, longer after each hit
		float last = 0f;
		for (int i = 0; i < 1000 && !World.m_bossFightWon; i++)
		{
			Assert.False(Hero.m_isDead);
			run.Do(WormDodge((ControlBossW4)Boss));
			if (Field<object>(Boss, "m_bossState").ToString() != "Running") continue;
			float burst = Field<float>(Boss, "m_doubleSpeedTimer");
			if (burst > last + 0.01f) bursts.Add(Mathf.Round(burst * 2f) / 2f);
			last = burst;
		}
		Assert.Equal(0, Boss.m_curEnergy);
		Assert.Equal(new[] { 1.5f, 2f }, bursts.TakeLast(2)); // after the second and third hits (the first lands in the intro)
		Win(run, 4);
		Assert.True(Player.GetLevel(32).IsUnlocked()); // world 5's first level
	}

	static string[] WormDodge(ControlBossW4 boss)
	{
		Vector3 h = Hero.transform.position, b = boss.transform.position;
		Vector3 heading = Field<GridPos>(boss, "m_tgtPos").GridToVector3() - Field<GridPos>(boss, "m_curPos").GridToVector3();
		bool harmless = Field<float>(boss, "m_bossInvulnerableTime") > 0f;
		float speed = Field<float>(boss, "m_doubleSpeedTimer") > 0f ? 2f * boss.m_speed : boss.m_speed;
		// How far the head has to go to reach him: along his row, or down the next column and then along the row.
		float way = Mathf.Abs(b.y - h.y) < 0.05f && heading.x * (h.x - b.x) > 0f ? Mathf.Abs(h.x - b.x)
			: heading.y < 0f && Mathf.Abs(Mathf.Abs(b.x - h.x) - 1f) < 0.05f && b.y > h.y ? b.y - h.y + 1f : float.MaxValue;
		float wall = heading.x > 0f ? -3f : 3f;
		if (!Hero.m_onGround) return new[] { "wait 2" };
		if (harmless && heading.x != 0f && Mathf.Abs(wall - h.x) > 0.05f) return new[] { "hold " + (wall < h.x ? "left" : "right") + " 2" };
		// A jump (up 9 units/s, down by 30/s²) comes down on a head that had about 0.65 s to go.
		if (!harmless && way <= 0.65f * speed) return new[] { "press action", "wait 1", "release action" };
		if (Mathf.Abs(b.x - h.x) < 0.9f && b.y > h.y + 0.5f) return new[] { "hold " + (h.x > 0f ? "left" : "right") + " 2" };
		return new[] { "wait 2" };
	}

	// World 5 by play: the boss lies in the arena's floor and its turret's volleys start from the turret's stops over the
	// arena; the hero shelters under the stone ledge at the arena's right and, each time the head shows, walks out to the
	// next cell and jumps onto it. No shot and no part of the boss touches it; the win opens world 6's first level.
	[Fact]
	public void WorldFivesTurretShootsOverTheArenaWhileTheHeroSheltersAndEachHeadShownIsStompedByPlay()
	{
		GameRun run = ToFight(5, false);
		Intro(run, false);
		var boss = (ControlBossW5)Boss;
		float at = boss.transform.position.y;
		int hearts = GridWorld.m_lifeCur, stomps = 0;
		var shots = new HashSet<ControlBossW5Shot>();
		var starts = new List<(Vector3 shot, Vector3 turret)>();
		Walk(run, 7);
		for (int i = 0; i < 400 && boss.m_curEnergy > 0 && !Hero.m_isDead; i++)
		{
			run.Do("wait 5");
			foreach (ControlBossW5Shot shot in Engine.LiveComponents<ControlBossW5Shot>())
				if (shots.Add(shot)) starts.Add((shot.transform.position, boss.m_turretBase.position));
			if (!Glows(boss)) continue;
			Walk(run, 5);
			run.Do("press action", "wait 1", "release action", "wait 8", "hold left 6", "wait 40");
			stomps++;
			Walk(run, 7);
		}
		Assert.Equal((0, boss.m_maxEnergy, hearts), (boss.m_curEnergy, stomps, GridWorld.m_lifeCur));
		// Each shot starts at the turret, inside the arena (rows 20 to 27), the turret at one of its stops (fx 0.15, 0.4, 0.7).
		Assert.All(starts, s => Assert.True(Vector3.Distance(s.shot, s.turret) < 0.5f && s.shot.y > -27.5f && s.shot.y < -19.5f));
		Assert.Equal(new[] { 65, 340, 670 }, starts.Select(s => Mathf.RoundToInt((s.turret.y - at) * 100f)).Distinct().OrderBy(h => h));
		Win(run, 5);
		Assert.True(Player.GetLevel(40).IsUnlocked());
	}

	// World 6 by play: the hero watches the colours the boss shows and walks over its buttons in that order, going through
	// the floor's teleport pair (x -2 and 2) where another button lies between; from the pressed button he walks on to the
	// next one while its door comes down and goes up again (onto a button he stands on, he steps off and back); when the
	// head shows he takes the teleport at x 0 up to the ledge and walks off its end onto the head.
	[Fact]
	public void TheGolemIsBeatenByPlayItsButtonsWalkedInTheOrderShownThenADropOnItsHead()
	{
		GameRun run = ToFight(6, false);
		var boss = (ControlBossW6)Boss;
		var shown = new List<int>();
		int pressed = 0, energy = boss.m_curEnergy;
		float button = 0f;
		bool showing = false, shut = false;
		for (int i = 0; i < 3000 && !World.m_bossFightWon; i++)
		{
			Assert.False(Hero.m_isDead);
			ControlBossW6.BossState state = boss.m_bossState;
			bool show = state == ControlBossW6.BossState.ShowSequence;
			if (show && !showing) (shown, pressed) = (new List<int>(), 0);
			showing = show;
			int lit = Enumerable.Range(0, 4).FirstOrDefault(c => boss.m_signals[c].gameObject.activeSelf, -1);
			if (show && lit >= 0 && (shown.Count == 0 || shown[^1] != lit)) shown.Add(lit);
			shut |= state == ControlBossW6.BossState.DoSwitch && boss.m_attackDoors.Count(d => d.transform.position.y < -29.9f) == 1;
			bool waiting = state == ControlBossW6.BossState.WaitForPlayer && pressed < shown.Count, head = state == ControlBossW6.BossState.ShowHead;
			if ((waiting && pressed > 0) || head) // after a press its door came down, and it is up again
			{
				Assert.True(shut && boss.m_attackDoors.All(d => d.transform.position.y > -22f));
				shut = false;
			}
			float x = Hero.transform.position.x, hub = shown.Count > 0 && shown[0] < 2 ? -2f : 2f;
			if (show && shown.Count > 0 && World.m_cutsceneState == CutsceneState.None && Hero.m_onGround && Mathf.Abs(x - hub) > 0.01f)
				Go(run, hub); // the buttons are off while the colours show: to the teleport beside the first one
			else if (state == ControlBossW6.BossState.DoSwitch && Mathf.Abs(x - button) < 1f)
				Go(run, button + (button < 3f ? 2f : -2f)); // out from under the pressed button's door
			else if (waiting)
			{
				button = -3f + 2f * shown[pressed++];
				if (Mathf.Abs(button - x) < 0.01f)
					Go(run, x + (x < 3f ? 1f : -1f));
				if (Mathf.Abs(button - x) > 2.5f)
				{
					Go(run, x < 0f ? -2f : 2f);
					Teleport(run);
				}
				Go(run, button);
			}
			else if (head && Hero.m_onGround && boss.m_bossInvulnerableTime <= 0f)
			{
				Go(run, 0f);
				Teleport(run);
				Go(run, 0f);
				for (int f = 0; f < 120 && !(Hero.m_onGround && Hero.transform.position.y < -30f); f++) run.Do("wait 1");
				Assert.Equal(--energy, boss.m_curEnergy);
			}
			else run.Do("wait 5");
		}
		Assert.True(World.m_bossFightWon);
		Assert.Equal(0, energy);
		Win(run, 6);
	}

	// The hero walks along the floor to x: the direction is held until the step onto x has begun.
	static void Go(GameRun run, float x)
	{
		string dir = Hero.transform.position.x < x ? "right" : "left";
		run.Do("press " + dir);
		for (int f = 0; f < 200 && Mathf.Abs(Hero.transform.position.x - x) > 0.6f; f++) run.Do("wait 1");
		run.Do("release " + dir);
		for (int f = 0; f < 60 && Mathf.Abs(Hero.transform.position.x - x) > 0.01f; f++) run.Do("wait 1");
	}

	// A dig on a teleport: the hero goes in and comes out of its twin.
	static void Teleport(GameRun run)
	{
		Vector3 from = Hero.transform.position;
		run.Do("hold dig 3");
		for (int f = 0; f < 90 && !(Hero.gameObject.activeSelf && Hero.transform.position != from); f++) run.Do("wait 1");
		Assert.NotEqual(from, Hero.transform.position);
	}

	// World 7 by play: the hero waits out each attack on the ledge it landed on, above the lava (raised to row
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
		Assert.True(Player.GetLevel(56).IsUnlocked()); // world 8's first level
	}

	// World 8's three phases, won by play with the classic suit and no death: six hits on the eye, two a phase. After the
	// last boss the story ends: the achievement for all the bosses, the world's cutscene, and the map on its last world.
	[Fact]
	public void TheSkyOverlordIsBeatenByPlayInItsThreePhasesAndTheStoryEndsOnTheMap()
	{
		GameRun run = ToFight(8, false);
		Intro(run, false);
		var energy = new List<int> { Boss.m_curEnergy };
		for (int i = 0; i < 8000 && !World.m_bossFightWon; i++)
		{
			Assert.False(Hero.m_isDead);
			Vector3 eye = Field<Component>(Boss, "m_eye")?.transform.position ?? Vector3.zero;
			SkyOverlordMove(run);
			if (Boss.m_curEnergy == energy[^1]) continue;
			energy.Add(Boss.m_curEnergy);
			Assert.True(Vector3.Distance(eye, Hero.transform.position) < 2f); // each hit the hero's, at the eye
		}
		Assert.Equal(new[] { 6, 5, 4, 3, 2, 1, 0 }, energy);
		Win(run, 8);
		Assert.True(Player.GetAchievements().IsUnlocked(Achievement.KILL_BOSS_ALL));
		run.Do("tap ButtonPlay", "wait 200");
		UIManagerMain menu = Engine.LiveComponents<UIManagerMain>().First();
		Assert.Equal(8, g_AllWorlds.GetSelWorldNum()); // the map on the last world: back to the others, no way on
		Assert.True(Shown(menu.m_mapPrevButton.gameObject) && !Shown(menu.m_mapNextButton.gameObject));
	}

	// One move of the hero, chosen from where the eye, the rocks and the shots are (`ring`: the hero's offset from the eye
	// round the open arenas, which wrap by 8). Phase 1, the walled arena: never under a falling rock; when the guard
	// opens, under the eye (a row above the hero's head) and a jump into it. Phase 2: on the cloud through the first
	// volleys, which fall short of it; when the eye opens on the floor row, the cloud over it and a dig onto it, away on
	// the bounce; then on the side seam across from the eye (x 4 or -4, changed just after a volley), beyond the reach of
	// its shots, and into it when it opens again. Phase 3: on the floor, where the eye may not go; into the eye when it
	// opens on the row above, from a step away.
	static void SkyOverlordMove(GameRun run)
	{
		Component eye = Field<Component>(Boss, "m_eye");
		Behaviour part = Field<Behaviour[]>(Boss, "m_behaviors").FirstOrDefault(b => b.enabled);
		if (World.m_cutsceneState != CutsceneState.None || eye == null || part == null)
		{
			run.Do("wait 2");
			return;
		}
		string state = Field<object>(part, "m_currentState").ToString();
		bool open = Field<bool>(Boss, "m_isVulnerable");
		float x = Hero.transform.position.x, e = eye.transform.position.x, ring = ((x - e) % 8f + 12f) % 8f - 4f;
		int column = Cell.Item1, eyeColumn = CellOf(eye).Item1;
		bool shots = Engine.LiveComponents<ControlProjectile>().Any(p => p.GetType().Name == "ControlBossW8Part2Shot");
		switch (Field<int>(Boss, "m_currentPart"))
		{
			case 0:
				var rocks = Enumerable.Range(33, 18).SelectMany(r => Enumerable.Range(1, 7).Where(c => Tile(c, r) is GridTileCrystal)).ToHashSet();
				int to = open ? eyeColumn : column;
				if (rocks.Contains(column)) to = new[] { column - 1, column + 1 }.FirstOrDefault(c => c >= 1 && c <= 7 && !rocks.Contains(c), column);
				if (to != column && !rocks.Contains(column + Math.Sign(to - column))) Step(run, Math.Sign(to - column));
				else if (open && to == column && !rocks.Contains(column)) run.Do("hold action 3", "wait 20");
				else run.Do("wait 2");
				return;
			case 1 when Hero.IsSnappedToObject():
				if (state == "Signal" && Mathf.Round(x) != e) run.Do("hold " + (e > x ? "right" : "left") + " 1", "wait 20");
				else run.Do(state == "Signal" && !shots ? "hold dig 2" : "wait 2");
				return;
			case 1 when !Hero.m_onGround:
				run.Do(Hero.GetComponent<Rigidbody>().velocity.y > 0f && Mathf.Abs(x - e) < 0.5f ? (e >= 0f ? "hold left 25" : "hold right 25") : "wait 2");
				return;
			case 1 when state == "Signal":
				if (shots) run.Do("wait 2");
				else Step(run, ring > 0f ? -1 : 1);
				return;
			case 1:
				float seam = e > 0.5f ? -4f : e < -0.5f ? 4f : Mathf.Abs(x) > 3.5f ? x : 4f;
				if (Mathf.Abs(x - seam) > 0.1f && (Mathf.Abs(x) < 3.5f || shots)) Step(run, Mathf.Abs(x) > 3.5f ? Math.Sign(x) : x > e ? 1 : -1);
				else run.Do("wait 2");
				return;
			default:
				if (state == "WaitHit" && Hero.m_onGround && Mathf.Abs(eye.transform.position.y + 87f) < 0.1f)
				{
					Step(run, Mathf.Abs(ring) < 1.6f ? (ring >= 0f ? 1 : -1) : (ring > 0f ? -1 : 1));
					if (Mathf.Abs(ring) < 1.6f) Step(run, ring >= 0f ? 1 : -1);
				}
				else run.Do("wait 2");
				return;
		}
	}

	// A step of one tile (a short press), to its end.
	static void Step(GameRun run, int dir)
	{
		run.Do(Step(dir));
		for (int i = 0; i < 12 && Mathf.Abs(Hero.transform.position.x - Mathf.Round(Hero.transform.position.x)) > 0.02f; i++) run.Do("wait 2");
	}
}
