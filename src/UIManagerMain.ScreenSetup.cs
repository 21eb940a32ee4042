/*
 * Builds and refreshes the main menu's screens from global configuration and the current player's
 * save data: the challenge list, the challenge map, the world map's level buttons, the intro
 * sequence and the story suits screen. Each method reads data through the g_ globals, finds
 * children by name with FindTransform, and shows or hides them with NGUITools.SetActive, so the
 * object names in the scene hierarchy are part of the contract. Some steps also write back to save
 * data (SetOld, a world's Unlock) or leave values in member fields, such as unlock timers, the
 * tutorial stage and the centering flag. RestartIntro plays the intro from its start, and
 * LoopIntro drops the same objects into their idle state; both reset the particles the same way.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public partial class UIManagerMain : UIManager
{
    /// <summary>
    /// Rebuilds the challenge tab list from scratch: it removes the old tabs, resets the scroll
    /// panel's position and clip area, adds one tab per challenge returned by GetChallenges(true),
    /// then asks the grid to lay them out again.
    /// </summary>
    void FillChallengesList()
    {
        // Clean
        foreach (Transform child in m_challengesGrid)
        {
            // Unity's Destroy is deferred to the end of the frame, so removing children while
            // iterating over the transform does not disturb the loop.
            Destroy(child.gameObject);
        }

        // Create
        List<ChallengeBase> l_challenges = g_ChallengesConfig.GetChallenges(true);
        // Only the local y of the scroll parent is reset, to -230, while x and z are kept, so the
        // list starts from the same scroll position on every rebuild.
        m_challengesGrid.transform.parent.localPosition = new Vector3(m_challengesGrid.transform.parent.transform.localPosition.x, -230.0f, m_challengesGrid.transform.parent.transform.localPosition.z);
        UIPanel l_scrollPanel = m_challengesGrid.transform.parent.GetComponent<UIPanel>();
        Vector4 l_range = l_scrollPanel.clipRange;
        // The clip range is rebuilt with x at 0, z kept, and y and w taken from fixed bases
        // shifted by the two values from UIAppleFixer.GetChallengesListOffset. The old y and w are
        // discarded.
        l_range = new Vector4(0.0f, -794.0f + UIAppleFixer.GetChallengesListOffset()[0], l_range.z, 1586.0f + UIAppleFixer.GetChallengesListOffset()[1]);
        l_scrollPanel.clipRange = l_range;

        foreach (ChallengeBase l_chall in l_challenges)
        {
            Transform l_item = NGUITools.AddChild(m_challengesGrid.gameObject, m_challengesTabPrefab.gameObject).transform;
            // The "D2" format pads the order to two digits, so order 3 gives "ChallengeTab_03".
            // Names then match their numeric order up to 99.
            l_item.name = "ChallengeTab_" + l_chall.m_challengeOrder.ToString("D2");
            // AddChild does not carry over the prefab's offset, so the tab is placed at the
            // prefab's own local position.
            l_item.localPosition = m_challengesTabPrefab.localPosition;
            l_item.GetComponent<ChallengesTab>().SetupTab(l_chall, this.gameObject);
        }

        // The grid lays out the new children once repositionNow is set, after every tab has been
        // added.
        m_challengesGrid.GetComponent<UIGrid>().repositionNow = true;
    }



    /// <summary>
    /// Scans the suit prefabs in order and returns the SuitInfo of the first one whose m_gadget
    /// equals s. It returns null when none matches, and also for prefabs that have no SuitInfo
    /// component.
    /// </summary>
    SuitInfo GetSuitInfo(Gadget s)
    {
		foreach (Transform t in m_suitPrefabs)
        {
            // Unity's bool conversion treats missing or destroyed objects as false, so empty slots
            // in m_suitPrefabs are skipped.
            if (!t)
            {
                continue;
            }
			SuitInfo si = t.GetComponent<SuitInfo>();
			if (si != null && si.m_gadget == s)
            {
				return si;
			}
		}
		return null;
	}



	/// <summary>
	/// Sets up the world map for worldNum, which is one-based (world 1 is index 0). It picks which
	/// of the three panels to show, sets each level button's locked or unlocked look, counter and
	/// stars, and can unlock the next world. When recentlyUnlockWorld is true it also plays the
	/// unlock particle, sound and analytics event.
	/// </summary>
	void UpdateLevelButtons(int worldNum, bool recentlyUnlockWorld = false)
    {
		int wIndex = worldNum - 1;
        
        // World 0's unlocked state is read here, before anything below changes save data.
        bool rangerUnlocked = g_SaveData.m_curPlayer.GetWorld(0).IsUnlocked();

		// On the first world, the Unlocked child of the first button has its TweenPosition running
		// only while the level at save index 1 is still locked. In every other world it is off.
		if (wIndex == 0)
        {
            if (!rangerUnlocked)
            {
                // When world 0 is not unlocked yet, world 0 and its first level (when that level
                // is locked too) are marked with SetOld(true).
                g_SaveData.m_curPlayer.GetWorld(0).SetOld(true);
                if (!g_SaveData.m_curPlayer.GetLevel(0).IsUnlocked())
                {
                    g_SaveData.m_curPlayer.GetLevel(0).SetOld(true);
                }
            }
            if (!g_SaveData.m_curPlayer.GetLevel(1).IsUnlocked())
            {
				FindTransform("Unlocked", m_mapLevelButtons[0]).GetComponent<TweenPosition>().enabled = true;
            }
            else
            {
				FindTransform("Unlocked", m_mapLevelButtons[0]).GetComponent<TweenPosition>().enabled = false;
            }
		} else {
			FindTransform("Unlocked", m_mapLevelButtons[0]).GetComponent<TweenPosition>().enabled = false;
		}
		
		var l_world = g_SaveData.m_curPlayer.GetWorld(wIndex);
		// These are the star and golden star prices of the world being shown. They appear on the
		// locked panel.
		int star = g_Globals.m_worldStarPrice[wIndex];
		int goldenStar = g_Globals.m_worldGoldenStarPrice[wIndex];
		
		// The particle is stopped, cleared, rewound and hidden on every call, so that the
		// activation below always starts it from time zero.
		m_mapUnlockWorldParticle.GetComponent<ParticleSystem>().Stop();
		m_mapUnlockWorldParticle.GetComponent<ParticleSystem>().Clear();
		m_mapUnlockWorldParticle.GetComponent<ParticleSystem>().time = 0.0f;
		NGUITools.SetActive(m_mapUnlockWorldParticle.gameObject, false);
		
        if (recentlyUnlockWorld)
        {
            NGUITools.SetActive(m_mapUnlockWorldParticle.gameObject, true);
			
			SoundMan.Play (m_sndLevelUnlocked,this.transform.position);
            
			l_world.SetOld(false);

            if (GoogleAnalyticsV4.instance)
            {
                // The label pads the world number to three digits; for example, world 3 logs
                // "World_003".
                GoogleAnalyticsV4.instance.LogEvent("World", "Unlock", "World_" + worldNum.ToString("D3"), 1);
            }

        }
	
		Transform l_screenMap = FindTransform("ScreenMap", this.transform);
		Transform l_panelLevelList = FindTransform("PanelLevelList", l_screenMap);
		Transform l_panelLevelLocked = FindTransform("PanelLevelLocked", l_screenMap);
		Transform l_panelLevelUnlock = FindTransform("PanelLevelUnlock", l_screenMap);
		
		// Exactly one of the three panels stays active: the locked panel with prices, the unlock
		// panel for a newly unlocked world, or the level list.
		if (l_world.GetState() == WorldState.Locked)
         {
            NGUITools.SetActive(l_panelLevelList.gameObject, false);
            NGUITools.SetActive(l_panelLevelLocked.gameObject, true);
			NGUITools.SetActive(l_panelLevelUnlock.gameObject, false);
			FindTransform("Tab", l_panelLevelLocked).Find("Counter").GetComponent<UILabel>().text = star.ToString();
			FindTransform("Tab", l_panelLevelLocked).Find("CounterGold").GetComponent<UILabel>().text = goldenStar.ToString();
			// The star counter moves to a fixed local position only when AMenu.off_ctr is false.
			if(!AMenu.off_ctr) FindTransform("Tab", l_panelLevelLocked).Find("Counter").localPosition = new Vector3(-344.0f, 0.0f, -100.0f);
         }
         else if (l_world.GetState() == WorldState.UnlockedNew)
         {
             NGUITools.SetActive(l_panelLevelList.gameObject, false);
             NGUITools.SetActive(l_panelLevelLocked.gameObject, false);
             NGUITools.SetActive(l_panelLevelUnlock.gameObject, true);
         }
       else
         {
             NGUITools.SetActive(l_panelLevelList.gameObject, true);
             NGUITools.SetActive(l_panelLevelLocked.gameObject, false);
             NGUITools.SetActive(l_panelLevelUnlock.gameObject, false);
         }
		
		// Button i stands for level number i + 1 of this world. The inner search finds the
		// matching entry in g_AllLevels, and its index j is also the index into the player's level
		// save data.
		for (int i = 0; i < m_mapLevelButtons.Length; i++)
        {
			LevelData l_levelData = null;
            // Get LevelData for this level button
            bool l_isExclusiveLevel = false;
            LevelState l_levelState = LevelState.Locked;
            UICheckbox[] l_stars = new UICheckbox[3];
            // l_cont stays -1 and l_levelData stays null when no level matches. The button then
            // takes the locked branch below.
            int l_cont = -1;
			
			for (int j = 0; j < g_AllLevels.m_numLevels; j++)
            {
				if (g_AllLevels.m_levels[j].m_worldNum == worldNum && g_AllLevels.m_levels[j].m_levelNum == i + 1)
                {
					l_levelData = g_AllLevels.m_levels[j];
					l_levelState = g_SaveData.m_curPlayer.GetLevel(j).GetState();
                    l_cont = j;
					break;
				}
			}
            // Stars Setup
			Transform l_locked = FindTransform("Locked", m_mapLevelButtons[i]);
			Transform l_unlocked = FindTransform("Unlocked", m_mapLevelButtons[i]);
            // The unlocked visuals start hidden. Only the star-display branch turns them back on.
            NGUITools.SetActive(l_unlocked.gameObject, false);
			l_stars[0] = FindTransform("Star_1", l_unlocked).GetComponent<UICheckbox>();
			l_stars[1] = FindTransform("Star_2", l_unlocked).GetComponent<UICheckbox>();
			l_stars[2] = FindTransform("Star_3", l_unlocked).GetComponent<UICheckbox>();
			// The button accepts taps only when a level matched and its saved state is not Locked.
			if (l_levelData != null && l_levelState != LevelState.Locked)
            {
				m_mapLevelButtons[i].GetComponent<Collider>().enabled = true;
				
				// For a newly unlocked level in a fully unlocked world, with save index below 63,
				// the stars are hidden. The button, world, save index and level data are stored in
				// member fields, with m_levelUnlockTimer set to 1.0, and the unlocked visuals stay
				// hidden.
				if (l_levelState == LevelState.UnlockedNew && l_world.GetState() == WorldState.Unlocked && l_cont < 63)
                {
					NGUITools.SetActive(l_stars[0].gameObject, false);
					NGUITools.SetActive(l_stars[1].gameObject, false);
					NGUITools.SetActive(l_stars[2].gameObject, false);
					
					m_levelUnlockButton = m_mapLevelButtons[i];
					m_levelUnlockTimer = 1.0f;
					m_levelUnlockWorld = worldNum;
					m_isExclusiveLevel = l_isExclusiveLevel;
                    m_indexLevelButton = l_cont;
					m_levelData = l_levelData;
				}
                else if (l_levelState == LevelState.UnlockedNew && l_world.GetState() != WorldState.Unlocked)
                {
                    // For a newly unlocked level whose world is not in the Unlocked state, the
                    // button keeps its locked look but stays tappable, because its collider was
                    // enabled above.
                    NGUITools.SetActive(l_locked.gameObject, true);
                    NGUITools.SetActive(l_unlocked.gameObject, false);
                    Transform l_counter = FindTransform("Counter", l_locked);
                    // The counter is the level's number across all worlds, with eight levels per
                    // world. For example, worldNum 2 and i 3 give 1 * 8 + 3 + 1 = 12.
                    l_counter.GetComponent<UILabel>().text = ((wIndex * 8) + i + 1).ToString();
                }
                else
                {
                    // Each star slot uses gold or normal sprites according to the level data's
                    // star type at that slot. Its checked state comes from whether the player's
                    // save has that star.
                    for (int j = 0; j < l_stars.Length; j++)
                    {
                        // Assign correct star sprites
                        bool isGold = (l_levelData.GetStarAt(j) == StarType.Golden);
                        // Star OFF
                        string starSpriteOFF = (!isGold ? "Star_off" : "StarGold_off");
                        // Star ON
                        string starSpriteON = (!isGold ? "Star_on" : "StarGold_on");
                        l_stars[j].isChecked = g_SaveData.m_curPlayer.GetLevel(l_cont).HasStar(j);
                        FindTransform("Background", l_stars[j].transform).GetComponent<UISprite>().spriteName = starSpriteOFF;
                        FindTransform("On", l_stars[j].transform).GetComponent<UISprite>().spriteName = starSpriteON;
                    }
					NGUITools.SetActive(l_locked.gameObject, false);
					NGUITools.SetActive(l_unlocked.gameObject, true);
					Transform l_counter = FindTransform("Counter", l_unlocked);
					l_counter.GetComponent<UILabel>().text = ((wIndex*8) + i + 1).ToString();
					// The stars are shown only for the Unlocked state. Any other state that
					// reaches here, such as UnlockedNew with save index 63 or above, shows the
					// button without stars.
					if(l_levelState == LevelState.Unlocked)
                    {
						NGUITools.SetActive(l_stars[0].gameObject, true);
						NGUITools.SetActive(l_stars[1].gameObject, true);
						NGUITools.SetActive(l_stars[2].gameObject, true);
					}
                    else
                    {
						NGUITools.SetActive(l_stars[0].gameObject, false);
						NGUITools.SetActive(l_stars[1].gameObject, false);
						NGUITools.SetActive(l_stars[2].gameObject, false);
					}
				}
			}
            // Locked buttons
            else
            {
                NGUITools.SetActive(l_locked.gameObject, true);
				
				NGUITools.SetActive(l_unlocked.gameObject, false);
				
				// A disabled collider keeps the locked button from receiving any touch or click.
				m_mapLevelButtons[i].GetComponent<Collider>().enabled = false;
				
                Transform l_counter = FindTransform("Counter", l_locked);
                l_counter.GetComponent<UILabel>().text = ((wIndex * 8) + i + 1).ToString();
            }
	
			// This guard keeps worldNum, the index of the next world, inside the price arrays and
			// the world list. It runs once per button inside the loop.
			if (wIndex < 7)
            {
				int l_nextStar = g_Globals.m_worldStarPrice[worldNum];
				int l_nextGoldenStar = g_Globals.m_worldGoldenStarPrice[worldNum];
				// The next world unlocks when the last level of this world has at least one star,
				// when the player's totals meet both of the next world's prices, and when that
				// world is still Locked. For worldNum 2, the last level is save index 2 * 8 - 1 =
				// 15.
				if(g_SaveData.m_curPlayer.GetLevel(worldNum*8-1).GetStarsCount() > 0 && g_SaveData.m_curPlayer.GetTotalStars() >= l_nextStar && g_SaveData.m_curPlayer.GetTotalGoldStars() >= l_nextGoldenStar && g_SaveData.m_curPlayer.GetWorld(worldNum).GetState() == WorldState.Locked)
				{
					g_SaveData.m_curPlayer.GetWorld(worldNum).Unlock(false);
					// The flag and the 1.2 timer are left in member fields, and nothing else here
					// reads them.
					m_currentWorldIsDone = true;
					m_worldUnlockTimer = 1.2f;
				}
			}
		}
	}

    /// <summary>
    /// Shows the currently selected challenge on the challenge map, and rebuilds the row of
    /// portrait items first when updateTextures is true. feedbackUnlock only adds particles and a
    /// sound when the challenge is Unlocked.
    /// </summary>
    void UpdateChallengesMap(int challengeOrder, bool feedbackUnlock, bool updateTextures = false)
    {
        ChallengeBase selChall = g_AllChallenges.GetSelChallengeBase();

        if (updateTextures)
        {
            // Remove all the children
            NGUITools.SetActive(m_challengeMapTextureGrid.gameObject, false);
            foreach (Transform child in m_challengeMapTextureGrid.transform)
            {
                Destroy(child.gameObject);
            }
            NGUITools.SetActive(m_challengeMapTextureGrid.gameObject, true);
            // Create them again
            List<ChallengeBase> l_challenges = g_ChallengesConfig.GetChallenges(true);
            foreach (ChallengeBase l_chall in l_challenges)
            {
                Transform l_item = NGUITools.AddChild(m_challengeMapTextureGrid.gameObject, m_challengeMapTexturePrefab.gameObject).transform;
                // Items are named by their unpadded order, for example "4_item".
                l_item.name = l_chall.m_challengeOrder.ToString() + "_item";
                l_item.transform.localScale = m_challengeMapTexturePrefab.localScale;
                l_item.localPosition = m_challengeMapTexturePrefab.localPosition;
                // The portrait comes from Resources, and its path uses the challenge's
                // localization number padded to two digits. For example, 7 gives
                // "ChallengesPortraits/ChallengePortrait_07".
                FindTransform("Texture", l_item).GetComponent<UITexture>().mainTexture = Resources.Load("ChallengesPortraits/ChallengePortrait_" + l_chall.m_challengeLocalizationNum.ToString("D2"), typeof(Texture2D)) as Texture2D;
                FindTransform("Button", l_item).GetComponent<UIButtonMessage>().target = this.gameObject;
            }
            m_challengeMapTextureGrid.repositionNow = true;
            // The centering targets whichever child is at index challengeOrder in the grid's
            // transform.
            m_challengeMapTextureCenter.CenterOn(m_challengeMapTextureGrid.transform.GetChild(challengeOrder));
        }
        m_challengeMapTitle.text = selChall.GetLocalizedName();

        
        // A coming-soon or Locked challenge shows one of two layouts. Challenges bought with
        // tokens get the unlock panel with a price, and all others get the locked panel with their
        // localized unlock message.
        if (selChall is ChallengeComingSoon || selChall.GetSaveData().GetState() == ChallengeState.Locked)
        {
            if (selChall is ChallengeForTokens)
            {
                // The price label shows the token cost followed by a fixed text suffix.
                m_challengeMapUnlockTokenPriceLabel.text = (selChall as ChallengeForTokens).m_tokensCost.ToString() + " \\token";
                NGUITools.SetActive(m_challengeMapLocked.gameObject, false);
                NGUITools.SetActive(m_challengeMapUnlock.gameObject, true);
                NGUITools.SetActive(m_challengeMapUnlockLocker.gameObject, true);
                NGUITools.SetActive(m_challengeMapLevels.gameObject, false);
                NGUITools.SetActive(m_challengeMapUnlockToken.gameObject, true);
                NGUITools.SetActive(m_challengeMapUnlockTokenLabel.gameObject, true);
                NGUITools.SetActive(m_challengeMapUnlockTokenPriceLabel.gameObject, true);
                NGUITools.SetActive(m_challengeMapUnlockOther.gameObject, false);
                NGUITools.SetActive(m_challengeMapUnlockOtherLabel.gameObject, false);
            }
            else
            {
                m_challengeMapLockedLabel.text = selChall.GetLocalizedMsgToUnlock();
                NGUITools.SetActive(m_challengeMapLocked.gameObject, true);
                NGUITools.SetActive(m_challengeMapUnlock.gameObject, false);
                NGUITools.SetActive(m_challengeMapUnlockLocker.gameObject, false);
                NGUITools.SetActive(m_challengeMapLevels.gameObject, false);
            }
        }
        else if (selChall.GetSaveData().GetState() == ChallengeState.UnlockedNew)
        {
            m_challengeMapUnlockOtherLabel.text = Localization.Localize("Challenge_Unlock_Tokens");
            NGUITools.SetActive(m_challengeMapLocked.gameObject, false);
            NGUITools.SetActive(m_challengeMapUnlock.gameObject, true);
            NGUITools.SetActive(m_challengeMapUnlockLocker.gameObject, true);
            NGUITools.SetActive(m_challengeMapLevels.gameObject, false);
            NGUITools.SetActive(m_challengeMapUnlockToken.gameObject, false);
            NGUITools.SetActive(m_challengeMapUnlockTokenLabel.gameObject, false);
            NGUITools.SetActive(m_challengeMapUnlockTokenPriceLabel.gameObject, false);
            NGUITools.SetActive(m_challengeMapUnlockOther.gameObject, true);
            NGUITools.SetActive(m_challengeMapUnlockOtherLabel.gameObject, true);
        }
        else if (selChall.GetSaveData().GetState() == ChallengeState.Unlocked)
        {
            // Mirrors the world map's handling of the first level: the challenge's level 0 is
            // marked with SetOld(true) while it is still locked.
            if (!selChall.GetLevel(0).IsUnlocked())
            {
                selChall.GetLevel(0).SetOld(true);
            }
            if (feedbackUnlock)
            {
                // The particle is rewound before Play, so the feedback always starts from the
                // beginning.
                m_challengeMapUnlockParticles.time = 0.0f;
                m_challengeMapUnlockParticles.Play();

                SoundMan.Play(m_sndLevelUnlocked, this.transform.position);
            }
            for (int i = 0; i < m_challengeMapLevels.childCount; i++)
            {
                // Set the proper level button sprite, text and states
                m_challengeMapLevels.GetChild(i).GetComponent<ButtonLevelMap>().SetupButton(i + 1, selChall.GetLevel(i), selChall.GetLevelData(i));
                
            }
            NGUITools.SetActive(m_challengeMapLocked.gameObject, false);
            NGUITools.SetActive(m_challengeMapUnlock.gameObject, false);
            NGUITools.SetActive(m_challengeMapUnlockLocker.gameObject, false);
            NGUITools.SetActive(m_challengeMapLevels.gameObject, true);
        }
    }





    /// <summary>
    /// Replays the intro from the start. It switches to the intro character, restarts every
    /// animation and animator on "Intro", restarts the sounds and the camera animation, resets all
    /// particles under m_introStoryMain, and turns the camera takes back on.
    /// </summary>
    void RestartIntro()
    {
        // This counter is reset to 4 on every restart.
        m_startIntroSongCount = 4;
        NGUITools.SetActive(m_characterIntro, true);
        NGUITools.SetActive(m_characterMap, false);
        foreach (Animation a in m_introAnimations)
        {
            a.Stop();
            // Legacy Animation components without an "Intro" clip fall back to their default clip,
            // so every one of them restarts.
            if (a["Intro"] != null)
            {
                a.Play("Intro", PlayMode.StopAll);
            }
            else
            {
                a.Play(PlayMode.StopAll);
            }
        }
        foreach (Animator a in m_introAnimators)
        {
            a.StopPlayback();
            a.Play("Intro");
        }
        m_introAnimSounds.Restart();
        
        // The camera child animation is stopped before Play, so a playing animation restarts from
        // its beginning.
        Camera.main.GetComponentInChildren<Animation>().Stop();
        Camera.main.GetComponentInChildren<Animation>().Play();

        ParticleSystem[] l_particles = m_introStoryMain.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem l_particle in l_particles)
        {
            l_particle.Stop();
            l_particle.Clear();
            // Each particle system is stopped and cleared before it gets the same fixed seed and
            // is rewound to zero. LoopIntro uses the same seed.
            l_particle.randomSeed = 666;
            l_particle.time = 0.0f;
            l_particle.Play();
        }
        m_introAnimCameraTakes.enabled = true;
    }

    /// <summary>
    /// Puts the intro scene into its idle loop. The camera takes are turned off, the intro
    /// character is active, idle clips are played, the intro sounds are stopped, and the particles
    /// are reset.
    /// </summary>
    void LoopIntro()
    {
        m_introAnimCameraTakes.enabled = false;
        NGUITools.SetActive(m_characterIntro, true);
        NGUITools.SetActive(m_characterMap, false);
        foreach (Animation a in m_introAnimations)
        {
            // Unlike RestartIntro, there is no fallback here: legacy animations without an "Idle"
            // clip keep their current state.
            if (a["Idle"] != null)
            {
                a.Play("Idle", PlayMode.StopAll);
            }
        }
        foreach (Animator a in m_introAnimators)
        {
            a.StopPlayback();
            a.Play("Idle");
        }
        m_introAnimSounds.Stop();

        ParticleSystem[] l_particles = m_introStoryMain.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem l_particle in l_particles)
        {
            l_particle.Stop();
            l_particle.Clear();
            l_particle.randomSeed = 666;
            l_particle.time = 0.0f;
            // Particle systems whose name contains "(stop_me)" stay stopped and cleared in the
            // idle loop. All others restart.
            if (!l_particle.name.Contains("(stop_me)"))
                l_particle.Play();
        }
    }











	/// <summary>
	/// Fills the story suits screen for the selected level: title, stars, sticker check,
	/// achievements, free-pass text and the tutorial dialog. It then sets up every suit card and,
	/// once per request, centers the suit list. It also sets m_storySuitTutorial, which the card
	/// setup and the choice of the first available suit depend on.
	/// </summary>
	void ScreenSuitsStory() {
		Transform l_suits = FindTransform("ScreenSuits", transform);
		Transform l_suitsBar = FindTransform("ScreenSuitsBars", transform);
		Transform l_suitsBG = FindTransform("PanelBG", l_suits);
		
        Transform l_suitsName = FindTransform("WorldName", l_suitsBar);
        // The WorldName label under ScreenSuits is hidden only when AMenu.off_ctr is false. The
        // label that gets the text is the one under ScreenSuitsBars.
        if(!AMenu.off_ctr) NGUITools.SetActive(FindTransform("WorldName", l_suits).gameObject, false);
        // The level number is the selected index plus one; for example, index 0 displays as level
        // 1.
        l_suitsName.GetComponent<UILabel>().text = string.Format(Localization.Localize("Suits_Level_Num"), g_AllLevels.GetSelLevelIndex() + 1);
        
        NGUITools.SetActive(m_suitsScreenStars.gameObject, true);
		
		UICheckbox[] l_selectedLevelStars = new UICheckbox[3];
        // The checkbox order is reversed: star slot j drives the checkbox named CheckStar_(3 - j),
        // so slot 0 is CheckStar_3.
        l_selectedLevelStars[0] = FindTransform("CheckStar_3", l_suitsBar).GetComponent<UICheckbox>();
        l_selectedLevelStars[1] = FindTransform("CheckStar_2", l_suitsBar).GetComponent<UICheckbox>();
		l_selectedLevelStars[2] = FindTransform("CheckStar_1", l_suitsBar).GetComponent<UICheckbox>();
		for (int j = 0; j < l_selectedLevelStars.Length; j++) {
            // Assign correct star sprites
            bool isGold = (g_AllLevels.GetSelLevel().GetStarAt(j) == StarType.Golden);
            // Star OFF
            string starSpriteOFF = (!isGold ? "Star_off" : "StarGold_off");
            // Star ON
            string starSpriteON = (!isGold ? "Star_on" : "StarGold_on");
            l_selectedLevelStars[j].isChecked = g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex()).HasStar(j);
            FindTransform("Background", l_selectedLevelStars[j].transform).GetComponent<UISprite>().spriteName = starSpriteOFF;
            FindTransform("On", l_selectedLevelStars[j].transform).GetComponent<UISprite>().spriteName = starSpriteON;
		}
        LevelData l_curLevelData = g_AllLevels.GetSelLevel();
        bool l_isExclusiveLevel = l_curLevelData.IsExclusiveLevel();
        LevelSaveData l_curLevelSaveData = g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex());
        // The sticker check stays hidden until the level at save index 2 is unlocked. Then exactly
        // one of Yes and No shows, depending on whether the sticker pack was taken.
        if (!g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked())
        {
            NGUITools.SetActive(m_suitStickerCheck.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(m_suitStickerCheck.gameObject, true);
            NGUITools.SetActive(m_suitStickerCheck.Find("Yes").gameObject, l_curLevelSaveData.CheckStickersPackTaken());
            NGUITools.SetActive(m_suitStickerCheck.Find("No").gameObject, !l_curLevelSaveData.CheckStickersPackTaken());
		}
        Transform l_achievements = FindTransform("PanelAchievements", l_suitsBar);
        // With no high score above zero, every achievement child is hidden except the ranking and
        // endless-play buttons, which keep their current state.
        bool l_noStarYet = l_curLevelSaveData.GetHighScore() <= 0;
        foreach (Transform t in l_achievements)
        {
            if(t.name != "ButtonLevelRanking" && t.name != "ButtonEndlessPlay")
                NGUITools.SetActive(t.gameObject, !l_noStarYet);
        }
																
        Transform l_freepassTitle = FindTransform("LabelTitle", m_suitsFreePassBG);
        Transform l_freepassMsg = FindTransform("LabelMessage", m_suitsFreePassBG);
        // The free-pass title and message show only on exclusive levels.
        NGUITools.SetActive(l_freepassTitle.gameObject, l_isExclusiveLevel);
        NGUITools.SetActive(l_freepassMsg.gameObject, l_isExclusiveLevel);

        // The dialog, its close button and the background label start hidden, then the label is
        // shown for non-exclusive levels. The tutorial stages below may change this again.
        NGUITools.SetActive(m_suitsTutorialDialog.gameObject, false);
        NGUITools.SetActive(m_btCloseSuitsTutorialDialog.gameObject, false);
        NGUITools.SetActive(FindTransform("Label", l_suitsBG).gameObject, false);
        // Since && binds tighter than ||, this reads as (selected index below 4 and level 4
        // locked) or (level 4 unlocked and level 5 locked). For example, selected index 6 with
        // level 4 locked gives false.
        bool l_activateTutorialDialog = (g_AllLevels.GetSelLevelIndex() < 4 && !g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked() || (g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked() && !g_SaveData.m_curPlayer.GetLevel(5).IsUnlocked()));
        NGUITools.SetActive(FindTransform("Label", l_suitsBG).gameObject, !l_isExclusiveLevel);
        if (l_activateTutorialDialog)
        {
            UILabel l_tutTitleLabel = FindTransform("LabelTitle", m_suitsTutorialDialog).GetComponent<UILabel>();
            UILabel l_tutMsgLabel = FindTransform("LabelMessage", m_suitsTutorialDialog).GetComponent<UILabel>();
            UILabel l_tutNoTitleLabel = FindTransform("LabelNoTitle", m_suitsTutorialDialog).GetComponent<UILabel>();
            // All three labels are cleared first, so each stage sets only the texts it uses.
            l_tutTitleLabel.text = string.Empty;
            l_tutMsgLabel.text = string.Empty;
            l_tutNoTitleLabel.text = string.Empty;
            NGUITools.SetActive(FindTransform("Label", l_suitsBG).gameObject, true);
            // The stage is the first of save levels 2, 3, 4 and 5 that is still locked.
            if (!g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked())
            {
                m_storySuitTutorial = StorySuitTutorial.Stage_2;
                // The Arrow text appears when the Arrow suit is not Locked or the player has an
                // Arrow suit type above zero. Otherwise a title-less hint is built from two
                // localized lines.
                if (g_SaveData.m_game.GetSuitState(Gadget.Arrow) != SuitState.Locked || g_SaveData.m_curPlayer.GetSuitType(Gadget.Arrow) > 0)
                {
                    l_tutTitleLabel.text = Localization.Localize("Suits_Tutorial_New_Title");
                    l_tutMsgLabel.text = Localization.Localize("Suits_Tutorial_New_Arrow");
                }
                else
                {
                    l_tutNoTitleLabel.text = Localization.Localize("SuitTutorial_1_Title") + "\n" +  Localization.Localize("SuitTutorial_1_Button");
                }
                // In stages 2 and 3, the dialog opens only on the matching selected index (1 or
                // 2), and it then replaces the background label.
                if (g_AllLevels.GetSelLevelIndex() == 1)
                {
                    NGUITools.SetActive(m_suitsTutorialDialog.gameObject, true);
                    NGUITools.SetActive(FindTransform("Label", l_suitsBG).gameObject, false);
                }
            }
            else if (!g_SaveData.m_curPlayer.GetLevel(3).IsUnlocked())
            {
                m_storySuitTutorial = StorySuitTutorial.Stage_3;
                l_tutTitleLabel.text = Localization.Localize("Suits_Tutorial_Title");
                l_tutMsgLabel.text = Localization.Localize("Suits_Tutorial_Msg");
                if (g_AllLevels.GetSelLevelIndex() == 2)
                {
                    NGUITools.SetActive(m_suitsTutorialDialog.gameObject, true);
                    NGUITools.SetActive(FindTransform("Label", l_suitsBG).gameObject, false);
                }
            }
            else if (!g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked())
            {
                m_storySuitTutorial = StorySuitTutorial.Stage_4;
                l_tutTitleLabel.text = Localization.Localize("Suits_Tutorial_New_Title");
                l_tutMsgLabel.text = Localization.Localize("Suits_Tutorial_New_Bomb");
                // In stage 4, the texts are set but the dialog stays hidden, and on level number 4
                // the background label is hidden as well.
                if (l_curLevelData.m_levelNum == 4)
                {
                    NGUITools.SetActive(m_suitsTutorialDialog.gameObject, false);
                    NGUITools.SetActive(FindTransform("Label", l_suitsBG).gameObject, false);
                }
            }
            else if (!g_SaveData.m_curPlayer.GetLevel(5).IsUnlocked())
            {
                m_storySuitTutorial = StorySuitTutorial.Stage_5;
                NGUITools.SetActive(FindTransform("Label", l_suitsBG).gameObject, false);
                // In stage 5, the dialog shows on non-exclusive levels, with only the title-less
                // text and its close button.
                NGUITools.SetActive(m_suitsTutorialDialog.gameObject, !l_isExclusiveLevel);
                NGUITools.SetActive(FindTransform("Label", l_suitsBG).gameObject, false);
                l_tutNoTitleLabel.text = Localization.Localize("SuitTutorial_2_Title") + " " + Localization.Localize("SuitTutorial_2_Detail");
                NGUITools.SetActive(m_btCloseSuitsTutorialDialog.gameObject, true);
            }
        }
        else
        {
            m_storySuitTutorial = StorySuitTutorial.Null;
        }
        // These three nullable choices are passed to the list centering at the end. Any of them
        // may remain null.
        Gadget? l_freePassGadget = null;
        Gadget? l_lastSelectedGadget = null;
        Gadget? l_firstAvailableGadget = null;
        foreach (Transform s in m_suitPrefabs)
        {
            if (!s)
            {
                continue;
            }
            UISuitCard l_UISuitCard = s.GetComponent<UISuitCard>();
			SuitInfo l_info = s.GetComponent<SuitInfo>();
			// A card is marked allowed only when its gadget appears in the level's allowed suits.
			// A level with no allowed list leaves every card disallowed.
			bool l_exclusiveLevelAllow = false;
            if (l_curLevelData.m_allowedSuits != null)
            {
                foreach (GadgetLevel l_glv in l_curLevelData.m_allowedSuits)
                {
                    SuitType l_type = g_SaveData.m_curPlayer.GetSuitType(l_glv.m_gadget);
                    if (l_glv.m_gadget == l_info.m_gadget)
                    {
                        // On exclusive levels, the free-pass message is formatted with this suit's
                        // localized name. When several suits are allowed, the last match leaves
                        // both the text and l_freePassGadget.
                        if (l_isExclusiveLevel)
                        {
                            m_suitsFreePassText = Localization.Localize("Suits_Freepass_Msg");
                            l_freepassMsg.GetComponent<UILabel>().text = string.Format(m_suitsFreePassText, l_info.GetLocalizedName());
                            l_freePassGadget = l_info.m_gadget;
						}
                        else if (!l_lastSelectedGadget.HasValue && g_SaveData.m_game.GetLastSelSuit() == l_info.m_gadget)
                        {
							l_lastSelectedGadget = l_info.m_gadget;
							l_firstAvailableGadget = null;
                        } else if (!l_firstAvailableGadget.HasValue && !l_lastSelectedGadget.HasValue) {
                            // A first available suit is recorded only outside the early tutorial
                            // stages, that is for Null or Stage_5, and only before a last-selected
                            // suit is found.
                            if (m_storySuitTutorial == StorySuitTutorial.Null || m_storySuitTutorial == StorySuitTutorial.Stage_5)
                            {
                                l_firstAvailableGadget = l_info.m_gadget;
							}
						}
						l_exclusiveLevelAllow = true;
						break;
					}
				}
			}
            l_UISuitCard.m_buttonSelect.GetComponent<UIButtonMessage>().target = this.gameObject;
            // The button message target is set on every card before SetupCard receives the mode,
            // the allowed flag and the current tutorial stage.
            l_UISuitCard.SetupCard(UISuitCardMode.Story, l_exclusiveLevelAllow, m_storySuitTutorial);
		}
        if (m_centerSuitList)
        {
			// The flag is cleared before Center runs, so the centering happens only once for each
			// time m_centerSuitList is set to true.
			m_centerSuitList = false;
			m_suitsList.GetComponent<AdjustSuitsGrid>().Center(l_freePassGadget, l_lastSelectedGadget, l_firstAvailableGadget);
		}
	}
}
