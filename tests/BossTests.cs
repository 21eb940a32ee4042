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
	[InlineData(7)]
	public void TheWorldsBossIsBeatenThroughItsWeakPointsThenItsStarOpensTheWorldsChallenge(int w)
	{
		GameRun run = ToFight(w);
		Intro(run);
		if (w == 3) run.Do("hold right 10", "wait 30"); // off the ledge it fell on, over the tentacles
		Beat(run, WeakPoint(w));
		Win(run, w);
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
		run.Do("hold " + (dir > 0 ? "right" : "left") + " 2");
		for (int i = 0; i < 12 && Mathf.Abs(Hero.transform.position.x - Mathf.Round(Hero.transform.position.x)) > 0.02f; i++) run.Do("wait 2");
	}
}
