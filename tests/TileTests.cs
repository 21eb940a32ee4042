using System.Linq;
using UnityEngine;
using Xunit;

// The level's tiles, moving parts, water and lava. Each plays a small test room of the level data (the filler
// levels 2-3..2-7 and 3-1..3-4, kept for these tests) from the host's start with the HUD buttons; the hero lands on cell
// (2, 0).
public class TileTests
{
	static float Water(int x, int y) => World.m_waterSim.GetWaterAmount(x, y);
	// No tile, or only the cell the hero keeps for itself.
	static bool Open(int x, int y) => Tile(x, y) == null || (Tile(x, y) as GridTileTemp)?.m_owner == Hero;

	static void Killed(DieMode mode)
	{
		Assert.True(Hero.m_isDead);
		Assert.Equal(mode, World.m_lastPlayerDeathMode);
		Assert.Equal(g_SaveData.m_game.GetInitialHearts() - 1, GridWorld.m_lifeCur);
	}

	// ---- 3-3: earth with a gem, the stone under it, crate and crystal beside gaps, the bonus tile with a star ----

	[Fact]
	public void DiggingEarthReleasesTheGemItHides()
	{
		Room(3, 3).Do("hold dig 10", "wait 60");
		Assert.True(Open(2, 1));
		Assert.Equal((2, 1), Cell);
		Assert.Equal(1, GridWorld.m_gemsTaken);
	}

	[Fact]
	public void StoneStopsTheDigging()
	{
		Room(3, 3).Do("hold dig 80");
		Assert.Equal((2, 1), Cell);
		Assert.IsType<GridTileStone>(Tile(2, 2));
	}

	[Fact]
	public void ACratePushedOverAGapFallsIntoIt()
	{
		Room(3, 3).Do("hold right 40", "wait 60");
		Assert.IsType<GridTileCrate>(Tile(4, 1));
		Assert.Null(Tile(4, 0));
		Assert.Equal((3, 0), Cell);
	}

	[Fact]
	public void ACrystalPushedOverAGapShattersWhereItLandsForItsPoints()
	{
		Room(3, 3).Do("hold right 150", "wait 30");
		Assert.DoesNotContain(World.m_grid.Cast<GridTile>(), t => t is GridTileCrystal);
		Assert.Equal(50, GridWorld.m_pointsCounter);
	}

	[Fact]
	public void TheBonusTileBreaksOpenOnItsStar()
	{
		Room(3, 3).Do("hold left 30", "hold dig 20", "wait 60");
		Assert.True(Open(1, 1));
		Assert.Equal((1, 1), Cell);
		Assert.Equal(1, GridWorld.m_starsTaken & 1);
	}

	// ---- 3-4: ice under the start, a boulder on earth over a shaft ----

	[Fact]
	public void IceBreaksAtOneDig()
	{
		var run = Room(3, 4);
		Assert.IsType<GridTileIce>(Tile(2, 1));
		run.Do("hold dig 10", "wait 30");
		Assert.True(Open(2, 1));
		Assert.Equal((2, 1), Cell);
	}

	[Fact]
	public void ABoulderWhoseEarthIsDugFallsOnTheHeroBelow()
	{
		Room(3, 4).Do("hold dig 10", "wait 30", "hold right 20", "wait 120");
		Killed(DieMode.SmashTile);
		Assert.IsType<GridTileBoulder>(Tile(3, 3));
	}

	// ---- 2-3: hanging spikes (1, 0), spikes up (3, 1), blue teleports (2, 2)-(6, 5) and red ones (5, 2)-(3, 5) ----

	[Fact]
	public void SpikesUpKillTheHeroWhoStepsOnThem()
	{
		Room(2, 3).Do("hold right 40");
		Killed(DieMode.SmashTile);
	}

	[Fact]
	public void HangingSpikesKillTheHeroWhoJumpsIntoThem()
	{
		var run = Room(2, 3);
		run.Do("hold dig 10", "wait 30", "hold left 30", "wait 10");
		Assert.Equal((1, 1), Cell);
		run.Do("hold action 3", "wait 10");
		Killed(DieMode.SmashTile);
	}

	[Fact]
	public void DigOnATeleportTakesTheHeroToTheOtherOfItsColour()
	{
		var run = Room(2, 3);
		run.Do("hold dig 10", "wait 30");
		Assert.IsType<GridTileTeleport>(Tile(2, 2));
		run.Do("hold dig 5", "wait 90");
		Assert.Equal((6, 4), Cell);
		Assert.False(Hero.m_isDead);
	}

	// ---- 2-4: a pool (frozen on top) held by earth (2, 1); an earth shaft down to lava ----

	[Fact]
	public void WaterFlowsIntoADugTile()
	{
		var run = Room(2, 4);
		Assert.Equal(0, Water(2, 1));
		Assert.Equal(16, Water(3, 1), 1);
		run.Do("hold dig 8", "wait 30");
		Assert.True(Water(2, 1) > 8);
		Assert.True(Water(3, 1) < 15);
		Assert.True(Hero.m_onWater);
	}

	[Fact]
	public void FrozenWaterHoldsTheHeroUntilDug()
	{
		var run = Room(2, 4);
		Assert.IsType<GridTileFrozenWater>(Tile(3, 1));
		run.Do("hold right 10", "wait 20");
		Assert.Equal((3, 0), Cell);
		Assert.True(Hero.m_onGround);
		run.Do("hold dig 10", "wait 20");
		Assert.True(Open(3, 1));
		Assert.True(Hero.m_onWater);
	}

	[Fact]
	public void UnderWaterTheDiveTimerCountsDownToDrowning()
	{
		var run = Room(2, 4);
		run.Do("hold right 10", "wait 20", "hold dig 10", "wait 20", "press dig", "wait 200");
		Assert.Contains("[label] DiveSeconds: 05", run.Do("screen"));
		run.Do("wait 300", "release dig");
		Killed(DieMode.Alone);
	}

	[Fact]
	public void LavaKillsTheHeroWhoFallsIn()
	{
		Room(2, 4).Do("hold left 20", "wait 10", "hold dig 150");
		Killed(DieMode.Fire);
	}

	// ---- 2-5: a pool behind earth (3, 0), a sponge (1, 1) and earth (3, 1) over a drain (3, 2) ----

	static float Pool => Enumerable.Range(1, 7).Sum(x => Water(x, 0));

	[Fact]
	public void ASpongeDrainsThePoolThatReachesIt()
	{
		var run = Room(2, 5);
		Assert.Equal(64, Pool, 1);
		run.Do("hold right 8", "wait 300");
		Assert.True(Pool < 1);
	}

	[Fact]
	public void ADrainSwallowsTheWaterThatReachesIt()
	{
		var run = Room(2, 5);
		Transform drain = Tile(3, 2).m_cube;
		Assert.False(drain.Find("Tile_DrainFull").gameObject.activeSelf);
		run.Do("hold right 8", "wait 20", "hold dig 8", "wait 20");
		Assert.True(drain.Find("Tile_DrainFull").gameObject.activeSelf);
		Assert.False(drain.Find("Tile_DrainEmpty").gameObject.activeSelf);
	}

	// ---- 2-6: a cloud (2, 2) under earth, on rows open at both sides ----

	[Fact]
	public void TheHeroSteersACloudThatWrapsAroundTheLevel()
	{
		var run = Room(2, 6);
		run.Do("hold dig 8", "wait 30");
		Transform cloud = Hero.m_snapObject;
		Assert.NotNull(cloud.GetComponent<ControlCloud>());
		bool wrapped = false;
		float x = cloud.position.x;
		run.Do("press right");
		for (int i = 0; i < 90; i++)
		{
			run.Do("wait 1");
			wrapped |= cloud.position.x < x - 4;
			x = cloud.position.x;
		}
		run.Do("release right");
		Assert.True(wrapped);
		Assert.Equal(cloud, Hero.m_snapObject);
	}

	// ---- 2-7: a drum (1, 1), a saw on the floor (5, 0) coming left, a platform (4, 2) going right ----

	[Fact]
	public void APlatformPicksUpTheHeroAndCarriesIt()
	{
		var run = Room(2, 7);
		run.Do("hold dig 8", "wait 200");
		Transform plat = Hero.m_snapObject;
		Assert.NotNull(plat.GetComponent<ControlPlat>());
		float x = plat.position.x;
		run.Do("wait 10");
		Assert.NotEqual(x, plat.position.x);
		Assert.Equal(plat.position.x, Hero.transform.position.x, 1);
	}

	[Fact]
	public void AWallSawKillsTheHeroItTouches()
	{
		Room(2, 7).Do("hold right 60");
		Killed(DieMode.TrapSaw);
	}

	[Fact]
	public void ADrumBouncesTheHeroUp()
	{
		var run = Room(2, 7);
		run.Do("hold left 20");
		float top = 0;
		for (int i = 0; i < 40; i++)
		{
			run.Do("wait 1");
			top = Mathf.Max(top, Hero.transform.position.y);
		}
		Assert.True(top > 3);
	}

	// ---- 3-1 (with the bomb and snowball suits): stones (4, 0) and (3, 1) around the empty (3, 0) ----

	[Fact]
	public void ABombBlastsTheTilesAroundItInACross()
	{
		var run = Room(3, 1, Gadget.Bomb);
		run.Do("hold action 3", "wait 30");
		Assert.IsType<GridTileBomb>(Tile(3, 0));
		run.Do("wait 210");
		Assert.Null(Tile(3, 0));
		Assert.Null(Tile(4, 0));
		Assert.Null(Tile(3, 1));
		Assert.IsType<GridTileEarth>(Tile(4, 1));
		Assert.False(Hero.m_isDead);
	}

	[Fact]
	public void TheSnowballSuitsIceIsATileThatFallsAndBreaks()
	{
		var run = Room(3, 1, Gadget.Snowball);
		run.Do("press left", "press right", "wait 70", "release left", "release right", "wait 30");
		var ice = Assert.IsType<GridTileIcePlayer>(Tile(1, 1));
		Assert.True(ice.m_isSuperIce);
		run.Do("hold left 30", "wait 20", "hold dig 10", "wait 20");
		Assert.True(Open(1, 1));
		Assert.Equal((1, 1), Cell);
	}

	// ---- 3-2 (world 3's hanging spikes fall): spikes (1, 0) over two empty cells ----

	[Fact]
	public void FallingSpikesDropOnTheHeroPassingBelow()
	{
		var run = Room(3, 2);
		Assert.IsType<GridTileSpikesDownFall>(Tile(1, 0));
		run.Do("hold dig 8", "wait 20", "hold dig 8", "wait 20", "hold left 30", "wait 60");
		Killed(DieMode.SmashTile);
		Assert.Null(Tile(1, 0));
		Assert.DoesNotContain(World.m_grid.Cast<GridTile>(), t => t is GridTileSpikesDownFall);
	}
}
