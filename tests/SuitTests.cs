using System.Linq;
using UnityEngine;
using Xunit;

// Each suit, chosen on the suit screen before a level, does its action (the action button) and its super
// action (left and right held together until charged, then released) on tiles and enemies. The room is world 1 level 6:
// the hero lands on column 2 facing right, a crystal on his left, diggable earth under column 3, a gap under column 4,
// and three enemies packed on the ledge of columns 5-7 (they cannot move).
public class SuitTests
{
	static int Killed => GridWorld.m_killedEnemies;

	[Fact]
	public void NoneJumpsAndThrowsABoomerang()
	{
		GameRun run = SuitRoom(Gadget.None);
		Action(run, 10);
		Assert.True(Hero.transform.position.y > -1.5f);
		run.Do("wait 60");
		Super(run);
		Assert.Equal(3, Killed);
	}

	[Fact]
	public void ArrowShootsAnArrowAndASuperArrowThroughAll()
	{
		GameRun run = SuitRoom(Gadget.Arrow);
		Action(run);
		Assert.Equal(1, Killed);
		Super(run);
		Assert.Equal(3, Killed);
	}

	[Fact]
	public void AnUnchargedSuperFiresNothing()
	{
		GameRun run = SuitRoom(Gadget.Arrow);
		run.Do("press left right", "wait 40", "release left right", "wait 60");
		Assert.Empty(Engine.LiveComponents<ControlArrow>());
		Assert.Equal(new Vector3(-2f, -2f, 0f), Hero.transform.position);
		Assert.Equal(0, Killed);
	}

	[Fact]
	public void BombThrowsASuperBombAndDropsABombThatBlastsTheEarth()
	{
		GameRun run = SuitRoom(Gadget.Bomb);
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
		GameRun run = SuitRoom(Gadget.Snowball);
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
		GameRun run = SuitRoom(Gadget.Wings);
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
		GameRun run = SuitRoom(Gadget.Hook);
		Action(run, 90);
		Assert.Equal(3, Killed);
		Assert.Equal(3f, Hero.transform.position.x, 1);
		Super(run, 30);
		Assert.True(Hero.transform.position.y > 1f);
	}

	[Fact]
	public void DivingTrapsAnEnemyInABubbleThenFloatsInOne()
	{
		GameRun run = SuitRoom(Gadget.Diving);
		Action(run);
		Assert.Equal(1, Killed);
		Assert.Single(Enemies, e => e.InBubble());
		Super(run);
		Assert.True(Hero.m_inBubble);
		Assert.True(Hero.transform.position.y > -2f);
	}

	[Fact]
	public void FireBlastsAroundThenThrowsAFireballAhead()
	{
		GameRun run = SuitRoom(Gadget.Fire);
		Action(run);
		Assert.Null(Tile(1, 2));
		Super(run);
		Assert.True(Killed > 0);
	}

	[Fact]
	public void ElectricBoltChainsThenShocksAllAround()
	{
		GameRun run = SuitRoom(Gadget.Electric);
		Action(run);
		Assert.Equal(3, Killed);
		Assert.IsType<GridTileCrystal>(Tile(1, 2));
		Super(run);
		Assert.Null(Tile(1, 2));
	}

	[Fact]
	public void DragonTrapsInALanternThenThrowsAFireball()
	{
		GameRun run = SuitRoom(Gadget.Dragon);
		Action(run);
		Assert.Equal(1, Killed);
		Assert.Single(Enemies, e => e.InBubble());
		Super(run);
		Assert.True(Killed > 1);
	}

	[Fact]
	public void UnicornDashesThroughThenFloatsInABubble()
	{
		GameRun run = SuitRoom(Gadget.Unicorn);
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
		GameRun run = SuitRoom(Gadget.Dino);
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
		GameRun run = SuitRoom(Gadget.None);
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
