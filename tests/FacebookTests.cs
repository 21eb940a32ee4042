using System;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using Facebook.Unity;
using GameServer;
using UnityEngine;
using Xunit;

// Facebook: the stand-in account of the host's --facebook option ("1001:Me,2002:Ann,3003:Bob") logs in from
// the game's own buttons; the server stand-in holds the friends' saves.
public class FacebookTests : IDisposable
{
	public const string Account = "1001:Me,2002:Ann,3003:Bob";
	readonly string m_masterServerURL = g_Globals.m_masterServerURL;
	GameServerHost m_server;

	public void Dispose()
	{
		m_server?.Dispose();
		g_Globals.m_masterServerURL = m_masterServerURL;
	}

	// The game at its Start screen, with the account, on a server holding Ann's and Bob's saves (first set up by
	// `friends`); the local save is first set up by `save`.
	GameRun Start(Action<PlayerSaveData, PlayerSaveData> friends = null, Action<PlayerSaveData> save = null)
	{
		string data = GameRun.NewData();
		m_server = ServerOption.Start(0, data);
		PlayerSaveData ann = new PlayerSaveData("2002", "Ann"), bob = new PlayerSaveData("3003", "Bob");
		friends?.Invoke(ann, bob);
		foreach (PlayerSaveData f in new[] { ann, bob }) m_server.PutSave(f.GetFacebook().GetId(), Json.Serialize(f.Serialize()));
		var run = new GameRun(data, () => FB.Account = Account);
		save?.Invoke(g_SaveData.m_curPlayer);
		return run.ToMenu();
	}

	internal static GameRun Connect(GameRun run)
	{
		run.Do("tap ButtonXPBarConnectFB", "wait 60");
		Assert.True(g_FacebookSync.IsConnectionReady());
		return run;
	}

	[Fact]
	public void ConnectOnTheStartScreenShowsThePlayerConnectedAndDisconnectGoesBackToTheLocalPlayer()
	{
		GameRun run = Start();
		Assert.Contains("m_startFBButtonLabel: " + Localization.Localize("Start_FBConnect"), run.Do("screen"));
		string shown = Connect(run).Do("screen");
		Assert.DoesNotContain("m_startFBButtonLabel", shown);
		Assert.Contains("m_expLabel: 0 \\xp", shown);
		Assert.Equal(("1001", "Me"), (g_SaveData.m_curPlayer.GetFacebook().GetId(), g_SaveData.m_curPlayer.GetFacebook().GetName()));
		Assert.Equal(new[] { "2002", "3003" }, g_SaveData.m_curPlayer.GetFriends());

		run.Do("tap ButtonSettings", "wait 5", "tap ButtonDisconnectFB", "wait 10");
		Assert.True(g_SaveData.m_curPlayer.IsLocalPlayer());
		Assert.False(FB.IsLoggedIn);
		Assert.Equal(FacebookState.Null, g_FacebookSync.GetState());
		Assert.Contains("m_startFBButtonLabel: " + Localization.Localize("Start_FBConnect"), run.Do("screen"));
	}

	// Without a Facebook account (the host's --facebook option) the login is cancelled: the player stays local, and the
	// share and invite buttons (shown once connected) stay hidden.
	[Fact]
	public void FacebookConnectFromTheStartAndEndlessScreensWithoutAnAccountLeavesThePlayerLocal()
	{
		var run = new GameRun();
		for (int i = 0; i <= 6; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		string screen = run.ToMenu().Do("tap ButtonXPBarConnectFB", "wait 5", "screen");
		Assert.Contains("FB.LogInWithReadPermissions: cancelled", screen);
		Assert.Contains("m_startFBButtonLabel: " + Localization.Localize("Start_FBConnect"), screen);

		Assert.Contains("m_name: " + Localization.Localize("XPBar_WelcomeBack_Offline"), run.Do("tap ButtonStartEndlessMode", "wait 200", "tap ButtonConnect", "wait 5", "screen"));
		Assert.True(Shown("ButtonConnect") && !Shown("ButtonInvite"));
		Assert.False(g_SaveData.m_curPlayer.GetFacebook().IsConnected());
	}

	// Level 2's ranking from the suits screen: the friends whose saves came from the server, by score, with the player.
	[Fact]
	public void TheLevelRankingListsTheFriendsByScore()
	{
		static Action<PlayerSaveData> Score(int score) => p => { p.GetLevel(1).Unlock(); p.GetLevel(1).SetNewScore(score, Gadget.None, SuitType.Unlocked); };
		GameRun run = Start((ann, bob) => { Score(4000)(ann); Score(6000)(bob); }, Score(5000));
		Connect(run).Do("tap ButtonPlay", "wait 200", "tap ButtonLevel02", "wait 60", "tap ButtonLevelRanking", "wait 10");
		UIRankingPlayer[] rows = Engine.LiveComponents<UIRankingPlayer>().OrderBy(r => int.Parse(r.m_place.text)).ToArray();
		Assert.Equal(new[] { "Bob", "Me", "Ann" }, rows.Select(r => r.m_name.text));
		Assert.Equal("5,000 pts", rows[1].m_score.text);
	}

	// From the level ranking: an invite goes to both friends (a sticker pack each), a share posts the player's score.
	[Fact]
	public void InvitesGoToTheFriendsForStickerPacksAndASharePostsTheScore()
	{
		GameRun run = Start(save: me => me.GetLevel(1).Unlock());
		Connect(run).Do("tap ButtonPlay", "wait 200", "tap ButtonLevel02", "wait 60", "tap ButtonLevelRanking", "wait 10");
		int packs = g_SaveData.m_curPlayer.GetStickerPacksToOpen();
		Assert.Contains("FB.AppRequest \"" + Localization.Localize("InviteFriendsDialog_Title") + "\"", run.Do("tap B_InviteFriends/ButtonHighScoreShare"));
		Assert.Equal(2, g_SaveData.m_curPlayer.GetInvitedFriends());
		Assert.Equal(packs + 2, g_SaveData.m_curPlayer.GetStickerPacksToOpen());
		Assert.Contains("FB.FeedShare \"" + Localization.Localize("ShareScoreDialog_Name") + "\" | " + string.Format(Localization.Localize("ShareScoreDialog_Caption"), 2),
			run.Do("tap ButtonFBShareRanking"));
	}
}
