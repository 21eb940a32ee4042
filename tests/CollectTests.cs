using System.Linq;
using UnityEngine;
using Xunit;

// The pickups and kills that reward the player, each in a room reached from the map. World 2 level 1: a
// stamp, the hero's landing column 2, a key and a chest on the top row; a green monkey, a blue fruit (under the landing
// column) and a blue monkey on row 3; the bottom (row 6) ends the level. World 2 level 2: a pool under the landing column
// held back by earth from a flower. World 1 level 7: a boulder on the top row beside a shaft over an enemy (smash), one in
// row 4 between the landing column and an enemy (squeeze), and a teleport under row 4's first cell whose twin lies under a
// third enemy (telefrag).
public class CollectTests
{
	// Down through the bottom row to the level's end, whose count saves the result.
	static void ToTheEnd(GameRun run)
	{
		DigTo(run, 6);
		Until(run, () => HudState == InGameState.EndOfLevelCount);
	}

	static int Gems => Engine.LiveComponents<ControlBonusGem>().Count();

	[Fact]
	public void AKeyOpensTheChestWhoseGemsAreCountedAndTheChestSaved()
	{
		var run = Room(2, 1);
		run.Do("wait 200");
		Walk(run, 4);
		Assert.Equal(1, GridWorld.m_keysCounter);
		Assert.Contains("KeysLabel: 1", run.Do("screen"));
		Walk(run, 6);
		Assert.Equal((0, 1), (GridWorld.m_keysCounter, GridWorld.m_openedChestsCounter));
		Assert.InRange(GridWorld.m_gemsTotal, 10, 19);
		Assert.Contains("Label: Chest!", run.Do("screen"));
		string hud = run.Do("wait 60", "screen");
		Assert.Equal(GridWorld.m_gemsTotal, Gems + GridWorld.m_gemsTaken);   // the taken ones (most fall back on the hero) are counted
		Assert.InRange(GridWorld.m_gemsTaken, 1, GridWorld.m_gemsTotal);
		Assert.Contains("GemsLabel: " + GridWorld.m_gemsCounter + " \\c", hud);

		ToTheEnd(run);
		Assert.Equal(1, Player.GetOpenedChests());
		Assert.Equal(GridWorld.m_gemsCounter + 2 * 1000, Player.GetLevel(8).GetHighScore());
	}

	[Fact]
	public void AFruitFeedsOnlyTheMonkeyOfItsColourWhichGivesFiveGems()
	{
		var run = Room(2, 1);
		run.Do("wait 200");
		DigTo(run, 3);
		Assert.Equal(new[] { 0, 1, 0, 0 }, GridWorld.m_fruitsCounter);
		UIFruitHUD fruits = Engine.LiveComponents<UIFruitHUD>().First();
		Assert.Equal((0.2f, 1f), (fruits.m_monkeyKeyLabels[0].color.a, fruits.m_monkeyKeyLabels[1].color.a));
		Walk(run, 1);   // the green one
		Assert.Equal((1, 0), (GridWorld.FruitsCounter(MatchColor.Blue), Gems));
		Walk(run, 5);   // the blue one
		Assert.Equal((0, 5), (GridWorld.FruitsCounter(MatchColor.Blue), GridWorld.m_gemsTotal));
		Assert.Contains("Label: Monkey!", run.Do("screen"));
		run.Do("wait 60");
		Assert.Equal(5, Gems + GridWorld.m_gemsTaken);   // the taken ones (those that fell back on the hero) are counted
		Assert.InRange(GridWorld.m_gemsTaken, 1, 5);
		Assert.Equal(0.2f, fruits.m_monkeyKeyLabels[1].color.a);
	}

	[Fact]
	public void AStampGivesTheLevelsStickerPackAtItsEndAndIsAGemOnceTaken()
	{
		var run = Room(2, 1);
		run.Do("wait 200");
		int tokens = Player.GetTokens();
		Walk(run, 1);
		Assert.True(GridWorld.m_isStampCollectedInGame);
		Assert.Contains("Label: Sticker!", run.Do("screen"));
		ToTheEnd(run);
		Assert.True(GridWorld.m_tokensCounter > 0);   // the token on the way down, saved with the level's result
		Assert.Equal(tokens + GridWorld.m_tokensCounter, Player.GetTokens());
		Assert.True(Player.GetLevel(8).CheckStickersPackTaken());
		Assert.Equal(1, Player.GetStickerPacksToOpen());

		// Played again, the stamp's place holds a gem.
		new GameRun(run.Data).PlayLevel(2, 1).Do("wait 200");
		Assert.Empty(Engine.LiveComponents<ControlBonusStamps>());
		Assert.Contains(Engine.LiveComponents<ControlBonusGem>(), g => g.transform.position.x == -3f);
	}

	[Fact]
	public void WaterLetInGrowsTheFlowerWhichGivesSuperMode()
	{
		var run = Room(2, 2);
		run.Do("wait 200");
		ControlBonusFlower flower = Engine.LiveComponents<ControlBonusFlower>().Single();
		var state = typeof(ControlBonusFlower).GetField("m_state", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		DigTo(run, 2);   // into the pool
		Walk(run, 3);
		Assert.Equal(FlowerState.Idle, state.GetValue(flower));
		run.Do("hold right 10", "wait 30");   // through the earth: the water runs to the flower
		Assert.Equal(FlowerState.Ready, state.GetValue(flower));
		Walk(run, 6);
		Assert.Equal(FlowerState.Taken, state.GetValue(flower));
		Assert.True(Hero.m_isSuperTimer > 0f);
		Assert.Matches("SpecialSeconds: 0[0-9]", run.Do("screen"));
	}

	[Fact]
	public void SmashSqueezeAndTelefragKillsPayWithTheirTextAndAchievement()
	{
		var run = Room(1, 7);
		run.Do("wait 200");
		// A boulder pushed into the shaft falls on the enemy.
		Walk(run, 3);
		Until(run, () => GridWorld.m_killedEnemies == 1, 120);
		Assert.Contains("Label: Smash!\\n+100", run.Do("screen"));
		// A boulder pushed against the next.
		Walk(run, 2);
		DigTo(run, 4);
		run.Do("wait 120", "hold right 10", "wait 20", "hold right 10");   // kills 2 s apart make no combo; a turn, then the push
		Until(run, () => GridWorld.m_killedEnemies == 2, 120);
		Assert.Contains("Label: Squeeze!\\n+100", run.Do("screen"));
		// Through the teleport onto the third.
		Walk(run, 1);
		run.Do("wait 120", "hold dig 5");
		Until(run, () => GridWorld.m_killedEnemies == 3, 120);
		Assert.Contains("Label: Telefrag!\\n+100", run.Do("wait 10", "screen"));
		Assert.False(Hero.m_isDead);

		Assert.Equal((3, 300, 1), (GridWorld.m_killedEnemies, GridWorld.m_pointsCounter, World.m_comboMultiplier));
		Assert.Equal(3, Player.GetKilledEnemies());
		Achievements achievements = Player.GetAchievements();
		Assert.True(achievements.IsUnlocked(Achievement.COMBO_SMASH) && achievements.IsUnlocked(Achievement.COMBO_SQUEEZE) && achievements.IsUnlocked(Achievement.COMBO_TELEFRAG));
	}
}
