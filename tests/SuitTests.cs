using System.Linq;
using UnityEngine;
using Xunit;

// Issue 15 (J39): each suit, chosen on the suit screen before a level, does its action (the action button) and its super
// action (left and right held together until charged, then released) on tiles and enemies. The room is world 1 level 6:
// the hero lands on column 2 facing right, a crystal on his left, diggable earth under column 3, a gap under column 4,
// and three enemies packed on the ledge of columns 5-7 (they cannot move).
public class SuitTests
{
	static GridWorld World => Camera.main.GetComponent<GridWorld>();
	static ControlPlayer Hero => World.m_playerInstance;
	static int Killed => GridWorld.m_killedEnemies;
	static GridTile Tile(int x, int y) => World.GetTile(new GridPos(x, y));
	static ControlEnemy[] Enemies => Engine.LiveComponents<ControlEnemy>().ToArray();

	// The suit bought (as a purchase records it), then the room from the map through the suit screen.
	static GameRun Play(Gadget suit)
	{
		var run = new GameRun();
		for (int i = 0; i < 6; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		g_SaveData.m_game.SuitPurchase(suit, false);
		g_SaveData.Save();
		run.PlayLevel(1, 6, suit).Do("wait 200");
		Assert.Equal("ControlSuit" + suit, Hero.m_controlSuit.GetType().Name);
		Assert.True(Hero.m_onGround);
		Assert.Equal(new Vector3(-2f, -2f, 0f), Hero.transform.position);
		Assert.Equal(0, Killed);
		return run;
	}

	static void Action(GameRun run, int frames = 60) => run.Do("press action", "wait 1", "release action", "wait " + frames);

	static void Super(GameRun run, int frames = 60) => run.Do("press left right", "wait 70", "release left right", "wait " + frames);

	[Fact]
	public void NoneJumpsAndThrowsABoomerang()
	{
		GameRun run = Play(Gadget.None);
		Action(run, 10);
		Assert.True(Hero.transform.position.y > -1.5f);
		run.Do("wait 60");
		Super(run);
		Assert.Equal(3, Killed);
	}

	[Fact]
	public void ArrowShootsAnArrowAndASuperArrowThroughAll()
	{
		GameRun run = Play(Gadget.Arrow);
		Action(run);
		Assert.Equal(1, Killed);
		Super(run);
		Assert.Equal(3, Killed);
	}

	[Fact]
	public void AnUnchargedSuperFiresNothing()
	{
		GameRun run = Play(Gadget.Arrow);
		run.Do("press left right", "wait 40", "release left right", "wait 60");
		Assert.Empty(Engine.LiveComponents<ControlArrow>());
		Assert.Equal(new Vector3(-2f, -2f, 0f), Hero.transform.position);
		Assert.Equal(0, Killed);
	}

	[Fact]
	public void BombThrowsASuperBombAndDropsABombThatBlastsTheEarth()
	{
		GameRun run = Play(Gadget.Bomb);
		Super(run, 90);
		Assert.True(Killed > 0);
		Action(run, 30);
		Assert.IsType<GridTileBomb>(Tile(3, 2));
		run.Do("wait 200");
		Assert.Null(Tile(3, 2));
		Assert.Null(Tile(3, 3));
	}

	[Fact]
	public void SnowballFreezesAnEnemyAndDropsAnIceCube()
	{
		GameRun run = Play(Gadget.Snowball);
		Action(run);
		Assert.Single(Enemies, e => e.IsFrozen());
		Assert.IsType<GridTileIce>(Tile(5, 2));
		Super(run);
		Assert.IsType<GridTileIcePlayer>(Tile(3, 2));
		Assert.False(Hero.m_isDead);
	}

	[Fact]
	public void WingsFlyAndShootASuperArrow()
	{
		GameRun run = Play(Gadget.Wings);
		run.Do("press action", "wait 30");
		Assert.True(Hero.m_isFlying);
		Assert.True(Hero.transform.position.y > -1f);
		run.Do("release action", "wait 90");
		Assert.True(Hero.m_onGround);
		Super(run);
		Assert.Equal(3, Killed);
	}

	[Fact]
	public void HookStrikesAndPullsThenSuperJumps()
	{
		GameRun run = Play(Gadget.Hook);
		Action(run, 90);
		Assert.Equal(3, Killed);
		Assert.Equal(3f, Hero.transform.position.x, 1);
		Super(run, 30);
		Assert.True(Hero.transform.position.y > 1f);
	}

	[Fact]
	public void DivingTrapsAnEnemyInABubbleThenFloatsInOne()
	{
		GameRun run = Play(Gadget.Diving);
		Action(run);
		Assert.Equal(1, Killed);
		Assert.Single(Enemies, e => e.InBubble());
		Super(run);
		Assert.True(Hero.m_inBubble);
		Assert.True(Hero.transform.position.y > -2f);
	}

	[Fact]
	public void FireBlastsAroundThenThrowsAFireballBehind()
	{
		GameRun run = Play(Gadget.Fire);
		Action(run);
		Assert.Null(Tile(1, 2));
		run.Do("hold left 3", "wait 60");
		Assert.Equal(-1, Hero.m_dir);
		Super(run);
		Assert.True(Killed > 0);
	}

	[Fact]
	public void ElectricBoltChainsThenShocksAllAround()
	{
		GameRun run = Play(Gadget.Electric);
		Action(run);
		Assert.Equal(3, Killed);
		Assert.IsType<GridTileCrystal>(Tile(1, 2));
		Super(run);
		Assert.Null(Tile(1, 2));
	}

	[Fact]
	public void DragonTrapsInALanternThenThrowsAFireball()
	{
		GameRun run = Play(Gadget.Dragon);
		Action(run);
		Assert.Equal(1, Killed);
		Assert.Single(Enemies, e => e.InBubble());
		Super(run);
		Assert.True(Killed > 1);
	}

	[Fact]
	public void UnicornDashesThroughThenFloatsInABubble()
	{
		GameRun run = Play(Gadget.Unicorn);
		Action(run);
		Assert.Equal(3, Killed);
		Assert.False(Hero.m_isDead);
		Assert.Equal(3f, Hero.transform.position.x, 1);
		Super(run);
		Assert.True(Hero.m_inBubble);
	}

	[Fact]
	public void DinoThrowsABoneThenDashes()
	{
		GameRun run = Play(Gadget.Dino);
		Action(run);
		Assert.Equal(1, Killed);
		Assert.Empty(Engine.LiveComponents<ControlBoomerang>());
		Super(run);
		Assert.Equal(3, Killed);
		Assert.Equal(3f, Hero.transform.position.x, 1);
	}

	// No Gadget names this suit: its prefab Suits/PlayerCNSchool (the name its class gives) takes the hero's place.
	[Fact]
	public void CNSchoolThrowsABagThenDashes()
	{
		GameRun run = Play(Gadget.None);
		typeof(GridWorld).GetField("m_playerSuit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(World, ((GameObject)Resources.Load("Suits/PlayerCNSchool")).transform);
		World.SpawnPlayer(Hero.transform.position, false);
		run.Do("wait 10");
		Assert.IsType<ControlSuitCNSchool>(Hero.m_controlSuit);
		Action(run);
		Assert.Equal(1, Killed);
		Super(run);
		Assert.Equal(3, Killed);
	}
}
