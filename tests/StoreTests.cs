/*
 * Plays the store, token, lives and continue flows through GameRun scripts of taps, holds and
 * waits, then checks the save, PlayerPrefs and which store screens are shown. Map builds each
 * starting point: a new run, optionally a GameServerHost on the same data folder whose Log feeds
 * m_calls, the save changes from setUp and the unlocked levels, a save, then the menu and the map.
 * Called reads m_calls to see which server endpoints a test reached. Dispose stops the server and
 * clears the static TestStore.Pay that the paid-purchase test sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using GameServer;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The store, purchases, tokens and lives: each job from the host's start, typed to the host.
public class StoreTests : IDisposable
{
	/// <summary>
	/// The static instance is read on each use, so the property always gives the store that is
	/// currently live.
	/// </summary>
	static UIStoreScreen Store => UIStoreScreen.m_instance;

	/// <summary>
	/// This stays null unless Map was called with online: true, which is why Dispose uses ?.
	/// </summary>
	GameServerHost m_server;
	/// <summary>
	/// Both the Log callback and Called lock this list, because the server answers in real time and
	/// its log calls may not run on the test's frame loop.
	/// </summary>
	readonly List<string> m_calls = new List<string>();

	public void Dispose()
	{
		m_server?.Dispose();
		TestStore.Pay = false;
	}

	// The main menu's map, the first `levels` story levels unlocked (setUp changes the save first). Online: on the game's
	// server stand-in (as with the host's --server-port), whose address makes the game initialise its purchases.
	GameRun Map(int levels = 0, Action setUp = null, bool online = false)
	{
		// The run exists before setUp and the unlocks, so they change its loaded save, and the
		// Save on the next lines writes them out before the menu is reached.
		var run = new GameRun();
		if (online)
		{
			m_server = ServerOption.Start(0, run.Data);
			m_server.Log = endpoint => { lock (m_calls) m_calls.Add(endpoint); };
		}
		setUp?.Invoke();
		// Unlocks the first levels by index: levels: 3 opens indices 0, 1 and 2, which the map
		// shows as ButtonLevel01 to ButtonLevel03.
		for (int i = 0; i < levels; i++) Player.GetLevel(i).Unlock();
		g_SaveData.Save();
		// Polls for up to 500 frames, 10 ms apart, until the purchase manager reports itself
		// initialised.
		if (online) Until(run, () => ManagerIAP.instance.IsInitialized(), 500, millisecondsAFrame: 10);   // the server answers in real time
		run.ToMenu().Do("tap ButtonPlay", "wait 200");
		return run;
	}

	bool Called(string endpoint) { lock (m_calls) return m_calls.Contains(endpoint); }

	// Level 1 from the map (its first three levels open), as the classic suit.
	static void PlayLevel1(GameRun run)
	{
		// Picks the classic suit (SuitNone) and plays; the 300 frames leave room for the scene
		// load that the assert checks.
		run.Do("tap ButtonLevel01", "wait 60", "tap SuitNone/Buttons/Select", "wait 2", "tap ButtonSuitDetailPlay", "wait 300");
		Assert.Equal(g_Globals.m_sceneGameBase, Application.loadedLevel);
	}

	/// <summary>
	/// True while an object named ScreenContinue exists, which is the case once every heart is
	/// lost.
	/// </summary>
	static bool Continuing => GameObject.Find("ScreenContinue") != null;

	// World 1 finished with every star (its stars open world 2), world 2 up to its boss level open.
	static void World2Open()
	{
		// Opens indices 0 to 15; the first 8 are then given a score of 100 and stars 0 to 2, so 24
		// stars in all.
		for (int i = 0; i < 16; i++) Player.GetLevel(i).Unlock();
		for (int i = 0; i < 8; i++)
		{
			Player.GetLevel(i).SetNewScore(100, Gadget.None, SuitType.Unlocked);
			for (int s = 0; s < 3; s++) Player.GetLevel(i).SetStar(s);
		}
	}

	// Digs down to world 2's boss and walks into it until every heart is lost; true when that was in the boss fight.
	static bool LoseAllHeartsToTheBoss(GameRun run, GridWorld world)
	{
		// Stops after 300 rounds, or earlier once the continue screen appears.
		for (int i = 0; i < 300 && !Continuing; i++)
		{
			// Looked up before each wait; FirstOrDefault leaves null when none is live yet, and
			// then the branch below digs instead.
			ControlBossW2 boss = Engine.LiveComponents<ControlBossW2>().FirstOrDefault();
			ControlPlayer player = Engine.LiveComponents<ControlPlayer>().FirstOrDefault();
			run.Do("wait 10");
			// In the fight, the player is held for 20 frames toward the boss's x (right if left of
			// it) to walk into it; otherwise it digs for 40 frames to get further down.
			if (world.m_inBossFight && boss != null && player != null)
				run.Do("hold " + (player.transform.position.x < boss.transform.position.x ? "ButtonRight" : "ButtonLeft") + " 20");
			else run.Do("hold ButtonDig 40");
		}
		Assert.True(Continuing);
		// Reports whether the loss came during the boss fight rather than on the way down.
		return world.m_inBossFight;
	}

	[Fact]
	public void TheStoreOpensOnEachTabPausingTheGameAndClosesBackThroughThem()
	{
		GameRun run = Map();
		run.Do("tap ButtonMapPurchaseTokens", "wait 2");
		Assert.True(UIStoreScreen.GetStoreState());
		// Opening the store stops time and pauses the sound; the last two asserts check that both
		// come back.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(SoundMan.IsGamePaused);
		Assert.True(Shown(Store.m_screenGetTokens.m_base));
		Assert.Contains("m_title: " + Localization.Localize("Store_Tokens_Item_3"), run.Do("screen"));

		run.Do("tap ButtonStoreTabStickers", "wait 2");
		Assert.True(Shown(Store.m_screenGetStickers.m_base));
		Assert.False(Shown(Store.m_screenGetTokens.m_base));
		run.Do("tap ButtonStoreTabHealth", "wait 2");
		Assert.True(Shown(Store.m_screenGetLives.m_base));

		// Escape steps back one tab, from Health to Stickers, without closing the store; the two
		// closes then go back through Stickers and Tokens.
		run.Do("key Escape", "wait 2");
		Assert.True(Shown(Store.m_screenGetStickers.m_base));
		run.Do("tap ButtonScreenClose", "wait 2", "tap ButtonScreenClose", "wait 2");
		Assert.False(UIStoreScreen.GetStoreState());
		Assert.False(Store.m_uiRoot.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(SoundMan.IsGamePaused);
	}

	[Fact]
	public void ASuitIsBoughtWithTokensAndRefusedWithTooFew()
	{
		GameRun run = Map(levels: 3);
		run.Do("tap ButtonLevel01", "wait 60", "tap SuitArrow/Buttons/Help", "wait 2");
		Assert.True(Shown(Store.m_screenSuitDetails.m_base));
		Assert.Contains("m_buttonExchangePrice: 100\\token", run.Do("screen"));

		run.Do("tap ButtonSuitDetailUnlockTokens", "wait 2");   // 20 tokens: the token packs instead
		Assert.True(Shown(Store.m_screenGetTokens.m_base));
		Assert.Equal(SuitState.Locked, g_SaveData.m_game.GetSuitState(Gadget.Arrow));
		// The starting 20 tokens are untouched, because the refused unlock spends nothing.
		Assert.Equal(20, Player.GetTokens());

		run.Do("tap ButtonScreenClose", "wait 2");
		// 20 + 80 = 100, exactly the Arrow price shown on the page.
		Player.AddTokensFree(80);   // won meanwhile
		run.Do("tap ButtonSuitDetailUnlockTokens", "wait 30");
		// A suit bought with tokens is marked UnlockedNew, not Unlocked.
		Assert.Equal(SuitState.UnlockedNew, g_SaveData.m_game.GetSuitState(Gadget.Arrow));
		Assert.Equal(100 - 100 + 100, Player.GetTokens());   // the first purchase's gift
		Assert.True(Shown(Store.m_completedDialogPanel.gameObject));
		Assert.Contains(string.Format(Localization.Localize("GiftForFirstPurchase"), 100), run.Do("screen"));

		run.Do("tap ButtonStoreCompletedDone", "wait 30");
		// After Done the page shows the play set and hides the buy set.
		Assert.True(Shown(Store.m_screenSuitDetails.m_buttonSetPlay));
		Assert.False(Shown(Store.m_screenSuitDetails.m_buttonSetTokensAndMoney));
	}

	[Fact]
	public void ASuitPageOffersOnlyTheButtonsOfTheSetItShows()
	{
		GameRun run = Map(levels: 6);
		run.Do("tap ButtonLevel06", "wait 60", "tap SuitSnowball/Buttons/Select", "wait 2");   // a paid-pack suit: no buy set here
		// The host writes "not found" when a tapped name isn't on screen, so the tap's output
		// proves that the button is missing.
		Assert.Contains("[host] not found: ButtonSuitDetailUnlockTokens", run.Do("tap ButtonSuitDetailUnlockTokens", "wait 30"));
		Assert.Contains("[host] not found: ButtonSuitDetailPlay", run.Do("tap ButtonSuitDetailPlay", "wait 30"));
		Assert.Equal(SuitState.Locked, g_SaveData.m_game.GetSuitState(Gadget.Snowball));
		// Still in the main menu scene, so nothing started a level.
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);

		run.Do("tap ButtonScreenClose", "wait 2", "tap SuitDragon/Buttons/Select", "wait 2");   // a golden suit: money only
		Assert.Contains("[host] not found: ButtonSuitDetailPlay", run.Do("tap ButtonSuitDetailPlay"));
		run.Do("tap ButtonSuitDetailUnlockMoney", "wait 2");
		// Offline, a money unlock ends in the purchase error dialog.
		Assert.True(Shown(Store.m_purchaseErrorDlg));
	}

	[Fact]
	public void TokensBuyALifeRefillAndStickerPacksAndTooFewOpenTheTokenPacks()
	{
		// Two lives are used before the save, so the refill has something to restore.
		GameRun run = Map(setUp: () => { g_SaveData.m_game.UseLife(); g_SaveData.m_game.UseLife(); });
		run.Do("tap ButtonMapRefillLives", "wait 2");
		Assert.True(Shown(Store.m_screenGetLives.m_base));
		Assert.Contains("m_priceTokens: 10 \\token", run.Do("screen"));
		run.Do("tap m_items0/ButtonPress", "wait 2");
		Assert.Equal(5, g_SaveData.m_game.GetLives());
		// 20 − 10 = 10 tokens after the refill.
		Assert.Equal(10, Player.GetTokens());
		Assert.False(UIStoreScreen.GetStoreState());

		int packs = Player.GetStickerPacksToOpen();
		run.Do("tap ButtonMapPurchaseTokens", "wait 2", "tap ButtonStoreTabStickers", "wait 2", "tap m_items0/ButtonPress", "wait 30");
		Assert.Equal(packs + 1, Player.GetStickerPacksToOpen());
		Assert.Equal(10 - 5 + 100, Player.GetTokens());   // the first purchase's gift
		Assert.True(Shown(Store.m_completedDialogPanel.gameObject));
		Assert.Contains("m_tokensCounterLabel: 105\\token", run.Do("screen"));   // the open store's counter follows the save

		run.Do("tap ButtonStoreCompletedDone", "wait 30", "tap ButtonMapPurchaseTokens", "wait 2", "tap ButtonStoreTabStickers", "wait 2",
			"tap m_items3/ButtonPress", "wait 2");   // 60 tokens for 20 packs: 105 are enough
		// 1 pack from the first buy plus 20 from this one gives packs + 21, and 105 − 60 = 45
		// tokens.
		Assert.Equal(packs + 21, Player.GetStickerPacksToOpen());
		Assert.Equal(45, Player.GetTokens());
		run.Do("tap ButtonStoreCompletedDone", "wait 30", "tap ButtonMapPurchaseTokens", "wait 2", "tap ButtonStoreTabStickers", "wait 2",
			"tap m_items3/ButtonPress", "wait 2");
		// With 45 tokens, fewer than the 60 needed, the same buy changes nothing and opens the
		// token packs.
		Assert.Equal(packs + 21, Player.GetStickerPacksToOpen());
		Assert.Equal(45, Player.GetTokens());
		Assert.True(Shown(Store.m_screenGetTokens.m_base));
	}

	[Fact]
	public void AMoneyPurchaseIsAnsweredUnpaidWithTheErrorDialogAndGivesNothing()
	{
		GameRun run = Map(online: true);
		run.Do("tap ButtonMapPurchaseTokens", "wait 2", "tap m_items0/ButtonPress", "wait 2");
		Assert.True(Shown(Store.m_purchaseErrorDlg));
		// The connectivity test's request has no answer yet when it is read: every run shows the store's error.
		Assert.Contains("LabelTitle: " + Localization.Localize("Error_Billing_Title"), run.Do("screen"));
		// The unpaid answer never reaches the receipt check, so tokens stay at 20 and vpp.php is
		// not called.
		Assert.Equal(20, Player.GetTokens());
		Assert.False(g_BillingData.IsAwaitingResponse());
		Assert.False(Called("vpp.php"));

		run.Do("tap ButtonDialogError", "wait 2");
		Assert.False(Shown(Store.m_purchaseErrorDlg));
		Assert.True(Shown(Store.m_screenGetTokens.m_base));
	}

	[Fact]
	public void APaidPurchaseIsRefusedByTheServersReceiptCheckAndGivesNothing()
	{
		GameRun run = Map(online: true);
		TestStore.Pay = true;
		run.Do("tap ButtonMapPurchaseTokens", "wait 2", "tap m_items0/ButtonPress");
		// Waits for billing to finish with the server's answer, for up to 500 frames 10 ms apart.
		Until(run, () => !g_BillingData.IsAwaitingResponse(), 500, millisecondsAFrame: 10);
		run.Do("wait 2");
		Assert.True(Called("vpp.php"));
		Assert.True(Shown(Store.m_purchaseErrorDlg));
		Assert.Equal(20, Player.GetTokens());
		// A refused receipt adds no purchased tokens and leaves the last result false.
		Assert.Equal(0, Player.GetPurchasedTokens());
		Assert.False(g_BillingData.GetLastResult());
	}

	[Fact]
	public void RestoringPurchasesGivesNothing()
	{
		GameRun run = Map(online: true);
		run.Do("tap ButtonSettings", "wait 2", "tap ButtonRestoreIAP", "wait 10");
		// The restore reports success even though nothing was restored.
		Assert.True(g_BillingData.GetLastResult());
		Assert.False(g_BillingData.IsAwaitingResponse());
		Assert.Equal(0, g_SaveData.m_game.CountPurchasedSuits());
		Assert.False(g_SaveData.m_game.HasInfiniteLives());
		Assert.Equal(20, Player.GetTokens());
	}

	[Fact]
	public void ALevelTakesALifeThatComesBackAfterItsRegenerationTime()
	{
		GameRun run = Map(levels: 3);
		PlayLevel1(run);
		// Starting the level took one of the 5 lives.
		Assert.Equal(4, g_SaveData.m_game.GetLives());
		run.Do("tap ButtonSettings", "wait 5", "tap ButtonInGameLevelSelect", "wait 300", "tap ButtonPlay", "wait 200");
		// Back on the map, the counter shows 4 and the timer starts with 14 or 15, such as 14:58.
		Assert.Matches(@"m_lifesCounter: 4\b[\s\S]*m_lifeTimer: 1[45]:\d\d", run.Do("screen"));

		// The game closed for one regeneration period: its stored start moves back by as much.
		var save = (Dictionary<string, object>)Json.Deserialize(PlayerPrefs.GetString("sd_game"));
		Assert.Equal(4L, save["lives"]);
		save["lrs"] = (long)save["lrs"] - g_Globals.m_lifeRegenSeconds;
		PlayerPrefs.SetString("sd_game", Json.Serialize(save));
		// Written out before the new GameRun reads the same data folder.
		PlayerPrefs.Save();
		run = new GameRun(run.Data).ToMenu();
		// On load, one full period had passed, so the lives are 4 + 1 = 5.
		Assert.Equal(5, g_SaveData.m_game.GetLives());
		Assert.Contains("m_lifesCounter: 5", run.Do("tap ButtonPlay", "wait 200", "screen"));
	}

	[Fact]
	public void ContinuesCostTokensAndTheSecondInAWorld2BossFightOffersASuitOnce()
	{
		GameRun run = Map(setUp: World2Open);
		run.Do("tap ButtonUnlockWorld", "wait 100", "tap ButtonLevel08", "wait 60", "tap SuitNone/Buttons/Select", "wait 2", "tap ButtonSuitDetailPlay", "wait 300");
		// Scene index 3 is the game scene that this level loads.
		Assert.Equal(3, Application.loadedLevel);
		GridWorld world = Camera.main.GetComponent<GridWorld>();

		Assert.True(LoseAllHeartsToTheBoss(run, world));
		run.Do("wait 2");
		Assert.Contains("LabelPrize: 10\\token", run.Do("screen"));
		Assert.False(UIStoreScreen.GetStoreState());   // no offer yet; the special offer is off
		// The first continue costs 10 tokens, leaving 20 − 10 = 10.
		run.Do("tap ButtonContinue", "wait 5");
		Assert.False(Continuing);
		Assert.Equal(10, Player.GetTokens());

		Assert.True(LoseAllHeartsToTheBoss(run, world));
		run.Do("wait 2");
		Assert.True(Shown(Store.m_dialogOneTimeOffer.m_base));
		Assert.Contains("m_suitName: " + Localization.Localize("Suits_Name_Dragon"), run.Do("screen"));
		Assert.Equal(1, PlayerPrefs.GetInt("otoi"));   // the next offer is the next suit

		run.Do("tap ButtonOneTimeOfferPurchase", "wait 2");
		// Offline, the offer's purchase fails and Dragon stays locked.
		Assert.True(Shown(Store.m_purchaseErrorDlg));
		Assert.Equal(SuitState.Locked, g_SaveData.m_game.GetSuitState(Gadget.Dragon));
		run.Do("tap ButtonDialogError", "tap ButtonOneTimeClose", "wait 2");
		// Closing the offer first asks for confirmation, and No then closes the store.
		Assert.Contains("m_screenDialogConfirmMessage: " + Localization.Localize("OneTimeOffer_ConfirmMsg"), run.Do("screen"));
		run.Do("tap ButtonDialogConfirmNo", "wait 2");
		Assert.False(UIStoreScreen.GetStoreState());

		// The second continue costs 20 tokens; with only 10, the continue screen stays and the
		// token packs open.
		Assert.Contains("LabelPrize: 20\\token", run.Do("screen"));
		run.Do("tap ButtonContinue", "wait 2");   // 10 tokens: the token packs instead
		Assert.True(Shown(Store.m_screenGetTokens.m_base));
		Assert.Equal(10, Player.GetTokens());
		Assert.True(Continuing);
	}
}
