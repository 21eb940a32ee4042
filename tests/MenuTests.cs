using System;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// The rest of the menu: back key, settings, language, credits, sign-ins, prompts, small parts; Facebook in FacebookTests.
public class MenuTests
{
	/// <summary>
	/// Boots a new run on the same data folder, so the save written by the previous run is loaded
	/// as after a relaunch.
	/// </summary>
	static GameRun Relaunch(GameRun run, Action setUp = null) => new GameRun(run.Data, setUp).ToMenu();

	[Fact]
	public void BackKeyOnTheStartScreenAsksBeforeQuitting()
	{
		var run = new GameRun().ToMenu();
		// Escape on the start screen opens the confirm dialog rather than quitting.
		Assert.Contains("m_screenDialogConfirmMessage: " + Localization.Localize("Confirm_Popup_Title"), run.Do("key Escape", "wait 2", "screen"));
		run.Do("tap ButtonDialogConfirmNo", "wait 2");
		// No closes the dialog and leaves the menu without the store opened.
		Assert.False(UIStoreScreen.GetStoreState());
		Assert.False(Engine.QuitRequested);
		run.Do("key Escape", "wait 2", "tap ButtonDialogConfirmYes");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void SoundAndMusicSwitchesAreKeptInTheSave()
	{
		var run = new GameRun().ToMenu();
		run.Do("tap ButtonSettings", "wait 5", "tap CheckboxSFX", "tap CheckboxMusic", "tap ButtonCloseSettingsDialog", "wait 5");
		// Muting sound takes the listener's volume to zero.
		Assert.Equal(0f, AudioListener.volume);
		Assert.True(g_SaveData.m_game.IsSoundMute() && g_SaveData.m_game.IsMusicMute());

		// After a relaunch the mute comes back from the save: the listener stays at zero and every
		// audio source on the menu object is silent.
		run = Relaunch(run);
		Assert.Equal(0f, AudioListener.volume);
		GameObject menu = Engine.LiveComponents<UIManagerMain>().Single().gameObject;
		Assert.All(Engine.LiveComponents<AudioSource>().Where(song => song.gameObject == menu), song => Assert.Equal(0f, song.volume));
		run.Do("tap ButtonSettings", "wait 5");
		Assert.True(GameObject.Find("CheckboxSFX").GetComponent<UICheckbox>().isChecked);
		Assert.False(Shown("ButtonReplayKit")); // the iOS recording toggle is not offered on Android
		// Unchecking only SFX brings the listener back to full volume even though music stays
		// muted.
		run.Do("tap CheckboxSFX", "wait 5");
		Assert.Equal(1f, AudioListener.volume);
		Assert.False(g_SaveData.m_game.IsSoundMute());
	}

	[Fact]
	public void LanguageButtonCyclesTheSavedLanguageAndTheTexts()
	{
		var run = new GameRun().ToMenu();
		// One tap moves from the first language to the next, and the button's label shows it.
		Assert.Contains("[label] Label: " + Localization.Localize("Settings_Lang_Spanish"), run.Do("tap ButtonSettings", "wait 5", "tap ButtonLanguage", "wait 2", "screen"));
		Assert.Equal("Spanish", Localization.instance.currentLanguage);

		run = Relaunch(run);
		Assert.Equal("Spanish", g_SaveData.m_game.GetLanguageName());
		Assert.Equal("Spanish", Localization.instance.currentLanguage);
		run.Do("tap ButtonSettings", "wait 5");
		// The loop makes Length - 1 taps, taking the index from 1 around to Length, which wraps to
		// 0; with four languages, 1 + 3 = 4, so the index returns to 0.
		for (int i = 1; i < g_Globals.m_availableLanguages.Length; i++) run.Do("tap ButtonLanguage");
		Assert.Equal(0, g_SaveData.m_game.GetLanguageIndex());
		// The saved index changes at the tap, and the texts follow after a couple of frames.
		run.Do("wait 2");
		Assert.Equal("English", Localization.instance.currentLanguage);
	}

	[Fact]
	public void CreditsAndLicenceOpenOverTheSettingsAndCloseBackToThem()
	{
		var run = new GameRun().ToMenu();
		string credits = ((TextAsset)Resources.Load("Credits", typeof(TextAsset))).text;
		// The dialog shows the Credits text asset's first line, and the settings dialog hides
		// while it is open.
		Assert.Contains("LabelText: " + credits.Split('\n')[0], run.Do("tap ButtonSettings", "wait 5", "tap ButtonCredits", "wait 5", "screen"));
		Assert.False(Shown("SettingsDialog"));
		// Escape closes the credits and brings the settings back.
		run.Do("key Escape", "wait 5");
		Assert.True(Shown("SettingsDialog") && !Shown("DialogCredits"));

		Assert.Contains("LabelTitle: " + Localization.Localize("EULA_Title"), run.Do("tap ButtonEULA", "wait 5", "screen"));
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
		PlayGamesPlatform.AccountId = "player-1";
		run.Do("wait 2", "tap ButtonSettings", "wait 5", "tap ButtonDisconnectGoogle", "wait 5");
		Assert.True(Social.localUser.authenticated);

		// A new phone: the local save is gone, the account keeps the cloud one.
		File.Delete(Path.Combine(run.Data, "PlayerPrefs.json"));
		// The account is set in setUp so the static restore doesn't clear it. The fresh local save
		// lacks level 3 until the cloud save is fetched.
		run = Relaunch(run, () => PlayGamesPlatform.AccountId = "player-1");
		Assert.False(g_SaveData.m_curPlayer.GetLevel(3).IsUnlocked());
		run.Do("tap ButtonSettings", "wait 5");
		Assert.True(Shown("ButtonDisconnectGoogle/LabelConn"));
		// Signing in loads the cloud save, bringing back both the level and the token count.
		run.Do("tap ButtonDisconnectGoogle", "wait 5");
		Assert.True(g_SaveData.m_curPlayer.GetLevel(3).IsUnlocked());
		Assert.Equal(tokens, g_SaveData.m_curPlayer.GetTokens());
		run.Do("tap ButtonSettings", "wait 5");
		// Once signed in, the button shows LabelDiscon in place of LabelConn.
		Assert.True(Shown("ButtonDisconnectGoogle/LabelDiscon"));
	}

	[Fact]
	public void NewGameReviewAndComicsPromptsComeOnTheirLaunches()
	{
		var run = new GameRun().ToMenu();
		Assert.Contains("[host] not found: ButtonAskForReviewLater", run.Do("tap ButtonAskForReviewLater"));   // no prompt shown
		string[] prompts = { "DialogAskForReview", "DialogAskForLike", "DialogAskForSubscribe", "DialogAskForNewGame", "ComicBooksPromo" };
		// Launches 1 and 2 show none of the prompts; the two relaunches reach launch 3, which
		// shows the new game prompt.
		for (int launch = 2; launch <= 3; launch++)
		{
			Assert.DoesNotContain(prompts, Shown);
			run = Relaunch(run);
		}
		Assert.Contains("m_askForNewGameDesc: " + Localization.Localize("NewGame_DescGame1"), run.Do("wait 2", "screen"));
		// Yes opens Game1's page and moves the game to offer next on to Game2.
		Assert.Contains("Application.OpenURL: " + AskForNewGame.GetNewGameURL(NewGame.Game1), run.Do("tap ButtonAskForNewGameYes", "wait 5"));
		Assert.Equal(NewGame.Game2, AskForNewGame.GetNewGameToShow());
		// The comics promo follows on the same launch once the new game prompt is answered.
		Assert.Contains("Application.OpenURL: http://www.game-comics.example/comics?L=English", run.Do("tap ButtonComicsGo", "wait 5"));
		Assert.DoesNotContain(prompts, Shown);

		// Launch 4 shows nothing, and launch 5 asks for a review, matching a total run count of 5.
		run = Relaunch(run);
		Assert.DoesNotContain(prompts, Shown);
		run = Relaunch(run);
		run.Do("wait 2");
		Assert.True(Shown("DialogAskForReview"));
		Assert.Equal(5, g_SaveData.m_curPlayer.GetTotalRunsCount());
		run.Do("key Escape", "wait 5"); // later
		// Closing the prompt this way doesn't open the store.
		Assert.False(Shown("DialogAskForReview") || UIStoreScreen.GetStoreState());
	}

	[Fact]
	public void MoreGamesButtonShowsOnceTheEndlessLevelIsOpenAndCyclesTheGames()
	{
		new GameRun().ToMenu().Do("wait 5");
		// Until the endless level is unlocked, the button stays hidden.
		Assert.False(Shown("ButtonMoreGames"));
		var run = new GameRun();
		g_SaveData.m_curPlayer.GetLevel(g_Globals.m_endlessModeUnlockLevel).Unlock();
		run.ToMenu().Do("wait 5");
		// Each tap opens the shown game's page and moves the icon on: icon 0 before the tap, icon
		// 1 after it.
		UITexture icon = GameObject.Find("ButtonMoreGames/m_gameIconTex").GetComponent<UITexture>();
		Assert.Equal("m_gameIcons0", icon.mainTexture.name);
		Assert.Contains("Application.OpenURL: " + AskForNewGame.GetNewGameURL(NewGame.Game1), run.Do("tap ButtonMoreGames"));
		Assert.Equal("m_gameIcons1", icon.mainTexture.name);
	}

	// The texts the scene files give their labels (UILocalize): the start screen's other buttons and the suit screen.
	[Fact]
	public void TheStartScreensButtonsAndTheSuitScreenShowTheirSceneTexts()
	{
		var run = new GameRun();
		// Unlocking the first seven levels lets level 3's button open the suit screen.
		for (int i = 0; i <= 6; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		string start = run.ToMenu().Do("wait 2", "screen");
		Assert.Contains("Label: " + Localization.Localize("Start_Button_Challenges"), start);
		Assert.Contains("Label: " + Localization.Localize("Start_Button_Endless"), start);
		string suits = run.Do("tap ButtonPlay", "wait 200", "tap ButtonLevel03", "wait 60", "screen");
		Assert.Contains("WorldName: " + Localization.Localize("Suits_Title"), suits);
		Assert.Contains("Label: " + Localization.Localize("Suits_Choose"), suits);
	}

	[Fact]
	public void GoldenSuitsWearTheGoldenSkinOnTheirCardAndInTheStore()
	{
		var run = new GameRun();
		for (int i = 0; i <= 6; i++) g_SaveData.m_curPlayer.GetLevel(i).Unlock();
		run.ToMenu().Do("tap ButtonStartEndlessMode", "wait 200", "tap ButtonPlayEndless", "wait 30"); // every card shows for endless
		// The Dragon's card has the golden border and the Arrow's has the plain one. The help page
		// frame follows the same suit.
		Assert.Equal("CardBorderGolden", GameObject.Find("SuitDragon/m_godlenSwitch/CardBorder").GetComponent<UISprite>().spriteName);
		Assert.Equal("CardBorder", GameObject.Find("SuitArrow/m_godlenSwitch/CardBorder").GetComponent<UISprite>().spriteName);
		run.Do("tap SuitDragon/Buttons/Help", "wait 10");
		Assert.Equal("FrameGolden", GameObject.Find("m_screenSuitDetails/m_goldenSwitch/Frame").GetComponent<UISprite>().spriteName);
		run.Do("tap ButtonScreenClose", "wait 10", "tap SuitArrow/Buttons/Help", "wait 10");
		Assert.Equal("Frame", GameObject.Find("m_screenSuitDetails/m_goldenSwitch/Frame").GetComponent<UISprite>().spriteName);
	}

	// Levels 1 and 2, the first time: the tutorial scene opens on the level's page (holding the phone, the suit's power),
	// whose OK starts the level in world 1's scene.
	[Fact]
	public void FirstTwoLevelsOpenOnTheirTutorialPageWhoseOkStartsTheLevel()
	{
		var run = new GameRun();
		// On a fresh save, level 1 opens the tutorial scene on its hold-device page only.
		run.ToMenu().Do("tap ButtonPlay", "wait 200", "tap ButtonLevel01", "wait 100");
		Assert.Equal(g_Globals.m_sceneTutorials, Application.loadedLevel);
		Assert.True(Shown("TutorialHoldDevice") && !Shown("TutorialSuitPower"));
		Assert.Contains("Text: " + Localization.Localize("Tutorial_HoldDevice"), run.Do("screen"));
		run.Do("tap TutorialHoldDevice/Anchor_B/ButtonOk", "wait 100");
		Assert.Equal(g_Globals.m_sceneGameBase, Application.loadedLevel);

		run = new GameRun();
		// Level 2 needs level index 1 open and the Arrow owned, and its tutorial page is the suit
		// power one.
		g_SaveData.m_curPlayer.GetLevel(1).Unlock();
		g_SaveData.m_curPlayer.SuitUnlock(Gadget.Arrow, true); // the suit level 2 offers
		run.ToMenu().Do("tap ButtonPlay", "wait 200", "tap ButtonLevel02", "wait 30", "tap SuitArrow/Buttons/Select", "wait 30", "tap ButtonSuitDetailPlay", "wait 100");
		Assert.Equal(g_Globals.m_sceneTutorials, Application.loadedLevel);
		Assert.True(Shown("TutorialSuitPower") && !Shown("TutorialHoldDevice"));
		run.Do("tap TutorialSuitPower/Anchor_B/ButtonOk", "wait 100");
		Assert.Equal(g_Globals.m_sceneGameBase, Application.loadedLevel);
		// The selected level index is zero-based, so 1 is level 2.
		Assert.Equal(1, g_AllLevels.GetSelLevelIndex());
	}

	// Nothing in this build opens the menu on the intro story (UIManagerMain.m_startState stays Start, and the store
	// build's AMenu.off_ctr drops any other state): as the other channel's build with the intro asked for, the story plays
	// with its song and leads to the start hub when skipped or over.
	[Fact]
	public void IntroStoryPlaysWithItsSongThenSkipOrItsEndLeadsToTheStartHub()
	{
		// Both statics are set in setUp so the restore before boot doesn't reset them.
		Action intro = () => { AMenu.off_ctr = false; UIManagerMain.m_startState = GameState.Intro; };
		var run = new GameRun(null, intro).ToMenu();
		run.Do("wait 10");
		Assert.True(Shown("ScreenIntro/ButtonSkip") && !Shown("Settings") && !Shown("ScreenStart"));
		UIManagerMain menu = Engine.LiveComponents<UIManagerMain>().Single();
		Assert.Contains(Engine.LiveComponents<AudioSource>(), song => song.isPlaying && song.clip == menu.m_songIntro);
		run.Do("tap ButtonSkip", "wait 5");
		Assert.True(Shown("ScreenStart") && Shown("Settings") && !Shown("ScreenIntro"));
		Assert.Contains(Engine.LiveComponents<AudioSource>(), song => song.isPlaying && song.clip == menu.m_songMap);

		// This second launch on the same data lets the intro run without a skip.
		run = new GameRun(run.Data, intro).ToMenu();
		// After 600 frames the intro still shows, and 700 frames later the start hub has replaced
		// it.
		run.Do("wait 600");
		Assert.True(Shown("ScreenIntro"));
		run.Do("wait 700"); // the story is 20 s long
		Assert.True(Shown("ScreenStart") && !Shown("ScreenIntro"));
	}

	// World 1's boss level, its golden star taken before: won again (the hero in super mode drops on the boss whenever it
	// glows, then walks to the star), its story cutscene follows and, unlike a first win's, a touch skips it to the menu.
	[Fact]
	public void StoryCutsceneAfterABossLevelWonWithItsGoldenStarBeforeIsSkippedByATouch()
	{
		var run = new GameRun();
		g_SaveData.m_curPlayer.GetWorld(0).Unlock(true);
		g_SaveData.m_curPlayer.GetLevel(7).Unlock();
		// Level index 7 is the level PlayLevel(1, 8) opens, so the star is set on that boss level.
		g_SaveData.m_curPlayer.GetLevel(7).SetStar(2);
		run.PlayLevel(1, 8);
		GridWorld world = Engine.LiveComponents<GridWorld>().First();
		// Digs down, at most 150 presses, until the boss fight starts.
		for (int i = 0; i < 150 && !world.m_inBossFight; i++) run.Do("hold dig 20");
		for (int i = 0; i < 6000 && !world.m_bossFightWon; i++)
		{
			ControlPlayer hero = world.m_playerInstance;
			ControlBoss boss = world.m_bossFight.m_bossCharacter;
			// Super mode is renewed whenever less than a second of it remains.
			if (hero.m_isSuperTimer < 1f) hero.StartSuper();
			run.Do("wait 5");
			// The hero is moved only while the boss is alive, no cutscene runs and a vulnerable
			// effect plays. He is placed 1.1 above the boss and falls at 3 units per second to
			// land on it.
			if (world.m_cutsceneState != CutsceneState.None || boss == null || boss.m_curEnergy <= 0 || !boss.m_vulnerableFX.Any(fx => fx.isPlaying)) continue;
			hero.transform.position = boss.transform.position + new Vector3(0f, 1.1f, 0f);
			hero.GetComponent<Rigidbody>().velocity = new Vector3(0f, -3f, 0f);
		}
		ControlBonusStar star = null;
		// Waits up to 100 polls of 10 frames for the golden star to appear.
		for (int i = 0; i < 100 && star == null; i++)
		{
			run.Do("wait 10");
			star = Engine.LiveComponents<ControlBonusStar>().FirstOrDefault(s => s.m_isGolden);
		}
		run.Do("wait 60");
		// Steps toward the star until within 0.3 of it. The loop ends once the star object is
		// destroyed by the pickup.
		for (int i = 0; i < 40 && star != null; i++)
		{
			float dx = star.transform.position.x - world.m_playerInstance.transform.position.x;
			run.Do(Mathf.Abs(dx) < 0.3f ? "wait 10" : dx > 0 ? "hold right 10" : "hold left 10", "wait 10");
		}
		for (int i = 0; i < 100 && !Shown("ScreenLevelCleared"); i++) run.Do("wait 10");
		// ButtonNext on the cleared screen is tapped until the scene changes.
		for (int i = 0; i < 10 && Application.loadedLevel == g_Globals.m_sceneGameBase; i++) run.Do("tap ButtonNext", "wait 100");
		Assert.Equal(g_Globals.m_cutsceneBase, Application.loadedLevel);

		run.Do("wait 30", "touch 100 100", "wait 5"); // the story itself lasts 12 s
		Assert.Equal(g_Globals.m_sceneMainMenu, Application.loadedLevel);
		// The skip button flag stays off, so the touch alone ended the cutscene.
		Assert.False(UIManagerCutscene.m_enableSkipButton);
	}
}
