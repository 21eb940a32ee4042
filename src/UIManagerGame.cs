using System;
using UnityEngine;

/// <summary>
/// The in-level UI of the game scenes: story levels, challenges (worlds 1-8) and the bonus stage.
/// The endless run has UIManagerEndless. It answers GridWorld's messages (GameOver, EndOfLevel,
/// HideInGameHUD, ShowBossHUD, UpdateBossHUD, Play/StopSuperParticles), runs the HUD, pause and
/// continue, counts the score, saves the result and picks the next scene.
/// </summary>
public class UIManagerGame : UIManagerHUD
{
	private InGameState m_state;

	public ParticleSystem m_superParticle;
	public UIComponentBoss m_bossHUD;

	public GameObject m_rankingGrid;
	public GameObject m_rankingPlayerPrefab;
	public GameObject m_rankingLastItemPrefab;

	// Level score: points + gems + 1000 per heart left; it is also the XP given.
	private int m_levelScore;
	private bool m_addBonusToScore;
	private bool m_addLifePointsToScore;
	private bool m_showTitle;
	private bool m_loadGameScene;
	private TutorialState m_tutorialAfterLevel = TutorialState.Null;
	private int m_lastPauseTime = -1;

	public override void Start()
	{
		base.Start();

		GameMode mode = g_AllLevels.GetGameMode();
		m_showTitle = mode != GameMode.BonusStage;
		if (m_showTitle)
		{
			m_inGameTitle.text = string.Format(Localization.Localize("Suits_Level_Num"), GetLevelNumber());
		}

		LevelSaveData level = GetLevelSaveData();
		if (level != null)
		{
			level.Started();
		}

		SyncGame.SendAnalyticsEvent(m_world, "StartMatch");

		EnterInGameState(InGameState.Playing);
	}

	void OnApplicationFocus(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			m_lastPauseTime = g_Misc.GetTimestampNow();
		}
		else if (Mathf.Abs(m_lastPauseTime - g_Misc.GetTimestampNow()) > 1 && Time.timeScale > 0.0f &&
				 m_state == InGameState.Playing && m_gameControlsVisible)
		{
			EnterInGameState(InGameState.Pause);
		}
	}

	/// <summary>
	/// The save slot of the level being played, or null in the bonus stage.
	/// </summary>
	LevelSaveData GetLevelSaveData()
	{
		if (g_AllLevels.GetGameMode() == GameMode.Story && g_AllLevels.GetSelLevelIndex() >= 0)
			return g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex());
		if (g_AllLevels.GetGameMode() == GameMode.Challenge && g_AllLevels.GetSelChallengeLevelIndex() >= 0)
			return g_SaveData.m_curPlayer.GetChallengeLevel(g_AllLevels.GetSelChallengeLevelIndex());
		return null;
	}

	/// <summary>
	/// The number shown for the level: story levels count over all worlds (as on the map),
	/// challenge levels count within their challenge.
	/// </summary>
	int GetLevelNumber()
	{
		return g_AllLevels.GetGameMode() == GameMode.Story ? g_AllLevels.GetSelLevelIndex() + 1 : g_AllLevels.GetSelLevel().m_levelNum;
	}

	//-----------------------------------------------------------------------------
	// Messages from GridWorld

	void GameOver()
	{
		// The bonus stage is free, so there is nothing to continue: it just ends.
		if (g_AllLevels.GetGameMode() == GameMode.BonusStage)
			ExitToMainMenu();
		else
			EnterInGameState(InGameState.Continue);
	}

	void EndOfLevel()
	{
		if (g_AllLevels.GetGameMode() == GameMode.BonusStage)
		{
			if (GridWorld.m_isStampCollectedInGame)
			{
				g_SaveData.m_curPlayer.AddStickerPack(GameMode.BonusStage);
			}
			g_SaveData.Save();
			ExitToMainMenu();
		}
		else
		{
			EnterInGameState(InGameState.EndOfLevelCount);
		}
	}

	public void HideInGameHUD()
	{
		if (m_state == InGameState.Playing && m_gameControlsVisible)
		{
			m_gameControlsVisible = false;
			SetVisibility("InGameButtons, InGameHUD, InGameHUD_Stars", false);
		}
	}

	void ShowInGameHUD()
	{
		if (m_state == InGameState.Playing && !m_gameControlsVisible)
		{
			m_gameControlsVisible = true;
			SetVisibility("InGameButtons, InGameHUD, InGameHUD_Stars", true);
			SetButtonsAlpha(1.0f);
			m_buttonsAlphaDelay = 2.0f;
		}
	}

	/// <summary>
	/// Sent when the boss intro gives the camera back to the player: the HUD returns with the
	/// boss's name, picture and hit-point meter.
	/// </summary>
	public void ShowBossHUD()
	{
		ShowInGameHUD();

		ControlBoss boss = m_world.m_bossFight.m_bossCharacter;
		if (boss == null)
			return;

		NGUITools.SetActive(m_bossHUD.gameObject, true);
		if (boss.m_bossName != null)
			m_bossHUD.bossName = Localization.Localize(boss.m_bossName);
		if (m_bossHUD.m_bossPic != null)
			m_bossHUD.m_bossPic.mainTexture = boss.m_bossPicture;
		UpdateBossHUD();
	}

	public void UpdateBossHUD()
	{
		ControlBoss boss = m_world.m_bossFight.m_bossCharacter;
		if (boss == null)
			return;

		m_bossHUD.maxHitPoints = boss.m_maxEnergy;
		m_bossHUD.hitPoints = boss.m_curEnergy;
	}

	public void PlaySuperParticles()
	{
		if (m_superParticle == null || m_superParticle.isPlaying)
			return;

		foreach (ParticleSystem particle in m_superParticle.GetComponentsInChildren<ParticleSystem>())
		{
			particle.startColor = SuitsAssets.GetSuitColorFG(g_Globals.m_gadget);
		}
		m_superParticle.Play();
	}

	public void StopSuperParticles()
	{
		if (m_superParticle != null && m_superParticle.isPlaying)
		{
			m_superParticle.Stop();
			m_superParticle.Clear();
		}
	}

	//-----------------------------------------------------------------------------

	void Update()
	{
		UpdateInGameState(Time.deltaTime);

		m_buttonsAlphaDelay -= Time.deltaTime;
		if (m_buttonsAlphaDelay <= 0.0f)
			UpdateButtonsAlpha(Time.deltaTime * 2.5f);

		if (m_world.m_playerInstance != null && m_world.m_playerInstance.m_isDead)
		{
			SetButtonsAlpha(1.0f);
			m_buttonsAlphaDelay = 2.0f;

			// Each death blinks the heart just lost, once.
			if (m_blinkLifePointTimer < 0.0f && GridWorld.m_lifeCur < m_lifePoints.Length)
			{
				m_blinkLifePointTimer = 1.0f;
				TweenAlpha tween = m_lifePoints[GridWorld.m_lifeCur].Find("On").GetComponent<TweenAlpha>();
				tween.enabled = true;
				tween.Reset();
				tween.Play(true);
			}
		}

		g_SaveData.m_game.UpdateLifeRegen(m_state == InGameState.Pause || m_state == InGameState.Playing ?
			GameSaveData.UpdateLifeRegenContext.Gameplay : GameSaveData.UpdateLifeRegenContext.Alert);

		// The overlay fades in over 0.5 s and the next scene loads once it is opaque.
		Collider c = m_loadingOverlay.GetComponentInChildren<Collider>();
		UIPanel p = m_loadingOverlay.GetComponentInChildren<UIPanel>();
		c.enabled = m_isLoading;
		if (m_isLoading)
		{
			if (p.alpha < 1.0f)
			{
				p.alpha += Time.deltaTime * 2.0f;
				if (p.alpha >= 1.0f)
				{
					p.alpha = 1.0f;
					if (m_loadMainMenuScene)
					{
						m_loadMainMenuScene = false;
						Application.LoadLevel(g_Globals.m_sceneMainMenu);
					}
					else if (m_loadTutorialsScene)
					{
						m_loadTutorialsScene = false;
						Application.LoadLevel(g_Globals.m_sceneTutorials);
					}
					else if (m_loadCutscene)
					{
						// One cutscene per world follows its boss level.
						m_loadCutscene = false;
						Application.LoadLevel(g_Globals.m_cutsceneBase + g_AllWorlds.GetSelWorldNum() - 1);
					}
					else if (m_loadGameScene)
					{
						// The next level of a world or challenge uses the same scene.
						m_loadGameScene = false;
						GridWorld.ResetGameCounters();
						Application.LoadLevel(Application.loadedLevel);
					}
				}
			}
		}
		else if (p.alpha > 0.0f)
		{
			p.alpha = Mathf.Max(0.0f, p.alpha - Time.deltaTime * 2.0f);
		}
	}

	/// <summary>
	/// Re-entering the current state does nothing. LeaveInGameState runs first, on the old state.
	/// </summary>
	void EnterInGameState(InGameState newState)
	{
		if (m_state == newState) return;

		LeaveInGameState(newState);

		m_state = newState;

		switch (m_state)
		{
		case InGameState.Playing:
			SetVisibility("Settings", true);
			if (m_gameControlsVisible)
			{
				SetVisibility("InGameButtons, InGameHUD, InGameHUD_Stars", true);
				SetButtonsAlpha(1.0f);
				m_buttonsAlphaDelay = 2.0f;
			}

			// The hearts are shown anew (a continue refills them), so a blink still running from the last death ends here.
			m_blinkLifePointTimer = -1.0f;
			for (int i = 0; i < m_lifePoints.Length; i++)
			{
				Transform t = m_lifePoints[i].Find("On");
				TweenAlpha tween = t.GetComponent<TweenAlpha>();
				tween.Reset();
				tween.enabled = false;
				NGUITools.SetActive(t.gameObject, i < GridWorld.m_lifeCur);
			}
			break;
		case InGameState.Pause:
			{
				SetVisibility("InGamePause, Settings", true);
				SetVisibleLivesBar(true, true);
				Transform screen = FindTransform("InGamePause", transform);
				UIManager.SetEnabledButtons(screen, true);

				FindTransform("CheckboxSFX", screen).GetComponent<UICheckbox>().startsChecked = g_SaveData.m_game.IsSoundMute();
				FindTransform("CheckboxMusic", screen).GetComponent<UICheckbox>().startsChecked = g_SaveData.m_game.IsMusicMute();

				SoundMan.Play(m_sndScreenNext, transform.position);

				m_gameControlsVisible = false;
				Time.timeScale = 0.0f; SoundMan.IsGamePaused = true;
				break;
			}
		case InGameState.Continue:
			{
				SetVisibility("ScreenContinue", true);
				SetVisibleLivesBar(true, true);

				Transform continueScreen = FindTransform("ScreenContinue", transform);
				UIManager.SetEnabledButtons(continueScreen, true);

				Transform continueButton = FindTransform("ButtonContinue", continueScreen);
				FindTransform("LabelPrize", continueButton).GetComponent<UILabel>().text = m_continueTokens + "\\token";
				NGUITools.SetActive(continueButton.gameObject, true);

				m_sound.m_songType = SongType.None;
				SoundMan.Play(m_sndScreenNext, transform.position);

				ShowOffersOnContinue();
				break;
			}
		case InGameState.EndOfLevelCount:
			{
				m_bonusLifeTotalPoints = GridWorld.m_lifeCur * 1000;
				m_levelScore = GridWorld.m_pointsCounter + GridWorld.m_gemsCounter + m_bonusLifeTotalPoints;
				SaveLevelResult();

				SetVisibility("ScreenLevelCleared", true);
				UIManager.SetEnabledButtons(FindTransform("ScreenLevelCleared", transform), true);

				m_endOfLevelWorldName.text = g_AllLevels.GetGameMode() == GameMode.Story ?
					Localization.Localize("Map_World_Name_" + g_AllWorlds.GetSelWorldNum()) : g_AllChallenges.GetSelChallengeBase().GetLocalizedName();
				m_endOfLevelLevelNum.text = string.Format(Localization.Localize("Suits_Level_Num"), GetLevelNumber());

				NGUITools.SetActive(m_endOfLevelScoreLabel.gameObject, true);
				NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, false);
				NGUITools.SetActive(m_energyScore.gameObject, false);
				for (int i = 0; i < m_energyScore.m_energy.Length; i++)
				{
					m_energyScore.setComponentsVisibility(i, GridWorld.m_lifeCur >= i + 1);
					m_energyScore.setActivePointTween(i, false);
				}

				// The count runs from 0 through the points, then the gems, then the hearts.
				m_endOfLevelScoreValueCur = 0.0f;
				m_endOfLevelScoreValueTgt = GridWorld.m_pointsCounter;
				m_endOfLevelScoreLabel.text = string.Empty;
				m_endOfLevelScoreLabelScale = m_endOfLevelScoreLabel.transform.localScale;

				m_endOfLevelBonusCounter.text = g_Misc.PointsToString(GridWorld.m_gemsCounter, false) + " \\c";
				m_endOfLevelBonusValueCur = GridWorld.m_gemsCounter;
				m_endOfLevelBonusValueTgt = 0;
				m_addBonusToScore = false;
				m_addLifePointsToScore = false;

				m_sound.m_songType = SongType.None;
				m_sound.m_sndScoreCount = true;
				m_scoreState = ScoreState.CountScore;

				SoundMan.Play(m_sndScreenNext, transform.position);
				break;
			}
		case InGameState.EndOfLevelHighScore:
			SetVisibility("ScreenLevelCleared", true);
			m_uiReplayKitEnd.ShowOption(true);
			UIManager.SetEnabledButtons(FindTransform("ScreenLevelCleared", transform), true);

			m_endOfLevelScoreLabel.text = g_Misc.PointsToString(m_levelScore, true);
			NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, false);
			NGUITools.SetActive(m_energyScore.gameObject, false);
			NGUITools.SetActive(m_endOfLevelConnectToFB, !g_SaveData.m_curPlayer.GetFacebook().IsConnected());

			if (m_newHighscore)
			{
				SoundMan.PlayClipAtPoint(m_sound.m_shockHit, Vector3.zero, 1.0f, 0);
				NGUITools.SetActive(m_endOfLevelNewHighScoreLabel, true);
				NGUITools.SetActive(m_endOfLevelShareNewHighScore, AMenu.off_ctr);
			}
			break;
		case InGameState.EndOfLevelRankings:
			{
				SetVisibility("ScreenLevelRankings", true);
				UIManager.SetEnabledButtons(FindTransform("ScreenLevelRankings", transform), true);
				int myPos, totalFriends;
				FillFacebookPlayersList(g_AllLevels.GetGameMode() == GameMode.Story ? g_AllLevels.GetSelLevelIndex() : g_AllLevels.GetSelChallengeLevelIndex(),
					m_rankingGrid, m_rankingPlayerPrefab, m_rankingLastItemPrefab, out myPos, out totalFriends);
				SoundMan.Play(m_sndScreenNext, transform.position);
				break;
			}
		}
	}

	void LeaveInGameState(InGameState nextState)
	{
		switch (m_state)
		{
		case InGameState.Playing:
			SetVisibility("Settings", false);
			if (m_gameControlsVisible)
			{
				SetVisibility("InGameButtons, InGameHUD, InGameHUD_Stars", false);
			}
			break;
		case InGameState.Pause:
			SetVisibility("InGamePause, Settings", false);
			SetVisibleLivesBar(false);
			UIManager.SetEnabledButtons(FindTransform("InGamePause", transform), false);

			Time.timeScale = 1.0f;
			AudioListener.pause = false;

			SoundMan.Play(m_sndScreenPrev, transform.position);
			SoundMan.IsGamePaused = false;
			break;
		case InGameState.Continue:
			SetVisibility("ScreenContinue", false);
			SetVisibleLivesBar(false);
			UIManager.SetEnabledButtons(FindTransform("ScreenContinue", transform), false);
			break;
		case InGameState.EndOfLevelCount:
			SetVisibility("ScreenLevelCleared", false);
			m_sound.m_sndScoreCount = false;
			break;
		case InGameState.EndOfLevelHighScore:
			m_uiReplayKitEnd.ShowOption(false);
			SetVisibility("ScreenLevelCleared", false);
			NGUITools.SetActive(m_endOfLevelShareNewHighScore, false);
			break;
		case InGameState.EndOfLevelRankings:
			SetVisibility("ScreenLevelRankings", false);
			UIManager.SetEnabledButtons(FindTransform("ScreenLevelRankings", transform), false);
			break;
		}
	}

	/// <summary>
	/// Writes the finished level to the save: stars, score and play count, the sticker pack of a
	/// collected stamp, the next level unlocked, the achievements, and which tutorial page (first
	/// star, first golden star, first sticker pack) follows a story level.
	/// </summary>
	void SaveLevelResult()
	{
		GameMode mode = g_AllLevels.GetGameMode();
		PlayerSaveData player = g_SaveData.m_curPlayer;
		LevelSaveData level = GetLevelSaveData();
		int index = mode == GameMode.Story ? g_AllLevels.GetSelLevelIndex() : g_AllLevels.GetSelChallengeLevelIndex();
		int levelNum = g_AllLevels.GetSelLevel().m_levelNum;
		int starsBefore = player.GetTotalStars();
		int goldStarsBefore = player.GetTotalGoldStars();

		for (int i = 0; i < 3; i++)
		{
			if ((GridWorld.m_starsTaken & (1 << i)) != 0)
				level.SetStar(i);
		}
		m_newHighscore = level.SetNewScore(m_levelScore, g_Globals.m_gadget, player.GetSuitType(g_Globals.m_gadget));

		bool newPack = false;
		if (GridWorld.m_isStampCollectedInGame)
		{
			level.TakeStickersPack();
			newPack = player.AddStickerPack(mode, index);
		}

		// Level 8 closes a world or a challenge; the world's next level opens the next world,
		// which the map still shows locked until its star price is paid.
		if (mode == GameMode.Story)
		{
			if (index + 1 < g_AllLevels.m_numLevels)
				player.GetLevel(index + 1).Unlock();
		}
		else if (levelNum < 8)
		{
			g_AllChallenges.GetSelChallengeBase().GetLevel(levelNum).Unlock();
		}

		player.AddOpenedChests(GridWorld.m_openedChestsCounter);
		player.AddTokensFree(GridWorld.m_tokensCounter);
		Achievements achievements = player.GetAchievements();
		achievements.NewByPoints(GridWorld.m_pointsCounter);
		achievements.NewByGems(GridWorld.m_gemsCounter);
		achievements.NewByOpenedChests(player.GetOpenedChests());

		m_tutorialAfterLevel = TutorialState.Null;
		if (mode == GameMode.Story)
		{
			if (player.GetTotalStars() + player.GetTotalGoldStars() >= g_AllLevels.m_numLevels * 3)
				achievements.New(Achievement.STARS_ALL);

			if (goldStarsBefore == 0 && player.GetTotalGoldStars() > 0)
				m_tutorialAfterLevel = TutorialState.SpecialStar;
			else if (starsBefore == 0 && player.GetTotalStars() > 0)
				m_tutorialAfterLevel = TutorialState.Star;
			else if (newPack && player.GetStickerPacksToOpen() == 1 && player.HasPacksButNeverUsedAlbum())
				m_tutorialAfterLevel = TutorialState.Sticker;
		}

		g_SaveData.Save();
	}

	/// <summary>
	/// Story and challenge levels return to their map, the bonus stage to the menu screen the
	/// level-up was pressed on.
	/// </summary>
	void ExitToMainMenu()
	{
		SyncGame.SendAnalyticsEvent(m_world, m_state >= InGameState.EndOfLevelCount ? "EndMatch" : "QuitMatch");

		EnterInGameState(InGameState.Null);
		GameMode mode = g_AllLevels.GetGameMode();
		if (mode == GameMode.BonusStage)
			UIManagerMain.m_startState = m_levelUpLastGameState != GameState.Null ? m_levelUpLastGameState : GameState.Start;
		else
			UIManagerMain.m_startState = mode == GameMode.Challenge ? GameState.ChallengesMap : GameState.Map;
		m_isLoading = true;
		m_loadMainMenuScene = true;
	}

	/// <summary>
	/// Score label easing with a pop: a rise jumps to 150% for 0.25 s, a fall drops to 80%, and
	/// otherwise it eases back to 100%. Returns the new shown value.
	/// </summary>
	float UpdateCounterLabel(UILabel label, int target, float value, ref float scaleUpTimer)
	{
		float interpolRatio;
		if (target > (int)value || scaleUpTimer > 0)
		{
			label.transform.localScale = new Vector3(150.0f, 150.0f, 1.0f);
			if (target > (int)value)
				scaleUpTimer = 0.25f;
		}
		else if (target < (int)value)
		{
			label.transform.localScale = new Vector3(80.0f, 80.0f, 1.0f);
		}
		else
		{
			label.transform.localScale = g_Misc.InterpolVector3(label.transform.localScale,
				new Vector3(100.0f, 100.0f, 1.0f), 8.0f, Time.deltaTime, out interpolRatio);
		}
		scaleUpTimer -= Time.deltaTime;
		return g_Misc.InterpolPoints(value, target, 8.0f, Time.deltaTime, 1.0f);
	}

	void UpdateScoreAndGemsHUD()
	{
		m_scoreValue = UpdateCounterLabel(m_scoreLabel, GridWorld.m_pointsCounter, m_scoreValue, ref m_scoreScaleUpTimer);
		m_scoreLabel.text = g_Misc.PointsToString((int)m_scoreValue, true);

		m_gemsValue = UpdateCounterLabel(m_gemsLabel, GridWorld.m_gemsCounter, m_gemsValue, ref m_gemsScaleUpTimer);
		m_gemsLabel.text = g_Misc.PointsToString((int)m_gemsValue, false) + " \\c";

		m_keysValue = UpdateCounterLabel(m_keysLabel, GridWorld.m_keysCounter, m_keysValue, ref m_keysScaleUpTimer);
		m_keysLabel.text = ((int)m_keysValue).ToString();

		float combo = ControlEnemy.GetComboFX();
		if (combo > 0.0f && combo < 1.0f)
		{
			float scale = m_curve.Evaluate(combo * 2.0f * m_curve.length);
			m_comboTransform.localScale = new Vector3(192 * scale, 192 * scale, 1);
			m_comboLabel.text = m_world.m_comboMsg;
			NGUITools.SetActive(m_comboPanel.gameObject, true);
		}
		else
		{
			m_world.m_comboMsg = string.Empty;
			NGUITools.SetActive(m_comboPanel.gameObject, false);
		}
	}

	/// <summary>
	/// The suit's super timer, or the dive timer once the minimum dive time has passed.
	/// </summary>
	void UpdateSuitTimers()
	{
		ControlPlayer player = m_world.m_playerInstance;
		if (player == null || player.m_isDead)
		{
			NGUITools.SetActive(m_specialTimer, false);
			NGUITools.SetActive(m_diveTimer, false);
		}
		else if (player.m_isSuperTimer > 0)
		{
			float currentTime = Mathf.Min(player.m_isSuperTimer, player.m_superTotalTime);
			int seconds = Mathf.FloorToInt(currentTime);
			float scale = 100 + 20 * (1 - (currentTime - seconds));
			m_specialSeconds.text = seconds.ToString("D2");
			m_specialSeconds.transform.localScale = new Vector3(scale, scale, scale);
			m_specialAmount.fillAmount = currentTime / player.m_superTotalTime;
			NGUITools.SetActive(m_diveTimer, false);
			NGUITools.SetActive(m_specialTimer, true);
		}
		else
		{
			NGUITools.SetActive(m_specialTimer, false);
			if (player.m_divingTime >= player.m_divingMinSeconds)
			{
				float currentTime = Mathf.Min(player.m_divingTime, player.m_divingMaxSeconds);
				int seconds = Mathf.FloorToInt(currentTime);
				float scale = 100 + 20 * (1 - (currentTime - seconds));
				m_diveSeconds.text = (player.m_divingMaxSeconds - seconds).ToString("D2");
				m_diveSeconds.transform.localScale = new Vector3(scale, scale, scale);
				m_diveAmount.fillAmount = 1 - (currentTime - player.m_divingMinSeconds) / (player.m_divingMaxSeconds - player.m_divingMinSeconds);
				NGUITools.SetActive(m_diveTimer, true);
			}
			else
			{
				NGUITools.SetActive(m_diveTimer, false);
			}
		}
	}

	/// <summary>
	/// The level's tutorial page ("Tutorial" + ShowTutorial) goes once the player has done what
	/// it teaches: moved, used dig or action, or charged and released the super action.
	/// </summary>
	void UpdateTutorial(float dt)
	{
		ControlPlayer player = m_world.m_playerInstance;
		if (player != null && m_hideTutorialTimer < 0f)
		{
			if (m_showTutorial == ShowTutorial.BasicMove && (player.m_currLeft > 0f || player.m_currRight > 0f))
				HideTutorial();
			else if (m_showTutorial == ShowTutorial.BasicButtons && (player.m_currDig > 0f || player.m_currAction > 0f))
				HideTutorial();
			else if (m_showTutorial == ShowTutorial.Super && player.m_isSuperTimer > 0f)
				HideTutorial();
			else if (m_showTutorial == ShowTutorial.Super && player.m_currAction > 0f)
				ChangeSuperTutorial();
		}

		if (m_hideTutorialTimer >= 0f)
		{
			m_hideTutorialTimer -= dt;
			if (m_hideTutorialTimer < 0f)
			{
				SetVisibility("Tutorial" + m_showTutorial, false);
				NGUITools.SetActive(m_superTutorialParticleLeft.gameObject, false);
				NGUITools.SetActive(m_superTutorialParticleRight.gameObject, false);
				m_showTutorial = ShowTutorial.None;
			}
		}
	}

	void UpdateInGameState(float dt)
	{
		// Frozen while the store is open.
		if (UIStoreScreen.GetStoreState()) return;

		switch (m_state)
		{
		case InGameState.Playing:
			if (Input.GetKeyDown(KeyCode.Escape) && m_gameControlsVisible)
			{
				ButtonSettings();
				return;
			}
			UpdateScoreAndGemsHUD();

			for (int i = 0; i < m_keys.Length; i++)
			{
				NGUITools.SetActive(m_keys[i].gameObject, (i + 1) <= GridWorld.m_keysCounter);
			}
			if (m_monkeyKeysHUD != null)
			{
				m_monkeyKeysHUD.UpdateFruitHUD();
			}

			if (m_blinkLifePointTimer >= 0.0f)
			{
				m_blinkLifePointTimer -= Time.deltaTime;
				if (m_blinkLifePointTimer < 0.0f && GridWorld.m_lifeCur < m_lifePoints.Length)
				{
					Transform t = m_lifePoints[GridWorld.m_lifeCur].Find("On");
					TweenAlpha tween = t.GetComponent<TweenAlpha>();
					tween.Reset();
					tween.enabled = false;
					NGUITools.SetActive(t.gameObject, false);
				}
			}

			UpdateSuitTimers();

			// The boss meter follows the boss's energy until the fight is over.
			if (m_bossHUD.gameObject.activeSelf)
			{
				if (m_world.m_inBossFight)
					UpdateBossHUD();
				else
					NGUITools.SetActive(m_bossHUD.gameObject, false);
			}

			if (m_world.m_cutsceneState == CutsceneState.None)
			{
				ShowInGameHUD();
				// The first time the level's intro is over: title and tutorial page.
				if (m_startLevel)
				{
					m_startLevel = false;
					if (m_showTitle)
						SetVisibleTitle(true);
					if (m_showTutorial != ShowTutorial.None)
						SetVisibility("Tutorial" + m_showTutorial, true);
				}
				UpdateTutorial(dt);
			}
			break;

		case InGameState.Pause:
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (m_isDialogBuyTokensOpen)
					ButtonCloseDialogBuyTokens();
				else if (m_isDialogRefillOpen)
					ButtonCloseDialogRefillLives();
				else
					ButtonSettings();
				return;
			}
			if (m_forceRestartLevel)
			{
				m_forceRestartLevel = false;
				ButtonRestart();
			}
			break;

		case InGameState.Continue:
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (m_isDialogBuyTokensOpen)
					ButtonCloseDialogBuyTokens();
				else if (m_isDialogRefillOpen)
					ButtonCloseDialogRefillLives();
				return;
			}
			UpdateScoreAndGemsHUD();
			break;

		case InGameState.EndOfLevelCount:
			UpdateScoreCount(dt);
			break;

		case InGameState.EndOfLevelHighScore:
		case InGameState.EndOfLevelRankings:
			// A share or invite asked for before the Facebook connection runs 0.5 s after it.
			if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() && g_FacebookSync.IsConnectedToFacebook() && !g_FacebookSync.IsTryingToConnect())
			{
				if (m_shareScoreOnConnect >= 0.0f)
				{
					m_shareScoreOnConnect -= Time.deltaTime;
					if (m_shareScoreOnConnect < 0.0f)
						ButtonHighScoreShare();
				}
				else if (m_inviteFriendOnConnect >= 0.0f)
				{
					m_inviteFriendOnConnect -= Time.deltaTime;
					if (m_inviteFriendOnConnect < 0.0f)
						ButtonTabInviteFriends();
				}
			}
			break;
		}
	}

	/// <summary>
	/// The score counts up through the points; then the gems (ShowBonus) and the hearts
	/// (ShowHearts) are each added and counted in; ShowXP gives the score as XP and NewHighScore
	/// opens the result screen.
	/// </summary>
	void UpdateScoreCount(float dt)
	{
		switch (m_scoreState)
		{
		case ScoreState.CountScore:
			if (m_endOfLevelScoreValueTgt > (int)m_endOfLevelScoreValueCur)
			{
				m_endOfLevelScoreLabel.transform.localScale = m_endOfLevelScoreLabelScale * 1.5f;
				m_endOfLevelScoreValueCur = g_Misc.InterpolPoints(m_endOfLevelScoreValueCur,
					m_endOfLevelScoreValueTgt, 3.0f, Time.deltaTime, 10.0f);
				m_endOfLevelScoreLabel.text = g_Misc.PointsToString((int)m_endOfLevelScoreValueCur, true);
			}
			else
			{
				m_endOfLevelScoreLabel.transform.localScale = m_endOfLevelScoreLabelScale;
				m_endOfLevelScoreLabel.text = g_Misc.PointsToString(m_endOfLevelScoreValueTgt, true);
				if (!m_addBonusToScore && GridWorld.m_gemsCounter > 0)
					EnterScoreState(ScoreState.ShowBonus);
				else if (!m_addLifePointsToScore && GridWorld.m_lifeCur > 0)
					EnterScoreState(ScoreState.ShowHearts);
				else
					EnterScoreState(ScoreState.ShowXP);
			}

			if (m_addBonusToScore && m_endOfLevelBonusValueTgt < m_endOfLevelBonusValueCur)
			{
				m_endOfLevelBonusValueCur = g_Misc.InterpolPoints(m_endOfLevelBonusValueCur,
					m_endOfLevelBonusValueTgt, 3.0f, Time.deltaTime, 10.0f);
				m_endOfLevelBonusCounter.text = g_Misc.PointsToString((int)m_endOfLevelBonusValueCur, false) + " \\c";
			}

			// The hearts burst one by one, from the last, as the timer falls through their
			// indices.
			if (m_lifeAnimEndScoreTimer > 0.0f)
			{
				if (m_currentHeartParticleIndex >= 0 && (int)m_lifeAnimEndScoreTimer <= m_currentHeartParticleIndex)
				{
					m_energyScore.m_particles[m_currentHeartParticleIndex].Play();
					m_energyScore.setActivePointTween(m_currentHeartParticleIndex, true);
					SoundMan.PlayClipAtPoint(m_sound.m_lifeBonusEndScore, Vector3.zero);
					NGUITools.SetActive(m_energyScore.m_energy[m_currentHeartParticleIndex].gameObject, false);
					m_currentHeartParticleIndex--;
				}
				m_lifeAnimEndScoreTimer -= Time.deltaTime * m_lifeAnimEndScoreSpeed;
			}
			break;
		case ScoreState.ShowBonus:
		case ScoreState.ShowHearts:
			m_scoreTimer -= dt;
			if (m_scoreTimer < 0.0f)
				EnterScoreState(ScoreState.CountScore);
			break;
		case ScoreState.ShowXP:
			m_scoreTimer -= dt;
			if (m_scoreTimer < 0.0f)
			{
				m_expBarNotification.GiveXP(m_levelScore, m_isExpBarNotificationVisible);
				g_SaveData.Save();
				EnterScoreState(ScoreState.NewHighScore);
			}
			break;
		case ScoreState.NewHighScore:
			m_scoreTimer -= dt;
			if (m_scoreTimer < 0.0f)
				EnterInGameState(InGameState.EndOfLevelHighScore);
			break;
		}
	}

	void EnterScoreState(ScoreState newState)
	{
		if (m_scoreState == ScoreState.CountScore)
		{
			m_sound.m_sndScoreCount = false;
			NGUITools.SetActive(m_endOfLevelLifeBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelBonusLabel.gameObject, false);
		}

		m_scoreState = newState;
		m_scoreTimer = 0.5f;

		switch (m_scoreState)
		{
		case ScoreState.CountScore:
			m_sound.m_sndScoreCount = true;
			break;
		case ScoreState.ShowBonus:
			NGUITools.SetActive(m_endOfLevelBonusLabel.gameObject, true);
			NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, true);
			m_addBonusToScore = true;
			m_endOfLevelScoreValueTgt += GridWorld.m_gemsCounter;
			break;
		case ScoreState.ShowHearts:
			NGUITools.SetActive(m_endOfLevelLifeBonusLabel.gameObject, true);
			NGUITools.SetActive(m_energyScore.gameObject, true);
			m_lifeAnimEndScoreTimer = GridWorld.m_lifeCur;
			m_currentHeartParticleIndex = GridWorld.m_lifeCur - 1;
			m_addLifePointsToScore = true;
			m_endOfLevelScoreValueTgt += m_bonusLifeTotalPoints;
			break;
		case ScoreState.ShowXP:
			m_lifeAnimEndScoreTimer = -1f;
			m_endOfLevelScoreValueCur = m_endOfLevelScoreValueTgt = m_levelScore;
			m_endOfLevelScoreLabel.text = g_Misc.PointsToString(m_levelScore, true);
			NGUITools.SetActive(m_energyScore.gameObject, false);
			NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, false);
			NGUITools.SetActive(m_endOfLevelLifeBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelBonusLabel.gameObject, false);
			break;
		}
	}

	//-----------------------------------------------------------------------------
	// Buttons

	void ButtonSettings()
	{
		// Nothing on the end screens or during cutscenes.
		if (m_state >= InGameState.EndOfLevelCount || m_world.m_cutsceneState != CutsceneState.None)
			return;

		if (m_state == InGameState.Playing && m_gameControlsVisible)
			EnterInGameState(InGameState.Pause);
		else if (m_state != InGameState.Continue)
			EnterInGameState(InGameState.Playing);
	}

	void CheckboxToggleSoundFX(bool disabled)
	{
		AudioListener.volume = disabled ? 0 : 1;
		g_SaveData.m_game.SetSoundMute(disabled);
	}

	void CheckboxToggleMusic(bool disabled)
	{
		m_sound.m_srcSongLevelLoop.volume = disabled ? 0 : 1;
		m_sound.m_srcSongBossLoop.volume = disabled ? 0 : 1;
		g_SaveData.m_game.SetMusicMute(disabled);
	}

	void ButtonInGameLevelSelect()
	{
		ExitToMainMenu();
	}

	void ButtonForfeit()
	{
		ExitToMainMenu();
	}

	/// <summary>
	/// Replays the level; it takes a life, so with none left the refill offer opens instead. The
	/// bonus stage, whose tokens are already saved, cannot be replayed.
	/// </summary>
	void ButtonRestart()
	{
		if (g_AllLevels.GetGameMode() == GameMode.BonusStage)
			return;
		if (g_SaveData.m_game.GetLives() < 1)
		{
			ButtonMapRefillLives();
			return;
		}
		EnterInGameState(InGameState.Null);
		GridWorld.ResetGameCounters();
		Application.LoadLevel(Application.loadedLevel);
	}

	/// <summary>
	/// Pays the continue in tokens (or opens the token store): full hearts at the last position,
	/// and every continue costs continue_inc more than the one before.
	/// </summary>
	void ButtonContinue()
	{
		if (!g_SaveData.m_curPlayer.UseTokensForContinue(m_continueTokens))
		{
			ButtonMapPurchaseTokens();
			return;
		}

		LevelSaveData level = GetLevelSaveData();
		if (level != null)
			level.Continued();

		GridWorld.m_lifeCur = g_SaveData.m_game.GetInitialHearts();
		m_world.m_gameOver = false;
		m_world.SpawnPlayer(m_world.m_lastPlayerPos, true);
		m_continueTokens += Billing.g_Tokens["continue_inc"];

		EnterInGameState(InGameState.Playing);
	}

	/// <summary>
	/// During the count it skips to the total. On the result screen it shows the friends'
	/// rankings first when connected, then goes on: after a world's boss its cutscene, after a
	/// first star, golden star or sticker pack that tutorial page, else the next level (through the
	/// suit screen when the suit is not allowed there) or the map.
	/// </summary>
	void ButtonNext()
	{
		if (m_state == InGameState.EndOfLevelCount)
		{
			if (m_scoreState != ScoreState.ShowXP && m_scoreState != ScoreState.NewHighScore)
				EnterScoreState(ScoreState.ShowXP);
			return;
		}
		if (m_state == InGameState.EndOfLevelHighScore && g_SaveData.m_curPlayer.GetFacebook().IsConnected())
		{
			EnterInGameState(InGameState.EndOfLevelRankings);
			return;
		}
		if (m_state != InGameState.EndOfLevelHighScore && m_state != InGameState.EndOfLevelRankings)
			return;

		GameMode mode = g_AllLevels.GetGameMode();
		int levelNum = g_AllLevels.GetSelLevel().m_levelNum;
		if (mode == GameMode.Story && levelNum == 8)
		{
			LeaveLevel(ref m_loadCutscene);
			return;
		}
		if (m_tutorialAfterLevel != TutorialState.Null)
		{
			UIManagerTutorials.m_startState = m_tutorialAfterLevel;
			LeaveLevel(ref m_loadTutorialsScene);
			return;
		}

		// The next level of the world or challenge, if it is open.
		int nextIndex = g_AllLevels.GetSelLevelIndex() + 1;
		LevelData next = null;
		if (levelNum < 8)
		{
			if (mode == GameMode.Story && nextIndex < g_AllLevels.m_numLevels && g_SaveData.m_curPlayer.GetLevel(nextIndex).IsUnlocked())
				next = g_AllLevels.m_levels[nextIndex];
			else if (mode == GameMode.Challenge && g_AllChallenges.GetSelChallengeBase().GetLevel(levelNum).IsUnlocked())
				next = g_AllChallenges.GetSelChallengeBase().GetLevelData(levelNum);
		}
		if (next == null)
		{
			ExitToMainMenu();
			return;
		}

		bool suitAllowed = next.m_allowedSuits != null && !next.IsExclusiveLevel() &&
			Array.Exists(next.m_allowedSuits, g => g.m_gadget == g_Globals.m_gadget);
		if (suitAllowed && g_SaveData.m_game.GetLives() < 1)
		{
			ButtonMapRefillLives();
			return;
		}

		if (mode == GameMode.Story)
			g_AllWorlds.SetSelLevelNum(levelNum + 1);
		else
			g_AllChallenges.SetSelLevelNum(levelNum + 1);

		if (!suitAllowed)
		{
			ExitToMainMenu();
			UIManagerMain.m_startState = GameState.Suits;
		}
		else if (mode == GameMode.Story && AMenu.off_ctr && nextIndex == 1 && !g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked())
		{
			// As from the suit screen: level 2 is introduced by the suit power page.
			UIManagerTutorials.m_startState = TutorialState.SuitPower;
			LeaveLevel(ref m_loadTutorialsScene);
		}
		else
		{
			LeaveLevel(ref m_loadGameScene);
		}
	}

	void LeaveLevel(ref bool loadFlag)
	{
		SyncGame.SendAnalyticsEvent(m_world, "EndMatch");
		EnterInGameState(InGameState.Null);
		m_isLoading = true;
		loadFlag = true;
	}

	void ButtonHighScoreShare()
	{
		if (!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
		{
			// Shared automatically 0.5 s after the connection.
			m_shareScoreOnConnect = 0.5f;
			ButtonFBConnect();
			return;
		}

		LevelSaveData level = GetLevelSaveData();
		g_FacebookSync.Share(Localization.Localize("ShareScoreDialog_Name"), Localization.Localize("ShareScoreDialog_Link"),
			string.Format(Localization.Localize("ShareScoreDialog_Caption"), GetLevelNumber()),
			string.Format(Localization.Localize("ShareScoreDialog_Desc"), g_Misc.PointsToString(level.GetHighScore(), false)),
			string.Format(Localization.Localize("ShareScoreDialog_Image"), level.GetHighScoreSuit()));

		if (GoogleAnalyticsV4.instance)
			GoogleAnalyticsV4.instance.LogEvent("FB", "InGame", "Share Score", 1);
	}

	void ButtonTabInviteFriends()
	{
		if (!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
		{
			m_inviteFriendOnConnect = 0.5f;
			ButtonFBConnect();
			return;
		}

		g_FacebookSync.InviteFriend(Localization.Localize("InviteFriendsDialog_Title"), Localization.Localize("InviteFriendsDialog_Message"));

		if (GoogleAnalyticsV4.instance)
			GoogleAnalyticsV4.instance.LogEvent("FB", "InGame", "Invite Friends", 1);
	}

	void ButtonFBConnect()
	{
		if (!SyncGame.TestConnectivity("http://m.facebook.com/login.php"))
		{
			ShowDialogError(Localization.Localize("Error_Connection_Title"), Localization.Localize("Error_Connection_Text"));
			return;
		}

		g_FacebookSync.ConnectToFB();

		if (GoogleAnalyticsV4.instance)
			GoogleAnalyticsV4.instance.LogEvent("FB", "InGame", "Connect", 1);
	}
}
