using System;
using System.Linq;
using Facebook.MiniJSON;
using GameServer;
using UnityEngine;
using Xunit;

// The sticker album, scene 11: from the map's album button, with the save first set up by `save` (levels 1-3
// open, as the album button needs; packs as levels give them, stickers as packs give them).
public class AlbumTests : IDisposable
{
	GameServerHost m_server;

	static GameRun Album(Action<PlayerSaveData> save, GameRun run = null)
	{
		run ??= new GameRun();
		PlayerSaveData p = g_SaveData.m_curPlayer;
		for (int i = 0; i < 3; i++) p.GetLevel(i).Unlock();
		save(p);
		run.ToMenu().Do("tap ButtonPlay", "wait 200", "tap ButtonAlbum", "wait 60");
		Assert.Equal(g_Globals.m_sceneAlbum, Application.loadedLevel);
		return run;
	}

	static void Stickers(PlayerSaveData p, params int[] nums)
	{
		foreach (int n in nums) p.AddNewSticker(n);
	}

	static string Label(string path) => GameObject.Find(path).GetComponent<UILabel>().text;

	// The server's address as the game had it before a test's server (the game's statics outlive a run in this process).
	readonly string m_masterServerURL = g_Globals.m_masterServerURL, m_serverBaseURL = g_Globals.m_serverBaseURL;

	public void Dispose()
	{
		if (m_server == null) return;
		m_server.Dispose();
		(g_Globals.m_masterServerURL, g_Globals.m_serverBaseURL) = (m_masterServerURL, m_serverBaseURL);
		SyncGame.g_stickerSwapStatus = SyncGame.StickerSwapStatus.Null;
	}

	[Fact]
	public void FirstVisitTutorialPointsAtThePackAndASwipeOpensItIntoTwoStickers()
	{
		GameRun run = Album(p => p.AddStickerPack(GameMode.Story, 0));
		PlayerSaveData p = g_SaveData.m_curPlayer;
		Assert.True(Shown("AlbumTutorial"));
		Assert.Equal("x1", Label("000_FirstItem/Pack/Counter"));

		run.Do("tap ButtonOpen", "wait 2");
		Assert.True(Shown("AlbumPackSwipe"));
		Assert.False(Shown("AlbumPackSwipe/ButtonClose")); // no "later" during the first visit
		run.Do("swipe 40", "wait 60");
		Assert.True(Shown("AlbumPackShow"));
		int[] got = Enumerable.Range(1, 126).Where(n => p.GetStickerCount(n, true) > 0).ToArray();
		Assert.Equal(2, got.Length);
		Assert.Equal(got.Select(n => n.ToString()), new[] { 1, 2 }.Select(i => Label("AlbumPackShow/Sticker_0" + i + "/StickerPiece/Frame/m_stickerNumberLabel")).OrderBy(int.Parse));
		Assert.Equal(0, p.GetStickerPacksToOpen());

		run.Do("tap ButtonAlbumPackShowOk", "wait 2");
		Assert.False(Shown("AlbumTutorial"));
		Assert.True(Shown("EmptyPack/ButtonBuy"));
		Assert.All(got, n => Assert.True(Shown(n.ToString("D3") + "_Sticker")));
	}

	// The album reads the tutorials' "shown" flags after building its first strip, so they open on a later rebuild.
	[Fact]
	public void DuplicatesTutorialOpensWhenTheStripFirstCountsOneDuplicateAndOnTheStacksTap()
	{
		GameRun run = Album(p =>
		{
			Stickers(p, 5, 5, 6, 7);
			p.PutStickerOn(7);
		});
		Assert.False(Shown("AlbumTutorialDuplicates"));
		run.Do("drop 006_Sticker/Frame/m_button Cell5", "wait 2");
		Assert.True(Shown("AlbumTutorialDuplicates"));
		Assert.True(Shown("ButtonFBInvite")); // not connected: invite, not connect
		Assert.Equal(1, PlayerPrefs.GetInt("PlayerGotDuplicateFirstTime", 0));
		run.Do("tap ButtonAlbumDuplicateTutorialClose", "wait 2");
		Assert.False(Shown("AlbumTutorialDuplicates"));
		Assert.Equal("x1", Label("00_Duplicates/m_counter"));
		run.Do("tap 00_Duplicates/m_button", "wait 2");
		Assert.True(Shown("AlbumTutorialDuplicates"));
	}

	[Fact]
	public void DroppingAStickerOnItsCellPastesItForXPAndTheFirstPasteShowsTheCompletePageTutorial()
	{
		GameRun run = Album(p => Stickers(p, 20));
		PlayerSaveData p = g_SaveData.m_curPlayer;
		run.Do("tap 020_Sticker/Frame/m_button", "wait 30"); // its page, 3 (19-27)
		Assert.Equal("19", Label("Cell0/m_stickerNumberLabel"));
		run.Do("drop 020_Sticker/Frame/m_button Cell1", "wait 2");
		Assert.True(p.IsStickerOn(20));
		Assert.Equal(1000, p.GetXP());
		Assert.True(Shown("Cell1/m_stickerPanel"));
		Assert.True(Shown("AlbumTutorialCompletePage"));
		Assert.False(Shown("020_Sticker"));
	}

	[Fact]
	public void TheNinthStickerOfAPageGivesXPAndTokensAndShowsThePicture()
	{
		int tokens = 0;
		GameRun run = Album(p =>
		{
			Stickers(p, Enumerable.Range(1, 9).ToArray());
			for (int n = 1; n <= 8; n++) p.PutStickerOn(n);
			tokens = p.GetTokens();
		});
		PlayerSaveData p = g_SaveData.m_curPlayer;
		run.Do("drop 009_Sticker/Frame/m_button Cell0", "wait 2"); // not its cell
		Assert.False(p.IsStickerOn(9));
		run.Do("drop 009_Sticker/Frame/m_button Cell8", "wait 2");
		Assert.Equal(10000, p.GetXP());
		Assert.Equal(tokens + 10, p.GetTokens());
		Assert.Equal(1, p.GetCompletePagesCount());
		Assert.True(Shown("AlbumShowPicture"));
		Assert.Equal(Localization.Localize("Album_Picture_1_Text"), Label("m_albumShowPictureLabel"));
	}

	[Fact]
	public void PagesTurnWithFlicksAndArrowsAndACompletePageOpensItsPicture()
	{
		GameRun run = Album(p =>
		{
			Stickers(p, Enumerable.Range(1, 9).ToArray());
			for (int n = 1; n <= 9; n++) p.PutStickerOn(n);
		});
		Assert.False(Shown("ButtonAlbumPrev"));
		Assert.Equal(Localization.Localize("Album_Picture_1_Text"), Label("m_pictureIllustrationNameLabel"));
		run.Do("swipe -40", "wait 30");
		Assert.Equal("10", Label("Cell0/m_stickerNumberLabel"));
		run.Do("tap ButtonAlbumNext", "wait 30");
		Assert.Equal("19", Label("Cell0/m_stickerNumberLabel"));
		run.Do("swipe 40", "wait 30", "tap ButtonAlbumPrev", "wait 30");
		Assert.Equal("01", Label("Cell0/m_stickerNumberLabel"));

		run.Do("tap Cell4/m_button", "wait 2");
		Assert.True(Shown("AlbumShowPicture"));
		Assert.Equal(Localization.Localize("Album_Picture_1_Text"), Label("m_albumShowPictureLabel"));
		run.Do("tap ButtonCloseAlbumShowPicture", "wait 2");
		Assert.False(Shown("AlbumShowPicture"));
	}

	[Fact]
	public void TenDuplicatesTradeForAPack()
	{
		// Eleven unpasted stickers with a spare copy each.
		GameRun run = Album(p => Stickers(p, Enumerable.Range(1, 11).SelectMany(n => new[] { n, n }).ToArray()));
		PlayerSaveData p = g_SaveData.m_curPlayer;
		Assert.Equal("x11", Label("00_Duplicates/m_counter"));
		run.Do("tap 00_Duplicates/m_button", "wait 2");
		Assert.True(Shown("AlbumTutorialSwapPack"));
		run.Do("tap ButtonAlbumSwapTutorialSwap", "wait 2");
		Assert.False(Shown("AlbumTutorialSwapPack"));
		Assert.Equal(1, p.GetStickerPacksToOpen());
		Assert.Equal("x1", Label("000_FirstItem/Pack/Counter"));
		Assert.Equal("x1", Label("00_Duplicates/m_counter"));
		Assert.Equal(10 * 100f / 126, p.GetStickerAlbumCompletedPercent(), 3); // the ten traded for are pasted once each
	}

	[Fact]
	public void BuyOpensTheStoresStickerTabWhosePacksAreBoughtWithTokens()
	{
		GameRun run = Album(p => Stickers(p, 1));
		PlayerSaveData p = g_SaveData.m_curPlayer;
		int tokens = p.GetTokens();
		run.Do("tap EmptyPack/ButtonBuy", "wait 5");
		Assert.True(Shown("m_screenGetStickers"));
		run.Do("tap m_screenGetStickers/m_items1/ButtonPress", "wait 5");
		Assert.Equal(5, p.GetStickerPacksToOpen());
		Assert.Equal(tokens - Billing.g_Tokens["stickers_5"] + 100, p.GetTokens()); // the first purchase's gift
		run.Do("tap ButtonStoreCompletedDone", "wait 5", "tap ButtonScreenClose", "wait 5");
		Assert.Equal("x5", Label("000_FirstItem/Pack/Counter"));
	}

	// Connected to Facebook (the account of the host's option) from the Start screen, with the friend Ann whose save on the
	// server has a spare sticker 5 the player lacks: the player's spare stack opens the swap screen, whose tab for Ann asks
	// the server for the swap (ssp.php).
	[Fact]
	public void SwappingWithAFriendThroughTheServerTradesTheTwoStickers()
	{
		string data = GameRun.NewData();
		m_server = ServerOption.Start(0, data);
		var friend = new PlayerSaveData("2002", "Ann");
		Stickers(friend, 5);
		m_server.PutSave("2002", Json.Serialize(friend.Serialize()));
		var run = new GameRun(data, () => Facebook.Unity.FB.Account = FacebookTests.Account);
		FacebookTests.Connect(run.ToMenu());
		Album(p => Stickers(p, 3, 3), run);
		run.Do("tap 00_Duplicates/m_button", "wait 2");
		Assert.True(Shown("AlbumSwap"));
		run.Do("tap SwapTab/Button");
		for (int i = 0; i < 300 && SyncGame.g_stickerSwapStatus == SyncGame.StickerSwapStatus.Working; i++) run.Do("wait 1");
		Assert.Equal(SyncGame.StickerSwapStatus.Ok, SyncGame.g_stickerSwapStatus);
		PlayerSaveData me = g_SaveData.m_curPlayer;
		Assert.Equal((1, 1), (me.GetStickerCount(3, true), me.GetStickerCount(5, true)));
		PlayerSaveData theirs = g_SaveData.GetPlayerDataByFbId("2002");
		Assert.Equal((1, 0), (theirs.GetStickerCount(3, true), theirs.GetStickerCount(5, true)));
		StickerSwap notice = theirs.GetStickerSwapList().Single();
		Assert.Equal(("1001", 5, 3), (notice.GetFriendFbId(), notice.GetMyStickerNum(), notice.GetFriendStickerNum()));
	}
}
