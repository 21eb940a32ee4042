using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using GameServer;
using UnityEngine;
using Xunit;

// The game's server: each job from the host's start against the server stand-in, and offline without it.
public class ServerTests : IDisposable
{
	GameServerHost m_server;
	readonly List<GameServerHost> m_servers = new List<GameServerHost>();
	readonly List<string> m_calls = new List<string>();

	// The game's own master server address (a GameRun keeps the one a test's server set).
	static readonly string s_masterServerURL = g_Globals.m_masterServerURL;

	// A new data folder whose server.json holds this, as a user sets the server up before the start.
	static string ServerJson(string json)
	{
		string data = GameRun.NewData();
		Directory.CreateDirectory(Path.Combine(data, "server"));
		File.WriteAllText(Path.Combine(data, "server", "server.json"), json);
		return data;
	}

	// Starts a server (set up by setUp) and the game on it, before its first frame (the save is loaded).
	GameRun Online(Action<GameServerHost> setUp = null, string data = null)
	{
		m_servers.Add(m_server = ServerOption.Start(0, data ??= GameRun.NewData()));
		lock (m_calls) m_calls.Clear();
		m_server.Log = endpoint => { lock (m_calls) m_calls.Add(endpoint); };
		setUp?.Invoke(m_server);
		return new GameRun(data);
	}

	public void Dispose()
	{
		m_servers.ForEach(s => s.Dispose());
		g_Globals.m_masterServerURL = s_masterServerURL;
	}

	bool Called(string endpoint) { lock (m_calls) return m_calls.Contains(endpoint); }

	// In the settings: promo code → the keypad → Ok; the screen after the answer.
	static string EnterCode(GameRun run, string code) =>
		run.Do(code.Select(c => "tap ButtonEnterCode0" + c).Prepend("tap ButtonPromoCode").Concat(new[] { "tap ButtonEnterCodeOk", "wait 10", "screen" }).ToArray());

	[Fact]
	public void TheAddressComesFromTheMasterServerElseFromItsCachedCopy()
	{
		GameRun run = Online().ToMenu();
		string address = m_server.BaseAddress;
		Assert.Equal(address, g_Globals.m_serverBaseURL);
		Assert.True(Called("ms.php"));

		// Next start: the master server is down (its port closed); the cached address still reaches the server.
		ServerOption.Start(0, GameRun.NewData()).Dispose();
		new GameRun(run.Data).ToMenu();
		Assert.Equal(address, g_Globals.m_serverBaseURL);
	}

	[Fact]
	public void AMasterServerAnswerThatComesAfterTheTimeOutIsDroppedForTheCachedAddress()
	{
		string data = Online().ToMenu().Data, cached = m_server.BaseAddress;
		GameRun run = Online(data: data);
		Engine.FrameDelta = 11f; // the request pool's 10 s pass before the answer is read
		run.Do("wait 3");
		Engine.FrameDelta = 1f / 60f;
		run.ToMenu();
		Assert.True(Called("ms.php"));
		Assert.Equal(cached, g_Globals.m_serverBaseURL);
	}

	[Fact]
	public void EachPromoCodeGivesItsRewardAndAnUnknownCodeShowsTheError()
	{
		string[] results = { "SpecialSuits", "Dragon", "Unicorn", "Dino", "Tokens", "GoldenHeart" };
		GameRun run = Online(s => { for (int i = 0; i < results.Length; i++) s.AddPromoCode("100000000" + i, results[i]); }).ToMenu();
		int tokens = g_SaveData.m_curPlayer.GetTokens();
		run.Do("tap ButtonSettings");
		// Each reward's dialog is closed by its Done, which closes the store too.
		string[] shown = results.Select((r, i) => EnterCode(run, "100000000" + i) + run.Do("tap ButtonStoreCompletedDone", "wait 2")).ToArray();
		Assert.All(shown, s => Assert.DoesNotContain("not found", s));
		Assert.False(UIStoreScreen.GetStoreState());
		Assert.Contains("m_promoCodeItemName: " + Localization.Localize("Suits_Tutorial_Special_Title"), shown[0]);
		Assert.Contains(Localization.Localize("Error_Invalid_Info"), EnterCode(run, "9999999999"));

		g_SaveData.Load(); // what the answers saved
		foreach (Gadget suit in new[] { Gadget.Snowball, Gadget.Wings, Gadget.Hook, Gadget.Diving, Gadget.Fire, Gadget.Electric, Gadget.Dragon, Gadget.Unicorn, Gadget.Dino })
			Assert.Equal(SuitType.Unlocked, g_SaveData.m_curPlayer.GetSuitType(suit));
		Assert.Equal(tokens + 2500, g_SaveData.m_curPlayer.GetTokens());
		Assert.True(g_SaveData.m_game.HasInfiniteLives());
	}

	[Fact]
	public void AMigrationCodeBringsTheOldSaveAndItsSuitsOnce()
	{
		var old = new PlayerSaveData();
		old.AddTokensFree(480);
		old.GetLevel(4).Unlock();
		var json = (Dictionary<string, object>)old.Serialize();
		json["suit" + (int)Gadget.Dragon] = (int)SuitType.Unlocked;
		string code = null;
		GameRun run = Online(s => code = s.AddMigrationCode(Json.Serialize(json))).ToMenu();
		run.Do("tap ButtonSettings");
		Assert.Contains("Label: Play", EnterCode(run, code)); // back at the start
		Assert.Equal(old.GetTokens(), g_SaveData.m_curPlayer.GetTokens());
		Assert.True(g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked());
		Assert.NotEqual(SuitState.Locked, g_SaveData.m_game.GetSuitState(Gadget.Dragon));

		run.Do("tap ButtonSettings");
		Assert.Contains(Localization.Localize("Error_Invalid_Info"), EnterCode(run, code));
	}

	// Before the first frame: the second island open (rewards need it), yesterday's claim at streak day day.
	static void ClaimedYesterday(int day, int daysAgo = 1)
	{
		g_SaveData.m_curPlayer.GetLevel(1).Unlock();
		PlayerPrefs.SetInt("cdrd", DailyRewardsInfo.Today() - daysAgo);
		PlayerPrefs.SetInt("cdrp", day);
	}

	[Fact]
	public void TheDailyRewardGoesOnWithTheStreakOnceADay()
	{
		GameRun run = Online(data: ServerJson("{\"DailyRewardAmounts\":[5,10,15,20,25]}"));
		ClaimedYesterday(2);
		string shown = run.ToMenu().Do("wait 5", "screen");
		Assert.Contains("m_dayLabel: Day 3", shown);
		Assert.Contains("15 \\token", shown);
		int tokens = g_SaveData.m_curPlayer.GetTokens();
		run.Do("tap ButtonDailyRewardCollect");
		Assert.Equal(tokens + 15, g_SaveData.m_curPlayer.GetTokens());

		// Started again the same day: nothing more.
		Online(data: run.Data).ToMenu().Do("wait 5");
		Assert.True(Called("rod.php"));
		Assert.Null(SyncGame.m_dailyReward);
		Assert.Equal(tokens + 15, g_SaveData.m_curPlayer.GetTokens());
	}

	[Fact]
	public void AMissedDayRestartsTheStreakAndAClockSetBackGetsNoReward()
	{
		GameRun run = Online(data: ServerJson("{\"DailyRewardKind\":\"p\",\"DailyRewardAmounts\":[2,4,6,8,10]}"));
		ClaimedYesterday(3, 2);
		int packs = g_SaveData.m_curPlayer.GetStickerPacksToOpen();
		run.ToMenu().Do("wait 5", "tap ButtonDailyRewardCollect");
		Assert.Equal(packs + 2, g_SaveData.m_curPlayer.GetStickerPacksToOpen());

		// The day the game last saw is ahead of the clock: the server's day is not today for the game.
		run = Online(data: ServerJson("{\"DailyRewardAmounts\":[5,10,15,20,25]}"));
		ClaimedYesterday(0);
		PlayerPrefs.SetInt("cdmd", DailyRewardsInfo.Today() + 3);
		run.ToMenu().Do("wait 5");
		Assert.True(Called("rod.php"));
		Assert.Null(SyncGame.m_dailyReward);
	}

	[Fact]
	public void TheServersAnnouncementIsShownOnceAndItsLinkOpened()
	{
		GameRun run = Online(data: ServerJson("{\"Announcement\":{\"Title\":\"News\",\"Text\":\"World 9 is out\",\"Link\":\"http://127.0.0.1/w9\"}}")).ToMenu();
		string map = run.Do("tap ButtonPlay", "wait 200", "screen");
		Assert.Contains("LabelTitle: News", map);
		Assert.Contains("LabelText: World 9 is out", map);
		Assert.Contains("Application.OpenURL: http://127.0.0.1/w9", run.Do("tap ButtonGenericConfirmYes"));

		// Back to the start and to the map: the same announcement is not shown again.
		Assert.DoesNotContain("LabelTitle: News", run.Do("tap ButtonScreenMapReturn", "wait 200", "tap ButtonPlay", "wait 200", "screen"));
		Assert.Null(SyncGame.m_dataDialog);
	}

	// Connected from the Start screen (the Facebook stand-in's account: the player 1001 and the friends 2002 and 3003).
	[Fact]
	public void TheSaveIsSyncedToTheServerAndFriendsSavesComeBack()
	{
		var friend = new PlayerSaveData("2002", "Ann");
		friend.AddTokensFree(700);
		GameRun run = Online(s => s.PutSave("2002", Json.Serialize(friend.Serialize())));
		Facebook.Unity.FB.Account = FacebookTests.Account;
		g_SaveData.m_curPlayer.AddTokensFree(33); // the local player's, merged into the Facebook player's save
		int tokens = g_SaveData.m_curPlayer.GetTokens();
		run.ToMenu().Do("tap ButtonXPBarConnectFB", "wait 30");

		var mine = System.Text.Json.Nodes.JsonNode.Parse(m_server.GetSave("1001"));
		Assert.Equal(tokens, (int)mine["tk"]);
		Assert.Equal(1, (int)mine["ssc"]); // the first sync of this player was counted (isc.php)
		Assert.Equal(tokens, g_SaveData.m_curPlayer.GetTokens());
		Assert.Equal(friend.GetTokens(), g_SaveData.GetPlayerDataByFbId("2002").GetTokens());
		Assert.Null(g_SaveData.GetPlayerDataByFbId("3003")); // no save on the server
		Assert.False(SyncGame.g_syncError);

		g_SaveData.m_curPlayer.AddTokensFree(7);
		run.Do("wait 300"); // synced again 4 s after the change
		Assert.Equal(tokens + 7, (int)System.Text.Json.Nodes.JsonNode.Parse(m_server.GetSave("1001"))["tk"]);
	}

	[Fact]
	public void ANewDeviceConnectingToAnAccountGetsItsStoredSave()
	{
		var other = new PlayerSaveData("1001", "Me"); // synced from another device
		other.AddTokensFree(280);
		other.AddXP(5000);
		var json = (Dictionary<string, object>)other.Serialize();
		json["ssc"] = 1;
		GameRun run = Online(s => s.PutSave("1001", Json.Serialize(json)));
		Facebook.Unity.FB.Account = FacebookTests.Account;
		run.ToMenu().Do("tap ButtonXPBarConnectFB", "wait 30");

		Assert.Equal((300, 5000), (g_SaveData.m_curPlayer.GetTokens(), g_SaveData.m_curPlayer.GetXP()));
		Assert.Equal(300, (int)System.Text.Json.Nodes.JsonNode.Parse(m_server.GetSave("1001"))["tk"]);
	}

	[Fact]
	public void StartingALevelSendsItsAnalyticsEventThroughTheWebCallQueue()
	{
		GameRun run = Online();
		g_SaveData.m_curPlayer.GetLevel(1).Unlock(); // past the first level's tutorial
		run.ToMenu().Do("tap ButtonPlay", "wait 200", "tap ButtonLevel01", "wait 100", "tap SuitNone/Buttons/Select", "wait 10", "tap ButtonSuitDetailPlay", "wait 200");
		Assert.Equal(g_Globals.m_sceneGameBase, Application.loadedLevel);
		Dictionary<string, string> e;
		lock (m_server.AnalyticsEvents) e = m_server.AnalyticsEvents.Single();
		Assert.Equal(("StartMatch", "Story", "1", "1"), (e["E"], e["M"], e["W"], e["L"]));
	}

	[Fact]
	public void WithoutTheServerEachJobFailsAsOfflineAndTheGameGoesOn()
	{
		g_Globals.m_masterServerURL = s_masterServerURL;
		var run = new GameRun(setUp: () => Facebook.Unity.FB.Account = FacebookTests.Account);
		ClaimedYesterday(0);
		run.ToMenu().Do("wait 5", "tap ButtonXPBarConnectFB", "wait 5", "tap ButtonSettings");
		Assert.Equal("1001", g_SaveData.m_curPlayer.GetFacebook().GetId()); // connected, and no sync starts
		g_SaveData.m_curPlayer.GetLevel(1).Unlock(); // past the first level's tutorial
		int tokens = g_SaveData.m_curPlayer.GetTokens();
		EnterCode(run, "1000000004");
		EnterCode(run, "123456789");
		run.Do("tap ButtonCloseSettingsDialog", "tap ButtonPlay", "wait 200", "tap ButtonLevel01", "wait 100", "tap SuitNone/Buttons/Select", "wait 10", "tap ButtonSuitDetailPlay", "wait 200");

		Assert.Equal(string.Empty, g_Globals.m_serverBaseURL);
		Assert.Equal(tokens, g_SaveData.m_curPlayer.GetTokens());
		Assert.Null(SyncGame.m_dailyReward);
		Assert.Null(SyncGame.m_dataDialog);
		Assert.False(SyncGame.g_awaitingSync || SyncGame.g_migrationAwaiting);
		Assert.Equal(g_Globals.m_sceneGameBase, Application.loadedLevel); // into the level
	}
}
