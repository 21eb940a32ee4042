using UnityEngine;

public partial class UIManagerMain : UIManager
{
	/// <summary>
	/// Shows the screen of newState after LeaveGameState has torn down the current one; each case
	/// sets up what its LeaveGameState case undoes. Entering the current state again does nothing.
	/// m_prevState keeps the state Settings returns to, so the step between Settings and the code
	/// dialog does not overwrite it.
	/// </summary>
	private void EnterGameState(GameState newState)
	{
		if (m_state == newState)
			return;

		// The first entry of a menu load: the challenge list gets its indices and auto-unlocks
		// before any screen counts or lists challenges.
		if (m_state == GameState.Null)
		{
			g_ChallengesConfig.Start();
			g_ChallengesConfig.RefreshSaveGame();
		}

		LeaveGameState(newState);

		if (m_state != GameState.EnterCodeDialog && newState != GameState.EnterCodeDialog)
			m_prevState = m_state;
		if (newState == GameState.Achievements)
			m_prevStateAchievements = m_state;
		m_state = newState;

		if (GoogleAnalyticsV4.instance)
			GoogleAnalyticsV4.instance.LogScreen("Menu_" + m_state);

		// Only the intro plays its own song; every other screen runs the map loop.
		if (m_state != GameState.Intro)
		{
			m_srcSongIntroLoop.Stop();
			if (!m_srcSongMapLoop.isPlaying)
				m_srcSongMapLoop.Play();
		}

		switch (m_state)
		{
		case GameState.Intro:
			SetVisibility("ScreenIntro", true);
			SetEnabledButtons(FindTransform("ScreenIntro"), true);
			NGUITools.SetActive(FindTransform("Settings").gameObject, false);
			Transform skip = FindTransform("ButtonSkip", FindTransform("ScreenIntro"));
			m_introButtonSkip = skip != null ? skip.gameObject : null;
			m_srcSongMapLoop.Stop();
			RestartIntro();
			// UpdateGameState follows this clip: the speech bubble's times and the end of the intro.
			m_introStoryMainAnim.Stop();
			m_introStoryMainAnim.Play("Intro", PlayMode.StopAll);
			break;
		case GameState.Start:
			SetVisibility("ScreenStart, XPBar", true);
			SetEnabledButtons(FindTransform("ScreenStart"), true);
			m_expBarStatic.SetVisibleStartStuff(true);
			// UpdateGameState sets up the mode buttons once the Facebook connection is ready.
			m_needConnectFBRankings = true;
			LoopIntro();
			CheckForDailyRewards();
			SyncGame.GetNewsFromServer(g_SaveData.m_game.GetLanguageName());
			// The comics promo is offered once per launch, every third launch since the player
			// last visited the comics.
			if (m_dialogComicBooksFirstOpen)
			{
				m_dialogComicBooksFirstOpen = false;
				int count = PlayerPrefs.GetInt("ShowComicBooksCounter", 0) + 1;
				PlayerPrefs.SetInt("ShowComicBooksCounter", count);
				if (count >= 3)
				{
					m_isDialogComicBooksOpen = true;
					SetVisibility("ComicBooksPromo, ComicBooks", true);
				}
			}
			// A menu load that opens on Start (every one while AMenu.off_ctr drops the requested
			// state, back from a level too): one prompt at most.
			if (m_prevState == GameState.Null && !OpenAskForReviewDialog() && !OpenAskForLikeDialog() && !OpenAskForSubscribeDialog())
				OpenAskForNewGameDialog();
			break;
		case GameState.Fall:
		case GameState.UpChallenges:
		case GameState.FallEndless:
			// UpdateGameState moves on when the main intro animation stops; a clip named after
			// the state carries the camera and characters there.
			NGUITools.SetActive(FindTransform("Settings").gameObject, false);
			m_introAnimCameraTakes.enabled = false;
			string clip = m_state.ToString();
			m_introStoryMainAnim.Stop();
			foreach (Animation a in m_introAnimations)
			{
				if (a[clip] != null)
					a.Play(clip, PlayMode.StopAll);
			}
			if (m_introStoryMainAnim[clip] != null)
				m_introStoryMainAnim.Play(clip, PlayMode.StopAll);
			break;
		case GameState.Settings:
			Transform settings = FindTransform("SettingsDialog");
			SetVisibility("SettingsDialog, ComicBooks", true);
			SetEnabledButtons(settings, true);
			FindTransform("CheckboxSFX", settings).GetComponent<UICheckbox>().startsChecked = g_SaveData.m_game.IsSoundMute();
			FindTransform("CheckboxMusic", settings).GetComponent<UICheckbox>().startsChecked = g_SaveData.m_game.IsMusicMute();
			NGUITools.SetActive(m_settingsButtonRestorePurchases.gameObject, AMenu.off_ctr);
			SoundMan.Play(m_sndScreenNext, transform.position);
			break;
		case GameState.EnterCodeDialog:
			m_enterPlayerCode.text = string.Empty;
			SetVisibility("DialogEnterCode", true);
			SetEnabledButtons(FindTransform("DialogEnterCode"), true);
			SoundMan.Play(m_sndScreenNext, transform.position);
			break;
		case GameState.Map:
			{
				g_AllLevels.SetGameMode(GameMode.Story);
				bool albumOpen = g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked();
				SetEnabledButtons(FindTransform("ScreenMap"), true);
				SetVisibility("ScreenMap, XPBar" + (albumOpen ? ", ButtonAlbum" : string.Empty), true);
				m_expBarStatic.SetVisibleMapStuff(true);
				SetVisibleLivesBar(true, true);

				m_introAnimCameraTakes.enabled = false;
				NGUITools.SetActive(m_characterIntro, false);
				NGUITools.SetActive(m_characterMap, true);

				// The level board starts idle on the selected world; the map character is placed
				// there on the first visit and walks from where it stands on later ones.
				if (g_AllWorlds.GetSelWorldNum() < 1)
					g_AllWorlds.SetSelWorldNum(1);
				m_mapCurAnimWorld = m_mapTgtAnimWorld = g_AllWorlds.GetSelWorldNum();
				m_mapStaAnimWorld = 0;
				m_mapEfxAnimWorld = 0f;
				m_mapDirAnimWorld = 0f;
				if (m_mapMovementCurWorld < 1)
					m_mapMovementCurWorld = m_mapCurAnimWorld;
				m_detectFlick = true;
				UpdateLevelButtons(m_mapCurAnimWorld, false);

				// Unopened sticker packs: the album button counts them, and the balloon points at it
				// until the album is used for the first time.
				int packs = g_SaveData.m_curPlayer.GetStickerPacksToOpen();
				NGUITools.SetActive(m_mapStickersPackCounter.gameObject, albumOpen && packs > 0);
				m_mapStickersPackCounter.GetComponentInChildren<UILabel>(true).text = packs.ToString();
				m_showAlbumBalloon = albumOpen && g_SaveData.m_curPlayer.HasPacksButNeverUsedAlbum();
				NGUITools.SetActive(m_mapAlbumBalloon.gameObject, m_showAlbumBalloon);

				SoundMan.Play(m_sndScreenNext, transform.position);
				// Back from a level: one prompt at most, then the server's news.
				if (m_prevState == GameState.Null && !OpenAskForReviewDialog() && !OpenAskForLikeDialog() && !OpenAskForSubscribeDialog())
					OpenAskForNewGameDialog();
				OpenDialogFromServer();
				break;
			}
		case GameState.ChallengesList:
			g_AllLevels.SetGameMode(GameMode.Challenge);
			g_ChallengesConfig.RefreshSaveGame();
			SetEnabledButtons(FindTransform("ScreenChallengesList"), true);
			SetVisibility("ScreenChallengesList, XPBar", true);
			m_expBarStatic.SetVisibleChallengesStuff(true);
			FillChallengesList();
			m_repositionChallengesGrid = true;
			SoundMan.Play(m_sndScreenNext, transform.position);
			break;
		case GameState.ChallengesMap:
			{
				g_AllLevels.SetGameMode(GameMode.Challenge);
				if (g_AllChallenges.GetSelChallengeBase() == null)
				{
					g_AllChallenges.SetSelChallengeBase(g_ChallengesConfig.GetChallenges(true)[0]);
					g_AllChallenges.SetSelChallengeNum(g_AllChallenges.GetSelChallengeBase().GetChallengeNum());
				}
				SetEnabledButtons(FindTransform("ScreenChallengesMap"), true);
				SetVisibility("ScreenChallengesMap, XPBar" + (g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked() ? ", ButtonAlbum" : string.Empty), true);
				m_expBarStatic.SetVisibleChallengesStuff(true);
				SetVisibleLivesBar(true, true);

				// Centring the rebuilt portraits fires one callback, which the cleared flag swallows.
				m_challengeTextureCallbackEnable = false;
				int order = g_AllChallenges.GetSelChallengeBase().m_challengeOrder;
				m_mapCurAnimWorld = m_mapTgtAnimWorld = order + 1;
				m_mapStaAnimWorld = 0;
				m_mapEfxAnimWorld = 0f;
				m_mapDirAnimWorld = 0f;
				m_detectFlick = true;
				UpdateChallengesMap(order, false, true);

				SoundMan.Play(m_sndScreenNext, transform.position);
				OpenDialogFromServer();
				break;
			}
		case GameState.EndlessMode:
			{
				g_AllLevels.SetGameMode(GameMode.Endless);
				Transform screen = FindTransform("ScreenEndlessMode");
				SetEnabledButtons(screen, true);
				SetVisibility("ScreenEndlessMode, XPBar", true);
				m_expBarStatic.SetVisibleEndlessStuff(true);
				SetVisibleLivesBar(true, true);

				// Shown as not connected; UpdateGameState swaps to the invite button and refills
				// the list once the Facebook connection is ready.
				m_needConnectFBRankings = true;
				NGUITools.SetActive(FindTransform("ButtonConnect", screen).gameObject, true);
				NGUITools.SetActive(FindTransform("ButtonInvite", screen).gameObject, false);
				int myPos, totalFriends;
				FillEndlessModeList(out myPos, out totalFriends);
				NGUITools.SetActive(m_endlessModeTutorialPanel.gameObject, g_SaveData.m_curPlayer.GetEndlessRecord() <= 0);

				SoundMan.Play(m_sndScreenNext, transform.position);
				break;
			}
		case GameState.Achievements:
			SetEnabledButtons(FindTransform("ScreenAchievements"), true);
			SetVisibility("ScreenAchievements", true);
			FillAchievementsList();
			m_achievementPercent.GetComponent<UILabel>().text = (int)g_SaveData.m_curPlayer.GetAchievements().GetCompletedPercent() + "%";
			NGUITools.SetActive(m_achievementGoogleButton.gameObject, Social.localUser.authenticated);
			SoundMan.Play(m_sndScreenNext, transform.position);
			break;
		case GameState.Suits:
			{
				GameMode mode = g_AllLevels.GetGameMode();
				SetEnabledButtons(FindTransform("ScreenSuits"), true);
				SetVisibility("ScreenSuits, ScreenSuitsBars", true);
				NGUITools.SetActive(m_suitsRankingLevelButton.gameObject, mode != GameMode.Endless);
				NGUITools.SetActive(m_suitsEndlessButton.gameObject, mode == GameMode.Endless);
				NGUITools.SetActive(m_suitsEndlessBaloonHelp.gameObject, false);
				if (mode == GameMode.Story)
					ScreenSuitsStory();
				else if (mode == GameMode.Challenge)
					ScreenSuitsChallenge();
				else
					ScreenSuitsEndless();
				SoundMan.Play(m_sndScreenNext, transform.position);
				break;
			}
		case GameState.RankingsLevel:
			{
				Transform screen = FindTransform("ScreenRanking");
				SetEnabledButtons(screen, true);
				SetVisibility("ScreenRanking", true);
				// Shown as not connected; UpdateGameState fills the friends' scores once the
				// Facebook connection is ready.
				m_needConnectFBRankings = true;
				NGUITools.SetActive(FindTransform("GroupFBInvite", screen).gameObject, true);
				NGUITools.SetActive(FindTransform("ButtonFBShareRanking", screen).gameObject, false);
				NGUITools.SetActive(m_topRankingGrid.transform.parent.gameObject, false);
				SoundMan.Play(m_sndScreenNext, transform.position);
				break;
			}
		case GameState.RankingTopFriends:
			{
				SetEnabledButtons(FindTransform("ScreenTopFriends"), true);
				SetVisibility("ScreenTopFriends", true);
				int totalFriends;
				FillTopFriendsList(m_topFriendsGrid, m_topFriendsTabPrefab, m_topRankingLastItemPrefab, out m_myPlaceShareTopFriends, out totalFriends);
				SoundMan.Play(m_sndScreenNext, transform.position);
				break;
			}
		}
	}

	/// <summary>
	/// Shows the announcement SyncGame fetched (title, text and an optional link) once.
	/// </summary>
	void OpenDialogFromServer()
	{
		if (SyncGame.m_dataDialog == null || m_isDialogFromServerOpen)
			return;

		Transform dialog = FindTransform("DialogGenericConfirm");
		FindTransform("LabelTitle", dialog).GetComponent<UILabel>().text = SyncGame.m_dataDialog["Title"] as string;
		FindTransform("LabelText", dialog).GetComponent<UILabel>().text = SyncGame.m_dataDialog["Text"] as string;
		SetEnabledButtons(dialog, true);
		SetVisibility("DialogGenericConfirm", true);
		m_isDialogFromServerOpen = true;
	}
}
