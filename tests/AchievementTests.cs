using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Achievements, XP, the player level and the rankings.
public class AchievementTests
{
	// A game at the main menu whose save (world 1 opened up to level 2) is first set up by `save`.
	static GameRun Menu(Action<PlayerSaveData> save)
	{
		var run = new GameRun();
		PlayerSaveData p = g_SaveData.m_curPlayer;
		p.GetLevel(0).Unlock();
		p.GetLevel(1).Unlock();
		save(p);
		return run.ToMenu();
	}

	// The player's Facebook account and friends, as the sync leaves them in the save.
	static void Friends(PlayerSaveData me, params (string name, Action<PlayerSaveData> data)[] friends)
	{
		me.GetFacebook().SetId("100");
		me.GetFacebook().SetName("Me");
		for (int i = 0; i < friends.Length; i++)
		{
			var friend = new PlayerSaveData();
			friend.GetFacebook().SetName(friends[i].name);
			friends[i].data(friend);
			g_SaveData.SetPlayerDataByFbId((101 + i).ToString(), friend);
		}
	}

	[Fact]
	public void AchievementsScreenListsTheNewOneAndClaimingItGivesItsXP()
	{
		var run = Menu(p => p.GetAchievements().NewByPoints(12000));
		Achievements a = g_SaveData.m_curPlayer.GetAchievements();
		Assert.Contains("m_counterAchievementsLabel: 1", run.Do("tap ButtonPlay", "wait 200", "screen"));

		string screen = run.Do("tap ButtonXPBarAchievements", "wait 10", "screen");
		Assert.Contains("m_name: " + Localization.Localize("Achievement_POINTS_12000"), screen);
		Assert.Contains("m_desc: " + Localization.Localize("Achievement_POINTS_12000_Desc"), screen);

		Assert.Contains("m_xpFeedback: +1,000", run.Do("tap GetXP", "wait 100", "screen"));
		Assert.Equal(1000, g_SaveData.m_curPlayer.GetXP());
		Assert.True(a.IsUnlocked(Achievement.POINTS_12000));
		Assert.Empty(a.GetUnreadAchievementList());
	}

	[Fact]
	public void LevelUpButtonRaisesThePlayerLevelAndLoadsTheBonusStage()
	{
		var run = Menu(p => p.AddXP(36000));
		PlayerSaveData p = g_SaveData.m_curPlayer;
		Assert.DoesNotContain("m_startLevelUpLabel", run.Do("tap ButtonPlay", "wait 200", "screen"));
		p.AddXP(1);
		Assert.Contains("m_startLevelUpLabel: " + string.Format(Localization.Localize("XPBar_LevelUpTo"), 2),
			run.Do("tap ButtonScreenMapReturn", "wait 100", "tap ButtonPlay", "wait 200", "screen"));

		Assert.Contains("[scene] " + g_Globals.m_sceneBonus, run.Do("tap ButtonXPBarLevelUp", "wait 200"));
		Assert.Equal(GameMode.BonusStage, g_AllLevels.GetGameMode());
		Assert.Equal(1, p.GetPlayerLevel());
		Assert.True(p.GetAchievements().IsUnlocked(Achievement.LEVEL_UP_FIRST));
		// The next level is one gap 2.33% wider away: 36000 + 36838.8 XP.
		p.AddXP(72838 - p.GetXP());
		Assert.False(p.PlayerLevelUpAvail());
		p.AddXP(1);
		Assert.True(p.PlayerLevelUpAvail());
	}

	[Fact]
	public void TopFriendsListsTheConnectedPlayersInTheSaveByXP()
	{
		var run = Menu(p =>
		{
			p.AddXP(5000);
			Friends(p, ("Ann", f => f.AddXP(9000)), ("Bob", f => { }), ("Cid", f => f.AddXP(3000)));
		});
		run.Do("tap ButtonXPBarTopFriends", "wait 10");
		UITopFriend[] rows = Engine.LiveComponents<UITopFriend>().OrderBy(r => int.Parse(r.m_place.text)).ToArray();
		Assert.Equal(new[] { "Ann", "Me", "Cid" }, rows.Select(r => r.m_name.text));
		Assert.Equal("5,000 \\xp", rows[1].m_xp.text);
		Assert.Equal("TabRankingSelf", rows[1].transform.Find("Tab").GetComponent<UISprite>().spriteName);
	}

	// Not connected to Facebook, the menu's level ranking shows the Facebook invite instead of the list (see FacebookTests).
	[Fact]
	public void LevelRankingOpensFromTheSuitsScreenOnTheFacebookInvite()
	{
		var run = Menu(p => { });
		run.Do("tap ButtonPlay", "wait 200", "tap ButtonLevel02", "wait 60", "tap ButtonLevelRanking", "wait 10");
		Assert.True(GameObject.Find("GroupFBInvite") != null);
		Assert.True(GameObject.Find("RankingList") == null);
	}

	// Level 1-1 played down to its end; a connected player's Next shows the ranking of that level.
	[Fact]
	public void EndOfLevelRankingListsTheFriendsWithAScoreOnThatLevel()
	{
		var run = Menu(p => Friends(p, ("Ann", f => f.GetLevel(0).SetNewScore(9000, Gadget.None, SuitType.Unlocked)), ("Bob", f => { }),
			("Cid", f => f.GetLevel(0).SetNewScore(1000, Gadget.None, SuitType.Unlocked))));
		run.Do("tap ButtonPlay", "wait 200", "tap ButtonLevel01", "wait 300");
		GridWorld world = Engine.LiveComponents<GridWorld>().Single();
		for (int i = 0; i < 40 && !world.m_endOfLevel; i++) // down, and right where stone stops the digging
		{
			float y = world.m_playerInstance.transform.position.y;
			run.Do("hold dig 30");
			if (world.m_playerInstance.transform.position.y == y) run.Do("hold right 20");
		}
		run.Do("wait 300", "tap ButtonNext", "wait 10");
		UIRankingPlayer[] rows = Engine.LiveComponents<UIRankingPlayer>().OrderBy(r => int.Parse(r.m_place.text)).ToArray();
		Assert.Equal(new[] { "Ann", "Me", "Cid" }, rows.Select(r => r.m_name.text));
		Assert.Equal(g_Misc.PointsToString(g_SaveData.m_curPlayer.GetLevel(0).GetHighScore(), true), rows[1].m_score.text);
	}

	// World 1 level 6: three enemies side by side on a ledge, taken by the classic suit's super throw (left and right
	// held until charged), each kill within two seconds of the last.
	[Fact]
	public void AComboOfThreeKillsInALevelUnlocksTheComboAndKillTiers()
	{
		var run = new GameRun();
		PlayerSaveData p = g_SaveData.m_curPlayer;
		for (int i = 0; i < 6; i++) p.GetLevel(i).Unlock();
		for (int i = 0; i < 47; i++) p.AddKilledEnemy();
		run.PlayLevel(1, 6).Do("wait 200", "press left right", "wait 70", "release left right", "wait 120");
		Assert.Equal(50, p.GetKilledEnemies());
		Assert.True(p.GetAchievements().IsUnread(Achievement.COMBO_3));
		Assert.True(p.GetAchievements().IsUnread(Achievement.KILL_ENEMY_50));
	}

	[Fact]
	public void CompletingAnAlbumPageUnlocksItsAchievementWhichTheScreenLists()
	{
		var run = Menu(p =>
		{
			p.GetLevel(2).Unlock(); // the album button
			for (int n = 1; n <= 9; n++) p.AddNewSticker(n);
			for (int n = 1; n <= 8; n++) p.PutStickerOn(n);
		});
		run.Do("tap ButtonPlay", "wait 200", "tap ButtonAlbum", "wait 60", "drop 009_Sticker/Frame/m_button Cell8", "wait 2");
		Assert.True(g_SaveData.m_curPlayer.GetAchievements().IsUnread(Achievement.ALBUM_PAGE_1));

		run.Do("tap ButtonCloseAlbumShowPicture", "wait 2", "tap ButtonAlbumLevelSelect", "wait 60", "tap ButtonPlay", "wait 200");
		Assert.Contains("m_name: " + Localization.Localize("Achievement_ALBUM_PAGE_1"), run.Do("tap ButtonXPBarAchievements", "wait 10", "screen"));
	}

	// The toast is the ad build's (off_ctr false): the store build shows none (UIManager.ShowAchievementBar).
	[Fact]
	public void NewAchievementShowsItsToastOnceThenCountsAsShown()
	{
		var run = Menu(p => AMenu.off_ctr = false);
		Achievements a = g_SaveData.m_curPlayer.GetAchievements();
		a.NewByComboMultiplier(3);
		string toast = run.Do("wait 40", "screen");
		Assert.Contains("TextName: " + Localization.Localize("Achievement_COMBO_3") + " [A7F853](check)", toast);
		Assert.Contains("Index: " + ((int)Achievement.COMBO_3 + 1), toast);
		Assert.DoesNotContain("TextName", run.Do("wait 150", "screen"));
		Assert.Null(a.GetNextNew());
		Assert.True(a.IsUnread(Achievement.COMBO_3));
	}
}
