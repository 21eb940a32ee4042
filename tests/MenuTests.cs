using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// The rest of the menu: back key, settings, language, credits, sign-ins, Facebook, prompts, small parts (issue 24).
public class MenuTests
{
	static bool Shown(string name) => GameObject.Find(name) != null;

	static GameRun Relaunch(GameRun run) => new GameRun(run.Data).ToMenu();

	[Fact]
	public void BackKeyOnTheStartScreenAsksBeforeQuitting()
	{
		var run = new GameRun().ToMenu();
		Assert.Contains("m_screenDialogConfirmMessage: " + Localization.Localize("Confirm_Popup_Title"), run.Do("key Escape", "wait 2", "screen"));
		run.Do("tap ButtonDialogConfirmNo", "wait 2");
		Assert.False(UIStoreScreen.GetStoreState());
		Assert.False(Engine.QuitRequested);
		run.Do("key Escape", "wait 2", "tap ButtonDialogConfirmYes");
		Assert.True(Engine.QuitRequested);
		UIStoreScreen.CloseStore(); // the store's state is static: not left open for the next run in this process
		run.Do("wait 1");
	}

	[Fact]
	public void SoundAndMusicSwitchesAreKeptInTheSave()
	{
		var run = new GameRun().ToMenu();
		run.Do("tap ButtonSettings", "wait 5", "tap CheckboxSFX", "tap CheckboxMusic", "tap ButtonCloseSettingsDialog", "wait 5");
		Assert.Equal(0f, AudioListener.volume);
		Assert.True(g_SaveData.m_game.IsSoundMute() && g_SaveData.m_game.IsMusicMute());

		AudioListener.volume = 1f; // a new launch
		run = Relaunch(run);
		Assert.Equal(0f, AudioListener.volume);
		GameObject menu = Engine.LiveComponents<UIManagerMain>().Single().gameObject;
		Assert.All(Engine.LiveComponents<AudioSource>().Where(song => song.gameObject == menu), song => Assert.Equal(0f, song.volume));
		run.Do("tap ButtonSettings", "wait 5");
		Assert.True(GameObject.Find("CheckboxSFX").GetComponent<UICheckbox>().isChecked);
		Assert.False(Shown("ButtonReplayKit")); // the iOS recording toggle is not offered on Android
		run.Do("tap CheckboxSFX", "wait 5");
		Assert.Equal(1f, AudioListener.volume);
		Assert.False(g_SaveData.m_game.IsSoundMute());
	}

	[Fact]
	public void LanguageButtonCyclesTheSavedLanguageAndTheTexts()
	{
		var run = new GameRun().ToMenu();
		Assert.Contains("[label] Label: " + Localization.Localize("Settings_Lang_Spanish"), run.Do("tap ButtonSettings", "wait 5", "tap ButtonLanguage", "wait 2", "screen"));
		Assert.Equal("Spanish", Localization.instance.currentLanguage);

		run = Relaunch(run);
		Assert.Equal("Spanish", g_SaveData.m_game.GetLanguageName());
		Assert.Equal("Spanish", Localization.instance.currentLanguage);
		run.Do("tap ButtonSettings", "wait 5");
		for (int i = 1; i < g_Globals.m_availableLanguages.Length; i++) run.Do("tap ButtonLanguage");
		Assert.Equal(0, g_SaveData.m_game.GetLanguageIndex());
		run.Do("wait 2");
		Assert.Equal("English", Localization.instance.currentLanguage);
	}

	[Fact]
	public void CreditsAndLicenceOpenOverTheSettingsAndCloseBackToThem()
	{
		var run = new GameRun().ToMenu();
		string credits = ((TextAsset)Resources.Load("Credits", typeof(TextAsset))).text;
		Assert.Contains("LabelText: " + credits.Split('\n')[0], run.Do("tap ButtonSettings", "wait 5", "tap ButtonCredits", "wait 5", "screen"));
		Assert.False(Shown("SettingsDialog"));
		run.Do("key Escape", "wait 5");
		Assert.True(Shown("SettingsDialog") && !Shown("DialogCredits"));

		run.Do("tap ButtonEULA", "wait 5");
		Assert.True(Shown("DialogEULA") && !Shown("SettingsDialog"));
		run.Do("tap ButtonCloseEULA", "wait 5");
		Assert.True(Shown("SettingsDialog") && !Shown("DialogEULA"));
	}

	[Fact]
	public void GooglePlaySignInFromTheSettingsBringsBackTheCloudSave()
	{
		var run = new GameRun().ToMenu();
		g_SaveData.m_curPlayer.AddTokensFree(500);
		g_SaveData.m_curPlayer.GetLevel(3).Unlock();
		int tokens = g_SaveData.m_curPlayer.GetTokens();
		PlayGamesPlatform.TestAccountId = "player-1";
		try
		{
			run.Do("wait 2", "tap ButtonSettings", "wait 5", "tap ButtonDisconnectGoogle", "wait 5");
			Assert.True(Social.localUser.authenticated);

			// A new phone: the local save is gone, the account keeps the cloud one.
			File.Delete(Path.Combine(run.Data, "PlayerPrefs.json"));
			Social.Active = null;
			run = Relaunch(run);
			Assert.False(g_SaveData.m_curPlayer.GetLevel(3).IsUnlocked());
			run.Do("tap ButtonSettings", "wait 5");
			Assert.True(Shown("ButtonDisconnectGoogle/LabelConn"));
			run.Do("tap ButtonDisconnectGoogle", "wait 5");
			Assert.True(g_SaveData.m_curPlayer.GetLevel(3).IsUnlocked());
			Assert.Equal(tokens, g_SaveData.m_curPlayer.GetTokens());
			run.Do("tap ButtonSettings", "wait 5");
			Assert.True(Shown("ButtonDisconnectGoogle/LabelDiscon"));
		}
		finally
		{
			PlayGamesPlatform.TestAccountId = null;
			Social.Active = null;
		}
	}

	// The Facebook stand-in never connects, so the share and invite buttons (shown once connected) stay hidden. Before
	// connecting, the game probes the network: an offline answer shows the connection error (the probe's request runs on
	// a thread, so either answer may come first).
	[Fact]
	public void FacebookConnectFromTheStartAndEndlessScreensLeavesThePlayerOffline()
	{
		var run = new GameRun();
		for (int i = 0; i <= 6; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		string screen = run.ToMenu().Do("tap ButtonXPBarConnectFB", "wait 5", "screen");
		if (Shown("DialogError"))
		{
			Assert.Contains("LabelTitle: " + Localization.Localize("Error_Connection_Title"), screen);
			run.Do("tap ButtonCloseDialogError", "wait 5");
		}
		Assert.Contains("m_startFBButtonLabel: " + Localization.Localize("Start_FBConnect"), screen);

		Assert.Contains("m_name: " + Localization.Localize("XPBar_WelcomeBack_Offline"), run.Do("tap ButtonStartEndlessMode", "wait 200", "tap ButtonConnect", "wait 5", "screen"));
		Assert.True(Shown("ButtonConnect") && !Shown("ButtonInvite"));
		Assert.False(g_SaveData.m_curPlayer.GetFacebook().IsConnected());
	}

	[Fact]
	public void NewGameAndReviewPromptsComeOnTheirLaunches()
	{
		var run = new GameRun().ToMenu();
		string[] prompts = { "DialogAskForReview", "DialogAskForLike", "DialogAskForSubscribe", "DialogAskForNewGame" };
		for (int launch = 2; launch <= 3; launch++)
		{
			Assert.DoesNotContain(prompts, Shown);
			run = Relaunch(run);
		}
		Assert.Contains("m_askForNewGameDesc: " + Localization.Localize("NewGame_DescGame1"), run.Do("wait 2", "screen"));
		Assert.Contains("Application.OpenURL: " + AskForNewGame.GetNewGameURL(NewGame.Game1), run.Do("tap ButtonAskForNewGameYes", "wait 5"));
		Assert.Equal(NewGame.Game2, AskForNewGame.GetNewGameToShow());
		Assert.DoesNotContain(prompts, Shown);

		run = Relaunch(run);
		Assert.DoesNotContain(prompts, Shown);
		run = Relaunch(run);
		run.Do("wait 2");
		Assert.True(Shown("DialogAskForReview"));
		run.Do("key Escape", "wait 5"); // later
		Assert.False(Shown("DialogAskForReview") || UIStoreScreen.GetStoreState());
	}

	[Fact]
	public void MoreGamesButtonShowsWhenTheServerSaysAndCyclesTheGames()
	{
		var run = new GameRun();
		g_SaveData.m_curPlayer.GetLevel(g_Globals.m_endlessModeUnlockLevel).Unlock();
		run.ToMenu().Do("wait 5");
		Assert.False(Shown("ButtonMoreGames"));
		Billing.m_showNewGames = 1;
		try
		{
			Relaunch(run).Do("wait 5");
			UITexture icon = GameObject.Find("ButtonMoreGames/m_gameIconTex").GetComponent<UITexture>();
			Assert.Equal("m_gameIcons0", icon.mainTexture.name);
			Assert.Contains("Application.OpenURL: " + AskForNewGame.GetNewGameURL(NewGame.Game1), run.Do("tap ButtonMoreGames"));
			Assert.Equal("m_gameIcons1", icon.mainTexture.name);
		}
		finally
		{
			Billing.m_showNewGames = 0;
		}
	}

	[Fact]
	public void GoldenSuitsWearTheGoldenSkinOnTheirCardAndInTheStore()
	{
		var run = new GameRun();
		for (int i = 0; i <= 6; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		run.ToMenu().Do("tap ButtonStartEndlessMode", "wait 200", "tap ButtonPlayEndless", "wait 30"); // every card shows for endless
		Assert.Equal("CardBorderGolden", GameObject.Find("SuitDragon/m_godlenSwitch/CardBorder").GetComponent<UISprite>().spriteName);
		Assert.Equal("CardBorder", GameObject.Find("SuitArrow/m_godlenSwitch/CardBorder").GetComponent<UISprite>().spriteName);
		run.Do("tap SuitDragon/Buttons/Help", "wait 10");
		Assert.Equal("FrameGolden", GameObject.Find("m_screenSuitDetails/m_goldenSwitch/Frame").GetComponent<UISprite>().spriteName);
		run.Do("tap ButtonScreenClose", "wait 10", "tap SuitArrow/Buttons/Help", "wait 10");
		Assert.Equal("Frame", GameObject.Find("m_screenSuitDetails/m_goldenSwitch/Frame").GetComponent<UISprite>().spriteName);
	}
}
