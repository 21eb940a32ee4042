using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Achievements, XP, the player level and the rankings (issue 22).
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

		Assert.Contains("[scene] 20", run.Do("tap ButtonXPBarLevelUp", "wait 200"));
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
			p.GetFacebook().SetId("100");
			p.GetFacebook().SetName("Me");
			p.AddXP(5000);
			foreach (var (id, name, xp) in new[] { ("101", "Ann", 9000), ("102", "Bob", 0), ("103", "Cid", 3000) })
			{
				var friend = new PlayerSaveData();
				friend.GetFacebook().SetName(name);
				friend.AddXP(xp);
				g_SaveData.SetPlayerDataByFbId(id, friend);
			}
		});
		run.Do("tap ButtonXPBarTopFriends", "wait 10");
		UITopFriend[] rows = Engine.LiveComponents<UITopFriend>().OrderBy(r => int.Parse(r.m_place.text)).ToArray();
		Assert.Equal(new[] { "Ann", "Me", "Cid" }, rows.Select(r => r.m_name.text));
		Assert.Equal("5,000 \\xp", rows[1].m_xp.text);
		Assert.Equal("TabRankingSelf", rows[1].transform.Find("Tab").GetComponent<UISprite>().spriteName);
	}

	[Fact]
	public void LevelRankingOpensFromTheSuitsScreenOnTheFacebookInvite()
	{
		var run = Menu(p => { });
		run.Do("tap ButtonPlay", "wait 200", "tap ButtonLevel02", "wait 60", "tap ButtonLevelRanking", "wait 10");
		Assert.True(GameObject.Find("GroupFBInvite") != null);
		Assert.True(GameObject.Find("RankingList") == null);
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
		AMenu.off_ctr = false;
		try
		{
			var run = Menu(p => { });
			Achievements a = g_SaveData.m_curPlayer.GetAchievements();
			a.NewByComboMultiplier(3);
			string toast = run.Do("wait 40", "screen");
			Assert.Contains("TextName: " + Localization.Localize("Achievement_COMBO_3") + " [A7F853](check)", toast);
			Assert.Contains("Index: " + ((int)Achievement.COMBO_3 + 1), toast);
			Assert.DoesNotContain("TextName", run.Do("wait 150", "screen"));
			Assert.Null(a.GetNextNew());
			Assert.True(a.IsUnread(Achievement.COMBO_3));
		}
		finally { AMenu.off_ctr = true; }
	}
}
