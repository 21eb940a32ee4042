using System.Linq;
using UnityEngine;
using Xunit;

// The enemies and traps. Rooms of their own in world 5 (the Sand Tombs, whose second enemy is the mummy in
// its sarcophagus), levels 1-6, the hero landing on column 2 (of row 2 in levels 1-4); the suits' weapons in the suit room of world 1 level 6
// (Play.SuitRoom: the hero on (-2, -2) facing three enemies packed on a ledge at x 1..3).
public class EnemyTests
{
	// The kills so far, on the level and in the player's save, and the points they gave.
	static void Kills(int kills, int points)
	{
		Assert.Equal(kills, GridWorld.m_killedEnemies);
		Assert.Equal(kills, g_SaveData.m_curPlayer.GetKilledEnemies());
		Assert.Equal(points, GridWorld.m_pointsCounter);
	}

	static bool Unlocked(Achievement a) => g_SaveData.m_curPlayer.GetAchievements().IsUnlocked(a);

	// ---- 5-1: an enemy (to respawn) on the floor of row 2 at x 1, walls at x -4 and 4 ----

	[Fact]
	public void AnEnemyWalksTurnsAtTheWallHurtsTheHeroAndIsBackOnItsCellWhenHeRespawns()
	{
		GameRun run = Room(5, 1, row: 2);
		ControlEnemy enemy = Enemies.Single();
		float x0 = enemy.transform.position.x;
		run.Do("wait 10");
		Assert.True(x0 > 1f && enemy.transform.position.x < x0);   // went right from its cell, turned at the wall
		for (int i = 0; i < 40 && !Hero.m_isDead; i++) run.Do("wait 10");
		Assert.Equal(DieMode.SmashCharacter, World.m_lastPlayerDeathMode);
		Assert.Equal(g_SaveData.m_game.GetInitialHearts() - 1, GridWorld.m_lifeCur);
		Assert.True(enemy.transform.position.x - Hero.transform.position.x < 1f);
		for (int i = 0; i < 40 && (Hero == null || Hero.m_isDead); i++) run.Do("wait 10");
		Assert.True(enemy == null);
		Assert.InRange(Enemies.Single().transform.position.x, 1f, 1.5f);
		Kills(0, 0);
	}

	// ---- 5-2: the hero beside a boulder, an enemy held between it and a gap, another enemy at the gap's foot ----

	[Fact]
	public void APushedBoulderSqueezesAnEnemyThenFallsAndSmashesAnotherInACombo()
	{
		GameRun run = Room(5, 2, row: 2);
		run.Do("hold right 20");
		Kills(1, 100);
		Assert.True(Unlocked(Achievement.COMBO_SQUEEZE));
		string screen = run.Do("hold right 40", "wait 50", "screen");
		Kills(2, 100 + 2 * 100);   // within the combo time: twice its points
		Assert.Contains("Smash! x2", screen);
		Assert.True(Unlocked(Achievement.COMBO_SMASH));
	}

	// ---- 5-3: the mummy asleep in its sarcophagus at x 2 ----

	[Fact]
	public void TheMummyWakesWhenTheHeroComesNearAndBreaksItsSarcophagus()
	{
		GameRun run = Room(5, 3, row: 2);
		ControlEnemy mummy = Enemies.Single();
		ControlSarcophagus sarcophagus = mummy.m_sarcophagus;
		Renderer[] body = mummy.m_visual.GetComponentsInChildren<Renderer>();
		AnimDeath[] pieces = World.m_entitiesRoot.GetComponentsInChildren<AnimDeath>().Where(a => a.name.StartsWith("Enemy_MangoMummy_Sarc")).ToArray();
		run.Do("wait 60");
		Assert.Equal(2f, mummy.transform.position.x);
		Assert.All(body, r => Assert.False(r.enabled));
		Assert.Equal(2, pieces.Length);
		Assert.All(pieces, p => Assert.False(p.enabled));

		run.Do("hold right 20", "wait 40");
		Assert.True(mummy.m_isZombieAwake);
		Assert.False(sarcophagus.enabled);
		Assert.All(pieces, p => Assert.True(p.enabled));
		Assert.All(body, r => Assert.True(r.enabled));
		Assert.NotEqual(2f, mummy.transform.position.x);
	}

	// ---- 5-4: the hero on a blue teleport, the other one under an enemy ----

	[Fact]
	public void TheHeroTeleportingOntoAnEnemyTelefragsIt()
	{
		GameRun run = Room(5, 4, row: 2);
		run.Do("hold dig 5", "wait 60");
		Kills(1, 100);
		Assert.True(Unlocked(Achievement.COMBO_TELEFRAG));
		Assert.False(Hero.m_isDead);
		Assert.Equal(new Vector3(2f, -4f, 0f), Hero.transform.position);
	}

	// ---- 5-5 (a lava area from row 1): lava held over an enemy by a boulder, which the hero pushes away ----

	[Fact]
	public void AnEnemyReachedByLavaBurns()
	{
		GameRun run = Room(5, 5);
		run.Do("wait 60");
		Kills(0, 0);   // dry in the lava area's rows
		run.Do("hold left 20", "wait 30", "hold right 15", "wait 30", "hold right 20", "wait 20");
		Kills(1, 100);
		Assert.False(Hero.m_isDead);
	}

	// ---- 5-6: a crate beside the hero, a saw crawling left along the floor towards it ----

	[Fact]
	public void ACratePushedIntoASawBreaksItForItsPoints()
	{
		GameRun run = Room(5, 6);
		ControlTrapSaw saw = Engine.LiveComponents<ControlTrapSaw>().Single();
		Assert.True(saw.enabled);
		run.Do("hold right 20");
		Assert.False(saw.enabled);   // its AnimDeath has it
		Assert.True(saw.GetComponent<AnimDeath>().enabled);
		Kills(1, 500);
	}

	// ---- the suit room ----

	// A weapon's kill gives the enemy's points, each kill chained to the one before (under the combo time) once more, and
	// counts in the save. A frozen enemy dies when a second snowball breaks its ice.
	[Theory]
	[InlineData(Gadget.Snowball, false, 1)]
	[InlineData(Gadget.Bomb, true, 2)]
	public void WeaponKillsGivePointsWithCombosAndCountInTheSave(Gadget suit, bool super, int kills)
	{
		GameRun run = SuitRoom(suit);
		if (suit == Gadget.Snowball)
		{
			Action(run);
			Kills(0, 0);
		}
		if (super) Super(run);
		else Action(run);
		Kills(kills, 100 * kills * (kills + 1) / 2);
		Assert.Equal(kills, World.m_comboMultiplier);
	}

	[Fact]
	public void ABubbleCarriesItsShrunkenEnemyUpAndAway()
	{
		GameRun run = SuitRoom(Gadget.Diving);
		Action(run);
		ControlEnemy enemy = Enemies.Single(e => e.InBubble());
		ControlFloatingBubble bubble = enemy.GetComponentInChildren<ControlFloatingBubble>();
		Assert.Same(bubble.transform, enemy.m_visual.parent);
		Assert.Equal(0.75f, enemy.m_visual.localScale.x, 2);
		Kills(1, 100);
		AfloatThenGone(run, enemy);
	}

	[Fact]
	public void ALanternShowsItsEnemyAsASilhouetteAndFloatsAway()
	{
		GameRun run = SuitRoom(Gadget.Dragon);
		Action(run);
		ControlEnemy enemy = Enemies.Single(e => e.InBubble());
		ControlFloatingLantern lantern = enemy.GetComponentInChildren<ControlFloatingLantern>();
		Assert.All(enemy.m_visual.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
		Assert.Same(enemy.m_shockTextureFX, lantern.m_enemySilhouette.material.mainTexture);
		Kills(1, 100);
		AfloatThenGone(run, enemy);
	}

	// A trapped enemy rises with its trap and is gone a few seconds later.
	static void AfloatThenGone(GameRun run, ControlEnemy enemy)
	{
		float y = enemy.transform.position.y;
		run.Do("wait 60");
		Assert.True(enemy.transform.position.y > y + 0.5f);
		run.Do("wait 240");
		Assert.True(enemy == null);
		Assert.Equal(2, Enemies.Length);
	}

	// Nothing in the game throws mucus now: the shot is made and launched here as a suit launches its own.
	[Fact]
	public void AMucusShotSplashesOnAnEnemyWithoutHurtingIt()
	{
		GameRun run = SuitRoom(Gadget.None);
		GameObject mucus = GamePrefabs.Obj("Mucus", "Capsule:0.2,0.4 Body ControlMucus", "Visual:MeshRenderer");
		mucus.transform.position = Hero.transform.position + new Vector3(0.5f, 0f, 0f);
		mucus.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
		Physics.IgnoreCollision(Hero.GetComponent<Collider>(), mucus.GetComponent<Collider>(), true);
		mucus.GetComponent<ControlMucus>().Launch(1, 0, Hero, World, Vector3.zero);
		run.Do("wait 30");
		Assert.True(mucus == null);
		Assert.Equal(3, Enemies.Length);
		Kills(0, 0);
	}
}
