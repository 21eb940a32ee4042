/*
 * Runs the endless-mode in-game interface as a state machine over InGameState. Update calls
 * UpdateInGameState every frame, then handles the button fade, the heart blink on death, life
 * regeneration and the loading overlay that hides a scene change. EnterInGameState first lets
 * LeaveInGameState tear down the old state's screens and then sets up the new one. The
 * end-of-level count runs a nested ScoreState machine (EnterScoreState and LeaveScoreState) that
 * counts up the distance, then folds points, gems and hearts into an XP total, drains it and moves
 * on to the high-score screen. Button handlers trigger the transitions, and quitting sets loading
 * flags that Update acts on once the overlay is opaque.
 */
using UnityEngine;
using System;

using System.Collections.Generic;
using Facebook.MiniJSON;

public class UIManagerEndless : UIManagerHUD
{
	/// <summary>
	/// Current screen state. Only EnterInGameState assigns it, and both Update and
	/// UpdateInGameState branch on it every frame.
	/// </summary>
	private InGameState m_state;
	private InGameState m_prevState;
	
	
	public UILabel m_distanceLabel;
	/// <summary>
	/// Distance shown on the HUD label. It is eased toward GridWorld.m_distanceCounter each frame
	/// and truncated to int for display and for the pulse comparisons.
	/// </summary>
	float m_distanceValue;
	//--------------------------------------
	
	public UILabel m_endOfLevelPointsCounter;
	/// <summary>
	/// Animated points counter on the end screen. EndOfLevelCount starts it at the run's points
	/// with a target of 0, and it drains while m_addPointsToEndXP is set.
	/// </summary>
	private float m_endOfLevelPointsValueCur;
	private int m_endOfLevelPointsValueTgt;
	
	public UILabel m_endOfLevelXPCounter;
	/// <summary>
	/// Animated XP counter. While points, gems and hearts are folded in, the target grows and the
	/// current value counts up to it. ShowXP then swaps them: the current value becomes the full
	/// total and the target becomes 0, so the counter drains.
	/// </summary>
	private float m_endOfLevelXPValueCur;
	private int m_endOfLevelXPValueTgt;
	
	public UILabel m_endOfLevelPointsBonusLabel;
	
	/// <summary>
	/// Each flag marks which contribution the CountXP phase is absorbing. EnterScoreState sets it,
	/// and CountXP clears it once the XP counter reaches its target, which gives the order points,
	/// gems, hearts, then the final XP drain.
	/// </summary>
	private bool m_addPointsToEndXP;
	private bool m_addBonusToEndXP;
	private bool m_addLifePointsToEndXP;
	private bool m_addXP;
	
	public Transform m_endOfLevelRankingGrid;
	public Transform m_endOfLevelRankingTabSelf;
	public Transform m_endOfLevelRankingTabFriend;
	public Transform m_endOfLevelRankingLines;
	public Transform m_endOfLevelButtonNext;
	
	/// <summary>
	/// Endless record read in Start, before this run's distance is saved in EndOfLevelCount. It is
	/// the value shown in the player's ranking tab and the bar the run must beat to count as a new
	/// high score.
	/// </summary>
	int m_lastRecord;
	/// <summary>
	/// Seconds left of the enlarged-label pulse. It is set to 0.25 whenever the distance grows; a
	/// negative value means no pulse is running.
	/// </summary>
	float m_distanceScaleUpTimer  = -1;
	/// <summary>
	/// Ranking row that FillRecordList creates for the current player. If the player is not placed
	/// in the list, it keeps its previous value, which starts as null.
	/// </summary>
	private EndlessTab m_myselfRankingTab;
	
	public ParticleSystem m_superParticle;
	/// <summary>
	/// When true, the next Playing frame with no cutscene shows the title once and then clears the
	/// flag. Pause sets it again so the title returns after a resume.
	/// </summary>
	private bool m_showEndlessTitle = true;
	
	/// <summary>
	/// Timestamp taken when the application loses focus. It stays -1 until the first focus loss.
	/// </summary>
	private int m_lastPauseTime = -1;

	/// <summary>
	/// Reads the record before any gameplay can change it, shows the title for day "1", reports the
	/// match start, and then enters Playing.
	/// </summary>
	public override void Start()
	{
		base.Start();
        m_lastRecord = g_SaveData.m_curPlayer.GetEndlessRecord();
		
		ShowEndlessTitle("1");
		
		SyncGame.SendAnalyticsEvent(m_world, "StartMatch"); 

		// Start ingame

		EnterInGameState(InGameState.Playing);
	}

	/// <summary>
	/// Unity passes true here when the application gains focus. Losing focus records the time.
	/// Regaining it pauses the game only if more than one timestamp unit has passed, the game is
	/// not already frozen, the state is Playing and the controls are up. Before any focus loss the
	/// stored -1 makes the difference large, so the time test also passes on the first focus gain.
	/// </summary>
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
	/// Returns a new, empty dictionary on each call.
	/// </summary>
	private Dictionary<string, string> GetFlurryLevelInfo()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		
		return dict;
	}
	
	/// <summary>
	/// Builds the analytics payload for the selected level. The level data and the level index come
	/// from the Story or Challenge selection, and any other mode leaves them unset, so the level
	/// fields become empty strings. Level is reported 1-based: a selected index of 4 gives "5". The
	/// death position is truncated to ints, so (12.7, -3.2) becomes "12,-3". Lives read "Infinite"
	/// when lives are unlimited.
	/// </summary>
	private Dictionary<string, object> GetAnalyticsLevelInfo()
	{
		LevelSaveData levelData = null;
		
		if(g_AllLevels.GetGameMode() == GameMode.Story && g_AllLevels.GetSelLevelIndex() >= 0)
		{
			levelData = g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex());
		}
		else if(g_AllLevels.GetGameMode() == GameMode.Challenge && g_AllLevels.GetSelChallengeLevelIndex() >= 0)
		{
			levelData = g_SaveData.m_curPlayer.GetChallengeLevel(g_AllLevels.GetSelChallengeLevelIndex());
		}
			
		int level= -1;
		if (g_AllLevels.GetGameMode() == GameMode.Story && g_AllLevels.GetSelLevelIndex() >= 0)
		{
			level = g_AllLevels.GetSelLevelIndex();
		}
		else if (g_AllLevels.GetGameMode() == GameMode.Challenge && g_AllLevels.GetSelChallengeLevelIndex() >= 0)
		{			
			level = g_AllLevels.GetSelChallengeLevelIndex();
		}
		
		int world= -1;
		if (g_AllLevels.GetGameMode() == GameMode.Story && g_AllWorlds.GetSelWorldNum() >= 1)
		{
			world = g_AllWorlds.GetSelWorldNum();
		}
		else if (g_AllLevels.GetGameMode() == GameMode.Challenge && g_AllChallenges.GetSelChallengeNum() >= 1)
		{			
			world = g_AllChallenges.GetSelChallengeNum();
		}
		
		Dictionary<string,object> dict = new Dictionary<string,object>();
		dict.Add("Mode", (g_AllLevels.GetGameMode()).ToString());
		dict.Add("Level", level < 0 ? string.Empty : ((level) + 1).ToString());
		dict.Add("World", world < 0 ? string.Empty : world.ToString());
		dict.Add("Suit", g_Globals.m_gadget.ToString());
		dict.Add("LastDeathPos", ((int)m_world.m_lastPlayerDeathPos.x).ToString() + 
							 ","+((int)m_world.m_lastPlayerDeathPos.y).ToString());
		dict.Add("LastDeathMode", m_world.m_lastPlayerDeathMode.ToString());
		dict.Add("PurchasedSuits", g_SaveData.m_game.CountPurchasedSuits().ToString());
		dict.Add("PurchasedTokens", g_SaveData.m_curPlayer.GetPurchasedTokens().ToString());
		dict.Add("CurrentTokens", g_SaveData.m_curPlayer.GetTokens().ToString());
		dict.Add("CurrLives", !g_SaveData.m_game.HasInfiniteLives() ? g_SaveData.m_game.GetLives().ToString() : "Infinite");
		dict.Add("MaxLevelReached", g_SaveData.m_curPlayer.GetLevelsUnlockedCount().ToString());
		dict.Add("TotalLevelStart", levelData != null ? levelData.GetStartedTimes().ToString() : string.Empty);
		dict.Add("TotalLevelCompleted", levelData != null ? levelData.GetPlayedTimes().ToString() : string.Empty);
		dict.Add("TotalLevelContinued", levelData != null ? levelData.GetContinuedTimes().ToString() : string.Empty);
		
		return dict;
	}
	
	void OnDestroy()
	{

	}
	//-----------------------------------------------------------------------------
	void GameOver()
	{
		EnterInGameState(InGameState.Continue);
	}
	
	void EndOfLevel()
	{
		EnterInGameState(InGameState.EndOfLevelCount);
	}

	//-----------------------------------------------------------------------------
	void Update()
	{
		UpdateInGameState(Time.deltaTime);

		// The buttons start fading only after the delay runs out, and the delay is restarted to 2
		// seconds wherever the buttons are reset to full alpha.
		m_buttonsAlphaDelay -= Time.deltaTime;
		if (m_buttonsAlphaDelay <= 0.0f)
			UpdateButtonsAlpha(Time.deltaTime * 2.5f);

		if (m_world.m_playerInstance != null)
		{
			// While the player is dead, the buttons stay fully visible. The first unlit heart, at
			// index m_lifeCur, starts blinking; with m_lifeCur at 2 that is m_lifePoints[2]. The
			// one-second timer is counted down and the blink stopped in UpdateInGameState's
			// Playing branch, and the negative check keeps the blink from restarting on every dead
			// frame.
			if (m_world.m_playerInstance.m_isDead)
			{
				SetButtonsAlpha(1.0f);
				m_buttonsAlphaDelay = 2.0f;
				
				if (m_blinkLifePointTimer < 0.0f)
				{
					m_blinkLifePointTimer = 1.0f;
					// Start blinking heart
					Transform t = m_lifePoints[GridWorld.m_lifeCur].Find("On");
					TweenAlpha tween = t.GetComponent<TweenAlpha>();
		
					tween.enabled = true;
					tween.Reset();
					tween.Play(true);
				}
			}
		}


		// Lives regenerate in the Gameplay context only while the state is Pause or Playing; every
		// other state, including the end screens, uses Alert.
		g_SaveData.m_game.UpdateLifeRegen(m_state == InGameState.Pause || m_state == InGameState.Playing ?
			GameSaveData.UpdateLifeRegenContext.Gameplay : GameSaveData.UpdateLifeRegenContext.Alert);

		// While loading, the overlay's collider is turned on to swallow input and the panel fades
		// in at 2 alpha per second, about half a second from clear. Once it is opaque, the first
		// pending load flag is cleared and its scene is loaded: index 1 for the main menu or a
		// cutscene, 10 for tutorials. Clearing the flag first makes each load happen only once.
		if (m_isLoading) 
		{
			Collider c = m_loadingOverlay.GetComponentInChildren<Collider>();
			c.enabled = true;
			UIPanel p = m_loadingOverlay.GetComponentInChildren<UIPanel>();
			if (p.alpha < 1.0f)
			{
				p.alpha += Time.deltaTime * 2.0f;
				if (p.alpha >= 1.0f)
				        {
					p.alpha = 1.0f;
					if (m_loadMainMenuScene)
					{
						m_loadMainMenuScene = false;
						Application.LoadLevel(1);
                    }
					else if (m_loadTutorialsScene)
					{
						m_loadTutorialsScene = false;
						Application.LoadLevel(10);
                    }
					else if (m_loadCutscene)
					{
					    m_loadCutscene = false;
						Application.LoadLevel(1);
                    }
				}
			}
		}
		else 
		{
			Collider c = m_loadingOverlay.GetComponentInChildren<Collider>();
			c.enabled = false;
			UIPanel p = m_loadingOverlay.GetComponentInChildren<UIPanel>();
			if (p.alpha > 0.0f)
			{
				p.alpha -= Time.deltaTime * 2.0f;
				if (p.alpha < 0.0f)
				{
					p.alpha = 0.0f;
				}
			}
		}
	}

	public void HideInGameHUD()
	{
		SetVisibility("InGameButtons, InGameHUD, InGameHUD_Stars", false);
	}

	/// <summary>
	/// Besides showing the HUD, this restarts the 2-second delay before the buttons begin to fade.
	/// </summary>
	public void ShowInGameHUD()
	{
		SetVisibility("InGameButtons, InGameHUD, InGameHUD_Stars", true);
		SetButtonsAlpha(1.0f);
		m_buttonsAlphaDelay = 2.0f;
	}

	/// <summary>
	/// Tints the system and each of its children with the current suit's foreground colour. It
	/// starts playback only if the system is not already playing, so repeated calls do not restart
	/// it.
	/// </summary>
	public void PlaySuperParticles()
	{
		m_superParticle.startColor = SuitsAssets.GetSuitColorFG(g_Globals.m_gadget);
		foreach (ParticleSystem particle in m_superParticle.GetComponentsInChildren<ParticleSystem>())
		{
			particle.startColor = SuitsAssets.GetSuitColorFG(g_Globals.m_gadget);
		}

		if (m_superParticle != null && !m_superParticle.isPlaying)
			m_superParticle.Play();
	}

	/// <summary>
	/// Clear after Stop removes particles already in flight, so the effect disappears at once
	/// instead of dying out.
	/// </summary>
	public void StopSuperParticles()
	{
		if (m_superParticle != null && m_superParticle.isPlaying)
		{
			m_superParticle.Stop();
			m_superParticle.Clear();
		}
	}
	
	/// <summary>
	/// Builds the ranking rows on the end screen. With Facebook connected, the candidates are all
	/// saved players who have a positive record and are also connected; otherwise the list holds
	/// only the current player. The list is sorted by record, highest first. The loop adds a row
	/// only for the current player and counts the players ahead of them to get the rank. If the
	/// current player is not among the candidates, or is not reached after 50 others, no row is
	/// made.
	/// </summary>
	void FillRecordList()
	{
		// Destroy the last grid.
		foreach(Transform row in m_endOfLevelRankingGrid) {
			Destroy(row.gameObject);
		}
		
		int ranking = 0;
		
		List<PlayerSaveData> fbPlayers = new List<PlayerSaveData>();
		if(g_SaveData.m_curPlayer.GetFacebook().IsConnected())
		{
			//Go through the known players, those with facebook connected.
			foreach(PlayerSaveData player in g_SaveData.m_allPlayers)
			{
				if(player.GetEndlessRecord() > 0 && player.GetFacebook().IsConnected())
				{
					fbPlayers.Add(player);
				}
			}
		}
		else
		{
			fbPlayers.Add(g_SaveData.m_curPlayer);
		}
	
		//Sort the players by endless record, highest first.
		if(fbPlayers.Count > 1)
		{
			// List.Sort is not stable, so players with equal records may come out in any order.
			fbPlayers.Sort((PlayerSaveData p1, PlayerSaveData p2) => {
				if (p1.GetEndlessRecord() > p2.GetEndlessRecord())
					return -1;
				else if (p1.GetEndlessRecord() < p2.GetEndlessRecord())
					return 1;
				else
					return 0;
			});
		}
	
		//Fill the list
		foreach(PlayerSaveData fbFriend in fbPlayers)
		{
			if(fbFriend.GetPlayerKey() == g_SaveData.m_curPlayer.GetPlayerKey())
			{
				// The rank is the number of players counted ahead plus one: with records 900, 700
				// (self) and 500, the row reads "2". It shows m_lastRecord, because this runs
				// before the new record is saved.
				Transform t = NGUITools.AddChild(m_endOfLevelRankingGrid.gameObject,
												 m_endOfLevelRankingTabSelf.gameObject).transform;
				
				t.localScale = m_endOfLevelRankingTabSelf.localScale;
				
				// Get tab
				EndlessTab tab = t.GetComponent<EndlessTab>();
				m_myselfRankingTab = tab;
				
				//Send the playerSaveData to be filled
				tab.SetPlayerSaveData(g_SaveData.m_curPlayer.GetFacebook().IsConnected() ? g_SaveData.m_curPlayer : null, 
										(ranking + 1).ToString(), g_Misc.PointsToString(m_lastRecord, false));
				break;
			}
			ranking++;
			
			if(ranking == 50)
			{
				//Up to 50 friends in the list.
				break;
			}
		}
		
		//Update the grid repositioning.
		m_endOfLevelRankingGrid.GetComponent<UIGrid>().repositionNow = true;
	}
	
	/// <summary>
	/// Does nothing if the state is unchanged. Leaving must come before m_state is overwritten,
	/// because LeaveInGameState decides what to tear down from m_state. Null has no set-up case
	/// here, so entering it only tears down the current screen before a scene load.
	/// </summary>
	void EnterInGameState(InGameState newState)
	{
		if (m_state == newState)	return;
		
		m_prevState = m_state;
		
		LeaveInGameState(newState);
		
		m_state = newState;
		
		switch (m_state)
		{
		case InGameState.Playing:
			SetVisibility("Settings", true);
			if (m_gameControlsVisible)
			{
				SetVisibility("InGameButtons, InGameHUD, InGameHUD_EndlessMode", true);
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
        // Pausing freezes time and marks sound as paused. It also clears m_gameControlsVisible, so
        // the Playing branch of UpdateInGameState shows the HUD again after a resume. Setting
        // m_showEndlessTitle brings the title back at that point.
        case InGameState.Pause:
			SetVisibility("InGamePause_EndlessMode, Settings", true);
			SetVisibleLivesBar(true, true);
			Transform screen = FindTransform("InGamePause_EndlessMode", transform);
			UIManager.SetEnabledButtons(screen, true);
			
			// Set checkboxes
			this.FindTransform("CheckboxSFX", screen).GetComponent<UICheckbox>().startsChecked = g_SaveData.m_game.IsSoundMute();
			this.FindTransform("CheckboxMusic", screen).GetComponent<UICheckbox>().startsChecked = g_SaveData.m_game.IsMusicMute();
			
			SoundMan.Play(m_sndScreenNext, transform.position);
			
			m_gameControlsVisible = false;
			Time.timeScale = 0.0f; SoundMan.IsGamePaused = true;
			
			m_showEndlessTitle = true;
			break;
			
		// The continue price comes from m_continueTokens, which rises after each paid continue.
		case InGameState.Continue:

			SetVisibility("ScreenContinue_EndlessMode", true);
			SetVisibleLivesBar(true, true);
			
			Transform continueScreen = FindTransform("ScreenContinue_EndlessMode", transform);
			UIManager.SetEnabledButtons(continueScreen, true);
			
			Transform continueButton = FindTransform("ButtonContinue", continueScreen);
			FindTransform("LabelPrize", continueButton).GetComponent<UILabel>().text = m_continueTokens + "\\token";
			NGUITools.SetActive(continueButton.gameObject, true);
			
			m_sound.m_songType = SongType.None;
			
			SoundMan.Play(m_sndScreenNext, transform.position);
			
			// Fullscreen overlay with continue
			ShowOffersOnContinue();
			
			break;
		// Sets up the counting screen. Only the hearts below m_lifeCur are shown, and the ranking
		// is built before the record is saved, so it reflects the previous best. The distance is
		// counted from 0 up to the run's distance, and the points and gems counters start full
		// with a target of 0. The heart bonus is 1000 per heart left, so 3 hearts give 3000.
		// m_scoreState is set directly rather than through EnterScoreState, so no score-state
		// leave logic runs.
		case InGameState.EndOfLevelCount:
			SetVisibility("ScreenLevelCleared_EndlessMode", true);
			UIManager.SetEnabledButtons(FindTransform("ScreenLevelCleared_EndlessMode", transform), true);
			
				NGUITools.SetActive(m_endOfLevelScoreLabel.gameObject, true);
				NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, false);
				NGUITools.SetActive(m_endOfLevelPointsCounter.gameObject, false);
				NGUITools.SetActive(m_energyScore.gameObject, false);
				
				for (int i = 0; i < m_energyScore.m_energy.Length; i++)		// points, hearts
				{
					bool visibility = (GridWorld.m_lifeCur >= i + 1);
					m_energyScore.setComponentsVisibility(i, visibility);
					m_energyScore.setActivePointTween(i, false);
				}
				
				NGUITools.SetActive(m_endOfLevelRankingLines.gameObject, false);
				
				FillRecordList();
				
				g_SaveData.m_curPlayer.SetEndlessRecord(GridWorld.m_distanceCounter);
			
			
			m_endOfLevelScoreValueCur = 0.0f;
			m_endOfLevelScoreValueTgt = -1;
			
			m_endOfLevelScoreLabel.text = string.Empty;
			m_endOfLevelScoreLabelScale = m_endOfLevelScoreLabel.transform.localScale;
			
				m_endOfLevelScoreValueTgt = GridWorld.m_distanceCounter;
			
			m_endOfLevelBonusCounter.text = g_Misc.PointsToString(GridWorld.m_gemsCounter, false) + " \\c";
			m_endOfLevelBonusValueCur = GridWorld.m_gemsCounter;
			m_endOfLevelBonusValueTgt = 0;
			
			m_endOfLevelPointsCounter.text = g_Misc.PointsToString(GridWorld.m_pointsCounter, true);
			m_endOfLevelPointsValueCur = GridWorld.m_pointsCounter;
			m_endOfLevelPointsValueTgt = 0;
			
			m_endOfLevelXPCounter.text = "0 \\xp";
			m_endOfLevelXPValueCur = 0;
			m_endOfLevelXPValueTgt = 0;
			
			m_sound.m_songType = SongType.None;
			m_sound.m_sndScoreCount = true;
			m_bonusLifeTotalPoints  = GridWorld.m_lifeCur * 1000;
			m_scoreState = ScoreState.CountScore;

			SoundMan.Play(m_sndScreenNext, transform.position);
			break;
			
		// Shows the final distance. A new high score is announced only when the run beat the
		// record read at Start, and then the player's ranking row is updated to the new distance.
		case InGameState.EndOfLevelHighScore:
			SetVisibility("ScreenLevelCleared_EndlessMode", true);
			
			m_uiReplayKitEnd.ShowOption(true);
			
			UIManager.SetEnabledButtons(FindTransform("ScreenLevelCleared_EndlessMode", transform), true);
			
			int distance	  = GridWorld.m_distanceCounter;
			
			m_endOfLevelScoreLabel.text = String.Format(Localization.Localize("Endless_InGame_Distance_Label"), g_Misc.PointsToString(distance, false));
			
			NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, false);
			NGUITools.SetActive(m_endOfLevelPointsCounter.gameObject, false);
			NGUITools.SetActive(m_energyScore.gameObject, false);
			
			if (m_lastRecord < GridWorld.m_distanceCounter)
			{
                SoundMan.PlayClipAtPoint(m_sound.m_shockHit, Vector3.zero, 1.0f, 0);
				NGUITools.SetActive(m_endOfLevelNewHighScoreLabel.gameObject, true);
				
				NGUITools.SetActive(m_endOfLevelShareNewHighScore.gameObject, AMenu.off_ctr);
				
				if(m_myselfRankingTab != null)
					m_myselfRankingTab.m_distance.text = String.Format(Localization.Localize("Endless_InGame_Distance_Label"), g_Misc.PointsToString(GridWorld.m_distanceCounter, false));
			}
			break;
		}
	}
	
	/// <summary>
	/// Tears down the state held in m_state, which is still the outgoing one. The nextState
	/// parameter is not read.
	/// </summary>
	void LeaveInGameState(InGameState nextState)
	{
		switch (m_state)
		{
		case InGameState.Playing:
			SetVisibility("Settings", false);
			if (m_gameControlsVisible)
			{
				SetVisibility("InGameButtons, InGameHUD, InGameHUD_EndlessMode", false);
			}
			break;

		// Leaving the pause restores normal time and unpauses the audio listener before the state
		// changes.
		case InGameState.Pause:
			SetVisibility("InGamePause_EndlessMode, Settings", false);
			SetVisibleLivesBar(false);
			Transform screen = FindTransform("InGamePause_EndlessMode", transform);
			UIManager.SetEnabledButtons(screen, false);
			
			Time.timeScale = 1.0f;
			AudioListener.pause = false;
			
			SoundMan.Play(m_sndScreenPrev, transform.position);
			SoundMan.IsGamePaused = false;

			break;
		case InGameState.Continue:
			SetVisibility("ScreenContinue_EndlessMode", false);
			SetVisibleLivesBar(false);
			
			Transform continueScreen = FindTransform(m_offerVideoAds ? "ScreenContinue_videos" : "ScreenContinue_EndlessMode", transform);
			UIManager.SetEnabledButtons(continueScreen, false);
			
			break;
		// The final distance is written here so that skipping the count still leaves the full
		// value on the label. The Next button is shown at the same point.
		case InGameState.EndOfLevelCount:
			
			SetVisibility("ScreenLevelCleared_EndlessMode", false);
			
				m_endOfLevelScoreLabel.text = String.Format(Localization.Localize("Endless_InGame_Distance_Label"), g_Misc.PointsToString(m_endOfLevelScoreValueTgt, false));
			
			m_sound.m_sndScoreCount = false;
			
			NGUITools.SetActive(m_endOfLevelButtonNext.gameObject, true);
			break;
		case InGameState.EndOfLevelHighScore:
			
			m_uiReplayKitEnd.ShowOption(false);
			
			SetVisibility("ScreenLevelCleared_EndlessMode", false);
			NGUITools.SetActive(m_energyScore.gameObject, false);
			NGUITools.SetActive(m_endOfLevelShareNewHighScore.gameObject, false);
			break;
		case InGameState.EndOfLevelRankings:
			SetVisibility("ScreenLevelCleared_EndlessMode, ScreenLevelRankings", false);
			
			Transform rankingsScreen = FindTransform("ScreenLevelRankings", transform);
			UIManager.SetEnabledButtons(rankingsScreen, false);
			UIManager.SetEnabledButtons(FindTransform("ScreenLevelCleared_EndlessMode", transform), false);
			break;
		}
	}
	
	/// <summary>
	/// Updates the distance, score and gems labels in the same way. When the counter rises above
	/// the shown value, the label jumps to scale 150 and holds there for 0.25 s. If the counter
	/// drops below the shown value, the label shrinks to 80. Otherwise the scale eases back to 100.
	/// The shown value eases toward the counter each frame and is truncated for display.
	/// </summary>
	void UpdateScoreAndGemsHUD()
	{
		float interpolRatio;
		
		if (GridWorld.m_distanceCounter > (int)m_distanceValue || m_distanceScaleUpTimer > 0)
		{
			m_distanceLabel.transform.localScale = new Vector3(150.0f, 150.0f, 1.0f);
			
			if (GridWorld.m_distanceCounter > (int)m_distanceValue) {
				m_distanceScaleUpTimer = 0.25f;
			}
		}
		else if (GridWorld.m_distanceCounter < (int)m_distanceValue)
		{
			m_distanceLabel.transform.localScale = new Vector3(80.0f, 80.0f, 1.0f);
		}
		else
		{
			m_distanceLabel.transform.localScale = g_Misc.InterpolVector3(m_distanceLabel.transform.localScale,
				new Vector3(100.0f, 100.0f, 1.0f), 8.0f, Time.deltaTime, out interpolRatio);
		}
		
		m_distanceScaleUpTimer -= Time.deltaTime;
		
		m_distanceValue = g_Misc.InterpolPoints(m_distanceValue, 
							GridWorld.m_distanceCounter, 8.0f, Time.deltaTime, 1.0f);
		
		m_distanceLabel.text = String.Format(Localization.Localize("Endless_InGame_Distance_Label"), g_Misc.PointsToString((int)m_distanceValue, false));
		
		
		// Score
		
		if (GridWorld.m_pointsCounter > (int)m_scoreValue || m_scoreScaleUpTimer > 0)
		{
			m_scoreLabel.transform.localScale = new Vector3(150.0f, 150.0f, 1.0f);
			
			if (GridWorld.m_pointsCounter > (int)m_scoreValue) {
				m_scoreScaleUpTimer = 0.25f;
			}
		}
		else if (GridWorld.m_pointsCounter < (int)m_scoreValue)
		{
			m_scoreLabel.transform.localScale = new Vector3(80.0f, 80.0f, 1.0f);
		}
		else
		{
			m_scoreLabel.transform.localScale = g_Misc.InterpolVector3(m_scoreLabel.transform.localScale,
				new Vector3(100.0f, 100.0f, 1.0f), 8.0f, Time.deltaTime, out interpolRatio);
		}
		
		m_scoreScaleUpTimer -= Time.deltaTime;
		
		m_scoreValue = g_Misc.InterpolPoints(m_scoreValue, 
							GridWorld.m_pointsCounter, 8.0f, Time.deltaTime, 1.0f);
		
		m_scoreLabel.text = g_Misc.PointsToString((int)m_scoreValue, true);
		
		// Gems
		
		if (GridWorld.m_gemsCounter > (int)m_gemsValue || m_gemsScaleUpTimer > 0)
		{
			m_gemsLabel.transform.localScale = new Vector3(150.0f, 150.0f, 1.0f);
			
			if (GridWorld.m_gemsCounter > (int)m_gemsValue) {
				m_gemsScaleUpTimer = 0.25f;
			}
		}
		else if (GridWorld.m_gemsCounter < (int)m_gemsValue)
		{
			m_gemsLabel.transform.localScale = new Vector3(80.0f, 80.0f, 1.0f);
		}
		else
		{
			m_gemsLabel.transform.localScale = g_Misc.InterpolVector3(m_gemsLabel.transform.localScale,
				new Vector3(100.0f, 100.0f, 1.0f), 8.0f, Time.deltaTime, out interpolRatio);
		}
		
		m_gemsScaleUpTimer -= Time.deltaTime;
		
		m_gemsValue = g_Misc.InterpolPoints(m_gemsValue, 
							GridWorld.m_gemsCounter, 8.0f, Time.deltaTime, 1.0f);
		
		m_gemsLabel.text = g_Misc.PointsToString((int)m_gemsValue, false) + " \\c";
		
		// While the combo effect value is strictly between 0 and 1, the combo label is scaled from
		// m_curve at time combo × 2 × key count; with 4 keys, a value of 0.25 reads the curve at
		// 2. Outside that range the message is cleared and the panel hidden.
		float combo = ControlEnemy.GetComboFX();
		if (combo > 0.0f && combo < 1.0f)
		{
			float scale = m_curve.Evaluate(combo * 2.0f * m_curve.length);
			m_comboTransform.localScale = new Vector3(192 * scale , 192 * scale, 1);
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
	/// The title text takes dayString as its format argument. The flag defers showing it until the
	/// Playing state sees no cutscene.
	/// </summary>
	public void ShowEndlessTitle(string dayString)
	{
		m_inGameTitle.text = String.Format(Localization.Localize("InGame_Title_Endless"), dayString);
		m_showEndlessTitle = true;
	}
	
	/// <summary>
	/// Nothing advances while the store screen is open. That includes the end-of-level count and
	/// the pending Facebook actions.
	/// </summary>
	void UpdateInGameState(float dt)
	{
		if (UIStoreScreen.GetStoreState())   return;
		
		switch (m_state)
		{
		case InGameState.Playing:
			// On Android and in the Windows editor, Escape toggles the pause through
			// ButtonSettings and skips the rest of this frame.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
			{
				if (Input.GetKeyDown(KeyCode.Escape) && m_gameControlsVisible)
				{
					ButtonSettings();
					return;
				}
			}
			UpdateScoreAndGemsHUD();
			
			if (m_startLevel)
			{
				// Init level - put here to avoid lag
				{												
					m_startLevel = false;
				}
			}
			
			// Key icons light up one per collected key, in order: with 2 keys collected, icons 0
			// and 1 are active.
			for (int i = 0; i < m_keys.Length; i++)
			{
				NGUITools.SetActive(m_keys[i].gameObject, ((i + 1) <= GridWorld.m_keysCounter) ? true : false);
			}
			
			// Counts down the heart blink started in Update. When it expires, the blinking heart
			// is switched off and the timer parked at -1.
			if (m_blinkLifePointTimer >= 0.0f)
			{
				m_blinkLifePointTimer -= Time.deltaTime;
				
				if (m_blinkLifePointTimer < 0.0f )
				{
					// Stop
					Transform t = m_lifePoints[GridWorld.m_lifeCur].Find("On");
					TweenAlpha tween = t.GetComponent<TweenAlpha>();

					tween.Reset();
					tween.enabled = false;
					NGUITools.SetActive(t.gameObject, false);
					
					m_blinkLifePointTimer = -1.0f;
				}				
			}

			// Update suit timer
			if (m_world.m_playerInstance != null && !m_world.m_playerInstance.m_isDead)
			{
				if (m_world.m_playerInstance.m_isSuperTimer > 0)
				{
					// The remaining super time is capped at the total. The whole seconds are
					// shown, and the label scale grows through each second from 100 toward 120;
					// 3.25 s gives "03" at scale 115. The fill is the fraction of the total still
					// left.
					float currentTime = Mathf.Min(m_world.m_playerInstance.m_isSuperTimer, m_world.m_playerInstance.m_superTotalTime);
					
					int seconds = Mathf.FloorToInt(currentTime);
					float scale = 100 + 20 * (1 - (currentTime - seconds));
					m_specialSeconds.text = seconds.ToString("D2");
					m_specialSeconds.transform.localScale = new Vector3(scale, scale, scale);
					m_specialAmount.fillAmount = currentTime / m_world.m_playerInstance.m_superTotalTime;
					
					NGUITools.SetActive(m_diveTimer, false);
					NGUITools.SetActive(m_specialTimer, true);
				}
				else
				{
					NGUITools.SetActive(m_specialTimer, false);
					
					// The dive timer appears only once diving lasts at least the minimum time. It
					// shows the seconds left to the maximum and a fill that empties between the
					// minimum and the maximum. With a minimum of 2, a maximum of 6 and 3.5 s of
					// diving, it shows "02" with a fill of 0.625.
					if(m_world.m_playerInstance.m_divingTime >= m_world.m_playerInstance.m_divingMinSeconds)
					{
						float currentTime = Mathf.Min(m_world.m_playerInstance.m_divingTime, m_world.m_playerInstance.m_divingMaxSeconds);
						int seconds = Mathf.FloorToInt(currentTime);
						
						float scale = 100 + 20 * (1 - (currentTime - seconds));
						m_diveSeconds.text = (m_world.m_playerInstance.m_divingMaxSeconds - seconds).ToString("D2");
						m_diveSeconds.transform.localScale = new Vector3(scale, scale, scale);
						m_diveAmount.fillAmount = 1 - (currentTime - m_world.m_playerInstance.m_divingMinSeconds) / (m_world.m_playerInstance.m_divingMaxSeconds - m_world.m_playerInstance.m_divingMinSeconds);
						
						NGUITools.SetActive(m_diveTimer, true);					
					}
					else
					{
						NGUITools.SetActive(m_diveTimer, false);
					}	
				}
			}
			else
			{
				NGUITools.SetActive(m_specialTimer, false);
				NGUITools.SetActive(m_diveTimer, false);
			}
			
			// The title and the HUD wait until no cutscene is running. Each is shown once, when
			// its flag flips.
			if (m_showEndlessTitle && m_world.m_cutsceneState == CutsceneState.None)
			{
				m_showEndlessTitle = false;
				// Show title
				SetVisibleTitle(true);
			}
			if (!m_gameControlsVisible && m_world.m_cutsceneState == CutsceneState.None)
			{
				m_gameControlsVisible = true;
				SetVisibility("InGameButtons, InGameHUD, InGameHUD_EndlessMode", true);		
				SetButtonsAlpha(1.0f);
				m_buttonsAlphaDelay = 2.0f;
			}
			break;
			
		// In the pause, Escape closes an open buy-tokens dialog first, then the refill dialog, and
		// only then resumes the game.
		case InGameState.Pause:

			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
			{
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
			}	
			
			// A requested restart is carried out from here, while the state is still Pause.
			if (m_forceRestartLevel)
			{
				m_forceRestartLevel = false;
				ButtonRestart();
			}
				
			break;
		// On the continue screen, Escape only closes dialogs; it never leaves the screen. The HUD
		// counters keep easing underneath.
		case InGameState.Continue:
			
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
			{
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					if (m_isDialogBuyTokensOpen)
						ButtonCloseDialogBuyTokens();
					else if (m_isDialogRefillOpen)
						ButtonCloseDialogRefillLives();
					return;
				}
			}
			
			UpdateScoreAndGemsHUD();
			
			break;
		case InGameState.EndOfLevelCount:
			switch (m_scoreState)
			{
			// Counts the distance up to its target. After that, the first step with something to
			// add comes next: points, else gems, else hearts, else straight to the high score. A
			// distance of 0 moves on in the first frame.
			case ScoreState.CountScore:
				if (m_endOfLevelScoreValueTgt >= 0)
				{
					if (m_endOfLevelScoreValueTgt > (int)m_endOfLevelScoreValueCur)
					{
						m_endOfLevelScoreLabel.transform.localScale = m_endOfLevelScoreLabelScale * 1.5f;
						m_endOfLevelScoreValueCur = g_Misc.InterpolPoints(m_endOfLevelScoreValueCur, 
							m_endOfLevelScoreValueTgt, 3.0f, Time.deltaTime, 10.0f);
						
						m_endOfLevelScoreLabel.text = String.Format(Localization.Localize("Endless_InGame_Distance_Label"), g_Misc.PointsToString((int)m_endOfLevelScoreValueCur, false));
					}
					else
					{
						m_endOfLevelScoreLabel.transform.localScale = new Vector3(200.0f, 200.0f, 1.0f);

						if (GridWorld.m_pointsCounter > 0){
							EnterScoreState(ScoreState.ShowPoints);}
						else if (GridWorld.m_gemsCounter > 0){
							EnterScoreState(ScoreState.ShowBonus);}
						else if (GridWorld.m_lifeCur > 0){
							EnterScoreState(ScoreState.ShowHearts);}
						else{
							EnterScoreState(ScoreState.NewHighScore);}
					}
				}
				break;
			// Raises the XP counter toward its target. Once it arrives, the flag that is set
			// decides the next step. The points and gems counters below drain toward 0 while their
			// flag is set, so each source visibly empties into XP.
			case ScoreState.CountXP:
				if (m_endOfLevelXPValueTgt >= 0)
				{
					if (m_endOfLevelXPValueTgt > (int)m_endOfLevelXPValueCur)
					{
						m_endOfLevelXPCounter.transform.localScale = m_endOfLevelScoreLabelScale * 1.5f;
						m_endOfLevelXPValueCur = g_Misc.InterpolPoints(m_endOfLevelXPValueCur, 
							m_endOfLevelXPValueTgt, 3.0f, Time.deltaTime, 10.0f);
						
						m_endOfLevelXPCounter.text = g_Misc.PointsToString((int)m_endOfLevelXPValueCur, false) + " \\xp";
					}
					else
					{
						m_endOfLevelXPCounter.transform.localScale = new Vector3(200.0f, 200.0f, 1.0f);
						
						if (m_addPointsToEndXP)
						{
							m_addPointsToEndXP = false;
							
							NGUITools.SetActive(m_endOfLevelPointsCounter.gameObject, false);
							if (GridWorld.m_gemsCounter > 0){
								EnterScoreState(ScoreState.ShowBonus);}
							else if (GridWorld.m_lifeCur > 0){
								EnterScoreState(ScoreState.ShowHearts);}
							else{
								EnterScoreState(ScoreState.ShowXP);}
						}
						else if (m_addBonusToEndXP)
						{
							m_addBonusToEndXP = false;
							
							NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, false);
							

							if (GridWorld.m_lifeCur > 0){
								EnterScoreState(ScoreState.ShowHearts);}
							else{
                                    EnterScoreState(ScoreState.ShowXP);
								
							}
						}
						else if (m_addLifePointsToEndXP)
						{
							m_addLifePointsToEndXP = false;
							
							NGUITools.SetActive(m_energyScore.gameObject, false);
							
							EnterScoreState(ScoreState.ShowXP); 
						}
						else if (m_addXP)
						{
							if (m_endOfLevelXPValueTgt < (int)m_endOfLevelXPValueCur)
							{
								m_endOfLevelXPValueCur = g_Misc.InterpolPoints(m_endOfLevelXPValueCur, 
									m_endOfLevelXPValueTgt, 5.0f, Time.deltaTime, 10.0f);
								
								m_endOfLevelXPCounter.text = g_Misc.PointsToString((int)m_endOfLevelXPValueCur, false) + " \\xp";
							}
							else if (m_endOfLevelXPValueTgt == (int)m_endOfLevelXPValueCur)
							{
								m_addXP = false;
								
								NGUITools.SetActive(m_endOfLevelXPCounter.gameObject, false);
                                EnterScoreState(ScoreState.NewHighScore);
								
							}
						}
					}
					
					if (m_addPointsToEndXP)
					{
						if (m_endOfLevelPointsValueTgt < m_endOfLevelPointsValueCur )
						{
							m_endOfLevelPointsValueCur = g_Misc.InterpolPoints(m_endOfLevelPointsValueCur, 
								m_endOfLevelPointsValueTgt, 3.0f, Time.deltaTime, 10.0f);
							
							m_endOfLevelPointsCounter.text = g_Misc.PointsToString((int)m_endOfLevelPointsValueCur, true);
							
							
						}
					}
					
					if (m_addBonusToEndXP)
					{
						if (m_endOfLevelBonusValueTgt < m_endOfLevelBonusValueCur)
						{
							m_endOfLevelBonusValueCur = g_Misc.InterpolPoints(m_endOfLevelBonusValueCur, 
								m_endOfLevelBonusValueTgt, 3.0f, Time.deltaTime, 10.0f);
							
							m_endOfLevelBonusCounter.text = g_Misc.PointsToString((int)m_endOfLevelBonusValueCur, false) + " \\c";	
						}
					}
					
					// Hearts pop from the last to the first. With 3 hearts, the timer starts at 3
					// and the index at 2. As the timer falls below 3, 2 and 1, hearts 2, 1 and 0
					// fire in turn, one every 1/m_lifeAnimEndScoreSpeed seconds.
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
						m_lifeAnimEndScoreTimer -= Time.deltaTime*m_lifeAnimEndScoreSpeed;
					}
				}
				break;
			// Each Show step holds its label for its 0.5 s timer and then returns to CountXP to
			// absorb the amount it just added.
			case ScoreState.ShowBonus:
				if (m_scoreTimer > 0.0f)
				{
					m_scoreTimer -= dt;
					if (m_scoreTimer < 0.0f)
					{
						EnterScoreState(ScoreState.CountXP);
					}
				}
				break;
			case ScoreState.ShowHearts:
				if (m_scoreTimer > 0.0f)
				{
					m_scoreTimer -= dt;
					if (m_scoreTimer < 0.0f)
					{
						EnterScoreState(ScoreState.CountXP);
					}
				}
				break;
			case ScoreState.ShowPoints:
				if (m_scoreTimer > 0.0f)
				{
					m_scoreTimer -= dt;
					if (m_scoreTimer < 0.0f)
					{
						EnterScoreState(ScoreState.CountXP);
					}
				}
				break;
			// After the pause, the full total is granted to the experience bar. The CountXP state
			// that follows, with m_addXP set, then drains the counter on screen.
			case ScoreState.ShowXP:
				if (m_scoreTimer > 0.0f)
				{
					m_scoreTimer -= dt;
					if (m_scoreTimer < 0.0f)
					{	
						m_expBarNotification.GiveXP((int)m_endOfLevelXPValueCur, m_isExpBarNotificationVisible); 
						EnterScoreState(ScoreState.CountXP);
					}
				}
				break;
			case ScoreState.NewHighScore:
				if (m_scoreTimer > 0.0f)
				{
					m_scoreTimer -= dt;
					if (m_scoreTimer < 0.0f)
					{
						EnterInGameState(InGameState.EndOfLevelHighScore);
					}
				}
				break;
			}
			break;
			
		// A share or invite requested before Facebook was connected fires 0.5 s after the
		// connection is up. A pending share is checked before an invite, and a timer that has gone
		// negative does not fire again.
		case InGameState.EndOfLevelHighScore:
			if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() && g_FacebookSync.IsConnectedToFacebook() && !g_FacebookSync.IsTryingToConnect())
			{
				if (m_shareScoreOnConnect >= 0.0f)
				{
					m_shareScoreOnConnect -= Time.deltaTime;
					if (m_shareScoreOnConnect < 0.0f)
					{
						ButtonHighScoreShare();
					}
				}
				else if(m_inviteFriendOnConnect >= 0.0f)
				{
					m_inviteFriendOnConnect -= Time.deltaTime;
					if (m_inviteFriendOnConnect < 0.0f)
					{			
						ButtonTabInviteFriends();
					}
				}
			}
			break;
		
		}
		
	}
	
	/// <summary>
	/// Decides from the current m_scoreState, not from its parameter. Leaving either counting step
	/// stops the count sound and hides all three bonus labels.
	/// </summary>
	void LeaveScoreState(ScoreState newState)
	{
		switch (m_scoreState)
		{
		case ScoreState.CountScore:
			m_sound.m_sndScoreCount = false;
			NGUITools.SetActive(m_endOfLevelLifeBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelPointsBonusLabel.gameObject, false);
			break;
		case ScoreState.CountXP:
			m_sound.m_sndScoreCount = false;
			NGUITools.SetActive(m_endOfLevelLifeBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelPointsBonusLabel.gameObject, false);
			break;
		}
	}
	
	/// <summary>
	/// The Show steps add their amount to the XP target. For example, 1200 points, 30 gems and 2
	/// hearts give targets of 1200, then 1230, then 3230. ShowXP sets the counter to the total
	/// recomputed from the game counters, not to the accumulated target, so skipping ahead with
	/// Next still grants every source.
	/// </summary>
	void EnterScoreState(ScoreState newState)
	{
		LeaveScoreState(this.m_scoreState);
		
		m_scoreState = newState;
		
		switch (this.m_scoreState)
		{
		case ScoreState.CountScore:
			m_sound.m_sndScoreCount = true;
			break;
		case ScoreState.CountXP:
			m_sound.m_sndScoreCount = true;
			NGUITools.SetActive(m_endOfLevelXPCounter.gameObject, true);
			break;
			
		case ScoreState.ShowPoints:
			NGUITools.SetActive(m_endOfLevelPointsBonusLabel.gameObject, true);
			m_scoreTimer = 0.5f;
			m_sound.m_sndScoreCount = false;
			m_addPointsToEndXP = true;
			
			NGUITools.SetActive(m_endOfLevelPointsCounter.gameObject, true);
			m_endOfLevelXPValueTgt+=GridWorld.m_pointsCounter;
			break;
		case ScoreState.ShowBonus:
			NGUITools.SetActive(m_endOfLevelBonusLabel.gameObject, true);
			m_scoreTimer = 0.5f;
			m_sound.m_sndScoreCount = false;
			m_addBonusToEndXP = true;
			
			NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, true);
			m_endOfLevelXPValueTgt+=GridWorld.m_gemsCounter;
			break;
		case ScoreState.ShowHearts:
			NGUITools.SetActive(m_endOfLevelLifeBonusLabel.gameObject, true);
			m_scoreTimer = 0.5f;
			m_lifeAnimEndScoreTimer = GridWorld.m_lifeCur;
			m_currentHeartParticleIndex = GridWorld.m_lifeCur-1;
			m_addLifePointsToEndXP = true;
			NGUITools.SetActive(m_energyScore.gameObject, true);
			m_endOfLevelXPValueTgt+=m_bonusLifeTotalPoints;
			break;
		case ScoreState.ShowXP:
			m_scoreTimer = 0.5f;
			m_addLifePointsToEndXP = false;
			m_addBonusToEndXP = false;
			m_addPointsToEndXP = false;
			m_endOfLevelPointsValueCur = 0;
			m_endOfLevelScoreValueCur = 0;
			NGUITools.SetActive(m_energyScore.gameObject, false);
			NGUITools.SetActive(m_endOfLevelLifeBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelBonusCounter.gameObject, false);
			NGUITools.SetActive(m_endOfLevelPointsBonusLabel.gameObject, false);
			NGUITools.SetActive(m_endOfLevelPointsCounter.gameObject, false);
			
			m_addXP = true;
			m_endOfLevelXPValueCur = (float) (m_bonusLifeTotalPoints + GridWorld.m_gemsCounter + GridWorld.m_pointsCounter);
			m_endOfLevelXPCounter.text = g_Misc.PointsToString((int)m_endOfLevelXPValueCur, false) + " \\xp";
			
			m_endOfLevelXPValueTgt = 0;
			
			break;
		case ScoreState.NewHighScore:
			m_scoreTimer = 0.5f;
			break;
		}
	}
	
	/// <summary>
	/// Ignored on the end screens and during cutscenes. From Playing with the controls up it
	/// pauses; otherwise it returns to Playing, except from the continue screen, which must be left
	/// by its own buttons.
	/// </summary>
	void ButtonSettings()
	{
		if (m_state == InGameState.EndOfLevelCount ||
			m_state == InGameState.EndOfLevelHighScore ||
		    m_state == InGameState.EndOfLevelRankings ||
		    m_world.m_cutsceneState != CutsceneState.None )
			return;
		
		
		if (m_state == InGameState.Playing && m_gameControlsVisible)
		{
			EnterInGameState(InGameState.Pause);
		}
		else
		{
			if(m_state != InGameState.Continue)
				EnterInGameState(InGameState.Playing);
		}
	}
	
	void ButtonCloseSettingsDialog()
	{
	
	}
	
	/// <summary>
	/// A true argument means muted. Muting sets the global listener volume to 0, which affects
	/// every sound, not just effects.
	/// </summary>
	void CheckboxToggleSoundFX(bool disabled)
	{
		AudioListener.volume = disabled ? 0 : 1;
		g_SaveData.m_game.SetSoundMute(disabled);
	}
	
	/// <summary>
	/// Only the level and boss loop sources are set here; the mute choice is saved alongside.
	/// </summary>
	void CheckboxToggleMusic(bool disabled)
	{
		m_sound.m_srcSongLevelLoop.volume = disabled ? 0 : 1;
		m_sound.m_srcSongBossLoop.volume = disabled ? 0 : 1;
		
		g_SaveData.m_game.SetMusicMute(disabled);
	}
	
	void ButtonInGameLeftPressed()
	{
		
	}
	
	void ButtonInGameLeftReleased()
	{
		
	}
	
	void ButtonInGameRightPressed()
	{
		
	}
	
	void ButtonInGameRightReleased()
	{
		
	}
	
	void ButtonInGameDownPressed()
	{
		
	}
	
	void ButtonInGameDownReleased()
	{
		
	}
	
	void ButtonInGameGadgetPressed()
	{
		
	}
	
	void ButtonInGameGadgetReleased()
	{
		
	}
	
	void ButtonInGameWatchVideo()
	{
	
	}
	
	/// <summary>
	/// Entering Null first runs the current state's leave logic, which for Pause restores the time
	/// scale. The loading flags then make Update fade the overlay in and load the main menu, which
	/// opens in endless mode.
	/// </summary>
	void ButtonInGameLevelSelect()
	{
		SyncGame.SendAnalyticsEvent(m_world, "QuitMatch");

		EnterInGameState(InGameState.Null);
		UIManagerMain.m_startState = GameState.EndlessMode;
		m_isLoading = true;
		m_loadMainMenuScene = true;
	}
	
	/// <summary>
	/// With no lives left, this opens the refill flow instead of restarting. Otherwise it resets
	/// the run counters, advances the render settings, resets the endless difficulty to 0 and
	/// reloads the current scene.
	/// </summary>
	void ButtonRestart()
	{
		if (g_SaveData.m_game.GetLives() < 1)
		{
			ButtonMapRefillLives();
		}
		else
		{
			EnterInGameState(InGameState.Null);
			
			GridWorld.ResetGameCounters();
			WorldEndlessRenderSettings.NextRenderSettingsIndex();	//Go to the next render settings
            GridWorldEndless.m_endlessDifficultyLevel = 0;

			Application.LoadLevel(Application.loadedLevel);
        }
	}
	
	void ButtonConfirm()
	{
		
	}
	
	void ButtonCancel()
	{
		
	}
	
	void ButtonForfeit()
	{
		SyncGame.SendAnalyticsEvent(m_world, "QuitMatch");

        EnterInGameState(InGameState.Null);
		UIManagerMain.m_startState = GameState.EndlessMode;
		m_isLoading = true;
		m_loadMainMenuScene = true;
	}
	
	/// <summary>
	/// Spends the current continue price, or opens the token purchase if that fails. On success it
	/// restores the starting hearts, respawns the player where they were, and raises the price for
	/// the next continue by the continue_inc entry of Billing.g_Tokens. Re-entering Playing
	/// relights the hearts display.
	/// </summary>
	void ButtonContinue()
	{
		if (!g_SaveData.m_curPlayer.UseTokensForContinue(m_continueTokens))
		{
			ButtonMapPurchaseTokens();
		}
		else
		{
			GridWorld.m_lifeCur = g_SaveData.m_game.GetInitialHearts();
			
			m_world.m_gameOver = false;
			m_world.SpawnPlayer(m_world.m_lastPlayerPos, true);

			m_continueTokens += Billing.g_Tokens["continue_inc"];
			
			EnterInGameState(InGameState.Playing);
		}
	}

	/// <summary>
	/// Outside the count, Next reports the match end and loads the main menu in endless mode.
	/// </summary>
	void ButtonNext()
	{
		if (m_state != InGameState.EndOfLevelCount)
		{
			SyncGame.SendAnalyticsEvent(m_world, "EndMatch");	

			EnterInGameState(InGameState.Null);
			UIManagerMain.m_startState = GameState.EndlessMode;
			m_isLoading = true;
			m_loadMainMenuScene = true;
		}
		else
		{
			// Pressing Next during the count skips straight to the XP summary, unless the XP is
			// already draining or has already been granted.
			if (!m_addXP && m_scoreState != ScoreState.NewHighScore){
				EnterScoreState(ScoreState.ShowXP);}
		}
	}
	
	/// <summary>
	/// If Facebook is not connected, this arms the delayed share and starts a connection;
	/// UpdateInGameState fires the share once the connection is up. The share itself runs only in
	/// endless mode and quotes the saved record, which already includes this run.
	/// </summary>
	void ButtonHighScoreShare()
	{
		if(!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
		{
			m_shareScoreOnConnect = 0.5f;
			ButtonFBConnect();
		}
		else if(g_AllLevels.GetGameMode() == GameMode.Endless)
		{
			g_FacebookSync.Share(
				Localization.Localize("ShareScoreDialog_Name"),
				Localization.Localize("ShareScoreDialog_Link"),
				Localization.Localize("EndlessShareDialog_Caption"),
				string.Format(Localization.Localize("EndlessShareDialog_Desc"),
				        	g_Misc.PointsToString(g_SaveData.m_curPlayer.GetEndlessRecord(), false)),
				string.Format(Localization.Localize("ShareScoreDialog_Image"),
				          	string.Empty
				             )
			);

			if(GoogleAnalyticsV4.instance)
				GoogleAnalyticsV4.instance.LogEvent("FB", "InGame", "Share Score", 1);
		}
	}
	
	/// <summary>
	/// Uses the same connect-then-retry pattern as the score share, with its own 0.5 s timer.
	/// </summary>
	void ButtonTabInviteFriends()
	{
		if(!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
		{
			m_inviteFriendOnConnect = 0.5f;
			ButtonFBConnect();
		}
		else
		{
			g_FacebookSync.InviteFriend(Localization.Localize("InviteFriendsDialog_Title"), Localization.Localize("InviteFriendsDialog_Message"));
		
			if(GoogleAnalyticsV4.instance)
				GoogleAnalyticsV4.instance.LogEvent("FB", "InGame", "Invite Friends", 1);
		}
	}
	
	/// <summary>
	/// Checks that the Facebook login page is reachable before connecting. If it is not, the player
	/// gets a connection error dialog and no connection is attempted.
	/// </summary>
	void ButtonFBConnect()
	{
		if (!SyncGame.TestConnectivity("http://m.facebook.com/login.php")) 
		{
			ShowDialogError(
			Localization.Localize("Error_Connection_Title"),
			Localization.Localize("Error_Connection_Text")
			);
		}
		else
		{
			g_FacebookSync.ConnectToFB();
		
			if(GoogleAnalyticsV4.instance)
				GoogleAnalyticsV4.instance.LogEvent("FB", "InGame", "Connect", 1);
		}
	}
	
	void ButtonPauseEndlessResume()
	{
		EnterInGameState(InGameState.Playing);
	}
	
	/// <summary>
	/// Ending from the pause leaves Pause first, which restores the time scale, and then starts the
	/// results count.
	/// </summary>
	void ButtonPauseEndlessEnd()
	{
		EnterInGameState(InGameState.EndOfLevelCount);
	}
	
	/// <summary>
	/// Works the same way as ButtonContinue: spends tokens, restores hearts, respawns the player,
	/// raises the next price and returns to Playing.
	/// </summary>
	void ButtonContinueEndlessContinue()
	{
		if (!g_SaveData.m_curPlayer.UseTokensForContinue(m_continueTokens))
		{
			ButtonMapPurchaseTokens();
		}
		else
		{
			GridWorld.m_lifeCur = g_SaveData.m_game.GetInitialHearts();
			
			m_world.m_gameOver = false;
			m_world.SpawnPlayer(m_world.m_lastPlayerPos, true);

			m_continueTokens += Billing.g_Tokens["continue_inc"];
			
			EnterInGameState(InGameState.Playing);
		}
	}
	
	/// <summary>
	/// Declining to continue goes straight to the results count.
	/// </summary>
	void ButtonContinueEndlessEnd()
	{
		EnterInGameState(InGameState.EndOfLevelCount);
	}
	
}
