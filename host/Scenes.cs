// The scenes the host builds in code, one builder per build index, as the game's scene files would hold them.
using System;
using System.Linq;
using UnityEngine;

public static class Scenes
{
	public static void RegisterAll()
	{
		// The store overlay runs after the screens: a screen's back key that opens it (the exit dialog) must reach it first.
		Engine.ExecutionOrder[typeof(UIStoreScreen)] = 100;
		Engine.RegisterScene(g_Globals.m_sceneBoot, Boot);
		Engine.RegisterScene(g_Globals.m_sceneMainMenu, MainMenu);
		OtherScenes.Register();
		WorldScenes.Register();
		BonusScene.Register();
		EndlessScene.Register();
	}

	// ---- helpers ----

	static GameObject Root(string name, params Type[] components) => Wiring.Child(null, name, components);

	static T Get<T>(Transform root, string name) where T : Component => (T)Wiring.Need(Wiring.Find(root, name).gameObject, typeof(T));

	static Transform MainCamera(params Type[] components)
	{
		GameObject go = Root("Main Camera", new[] { typeof(Camera), typeof(AudioListener) }.Concat(components).ToArray());
		go.tag = "MainCamera";
		return go.transform;
	}

	// An NGUI root: "UI Root" with its camera; the UI managers sit on the camera object, their screens below it.
	static Transform UIRoot() => Wiring.Child(Root("UI Root", typeof(global::UIRoot)).transform, "Camera", typeof(Camera), typeof(UICamera)).transform;

	// The suit art of the scene (banners, icons); colours stay at the getters' neutral value.
	static void Suits() =>
		Wiring.Fill(Root("SuitsAssets").AddComponent<SuitsAssets>(), ("m_suitBanners", 12), ("m_suitIcons", 12));

	static void Message(GameObject button, Component target, string function)
	{
		UIButtonMessage m = (UIButtonMessage)Wiring.Need(button, typeof(UIButtonMessage));
		m.target = target != null ? target.gameObject : null;
		m.functionName = function;
	}

	static string Star(string name) => name + ":UICheckbox{Background:UISprite, On:UISprite}";

	// ---- 0: boot ----

	// The splash (UIManagerBoot) and the objects that live through every scene: the sync, purchase and save singletons
	// (each keeps itself with DontDestroyOnLoad) and the analytics, ads and localisation objects.
	static void Boot()
	{
		MainCamera();
		foreach (Type t in new[] { typeof(SyncGame), typeof(ManagerIAP), typeof(SaveGame) })
			Wiring.Fill(Root(t.Name, t).GetComponent(t));
		// The plug-ins' objects are kept by name (MultiSingleton), as a scene of plug-in prefabs would.
		foreach (Type t in new[] { typeof(GoogleAnalyticsV4), typeof(AMenu), typeof(Localization) })
			Root(t.Name, t, typeof(MultiSingleton));
		Suits();
		Transform ui = UIRoot();
		Wiring.Tree(ui, "Anchor_logo{m_splashTexture, m_splashTextureBG, m_splashTextureFG, m_splashTextureFGBottom, m_splashMessage, m_splashDesc}, m_versionMessage, m_loadingIcon, m_fadeIn");
		Wiring.Fill(ui.gameObject.AddComponent<UIManagerBoot>());
	}

	// ---- 1: main menu ----

	// The menu's 3D set: the intro story, the two characters, the map walk and the camera marks of each screen.
	const string MenuWorld = "IntroStory:Animation, CharacterIntro, MapMovement:Animation{-CharacterMap{Model:Animation}}, StartCamera, RestartCamera, " +
		"MapCameraFall, MapCameraFallEndless, MapCamera, MapCameraUpChallenges";

	// UIManagerMain's screens and dialogs, named as its code finds them; fields named after a node are wired to it.
	static readonly string MenuUI =
		"LoadingOverlay:UIPanel+UISprite+BoxCollider, -ConnectingOverlay, Settings{ButtonSettings}, -ButtonAlbum, " +
		"-ScreenIntro{ButtonSkip}, " +
		"-ScreenStart{ButtonPlay{Label:UILabel}, ButtonStartChallenges:UIButton{Label:UILabel}, -m_startChallengesCounterPanel{m_startChallengesCounterLabel:UILabel}, " +
		"  ButtonStartEndlessMode:UIButton{Label:UILabel, Help{Text:UILabel}, NewLabel}}, " +
		"-XPBar{m_expBarStatic{m_barPanel, m_expBarSprite:TweenAlpha, -m_xpFeedback:UILabel+TweenAlpha, m_levelUpParticles:ParticleSystem, " +
		"  ButtonXPBarConnectFB{m_startFBButtonLabel}, ButtonXPBarHelp, ButtonXPBarTopFriends, ButtonXPBarLevelUp:TweenPosition{m_startLevelUpLabel}, " +
		"  ButtonXPBarAchievements{m_counterAchievementsPanel{m_counterAchievementsLabel}}, ButtonScreenMapReturn}}, " +
		"-NotificationBarXP{m_expBarNotification{m_expBarSprite:TweenAlpha, m_xpFeedback:UILabel+TweenAlpha, m_levelUpParticles:ParticleSystem}}, " +
		"-LivesBar{m_lifesPanel{m_lifesCounter:UILabel, m_lifeTimer:UILabel, m_lifeBarFull, m_lifeBarFill:UISprite, ButtonMapRefillLives}, m_lifesInfinitePanel, " +
		"  m_tokensPanel{m_tokensCounter:UILabel, ButtonMapPurchaseTokens:UIButton, m_livesBarTokensParticle:ParticleSystem+ParticlesTimeScale}}, " +
		"-ScreenMap{m_mapWorldName, m_mapWorldArt, ButtonMapPrev:UIButton, ButtonMapNext:UIButton, m_mapUnlockWorldParticle:ParticleSystem, " +
		"  m_mapStickersPackCounter{Counter:UILabel}, m_mapAlbumBalloon, m_mapAchievementsCounter, PanelLevelList:UIPanel{" + LevelButtons() + "}, " +
		"  PanelLevelLocked:UIPanel{Tab{Counter:UILabel, CounterGold:UILabel}, ButtonCloseScreenMapPopupLevelLocked}, " +
		"  PanelLevelUnlock:UIPanel{ButtonUnlockWorld, ButtonCloseScreenMapPopupUnlockLevel}}, " +
		"-ScreenChallengesList{ChallengesPanel:UIPanel+UIDraggablePanel{m_challengesGrid:UIGrid}}, " +
		"-ScreenChallengesMap{m_challengeMapTitle, ChallengesPortraits:UIPanel{m_challengeMapTextureGrid:UIGrid+UICenterOnChild}, ButtonChallengesMapPrev:UIButton, " +
		"  ButtonChallengesMapNext:UIButton, m_challengeMapLocked{m_challengeMapLockedLabel}, m_challengeMapUnlock{m_challengeMapUnlockToken{ButtonUnlockChallenge, " +
		"  m_challengeMapUnlockTokenLabel, m_challengeMapUnlockTokenPriceLabel}, m_challengeMapUnlockOther{m_challengeMapUnlockOtherLabel, ButtonUnlockChallenge}}, m_challengeMapUnlockLocker, " +
		"  m_challengeMapUnlockParticles, m_challengeMapLevels{" + LevelButtons() + "}}, " +
		"-ScreenEndlessMode{LabelInfo:UILabel, ButtonConnect, ButtonInvite, ButtonPlayEndless, m_endlessModeBGGlass, m_endlessModeTutorialPanel{ButtonEndlessTutorialClose}, " +
		"  m_endlessModeScrollView:UIPanel+UIDraggablePanel{m_endlessModeFriendGrid:UIGrid}}, " +
		"-ScreenAchievements{m_achievementPercent:UILabel, m_achievementGoogleButton, m_achievementPanel:UIPanel{m_achievementList:UIGrid}, ButtonAchievementsReturn}, " +
		"-ScreenSuits{PanelBG{Label:UILabel}, WorldName:UILabel, m_suitsList:UIGrid+UICenterOnChild+AdjustSuitsGrid, m_suitsFreePassBG{LabelTitle:UILabel, LabelMessage:UILabel}, " +
		"  m_suitsTutorialDialog{LabelTitle:UILabel, LabelMessage:UILabel, LabelNoTitle:UILabel}, m_btCloseSuitsTutorialDialog, ButtonSuitsLevelSelect}, " +
		"-ScreenSuitsBars{WorldName:UILabel, " + Star("CheckStar_1") + ", " + Star("CheckStar_2") + ", " + Star("CheckStar_3") + ", m_suitsScreenStars, m_suitStickerCheck{Yes, No}, " +
		"  PanelAchievements{ButtonLevelRanking}, m_suitsEndlessButton:UIButton, m_suitsEndlessBaloonHelp}, " +
		"-ScreenRanking{GroupFBInvite, ButtonFBShareRanking, RankingList:UIPanel+UIDraggablePanel{m_topRankingGrid:UIGrid}, ButtonRankingsReturn}, " +
		"-ScreenTopFriends{TopFriendsList:UIPanel+UIDraggablePanel{m_topFriendsGrid:UIGrid}, ButtonTopFriendsReturn, ButtonTopFriendsShare}, " +
		"-SettingsDialog{CheckboxSFX:UICheckbox, CheckboxMusic:UICheckbox, ButtonLanguage{Label:UILabel}, ButtonDisconnectFB{LabelConn, LabelDiscon, LabelReconn}, " +
		"  ButtonDisconnectGoogle{LabelConn, LabelDiscon}, ButtonRestoreIAP, ButtonPromoCode, ButtonCredits, ButtonEULA, ButtonCloseSettingsDialog}, " +
		"-ComicBooks{ButtonComicsGo, ButtonComicsClose}, -ComicBooksPromo, -DialogEnterCode{m_enterPlayerCode:UILabel, " + string.Join(", ", Enumerable.Range(0, 10).Select(n => "ButtonEnterCode0" + n)) +
		", ButtonEnterCodeDel, ButtonEnterCodeOk, ButtonCloseEnterCodeDialog}, " +
		"-DialogCredits{PanelClipped{LabelText:UILabel}, ButtonCloseCredits}, -DialogEULA{LabelTitle:UILabel, PanelClipped{LabelText:UILabel}, ButtonCloseEULA}, " + ManagerDialogs + ", " +
		"-DialogGenericConfirm{LabelTitle:UILabel, LabelText:UILabel, ButtonGenericConfirmYes, ButtonGenericConfirmNo, ButtonGenericConfirmClose}, " +
		"-DialogGenericInfo{ButtonGenericInfoClose}, -DialogFBStart{ButtonFBConnectStart, ButtonFBDialogClose}, " +
		"-DialogDailyRewards:DialogDailyRewards{ButtonDailyRewardCollect, ButtonDailyRewardCollectAds}, " + Ask("Review") + Ask("Like") + Ask("Subscribe") +
		"-DialogAskForNewGame{m_askForNewGameDesc, m_askForNewGameTex, ButtonAskForNewGameYes, ButtonAskForNewGameNo, ButtonAskForNewGameLater}, " +
		"-ChineseNewYear{ButtonChineseNewYear}, " +
		"-AchievementBar{TextName:UILabel, TextDescription:UILabel, Index:UILabel, Sound:AudioSource}";

	// The dialogs every UIManager shows by name, with their buttons (the two refill dialogs: with and without videos).
	internal const string ManagerDialogs = "-DialogBuyTokens{ButtonCloseDialogBuyTokens, ButtonDialogBuyTokensPurchase01, ButtonDialogBuyTokensPurchase02, " +
		"ButtonDialogBuyTokensPurchase03, ButtonDialogBuyTokensPurchase04, ButtonDialogBuyTokensPurchase05}, " +
		"-DialogRefillLives{ButtonCloseDialogRefillLives, ButtonDialogRefillLivesRefill}, " +
		"-DialogRefillLives_videos{ButtonCloseDialogRefillLives, ButtonDialogRefillLivesRefill, ButtonDialogRefillLivesWatchVideo}, " +
		"-DialogError{LabelTitle:UILabel, LabelText:UILabel, ButtonCloseDialogError}";

	static string Ask(string what) => "-DialogAskFor" + what + "{ButtonAskFor" + what + "Yes, ButtonAskFor" + what + "No, ButtonAskFor" + what + "Later}, ";

	// The eight level buttons of a world or challenge: the code reads the level number from characters 11-12 of the name.
	static string LevelButtons() => string.Join(", ", Enumerable.Range(1, 8).Select(n =>
		"ButtonLevel" + n.ToString("D2") + ":UIButton{Locked{Counter:UILabel}, Unlocked:TweenPosition{" + Star("Star_1") + ", " +
		Star("Star_2") + ", " + Star("Star_3") + ", Counter:UILabel}, Unlock Level Particle:ParticleSystem}"));

	static void MainMenu()
	{
		MenuPrefabs();
		Suits();
		Store();
		Transform world = Wiring.Tree(Root("World").transform, MenuWorld);
		Animation story = world.Find("IntroStory").GetComponent<Animation>();
		story.SetClipLength("Intro", 20f);
		foreach (string clip in new[] { "Fall", "UpChallenges", "FallEndless" }) story.SetClipLength(clip, 1.5f);

		Transform cam = MainCamera(typeof(Animation), typeof(AnimCameraTakes));
		cam.GetComponent<AnimCameraTakes>().m_targetCamera = cam.GetComponent<Camera>();

		Transform ui = Wiring.Tree(UIRoot(), MenuUI);
		Wiring.Localize(ui, "ScreenStart/ButtonStartChallenges/Label:Start_Button_Challenges", "ScreenStart/ButtonStartEndlessMode/Label:Start_Button_Endless",
			"ScreenSuits/WorldName:Suits_Title", "ScreenSuits/PanelBG/Label:Suits_Choose", "ScreenSuits/m_suitsFreePassBG/LabelTitle:Suits_Card_Freepass",
			"DialogEULA/LabelTitle:EULA_Title", "DialogEULA/PanelClipped/LabelText:EULA_Text");
		// The menu's XP bar (the HUD's notification bar is the other kind) and the buttons it shows and hides.
		UIExpBar xp = Wiring.Find(ui, "m_expBarStatic").gameObject.AddComponent<UIExpBar>();
		xp.m_expBarType = ExpBarType.DoNotShow;
		xp.m_startFBButton = Wiring.Find(ui, "ButtonXPBarConnectFB");
		xp.m_startFBInfoButton = Wiring.Find(ui, "ButtonXPBarHelp");
		xp.m_startRankingButton = Wiring.Find(ui, "ButtonXPBarTopFriends");
		xp.m_startLevelUpButton = Wiring.Find(ui, "ButtonXPBarLevelUp");
		xp.m_mapAchievementsButton = Wiring.Find(ui, "ButtonXPBarAchievements");
		xp.m_mapReturnButton = Wiring.Find(ui, "ButtonScreenMapReturn");
		Wiring.Fill(xp);
		Transform[] suitCards = SuitCards(Wiring.Find(ui, "m_suitsList"));
		Transform unplaced = Wiring.Child(ui, "Unplaced").transform;
		unplaced.gameObject.SetActive(false);

		UIManagerMain main = ui.gameObject.AddComponent<UIManagerMain>();
		main.m_introStoryMain = world.Find("IntroStory").gameObject;
		main.m_introStoryMainAnim = story;
		main.m_characterIntro = world.Find("CharacterIntro").gameObject;
		main.m_characterMap = Wiring.Find(world, "CharacterMap").gameObject;
		main.m_mapMovement = world.Find("MapMovement").GetComponent<Animation>();
		main.m_startCameraHelper = world.Find("StartCamera");
		main.m_restartCameraHelper = world.Find("RestartCamera");
		main.m_mapCameraFall = world.Find("MapCameraFall");
		main.m_mapCameraFallInfinite = world.Find("MapCameraFallEndless");
		main.m_mapCameraHelper = world.Find("MapCamera");
		main.m_mapCameraUpChallenges = world.Find("MapCameraUpChallenges");
		main.m_introAnimCameraTakes = cam.GetComponent<AnimCameraTakes>();
		main.m_loadingOverlay = Wiring.Find(ui, "LoadingOverlay").gameObject;
		main.m_startStoryButton = Wiring.Find(ui, "ButtonPlay");
		main.m_startChallengesButton = Wiring.Find(ui, "ButtonStartChallenges");
		main.m_startEndlessButton = Wiring.Find(ui, "ButtonStartEndlessMode");
		main.m_mapNextButton = Get<UIButton>(ui, "ButtonMapNext");
		main.m_mapPrevButton = Get<UIButton>(ui, "ButtonMapPrev");
		main.m_mapWorldLevels = Get<UIPanel>(ui, "PanelLevelList");
		main.m_mapWorldLockedLevels = Get<UIPanel>(ui, "PanelLevelLocked");
		main.m_mapWorldUnlockLevels = Get<UIPanel>(ui, "PanelLevelUnlock");
		main.m_mapLevelButtons = Enumerable.Range(0, 8).Select(i => Wiring.Find(ui, "PanelLevelList").GetChild(i)).ToArray();
		main.m_challengeMapTextureCenter = Get<UICenterOnChild>(ui, "m_challengeMapTextureGrid");
		main.m_challengeMapNextButton = Get<UIButton>(ui, "ButtonChallengesMapNext");
		main.m_challengeMapPrevButton = Get<UIButton>(ui, "ButtonChallengesMapPrev");
		main.m_suitPrefabs = suitCards;
		main.m_suitsRankingLevelButton = Wiring.Find(ui, "ButtonLevelRanking");
		main.m_settingsButtonFB = Wiring.Find(ui, "ButtonDisconnectFB");
		main.m_settingsButtonGoogle = Wiring.Find(ui, "ButtonDisconnectGoogle");
		main.m_settingsButtonRestorePurchases = Wiring.Find(ui, "ButtonRestoreIAP");
		main.m_settingsButtonPlayerCode = Wiring.Find(ui, "ButtonPromoCode");
		main.m_tokensButton = Wiring.Find(ui, "ButtonMapPurchaseTokens");
		main.m_challengesTabPrefab = Engine.Prefab("Host/Menu/ChallengeTab").transform;
		main.m_challengeMapTexturePrefab = Engine.Prefab("Host/Menu/ChallengePortrait").transform;
		main.m_endlessModeFriendTab = Engine.Prefab("Host/Menu/EndlessTab").transform;
		main.m_endlessTabEnderPrefab = Engine.Prefab("Host/Menu/EndlessTabEnder").transform;
		main.m_topFriendsTabPrefab = Engine.Prefab("Host/Menu/TopFriendTab");
		main.m_topRankingPlayerPrefab = Engine.Prefab("Host/Menu/RankingTab");
		main.m_topRankingLastItemPrefab = Engine.Prefab("Host/Menu/InviteTab");
		Wiring.FillUnder(main, unplaced, ("m_introAnimations", 0), ("m_introAnimators", 0), ("m_dialogRefillLivesTimers", 0));

		InfiniteListPopulator achievements = main.m_achievementPanel.gameObject.AddComponent<InfiniteListPopulator>();
		// The row template is an object of the scene, so its buttons can target the menu.
		achievements.m_itemPrefab = Tab(unplaced, "AchievementTab", typeof(AchievementTab), "m_unreadGroup{GetXP}, Google", main,
			"m_unreadGroup/GetXP:ButtonAchievementsGetXP", "Google:ButtonAchievementsGoogle").transform;
		achievements.m_grid = main.m_achievementList.GetComponent<UIGrid>();
		achievements.m_panel = main.m_achievementPanel;
		Wiring.Fill(achievements);

		// The challenge map's level buttons show their number, lock and stars through ButtonLevelMap.
		foreach (Transform button in Wiring.Find(ui, "m_challengeMapLevels"))
		{
			ButtonLevelMap b = button.gameObject.AddComponent<ButtonLevelMap>();
			b.m_locked = button.Find("Locked");
			b.m_lockedCounter = Get<UILabel>(b.m_locked, "Counter");
			b.m_unlocked = button.Find("Unlocked");
			b.m_unlockedCounter = Get<UILabel>(b.m_unlocked, "Counter");
			b.m_stars = Enumerable.Range(1, 3).Select(n => Get<UICheckbox>(b.m_unlocked, "Star_" + n)).ToArray();
		}
		foreach (string levels in new[] { "PanelLevelList", "m_challengeMapLevels" })
			foreach (Transform button in Wiring.Find(ui, levels))
				Message(button.gameObject, main, "ButtonLevel");
		Message(main.m_suitsRankingLevelButton.gameObject, main, "ButtonSuitsLevelRanking");
		foreach (string box in new[] { "CheckboxSFX:CheckboxToggleSoundFX", "CheckboxMusic:CheckboxToggleMusic" })
		{
			UICheckbox c = Get<UICheckbox>(ui, box.Split(':')[0]);
			c.eventReceiver = main.gameObject;
			c.functionName = box.Split(':')[1];
		}
		foreach (Transform card in suitCards)
		{
			Message(Wiring.Find(card, "Select").gameObject, main, "ButtonSuitSelect");
			Message(Wiring.Find(card, "Help").gameObject, main, "ButtonSuitHelp");
		}
		MenuParts(main, ui, suitCards);
		Wiring.Buttons(main, ui);
		// A just unlocked challenge is opened with the unlock button of the "other" group (the tokens group has its own).
		Message(Wiring.Find(Wiring.Find(ui, "m_challengeMapUnlockOther"), "ButtonUnlockChallenge").gameObject, main, "ButtonUnlockChallenge");
	}

	// The menu's small parts: the more-games button of the start screen (one icon a game; it shows itself only when the
	// server's switch is on), the iOS recording toggle and its consent dialog in the settings (hidden on Android), the
	// suit cards' borders that turn golden on the golden suits, the endless screen's Facebook connect and invite, and
	// the suit screen's endless play button.
	static void MenuParts(UIManagerMain main, Transform ui, Transform[] suitCards)
	{
		Transform more = Wiring.Tree(Wiring.Find(ui, "ScreenStart"), "ButtonMoreGames{m_gameIconTex:UITexture}").Find("ButtonMoreGames");
		Wiring.Fill(more.gameObject.AddComponent<UIMoreGamesButton>(), ("m_gameIcons", Enum.GetValues(typeof(NewGame)).Length));
		Message(more.gameObject, null, "ButtonPress");

		Transform settings = Wiring.Tree(Wiring.Find(ui, "SettingsDialog"), "ReplayKit{ButtonReplayKit{m_stateOn, m_stateOff}}, -DialogReplayKit{ButtonReplayKitOk, ButtonReplayKitCancel}");
		UIReplayKitStart kit = settings.Find("ReplayKit").gameObject.AddComponent<UIReplayKitStart>();
		kit.m_button = kit.transform.Find("ButtonReplayKit").gameObject;
		kit.m_dialog = settings.Find("DialogReplayKit").gameObject;
		kit.m_dialog.AddComponent<UIReplayKitDialog>().m_replayKitStart = Wiring.Fill(kit);
		Message(kit.m_button, kit, "ButtonPress");
		Message(kit.m_dialog.transform.Find("ButtonReplayKitOk").gameObject, kit.m_dialog.transform, "ButtonPressOk");
		Message(kit.m_dialog.transform.Find("ButtonReplayKitCancel").gameObject, kit.m_dialog.transform, "ButtonPressCancel");

		foreach (Transform card in suitCards) Golden(card.GetComponent<UISuitCard>().m_godlenSwitch.transform, "CardBorder");

		Transform endless = Wiring.Find(ui, "ScreenEndlessMode");
		Message(endless.Find("ButtonConnect").gameObject, main, "ButtonFBActionEndless");
		Message(endless.Find("ButtonInvite").gameObject, main, "ButtonEndlessInvite");
		Message(main.m_suitsEndlessButton.gameObject, main, "ButtonSuitsEndlessPlay");
	}

	// A sprite below a golden switch source that takes the golden skin (name + "Golden") when the source says so.
	static void Golden(Transform source, string sprite)
	{
		UIGoldenSwitchSprite s = Wiring.Child(source, sprite, typeof(UISprite), typeof(UIGoldenSwitchSprite)).GetComponent<UIGoldenSwitchSprite>();
		s.m_nameNormal = sprite;
		s.m_nameGolden = sprite + "Golden";
	}

	// One card a suit (the code removes the blocked ones): its SuitInfo, and the select and help buttons two levels below.
	static Transform[] SuitCards(Transform list) => Enum.GetValues(typeof(Gadget)).Cast<Gadget>().Select(g =>
	{
		Transform card = Wiring.Tree(Wiring.Child(list, "Suit" + g).transform, "Buttons{Select:UIButton, Help:UIButton}, m_blueTab{m_blueTabText:UILabel}, m_greyTab{m_greyTabText:UILabel}");
		card.gameObject.AddComponent<SuitInfo>().m_gadget = g;
		UISuitCard ui = card.gameObject.AddComponent<UISuitCard>();
		ui.m_buttonSelect = Get<UIButton>(card, "Select");
		Wiring.Fill(ui);
		return card;
	}).ToArray();

	// The rows and tabs the menu instantiates into its lists (it sets their buttons' target when it fills a list).
	static void MenuPrefabs()
	{
		Engine.RegisterPrefab("Host/Menu/ChallengeTab", () => Tab("ChallengeTab", typeof(ChallengesTab),
			"m_lockedGroup{m_lockedLabel, m_tokensLabel}, m_unlockedGroup{m_starsLabel, m_levelsLabel}, Button", "Button:ButtonChallengeTab"));
		Engine.RegisterPrefab("Host/Menu/ChallengePortrait", () => Tab("ChallengePortrait", null, "Texture:UITexture, Button", "Button:ButtonChallengesPortrait"));
		Engine.RegisterPrefab("Host/Menu/EndlessTab", () => Tab("EndlessTab", typeof(EndlessTab), ""));
		Engine.RegisterPrefab("Host/Menu/EndlessTabEnder", () => Tab("EndlessTabEnder", typeof(RepositionEnder), ""));
		Engine.RegisterPrefab("Host/Menu/TopFriendTab", () => Tab("TopFriendTab", typeof(UITopFriend), "Tab:UISprite"));
		Engine.RegisterPrefab("Host/Menu/RankingTab", () => Tab("RankingTab", typeof(UIRankingPlayer), "Tab:UISprite"));
		Engine.RegisterPrefab("Host/Menu/InviteTab", () => Tab("InviteTab", null, "ButtonHighScoreShare, StickerOffer", "ButtonHighScoreShare:ButtonTabInviteFriends"));
	}

	// An object (a prefab, or a template in the scene) with its component wired, the children of `tree`, and buttons
	// "path:Handler" that send Handler to `target`.
	static GameObject Tab(string name, Type component, string tree, params string[] buttons) => Tab(null, name, component, tree, null, buttons);

	static GameObject Tab(Transform parent, string name, Type component, string tree, Component target, params string[] buttons)
	{
		GameObject go = Wiring.Tree(Wiring.Child(parent, name).transform, tree).gameObject;
		foreach (string b in buttons)
			Message(go.transform.Find(b.Split(':')[0]).gameObject, target, b.Split(':')[1]);
		if (component != null) Wiring.Need(go, component);
		return go;
	}

	// The store overlay (kept across scenes; a second copy destroys itself): its screens below its own UI root, which it
	// shows only while open; each screen group's m_base is the group's object, which the store switches on and off.
	// The suit page's button sets, which it switches on and off by the suit's state, hold its buttons.
	const string StoreUI = "StoreCamera:Camera+UICamera, -m_purchasingOverlay, " +
		"m_tokensLivesBar{m_livesPanel{m_livesCounter, m_livesBar, m_livesTimer, m_livesFull}, m_livesInfinitePanel, m_tokensCounterLabel, m_tokensAddButton:UIButton, " +
		"  m_tokensParticles:ParticleSystem+ParticlesTimeScale, ButtonStoreTabTokens, ButtonStoreTabStickers, ButtonStoreTabHealth}, " +
		"-m_screenGetTokens{m_items0, m_items1, m_items2, m_items3, m_buttonClose:UIButton}, -m_screenGetStickers{m_items0, m_items1, m_items2, m_items3, m_buttonClose:UIButton}, " +
		"-m_screenGetLives{m_items0, m_items1, m_buttonClose:UIButton}, " +
		"-m_screenSuitDetails{m_buttonSetPlay{m_buttonPlay:UIButton}, m_buttonSetSelect{m_buttonSelect:UIButton{m_buttonSelectLabel:UILabel}}, " +
		"  m_buttonSetTokensAndMoney{m_buttonExchange:UIButton{m_buttonExchangePrice:UILabel}, m_buttonPurchaseSmall:UIButton{m_buttonPurchaseSmallPrice:UILabel}}, " +
		"  m_buttonSetMoneyOnly{m_buttonPurchaseLarge:UIButton{m_buttonPurchaseLargePrice:UILabel}}, " +
		"  m_buttonSetTokensOnly{m_buttonExchangeTutorial:UIButton{m_buttonExchangeTutorialPrice:UILabel}}, m_buttonSetGift{ButtonSuitDetailUnlockGift}, m_buttonClose:UIButton}, " +
		"-m_dialogSpecialOffer{m_purchaseButtonPanel{m_purchaseButton:UIButton}, m_buttonClose:UIButton}, " +
		"-m_dialogOneTimeOffer{m_purchaseButtonPanel{m_purchaseButton:UIButton}, m_buttonClose:UIButton}, -m_bannerSpecialOffer{ButtonSpecialOfferBanner}, " +
		"-m_dialogXperiaPromo{ButtonXperiaPromoOk}, " +
		"m_completedDialogPanel{m_completedDialogTitlePurchase, m_completedDialogTitleGift, m_completedDialogTitleXperiaPromo, m_completedDialogGridPanel{m_completedDialogGrid:UIGrid}, " +
		"  m_completedDialogBG, m_completedDialogParticles:ParticleSystem, m_completedDialogGiftBG, m_completedDialogGiftLabel, m_completedPurchaseTexture, m_completedPurchaseItemName, " +
		"  ButtonStoreCompletedDone}, -m_promoCodeDialog{m_promoCodeItemName, ButtonStoreCompletedDone}, -m_purchaseErrorDlg{LabelTitle:UILabel, LabelText:UILabel, ButtonDialogError}, " +
		"-m_screenDialogConfirmation{m_screenDialogConfirmMessage, ButtonDialogConfirmYes, ButtonDialogConfirmNo}, -m_screenDialogInfo{m_screenDialogInfoMessage, ButtonDialogInfoOk}";

	static void Store()
	{
		GameObject go = Root("UIStoreScreen");
		Transform ui = Wiring.Tree(Wiring.Child(go.transform, "StoreUI").transform, StoreUI);
		UIStoreScreen store = go.AddComponent<UIStoreScreen>();
		store.m_uiRoot = ui.gameObject;
		store.m_storeCamera = Get<Camera>(ui, "StoreCamera");
		foreach (var f in typeof(UIStoreScreen).GetFields())
			if (f.FieldType.GetField("m_base") is var b && b != null)
			{
				object screen = Activator.CreateInstance(f.FieldType);
				b.SetValue(screen, Wiring.Find(ui, f.Name).gameObject);
				f.SetValue(store, screen);
			}
		Wiring.FillUnder(store, ui, ("m_tokensTextures", 4), ("m_stickersTextures", 4));
		Golden(store.m_screenSuitDetails.m_goldenSwitch.transform, "Frame");
		UIStoreScreen.ScreenSuitDetails suit = store.m_screenSuitDetails;
		foreach (var (button, handler) in new[] { (suit.m_buttonPlay, "ButtonSuitDetailPlay"), (suit.m_buttonSelect, "ButtonSuitDetailSelect"),
			(suit.m_buttonExchange, "ButtonSuitDetailUnlockTokens"), (suit.m_buttonExchangeTutorial, "ButtonSuitDetailUnlockTokens"),
			(suit.m_buttonPurchaseSmall, "ButtonSuitDetailUnlockMoney"), (suit.m_buttonPurchaseLarge, "ButtonSuitDetailUnlockMoney"), (suit.m_buttonClose, "ButtonScreenClose"),
			(store.m_screenGetTokens.m_buttonClose, "ButtonScreenClose"), (store.m_screenGetStickers.m_buttonClose, "ButtonScreenClose"),
			(store.m_screenGetLives.m_buttonClose, "ButtonScreenClose"), (store.m_dialogSpecialOffer.m_buttonClose, "ButtonScreenClose"),
			(store.m_dialogOneTimeOffer.m_buttonClose, "ButtonOneTimeClose"), (store.m_dialogSpecialOffer.m_purchaseButton, "ButtonSpecialOfferPurchase"),
			(store.m_dialogOneTimeOffer.m_purchaseButton, "ButtonOneTimeOfferPurchase"), (store.m_tokensAddButton, "ButtonStorePurchaseTokens") })
			Message(button.gameObject, store, handler);
		Wiring.Buttons(store, ui);
		// Each entry's m_item says which product it sells: the token packs and sticker packs 0-3, the lives 2 (tokens) and 3.
		for (int i = 0; i < 4; i++)
		{
			store.m_screenGetTokens.m_items[i].m_item = i;
			store.m_screenGetTokens.m_items[i].m_tokensDescLocTags = Enumerable.Range(0, 4).Select(k => "Store_Tokens_Item_" + k).ToArray();
			store.m_screenGetStickers.m_items[i].m_item = i;
			store.m_screenGetStickers.m_items[i].m_stickersDescLocTags = Enumerable.Range(0, 4).Select(k => "Store_Stickers_Item_" + k).ToArray();
		}
		store.m_screenGetLives.m_items[0].m_item = 2;
		store.m_screenGetLives.m_items[1].m_item = 3;
		foreach (UIStoreItemBase item in go.GetComponentsInChildren<UIStoreItemBase>(true))
			Wiring.Buttons(item, Wiring.Tree(item.transform, "ButtonPress"));
	}
}
