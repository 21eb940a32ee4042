using UnityEngine;
using System.Threading;

public partial class UIManagerMain : UIManager
{
	////////////////////////////////
	// UPDATE LOGIC

	private void UpdateGameState(float dt)
	{
		if (UIStoreScreen.GetStoreState())
			return;

		// Android back button support
	#if UNITY_ANDROID || UNITY_EDITOR
		if ((Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor) && Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
		{
			if (m_isAskForReviewDialogVisible)
			{
				ButtonAskForReviewLater();
				return;
			}
			if (m_isAskForLikeDialogVisible)
			{
				ButtonAskForLikeLater();
				return;
			}
			if (m_isAskForSubscribeDialogVisible)
			{
				ButtonAskForSubscribeLater();
				return;
			}
			if (m_isAskForNewGameDialogVisible)
			{
				ButtonAskForNewGameLater();
				return;
			}
			if (m_isDialogBuyTokensOpen)
			{
				ButtonCloseDialogBuyTokens();
				return;
			}
			if (m_isCreditsDialogVisible)
			{
				ButtonCloseCredits();
				return;
			}
			if (m_isStartFBDialogVisible)
			{
				ButtonFBDialogClose();
				return;
			}
			if (m_isDialogRefillOpen)
			{
				ButtonCloseDialogRefillLives();
				return;
			}
			if (m_isDialogComicBooksOpen)
			{
				ButtonComicsClose();
				return;
			}
		}
	#endif

		// LIVES BAR VISIBILITY REGIMENTATION!

		// They will be visible always in the map and in suits
		if (m_state == GameState.Map || m_state == GameState.EndlessMode || m_state == GameState.ChallengesMap)
		{
			if (!m_livesBarVisible)
				SetVisibleLivesBar(true, true);
		}
		// They will be visible always in the start screen, unless when the daily reward panel appears
		else if (m_state == GameState.Start)
		{
			if (m_livesBarVisible && m_dailyRewardTimer < 0f)
				SetVisibleLivesBar(false, true);
		}
		// They will be visible always in Suits, Dialog Buy Tokens and Dialog Refill
		else if (m_state == GameState.Suits)
		{
			if (m_isDialogBuyTokensOpen || m_isDialogRefillOpen)
			{
				if (!m_livesBarVisible)
					SetVisibleLivesBar(true, true);
			}
			else
			{
				if (!m_isDialogBuyTokensOpen && !m_isDialogRefillOpen && m_livesBarVisible && m_suitPurchasedTimer < 0f)
					SetVisibleLivesBar(false, true);
			}
		}
		// UPDATE STATE MACHINE!

		switch (m_state)
		{
			case GameState.Intro:
			{
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Start);
						return;
					}
				}
				
				// Intro song volume ramp
				if (m_startIntroSongCount > 0)
				{
					m_startIntroSongCount--;
					
					if (m_startIntroSongCount <= 0 && !g_SaveData.m_game.IsSoundMute() && !g_SaveData.m_game.IsMusicMute())
					{
						m_srcSongIntroLoop.time = m_introStoryMainAnim["Intro"].time;
						m_srcSongIntroLoop.Play();
					}
				}
				
				// Check for skip button visible...
				if (m_introButtonSkip)
				{
					NGUITools.SetActive(m_introButtonSkip, true);
				}
				
				// Check for showing the dialogs
				if (m_introStoryMainAnim["Intro"].time >= m_speech1_timeIn && m_introStoryMainAnim["Intro"].time <= m_speech1_timeOut)
				{
					NGUITools.SetActive(m_speech1.gameObject, true);
				}
				else
				{
					NGUITools.SetActive(m_speech1.gameObject, false);
				}
				
				if (m_introStoryMainAnim.isPlaying == false)
				{
					EnterGameState(GameState.Start);
				}

				break;
			}

			case GameState.Start:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						if (AMenu.off_ctr == false)
						{
							AMenu.LogString("退出");
							AMenu.mInstance.showExit();
						}
						else
						{
							UIStoreScreen.m_instance.OpenConfirmationDialog(
							(ok) =>
							{
								if (ok)
									Application.Quit();
							},
							string.Empty);
						}
					}
				}
	#endif

				bool blockCountDown = false;
				
				// Update Daily Reward Timer...
				if (m_isDialogDailyRewardsOpen == false && m_dailyRewardTimer >= 0.0f)
					m_dailyRewardTimer -= dt;

				// Check for comics dialog opened (so don't ask for reviews...)
				if (m_isDialogComicBooksOpen)
					blockCountDown = true;
				
				// Check for some daily reward pending from Sync Daily Reward...
				if (blockCountDown == false && m_isDialogDailyRewardsOpen == false && SyncGame.m_dailyReward != null)
				{
					DailyRewardType prizeType;
					int prizeAmount, prizeDay;
					if (SyncGame.m_dailyReward.GetPrizeInfo(out prizeType, out prizeAmount, out prizeDay))
					{
						// Open daily reward dialog
						m_isDialogDailyRewardsOpen = true;
						FindTransform("DialogDailyRewards", transform).GetComponent<DialogDailyRewards>().Configure(prizeType, prizeAmount, prizeDay);
						SetVisibility("DialogDailyRewards", true);
						
						if (prizeType == DailyRewardType.Lives)
						{
							m_dailyRewardTimer = 2.0f;
							SetVisibleLivesBar(true, false);
						}
						
						SoundMan.Play(m_sndAskForReview, transform.position);
						
						if (GoogleAnalyticsV4.instance){
							GoogleAnalyticsV4.instance.LogEvent("DailyRewardOpen", "Day"+(prizeDay + 1), "", 1);
						}
					}
					else
					{
						SyncGame.m_dailyReward = null;
						m_lastRequestDailyRewardsDay = -1;
					}
				}
				
				// Update Facebook Buttons
				if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() == true && m_needConnectFBRankings == true)
				{
					if (g_FacebookSync.IsConnectionReady())
					{
						m_needConnectFBRankings = false;
						
						if (m_expBarStatic.m_barNotConnectedVisible)
						{
							m_expBarStatic.m_barNotConnectedVisible = false;
							m_expBarStatic.SetVisibleStartStuff(true);
						}
						
						if (g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked() == true && AMenu.off_ctr == true)
						{
							// Update Endless Button...
							UnityEngine.Debug.LogError("屏蔽无尽模式和挑战模式");
							UIButton endlessModeUIButton = m_startEndlessButton.GetComponent<UIButton>();
							UILabel endlessModeHelpLabel = FindTransform("Text", m_startEndlessButton).GetComponent<UILabel>();
							Transform endlessModeNewLabel = FindTransform("NewLabel", m_startEndlessButton);
							
							bool notNewPlayerModeEnabled = g_SaveData.m_curPlayer.GetLevel(6).IsUnlocked();
							endlessModeUIButton.GetComponent<Collider>().enabled = notNewPlayerModeEnabled;
							endlessModeUIButton.UpdateColor(notNewPlayerModeEnabled, true);
							endlessModeHelpLabel.text = string.Format(Localization.Localize("Start_Button_EndlessModeHelp"), 7);
							NGUITools.SetActive(endlessModeHelpLabel.transform.parent.gameObject, !notNewPlayerModeEnabled);
							NGUITools.SetActive(endlessModeNewLabel.gameObject, notNewPlayerModeEnabled && g_SaveData.m_curPlayer.GetEndlessRecord() <= 0);

							// Update Challenges Button...
							bool newChallengesMode = g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked();
							UIButton challengesModeUIButton = m_startChallengesButton.GetComponent<UIButton>();
							
							challengesModeUIButton.GetComponent<Collider>().enabled = newChallengesMode;
							challengesModeUIButton.UpdateColor(newChallengesMode, true);
							NGUITools.SetActive(m_startChallengesCounterPanel.gameObject, g_ChallengesConfig.CountNewChallenges() > 0 && newChallengesMode);
							m_startChallengesCounterLabel.GetComponent<UILabel>().text = g_ChallengesConfig.CountNewChallenges().ToString();
							
							// Setup buttons...
							m_startStoryButton.localPosition = new Vector3(m_startStoryButton.localPosition.x, 780.0f, m_startStoryButton.localPosition.z);
							FindTransform("Label", m_startStoryButton).GetComponent<UILabel>().text = Localization.Localize("Start_Button_PlaySingPlayer");
							NGUITools.SetActive(m_startEndlessButton.gameObject, true);
							NGUITools.SetActive(m_startChallengesButton.gameObject, true);
						}
						else
						{
							// Setup buttons...
							m_startStoryButton.localPosition = new Vector3(m_startStoryButton.localPosition.x, m_startEndlessButton.localPosition.y, m_startStoryButton.localPosition.z);
							FindTransform("Label", m_startStoryButton).GetComponent<UILabel>().text = Localization.Localize("Start_Button_Play");
							NGUITools.SetActive(m_startEndlessButton.gameObject, false);
							NGUITools.SetActive(m_startChallengesButton.gameObject, false);
						}
					}
				}
				else if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() == false)
				{
					if (m_expBarStatic.m_barNotConnectedVisible == false)
					{
						m_expBarStatic.m_barNotConnectedVisible = true;
						m_expBarStatic.SetVisibleStartStuff(true);
					}
					
					if (g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked() == true && AMenu.off_ctr == true)
					{
						// Update Endless Button...
						UnityEngine.Debug.LogError("屏蔽无尽模式和挑战模式");
						UIButton endlessModeUIButton = m_startEndlessButton.GetComponent<UIButton>();
						UILabel endlessModeHelpLabel = FindTransform("Text", m_startEndlessButton).GetComponent<UILabel>();
						Transform endlessModeNewLabel = FindTransform("NewLabel", m_startEndlessButton);
						
						bool notNewPlayerModeEnabled = g_SaveData.m_curPlayer.GetLevel(6).IsUnlocked();
						endlessModeUIButton.GetComponent<Collider>().enabled = notNewPlayerModeEnabled;
						endlessModeUIButton.UpdateColor(notNewPlayerModeEnabled, true);
						endlessModeHelpLabel.text = string.Format(Localization.Localize("Start_Button_EndlessModeHelp"), 7);
						NGUITools.SetActive(endlessModeHelpLabel.transform.parent.gameObject, !notNewPlayerModeEnabled);
						NGUITools.SetActive(endlessModeNewLabel.gameObject, notNewPlayerModeEnabled && g_SaveData.m_curPlayer.GetEndlessRecord() <= 0);
						
						// Update Challenges Button...
						bool newChallengesMode = g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked();
						UIButton challengesModeUIButton = m_startChallengesButton.GetComponent<UIButton>();
						
						challengesModeUIButton.GetComponent<Collider>().enabled = newChallengesMode;
						challengesModeUIButton.UpdateColor(newChallengesMode, true);
						NGUITools.SetActive(m_startChallengesCounterPanel.gameObject, g_ChallengesConfig.CountNewChallenges() > 0 && newChallengesMode);
						m_startChallengesCounterLabel.GetComponent<UILabel>().text = g_ChallengesConfig.CountNewChallenges().ToString();
						
						// Setup buttons...
						m_startStoryButton.localPosition = new Vector3(m_startStoryButton.localPosition.x, 780.0f, m_startStoryButton.localPosition.z);
						FindTransform("Label", m_startStoryButton).GetComponent<UILabel>().text = Localization.Localize("Start_Button_PlaySingPlayer");
						NGUITools.SetActive(m_startEndlessButton.gameObject, true);
						NGUITools.SetActive(m_startChallengesButton.gameObject, true);
					}
					else
					{
						// Setup buttons...
						m_startStoryButton.localPosition = new Vector3(m_startStoryButton.localPosition.x, m_startEndlessButton.localPosition.y, m_startStoryButton.localPosition.z);
						FindTransform("Label", m_startStoryButton).GetComponent<UILabel>().text = Localization.Localize("Start_Button_Play");
						NGUITools.SetActive(m_startEndlessButton.gameObject, false);
						NGUITools.SetActive(m_startChallengesButton.gameObject, false);
					}
				}

				break;
			}

			case GameState.Fall:
			{
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Start);
						return;
					}
				}
				
				if (m_introStoryMainAnim.isPlaying == false)
				{
					EnterGameState(GameState.Map);
				}

				break;
			}
			
			case GameState.UpChallenges:
			{
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Start);
						return;
					}
				}
				
				if (m_introStoryMainAnim.isPlaying == false)
				{
					EnterGameState(GameState.ChallengesList);
				}

				break;
			}
			
			case GameState.FallEndless:
			{
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Start);
						return;
					}
				}

				if (m_introStoryMainAnim.isPlaying == false)
				{
					EnterGameState(GameState.EndlessMode);
				}

				break;
			}

			case GameState.Settings:
			{
				Transform settingsDialog = FindTransform("SettingsDialog", transform);
				
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(m_prevState);
						return;
					}
				}
				
				if (!g_FacebookSync.IsConnectedToFacebook())
				{
					if (SyncGame.TestConnectivity("http://m.facebook.com/login.php")&& g_SaveData.m_curPlayer.GetFacebook().IsConnected())
					{
						NGUITools.SetActive(FindTransform("LabelConn", m_settingsButtonFB).gameObject, false);
						NGUITools.SetActive(FindTransform("LabelDiscon", m_settingsButtonFB).gameObject, false);
						NGUITools.SetActive(FindTransform("LabelReconn", m_settingsButtonFB).gameObject, true);
					}
					else
					{
						NGUITools.SetActive(FindTransform("LabelConn", m_settingsButtonFB).gameObject, true);
						NGUITools.SetActive(FindTransform("LabelDiscon", m_settingsButtonFB).gameObject, false);
						NGUITools.SetActive(FindTransform("LabelReconn", m_settingsButtonFB).gameObject, false);
					}
				}
				else
				{
					NGUITools.SetActive(FindTransform("LabelConn", m_settingsButtonFB).gameObject, false);
					NGUITools.SetActive(FindTransform("LabelDiscon", m_settingsButtonFB).gameObject, true);
					NGUITools.SetActive(FindTransform("LabelReconn", m_settingsButtonFB).gameObject, false);
				}
				
				if (Social.localUser.authenticated)
				{
					NGUITools.SetActive(FindTransform("LabelConn", m_settingsButtonGoogle).gameObject, false);
					NGUITools.SetActive(FindTransform("LabelDiscon", m_settingsButtonGoogle).gameObject, true);
				}
				else
				{
					NGUITools.SetActive(FindTransform("LabelConn", m_settingsButtonGoogle).gameObject, true);
					NGUITools.SetActive(FindTransform("LabelDiscon", m_settingsButtonGoogle).gameObject, false);
				}
				
				UILabel langPFU = FindTransform("ButtonLanguage", settingsDialog).Find("Label").GetComponent<UILabel>();
				langPFU.text = Localization.Localize("Settings_Lang_" + g_SaveData.m_game.GetLanguageName());
				
				break;
			}

	#region GameState.Map
			case GameState.Map:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Start);
						return;
					}
				}
	#endif

				// Update Map Transitions
				if (m_currentWorldIsDone && m_worldUnlockTimer >= 0.0f)
				{
					m_worldUnlockTimer -= Time.deltaTime;
					if (m_worldUnlockTimer < 0.0f)
					{
						ButtonMapNext();
						m_currentWorldIsDone = false;
					}
				}

				// Level Unlock Timer...
				if (m_levelUnlockButton != null && m_levelUnlockTimer >= 0.0f)
				{
					m_levelUnlockTimer -= Time.deltaTime;
					if (m_levelUnlockTimer < 0.0f)
					{
						if (m_levelUnlockWorld == m_mapCurAnimWorld)
						{
							Transform myChild = FindTransform("Unlock Level Particle", m_levelUnlockButton);
							myChild.GetComponent<ParticleSystem>().Stop();
							myChild.GetComponent<ParticleSystem>().Clear();
							myChild.GetComponent<ParticleSystem>().time = 0f;
							myChild.GetComponent<ParticleSystem>().Play();
							
							SoundMan.Play(m_sndLevelUnlocked, transform.position);
						}
						
						m_levelUnlockButton = null;
						g_SaveData.m_curPlayer.GetLevel(m_indexLevelButton).SetOld(false);
						UpdateLevelButtons(g_AllWorlds.GetSelWorldNum(), false);
					}
				}

				// Map Flick detection...
				if (!m_isDialogBuyTokensOpen && !m_isDialogRefillOpen && !m_isDialogFromServerOpen && !UIStoreScreen.GetStoreState())
				{
					foreach (Touch touch in Input.touches)
					{
						if (m_detectFlick)
						{
							if (touch.phase == TouchPhase.Moved)
							{
								if (touch.deltaPosition.x > 10.0f)
								{
									if (ButtonMapPrev())
										SoundMan.Play(m_sndFlick, transform.position);
									m_detectFlick = false;
									GetComponent<UICamera>().ignoreTouchFrames = 2;
								}
								else if (touch.deltaPosition.x < -10.0f)
								{
									if (ButtonMapNext())
										SoundMan.Play(m_sndFlick, transform.position);
									m_detectFlick = false;
									GetComponent<UICamera>().ignoreTouchFrames = 2;
								}
							}
						}
						else
						{
							if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
							{
								m_detectFlick = true;
								m_mapNextButton.OnPress(false);
								m_mapPrevButton.OnPress(false);
							}
							else
							{
								GetComponent<UICamera>().ignoreTouchFrames = 2;
							}
						}
					}
				}
				
				// New map animation stuff here...
				m_mapTgtAnimWorld = g_AllWorlds.GetSelWorldNum();
				if (m_mapStaAnimWorld != 0)
				{
					m_mapEfxAnimWorld += dt * 6.0f;
					if (m_mapEfxAnimWorld >= 1.0f)
					{
						m_mapEfxAnimWorld = 0.0f;
						if (m_mapStaAnimWorld < 0)
						{
							// Changing world from animating to mid animating status
							m_mapStaAnimWorld = 1;
							m_mapCurAnimWorld = m_mapTgtAnimWorld;
							UpdateLevelButtons(m_mapCurAnimWorld, false);
						}
						else
						{
							// Changing world from mid animating to idle status
							m_mapStaAnimWorld = 0;
						}
					}
				}
				else
				{
					if (m_mapCurAnimWorld != m_mapTgtAnimWorld)
					{
						m_mapStaAnimWorld = -1;
						m_mapDirAnimWorld = m_mapCurAnimWorld >= m_mapTgtAnimWorld ? -1.0f : 1.0f;
					}
				}
				
				// New Map Character Movement
				if (m_mapMovementIsMoving && !m_mapMovement.isPlaying)
					m_mapMovementIsMoving = false;
				
				if (!m_mapMovementIsMoving && m_mapMovementCurWorld != m_mapTgtAnimWorld)
				{
					if (m_mapMovementCurWorld < m_mapTgtAnimWorld)
					{
						m_mapMovement.Play("W" + m_mapMovementCurWorld.ToString("D2") + "_" + (m_mapMovementCurWorld + 1).ToString("D2"));
						m_mapMovementCurWorld++;
						m_characterMapPastDir = m_characterMapDir;
						m_characterMapDir = 1;
						m_mapMovementIsMoving = true;
					}
					else
					{
						m_mapMovement.Play("W" + m_mapMovementCurWorld.ToString("D2") + "_" + (m_mapMovementCurWorld - 1).ToString("D2"));
						m_mapMovementCurWorld--;
						m_characterMapPastDir = m_characterMapDir;
						m_characterMapDir = -1;
						m_mapMovementIsMoving = true;
					}
				}
				
				if (!m_mapMovementIsMoving)
				{
					if (!m_characterMap.GetComponentInChildren<Animation>().IsPlaying("Idle"))
						m_characterMap.GetComponentInChildren<Animation>().Play("Idle");
					
					if (m_mapTgtAnimWorld != 8)
					{
						if (Vector3.Dot(m_characterMap.transform.right, Camera.main.transform.forward) < 0.0f)
							m_characterMap.transform.Rotate(new Vector3(0.0f, 0.0f, 180.0f));
					}
					else
					{
						if (Vector3.Dot(m_characterMap.transform.right, Camera.main.transform.forward) > 0.0f)
							m_characterMap.transform.Rotate(new Vector3(0.0f, 0.0f, 180.0f));
					}
				}
				else
				{
					if (!m_characterMap.GetComponentInChildren<Animation>().IsPlaying("Walk"))
					{
						m_characterMap.GetComponentInChildren<Animation>().Play("Walk");
						m_characterMap.transform.localRotation = Quaternion.identity;
					}
				}
				
				// New Map Transition Stuff...
				m_mapWorldLevels.transform.position = new Vector3(m_mapDirAnimWorld * ((m_mapStaAnimWorld <= 0) ?
					((m_mapStaAnimWorld >= 0) ? 0.0f : -m_mapEfxAnimWorld * m_mapEfxAnimWorld * 1.5f) : (1.0f - m_mapEfxAnimWorld * m_mapEfxAnimWorld) * 1.5f),
					m_mapWorldLevels.transform.position.y, m_mapWorldLevels.transform.position.z);
				
				m_mapWorldLockedLevels.transform.position = new Vector3(m_mapDirAnimWorld * ((m_mapStaAnimWorld <= 0) ?
					((m_mapStaAnimWorld >= 0) ? 0.0f : -m_mapEfxAnimWorld * m_mapEfxAnimWorld * 1.5f) : (1.0f - m_mapEfxAnimWorld * m_mapEfxAnimWorld) * 1.5f),
					m_mapWorldLockedLevels.transform.position.y, m_mapWorldLockedLevels.transform.position.z);

				m_mapWorldUnlockLevels.transform.position = new Vector3(m_mapDirAnimWorld * ((m_mapStaAnimWorld <= 0) ?
					((m_mapStaAnimWorld >= 0) ? 0.0f : -m_mapEfxAnimWorld * m_mapEfxAnimWorld * 1.5f) : (1.0f - m_mapEfxAnimWorld * m_mapEfxAnimWorld) * 1.5f),
					m_mapWorldUnlockLevels.transform.position.y, m_mapWorldUnlockLevels.transform.position.z);
				
				// Update world name
				m_mapWorldName.text = Localization.Localize("Map_World_Name_" + g_AllWorlds.GetSelWorldNum());
				if (m_lastWorldArt != g_AllWorlds.GetSelWorldNum())
				{
					m_lastWorldArt = g_AllWorlds.GetSelWorldNum();
					m_mapWorldArt.mainTexture = Resources.Load("WorldDocks/WorldDock" + m_lastWorldArt.ToString("D2"), typeof(Texture2D)) as Texture2D;
				}
				
				// Inactivate flick buttons as appropiate
				NGUITools.SetActive(m_mapNextButton.gameObject, (g_AllWorlds.GetSelWorldNum() < 8));
				NGUITools.SetActive(m_mapPrevButton.gameObject, (g_AllWorlds.GetSelWorldNum() > 1));
				
				break;
			}
	#endregion
	
	#region GameState.EndlessMode
			case GameState.EndlessMode:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Start);
						return;
					}
				}
	#endif

				// Update Facebook connection
				if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() == true && m_needConnectFBRankings == true)
				{
					if (g_SaveData.m_curPlayer.GetLevel(6).IsUnlocked())
					{
						if (g_FacebookSync.IsConnectionReady())
						{
							m_needConnectFBRankings = false;
							
							// Updating Endless Mode Sceen Facebook Buttons
							Transform myScreen = FindTransform("ScreenEndlessMode", transform);
							
							Transform connectFB = FindTransform("ButtonConnect", myScreen);
							Transform inviteFb = FindTransform("ButtonInvite", myScreen);
							
							FindTransform("LabelInfo", myScreen).GetComponent<UILabel>().text = Localization.Localize("Endless_InviteFriends");
							NGUITools.SetActive(connectFB.gameObject, false);
							NGUITools.SetActive(inviteFb.gameObject, true);
							
							// Force list refresh...
							int numNotOwnedPlayers, numOwnedPlayers;
							FillEndlessModeList(out numNotOwnedPlayers, out numOwnedPlayers);
						}
					}
					// Check if this player is still valid
					else
					{
						EnterGameState(GameState.Start);
					}
				}
				// Check if this player is still valid
				else if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() == false && g_SaveData.m_curPlayer.GetLevel(6).IsUnlocked() == false)
				{
					EnterGameState(GameState.Start);
				}

				break;
			}
	#endregion
	
	#region GameState.ChallengesList
			case GameState.ChallengesList:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Start);
						return;
					}
				}
	#endif

				if (g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked() == false)
				{
					EnterGameState(GameState.Start);
					return;
				}

				break;
			}
	#endregion
	
	#region GameState.ChallengesMap
			case GameState.ChallengesMap:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.ChallengesList);
						return;
					}
				}
	#endif

				if (g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked() == false)
				{
					EnterGameState(GameState.Start);
					return;
				}

				// Map Flick detection...
				if (!m_isDialogBuyTokensOpen && !m_isDialogRefillOpen && !m_isDialogFromServerOpen && !UIStoreScreen.GetStoreState())
				{
					foreach (Touch touch in Input.touches)
					{
						if (m_detectFlick)
						{
							if (touch.phase == TouchPhase.Moved)
							{
								if (touch.deltaPosition.x > 10.0f)
								{
									if (ButtonChallengesMapPrev())
										SoundMan.Play(m_sndFlick, transform.position);
									m_detectFlick = false;
									GetComponent<UICamera>().ignoreTouchFrames = 2;
								}
								else if (touch.deltaPosition.x < -10.0f)
								{
									if (ButtonChallengesMapNext())
										SoundMan.Play(m_sndFlick, transform.position);
									m_detectFlick = false;
									GetComponent<UICamera>().ignoreTouchFrames = 2;
								}
							}
						}
						else
						{
							if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
							{
								m_detectFlick = true;
								m_challengeMapNextButton.OnPress(false);
								m_challengeMapPrevButton.OnPress(false);
							}
							else
							{
								GetComponent<UICamera>().ignoreTouchFrames = 2;
							}
						}
					}
				}
				
				// New map animation stuff here...
				m_mapTgtAnimWorld = g_AllChallenges.GetSelChallengeBase().m_challengeOrder + 1;
				if (m_mapStaAnimWorld != 0)
				{
					m_mapEfxAnimWorld += dt * 6.0f;
					if (m_mapEfxAnimWorld >= 1.0f)
					{
						m_mapEfxAnimWorld = 0.0f;
						if (m_mapStaAnimWorld < 0)
						{
							// Changing world from animating to mid animating status
							m_mapStaAnimWorld = 1;
							m_mapCurAnimWorld = m_mapTgtAnimWorld;
							UpdateChallengesMap(m_mapCurAnimWorld - 1, false, false);
						}
						else
						{
							// Changing world from mid animating to idle status
							m_mapStaAnimWorld = 0;
						}
					}
				}
				else
				{
					if (m_mapCurAnimWorld != m_mapTgtAnimWorld)
					{
						m_mapStaAnimWorld = -1;
						m_mapDirAnimWorld = m_mapCurAnimWorld >= m_mapTgtAnimWorld ? -1.0f : 1.0f;
					}
				}

				// New Map Transition Stuff...
				m_challengeMapLevels.transform.position = new Vector3(m_mapDirAnimWorld * ((m_mapStaAnimWorld <= 0) ?
					((m_mapStaAnimWorld >= 0) ? 0.0f : -m_mapEfxAnimWorld * m_mapEfxAnimWorld * 1.5f) : (1.0f - m_mapEfxAnimWorld * m_mapEfxAnimWorld) * 1.5f),
					m_challengeMapLevels.transform.position.y, m_challengeMapLevels.transform.position.z);
				
				m_challengeMapLocked.transform.position = new Vector3(m_mapDirAnimWorld * ((m_mapStaAnimWorld <= 0) ?
					((m_mapStaAnimWorld >= 0) ? 0.0f : -m_mapEfxAnimWorld * m_mapEfxAnimWorld * 1.5f) : (1.0f - m_mapEfxAnimWorld * m_mapEfxAnimWorld) * 1.5f),
					m_challengeMapLocked.transform.position.y, m_challengeMapLocked.transform.position.z);
				
				m_challengeMapUnlock.transform.position = new Vector3(m_mapDirAnimWorld * ((m_mapStaAnimWorld <= 0) ?
					((m_mapStaAnimWorld >= 0) ? 0.0f : -m_mapEfxAnimWorld * m_mapEfxAnimWorld * 1.5f) : (1.0f - m_mapEfxAnimWorld * m_mapEfxAnimWorld) * 1.5f),
					m_challengeMapUnlock.transform.position.y, m_challengeMapUnlock.transform.position.z);
				
				m_challengeMapUnlockLocker.transform.position = new Vector3(m_mapDirAnimWorld * ((m_mapStaAnimWorld <= 0) ?
					((m_mapStaAnimWorld >= 0) ? 0.0f : -m_mapEfxAnimWorld * m_mapEfxAnimWorld * 1.5f) : (1.0f - m_mapEfxAnimWorld * m_mapEfxAnimWorld) * 1.5f),
					m_challengeMapUnlockLocker.transform.position.y, m_challengeMapUnlockLocker.transform.position.z);

				// Inactivate flick buttons as appropiate
				NGUITools.SetActive(m_challengeMapNextButton.gameObject, (g_AllChallenges.GetSelChallengeBase().m_challengeOrder < g_ChallengesConfig.GetNumChallenges() - 1));
				NGUITools.SetActive(m_challengeMapPrevButton.gameObject, (g_AllChallenges.GetSelChallengeBase().m_challengeOrder > 0));

				break;
			}
	#endregion
			
	#region GameState.RankingTopFriends
			case GameState.RankingTopFriends:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Start);
						return;
					}
				}
	#endif

				break;
			}
	#endregion
	
	#region GameState.RankingsLevel
			case GameState.RankingsLevel:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Suits);
						return;
					}
				}
	#endif

				// Update Facebook connection
				if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() == true && m_needConnectFBRankings == true)
				{
					if (g_FacebookSync.IsConnectionReady())
					{
						m_needConnectFBRankings = false;
						
						// Updating Ranking Sceen Facebook Buttons
						Transform myScreen = FindTransform("ScreenRanking", transform);
						Transform connectFB = FindTransform("GroupFBInvite", myScreen);
						Transform shareFB = FindTransform("ButtonFBShareRanking", myScreen);
						NGUITools.SetActive(connectFB.gameObject, false);
						NGUITools.SetActive(shareFB.gameObject, true);
						NGUITools.SetActive(m_topRankingGrid.transform.parent.gameObject, true);
						
						// Force list refresh...
						int worldNum = g_AllLevels.GetGameMode() == GameMode.Story ? g_AllLevels.GetSelLevelIndex() : g_AllLevels.GetSelChallengeLevelIndex();
						int numNotOwnedPlayers, numOwnedPlayers;
						FillFacebookPlayersList(
							worldNum,
							m_topRankingGrid.gameObject,
							m_topRankingPlayerPrefab,
							m_topRankingLastItemPrefab,
							out numNotOwnedPlayers,
							out numOwnedPlayers);
					}
				}

				if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() == true && g_FacebookSync.IsConnectedToFacebook() == true && g_FacebookSync.IsTryingToConnect() == false)
				{
					if (m_shareScoreOnConnect >= 0.0f)
					{
						m_shareScoreOnConnect -= Time.deltaTime;
						if (m_shareScoreOnConnect < 0.0f)
						{
							ButtonFBShareRanking();
						}
					}
					else if (m_inviteFriendOnConnect >= 0.0f)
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
	#endregion

	#region GameState.Achievements
			case GameState.Achievements:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						ButtonAchievementsReturn();
						return;
					}
				}
	#endif

				break;
			}
	#endregion

	#region GameState.Suits
			case GameState.Suits:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						if (g_AllLevels.GetGameMode() == GameMode.Story)
						{
							EnterGameState(GameState.Map);
						}
						else if (g_AllLevels.GetGameMode() == GameMode.Challenge)
						{
							EnterGameState(GameState.ChallengesMap);
						}
						else if (g_AllLevels.GetGameMode() == GameMode.Endless)
						{
							EnterGameState(GameState.EndlessMode);
						}
					}
				}
	#endif
				
				if (m_suitPurchasedTimer >= 0.0f)
				{
					m_suitPurchasedTimer -= dt;
				}
				
				if (g_AllLevels.GetGameMode() == GameMode.Endless && m_updateEndlessButton)
				{
					m_updateEndlessButton = false;
					int numSuits = g_SaveData.m_game.CountSelectedSuits();
					m_suitsEndlessButton.GetComponent<UIButton>().GetComponent<Collider>().enabled = (numSuits >= 3);
					m_suitsEndlessButton.GetComponent<UIButton>().UpdateColor((numSuits >= 3), true);
					NGUITools.SetActive(m_suitsEndlessBaloonHelp.gameObject, (numSuits < 3));
				}

				break;
			}
	#endregion

	#region GameState.EnterCodeDialog
			case GameState.EnterCodeDialog:
			{
	#if UNITY_ANDROID || UNITY_EDITOR
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
				{
					if (Input.GetKeyDown(KeyCode.Escape) && !UIStoreScreen.GetStoreState())
					{
						EnterGameState(GameState.Settings);
						return;
					}
				}
	#endif
				break;
			}
	#endregion
		}
		
	#region CHECK FOR OVERRIDE PROCESS
		if (m_showUnlockSuitOffer != Gadget.None)
		{
			UIManager.m_selSuitInfo = GetSuitInfo(m_showUnlockSuitOffer);
			if (UIManager.m_selSuitInfo != null)
			{
				m_showUnlockSuitOffer = Gadget.None;
				UIStoreScreen.OpenStore(StoreTab.SuitDetailsOffer, null);
			}
		}
	#endregion
	}
}
