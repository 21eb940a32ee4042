/*
 * Runs a menu screen's shared UI each frame. It handles counted show and hide of named elements
 * with fades, a queued achievement banner, the lives and tokens panel, a connecting overlay, and
 * error dialogs. SetVisibility only adjusts counters, and LateUpdate applies them through
 * UpdateVisibility, so requested changes appear during the next LateUpdate. LateUpdate also polls
 * the billing state set by the token purchase buttons, resets panels queued by the ranking list
 * builders, and advances the achievement and lives-bar timers. Start seeds the token counter from
 * the saved amount, so the display does not animate up from zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIManager : ControlBase
{
	public static GameState m_levelUpLastGameState;

	public AudioClip m_sndScreenNext;
	public AudioClip m_sndScreenPrev;

	public Transform m_speech1;
	public float m_speech1_timeIn;
	public float m_speech1_timeOut;

	bool m_isAchievementBarVisible;

	/// <summary>
	/// The achievement waiting for or currently on the banner; it is null when none is pending and
	/// is cleared once the banner timer runs out.
	/// </summary>
	Nullable<Achievement> m_newAchievement = null;

	/// <summary>
	/// Visibility counter per element: each show adds one, each hide subtracts one, and the element
	/// is shown while the count is above zero. Entries are never removed, so UpdateVisibility
	/// revisits every element ever touched. Two shows and one hide leave 1, which is still shown.
	/// </summary>
	Dictionary<GameObject, int> m_elementsUI = new Dictionary<GameObject, int>();
	[HideInInspector]
	public ArrayList m_panelReset = new ArrayList();

	[HideInInspector]
	public float m_shareScoreOnConnect = -1f;
	[HideInInspector]
	public float m_inviteFriendOnConnect = -1f;
	/// <summary>
	/// Seconds left on the achievement banner; a negative value means idle. It starts at 2.5, the
	/// hide begins at 1 second left, and the state is cleared below 0.
	/// </summary>
	float m_showAchievementBarTimer = -1f;

	public static SuitInfo m_selSuitInfo = null;

	public virtual void Start() {
		System.GC.Collect();
		g_TexManager.Start(this);
		// LateUpdate reapplies this language every frame, so a change in the save data takes
		// effect without a restart.
		Localization.instance.currentLanguage = g_SaveData.m_game.GetLanguageName();

		// store tokens that were present before the animation
		m_tokensCounterValue = g_SaveData.m_curPlayer.GetTokens();
	}

	public static void SetEnabledButtons(Transform target, bool enabled) {
		// Passing true includes inactive children, so the buttons of hidden dialogs are toggled
		// too.
		UIButton[] buttons = target.GetComponentsInChildren<UIButton>(true);
		foreach (UIButton b in buttons) {
			b.isEnabled = enabled;
		}
	}

	public void SetVisibility(string elems, bool visibility) {
		// Spaces are stripped from the whole string, so "A, B" works but a name that itself
		// contains a space can never match.
		elems = elems.Replace(" ", string.Empty);
		string[] arrayElems = elems.Split(',');
		foreach (string name in arrayElems) {
			Transform found = FindTransform(name);
			GameObject go = found != null ? found.gameObject : null;
			if (go != null) {
				int v = 0;
				// An element not yet seen starts at 0, so a first hide gives -1, and a later show
				// only brings it back to 0, which keeps it hidden.
				m_elementsUI.TryGetValue(go, out v);
				if (visibility) {
					v++;
				} else {
					v--;
				}
				m_elementsUI[go] = v;
			} else {
				// A missing name is logged and skipped; the other names in the list are still
				// processed.
				Console.LogError("Object " + name + " not found!");
			}
		}

	}

	void UpdateVisibility() {
		foreach (KeyValuePair<GameObject, int> k in m_elementsUI) {
			// show
			if (k.Value > 0) {
				NGUITools.SetActive(k.Key, true);

				// Showing activates the object and then starts fade-in on every FadeUI below it,
				// including inactive ones.
				FadeUI[] fades = k.Key.GetComponentsInChildren<FadeUI>(true);
				foreach (FadeUI f in fades) {
					f.FadeUI_In();
				}

			}
			// hide
			else if (k.Value <= 0) {
				FadeUI[] fades = k.Key.GetComponentsInChildren<FadeUI>(true);
				if (fades.Length > 0) {
					
					// FadeUI_Out is called again on each frame while the count stays at or below
					// zero, and the object stays active as long as any fader's mode is not Null.
					bool hide = true;
					foreach(FadeUI f in fades) {
						f.FadeUI_Out();
						if(f.m_mode != FadeMode.Null) {
							hide = false;
						}
					}

					// hide only if all elements are done faded out
					if(hide) {
						NGUITools.SetActive(k.Key, false);
					}
				}
				else {
					// With no faders there is nothing to wait for, so the object is deactivated at
					// once.
					NGUITools.SetActive(k.Key, false);
				}
			}
				
		}
	}

	/// <summary>
	/// Ranks connected players by total points when level is negative, otherwise by that level's
	/// high score (the challenge level in Challenge mode). For a given level only players with a
	/// score above zero are listed. myPos is the current player's one-based rank, or 0 if not
	/// listed; totalFriends is the number of tabs created, at most 50.
	/// </summary>
	public void FillFacebookPlayersList(int level, GameObject listObj, GameObject tabPrefab, GameObject lastTabPrefab, out int myPos, out int totalFriends) {
		// clear table
		foreach (Transform c in listObj.transform) {
			// Object.Destroy takes effect at the end of the frame, so the old tabs remain children
			// while the new ones are added in this frame.
			UnityEngine.Object.Destroy(c.gameObject);
		}

		myPos = 0;
		totalFriends = 0;

		// Outside Challenge mode this is 33 * 24 = 792, so any level of 792 or above returns with
		// both outputs 0, an emptied list and no invite tab.
		int numLevels = g_AllLevels.GetGameMode() != GameMode.Challenge ? 33 * 24 : 3 * 24;

		if (level >= numLevels) {
			return;
		}
		int i = 0;

		List<PlayerSaveData> friends = new List<PlayerSaveData>();

		foreach (PlayerSaveData p in g_SaveData.m_allPlayers) {
			if (p.GetFacebook().IsConnected()) {
				LevelSaveData l = g_AllLevels.GetGameMode() == GameMode.Challenge ? p.GetChallengeLevel(level) : p.GetLevel(level);
				if (level < 0) {
					friends.Add(p);
				} else if (l.GetHighScore() > 0) {
					friends.Add(p);
				}
			}
		}

		// sort friends by score
		friends.Sort(delegate(PlayerSaveData p1, PlayerSaveData p2) {

			// Sorts in descending order. Ties return 0, and List.Sort is not stable, so the order
			// among equal scores is not fixed.
			if (level < 0) {
				if (p1.GetTotalPoints() > p2.GetTotalPoints()) {
					return -1;
				} else if (p1.GetTotalPoints() < p2.GetTotalPoints()) {
					return 1;
				} else {
					return 0;
				}
			} else {
				LevelSaveData l1 = g_AllLevels.GetGameMode() == GameMode.Challenge ? p1.GetChallengeLevel(level) : p1.GetLevel(level);
				LevelSaveData l2 = g_AllLevels.GetGameMode() == GameMode.Challenge ? p2.GetChallengeLevel(level) : p2.GetLevel(level);
				if (l1.GetHighScore() > l2.GetHighScore()) {
					return -1;
				} else if (l1.GetHighScore() < l2.GetHighScore()) {
					return 1;
				} else {
					return 0;
				}
			}
		});

		foreach (PlayerSaveData p in friends) {
			// Incremented before use, so ranks start at 1.
			++i;
			Transform obj = NGUITools.AddChild(listObj, tabPrefab.gameObject).transform;
			obj.name = "RankingTab";
			// Ranking tabs are shifted 1 back on z, and the invite tab below is shifted 1 forward,
			// relative to their prefabs.
			obj.localPosition = new Vector3(obj.localPosition.x, obj.localPosition.y, obj.localPosition.z - 1.0f);

			UIRankingPlayer info = obj.GetComponent<UIRankingPlayer>();
			LevelSaveData l = g_AllLevels.GetGameMode() == GameMode.Challenge ? p.GetChallengeLevel(level) : p.GetLevel(level);
			info.SetPlayerSaveData(p, i.ToString(),
				level >= 0 ? g_Misc.PointsToString(l.GetHighScore(), true) : g_Misc.PointsToString(p.GetTotalPoints(), true),
				level >= 0 ? SuitsAssets.GetSuitIcon(l.GetHighScoreSuit()) : null);

			// The current player is matched by key; that tab's background sprite becomes
			// TabRankingSelf.
			if (p.GetPlayerKey() == g_SaveData.m_curPlayer.GetPlayerKey()) {
				myPos = i;
				FindTransform("Tab", obj).GetComponent<UISprite>().spriteName = "TabRankingSelf";
			}
			// Players after the 50th are neither shown nor counted, so a current player ranked
			// 51st or lower leaves myPos at 0.
			if (i == 50) {
				break;
			}
		}
		totalFriends = i;

		// last tab
		{
			// The invite tab is always appended after the ranking tabs, even when the list is
			// empty, and its share button sends messages to this object.
			Transform obj = NGUITools.AddChild(listObj, lastTabPrefab.gameObject).transform;
			obj.name = "B_InviteFriends";
			FindTransform("ButtonHighScoreShare", obj).GetComponent<UIButtonMessage>().target = gameObject;
			obj.localPosition = new Vector3(obj.localPosition.x, obj.localPosition.y, obj.localPosition.z + 1.0f);

			// The sticker offer is shown only while fewer than 10 friends have been invited: 9
			// shows it, 10 hides it.
			NGUITools.SetActive(FindTransform("StickerOffer", obj).gameObject, g_SaveData.m_curPlayer.GetInvitedFriends() < 10);
			listObj.GetComponent<UIGrid>().repositionNow = true;
			// The parent's draggable panel is queued so that LateUpdate resets its scroll
			// position.
			m_panelReset.Add(listObj.transform.parent.GetComponent<UIDraggablePanel>());
		}

	}

	/// <summary>
	/// Builds the same kind of list as FillFacebookPlayersList, but ranks connected players with XP
	/// above zero by XP, highest first, with the same 50-tab limit and invite tab.
	/// </summary>
	public void FillTopFriendsList(GameObject listObj, GameObject tabPrefab, GameObject lastTabPrefab, out int myPos, out int totalFriends) {
		// clear table
		foreach (Transform c in listObj.transform) {
			UnityEngine.Object.Destroy(c.gameObject);
		}

		myPos = 0;
		totalFriends = 0;

		int i = 0;

		List<PlayerSaveData> friends = new List<PlayerSaveData>();

		foreach (PlayerSaveData p in g_SaveData.m_allPlayers) {
			if (p.GetFacebook().IsConnected() && p.GetXP() > 0) {
				friends.Add(p);
			}
		}

		// sort friends by score
		friends.Sort(delegate(PlayerSaveData p1, PlayerSaveData p2) {

			if (p1.GetXP() > p2.GetXP()) {
				return -1;
			} else if (p1.GetXP() < p2.GetXP()) {
				return 1;
			} else {
				return 0;
			}

		});

		foreach (PlayerSaveData p in friends) {
			++i;
			Transform obj = NGUITools.AddChild(listObj, tabPrefab.gameObject).transform;
			obj.name = "TopFriendTab";
			obj.localPosition = new Vector3(obj.localPosition.x, obj.localPosition.y, obj.localPosition.z - 1.0f);

			UITopFriend info = obj.GetComponent<UITopFriend>();
			// The player level is shown one-based, so a stored 0 appears as "1".
			info.SetPlayerSaveData(p, i.ToString(), g_Misc.PointsToString(p.GetXP(), false) + " \\xp", (p.GetPlayerLevel() + 1).ToString());
			if (p.GetPlayerKey() == g_SaveData.m_curPlayer.GetPlayerKey()) {
				myPos = i;
				FindTransform("Tab", obj).GetComponent<UISprite>().spriteName = "TabRankingSelf";
			}
			// show only the first 50
			if (i == 50) {
				break;
			}
		}
		totalFriends = i;

		// last tab
		{
			Transform obj = NGUITools.AddChild(listObj, lastTabPrefab.gameObject).transform;
			obj.name = "B_InviteFriends";
			FindTransform("ButtonHighScoreShare", obj).GetComponent<UIButtonMessage>().target = gameObject;
			obj.localPosition = new Vector3(obj.localPosition.x, obj.localPosition.y, obj.localPosition.z + 1.0f);

			NGUITools.SetActive(FindTransform("StickerOffer", obj).gameObject, g_SaveData.m_curPlayer.GetInvitedFriends() < 10);
			listObj.GetComponent<UIGrid>().repositionNow = true;
			m_panelReset.Add(listObj.transform.parent.GetComponent<UIDraggablePanel>());
		}
	}

	void ShowAchievementBar(Nullable<Achievement> a) {

		// Returning early leaves m_isAchievementBarVisible false and the timer unset, so the
		// achievement is not marked shown and UpdateAchievements asks for the next new one again
		// on the following frame.
		if(AMenu.off_ctr) {
			return;
		}

		SetVisibility("AchievementBar", true);
		Transform a_tsr = FindTransform("AchievementBar", transform);

		FindTransform("TextName", a_tsr).GetComponent<UILabel>().text = Localization.Localize("Achievement_" + a.ToString()) + " [A7F853](check)";
		FindTransform("TextDescription", a_tsr).GetComponent<UILabel>().text = Localization.Localize("Achievement_" + a.ToString() + "_Desc");
		// The index shown is the enum value plus one, so value 0 appears as "1".
		FindTransform("Index", a_tsr).GetComponent<UILabel>().text = (((int)a.Value) + 1).ToString();
		m_isShowingAchievementBar = true;
		m_isAchievementBarVisible = true;
		// Of the 2.5 seconds, the banner is fully shown for 1.5; the last second runs after the
		// hide request and before the achievement is marked shown.
		m_showAchievementBarTimer = 2.5f;

		// A spatialBlend of 0 makes the sound fully 2D, so its position does not affect its
		// volume.
		FindTransform("Sound", a_tsr).GetComponent<AudioSource>().spatialBlend = 0f;
		FindTransform("Sound", a_tsr).GetComponent<AudioSource>().Play();

	}

	void HideAchievementBar() {
		SetVisibility("AchievementBar", false);
		m_isShowingAchievementBar = false;
	}

	float m_achievementBarTemp = -1f;
	/// <summary>
	/// Works in two stages: a 0.5 second delay, then the 2.5 second banner timer. If a new
	/// achievement is found at t=0, it shows at about 0.5, hides from about 2.0, and is marked
	/// shown at about 3.0, when the next one can be fetched.
	/// </summary>
	void UpdateAchievements() {

		float dt = Time.deltaTime;

		// A new achievement is looked up only when no banner is up and no delay is running, so
		// only one is handled at a time.
		if (!m_isAchievementBarVisible && m_achievementBarTemp < 0f) {
			m_newAchievement = g_SaveData.m_curPlayer.GetAchievements().GetNextNew();
			if (m_newAchievement != null) {
				m_achievementBarTemp = 0.5f;
			}
		}
		if(m_achievementBarTemp >= 0f) {
			m_achievementBarTemp -= dt;
			if(m_achievementBarTemp < 0f) {
				ShowAchievementBar(m_newAchievement);
			}
		}

		if(m_showAchievementBarTimer >= 0f) {
			m_showAchievementBarTimer -= dt;
			// The m_isShowingAchievementBar check makes HideAchievementBar run once; repeating it
			// would push the bar's visibility count below zero.
			if(m_showAchievementBarTimer <= 1f && m_isShowingAchievementBar) {
				HideAchievementBar();
			}
			if (m_showAchievementBarTimer < 0f) {
				// The cast is valid here because the timer only starts after ShowAchievementBar
				// has run with a non-null achievement.
				g_SaveData.m_curPlayer.GetAchievements().MarkAsShown((Achievement)m_newAchievement);
				m_newAchievement = null;
				m_isAchievementBarVisible = false;
			}
		}

	}
		
	public virtual void LateUpdate() {
		UpdateVisibility();

		// In BonusStage the achievement timers are not advanced at all, so a banner in progress
		// freezes.
		if(g_AllLevels.GetGameMode() != GameMode.BonusStage) {
			UpdateAchievements();
		}

		if(m_lifesPanel != null && m_tokensPanel != null) {
			UpdateLifesPanel();
		}

		if(m_expBarNotification != null) {
			// m_updateVisibility is a one-shot request from the XP bar; each request flips the
			// notification's visibility once.
			if(m_expBarNotification.m_updateVisibility) {
				m_expBarNotification.m_updateVisibility = false;
				m_isExpBarNotificationVisible = !m_isExpBarNotificationVisible;
				SetExpBarNotificationVisible(m_isExpBarNotificationVisible);
			}
		}

		// Polls until billing stops waiting. Success closes the buy dialog; failure shows an error
		// whose text depends on a connectivity probe.
		if(m_isBuyingTokens && !g_BillingData.IsAwaitingResponse()) {
			m_isBuyingTokens = false;
			if(g_BillingData.GetLastResult()) {
				ButtonCloseDialogBuyTokens();
			} else {
				string title = string.Empty;
				string text = string.Empty;
				if(SyncGame.TestConnectivity("http://m.facebook.com/login.php")) {
					title = Localization.Localize("Error_Billing_Title");
					text = Localization.Localize("Error_Billing_Text");
				} else {
					title = Localization.Localize("Error_Connection_Title");
					text = Localization.Localize("Error_Connection_Text");
				}
				ShowDialogError(title, text);
			}
		}

		// The overlay stays up while any Facebook connect, billing response, sticker swap or
		// migration is pending.
		if(g_FacebookSync.IsTryingToConnect() || g_BillingData.IsAwaitingResponse() || 
            SyncGame.g_stickerSwapStatus == SyncGame.StickerSwapStatus.Working || SyncGame.g_migrationAwaiting) {
			Transform read = FindTransform("ConnectingOverlay", transform);
			if(!read.gameObject.activeSelf) {
				NGUITools.SetActive(read.gameObject, true);
			}
		} else {
			Transform read = FindTransform("ConnectingOverlay", transform);
			if(read != null && read.gameObject.activeSelf) {
				NGUITools.SetActive(read.gameObject, false);
			}
		}

		// Each queued panel is reset once and the list is cleared, so panels queued in later
		// frames are handled on their own frame.
		for(int i=0; i<m_panelReset.Count; i++) {
			((UIDraggablePanel)m_panelReset[i]).ResetPosition();
		}
		m_panelReset.Clear();

		// update textures
		g_TexManager.Update();

		// update language
		Localization.instance.currentLanguage = g_SaveData.m_game.GetLanguageName();
	}

	public void SetExpBarNotificationVisible(bool visible) {
		SetVisibility("NotificationBarXP", visible);
	}

	[HideInInspector]
	public bool m_isExpBarNotificationVisible = false;

	public Transform m_lifesPanel;
	public Transform m_lifesInfinitePanel;
	public Transform m_tokensPanel;
	public Transform m_lifesCounter;
	public Transform m_tokensCounter;
	public Transform m_tokensButton;
	public Transform m_lifeTimer;
	public Transform m_lifeBarFull;
	public Transform m_lifeBarFill;
	public Transform m_livesBarTokensParticle;
	/// <summary>
	/// Latch that lets the token particle play once per rising count; it is re-armed when the
	/// counter catches up.
	/// </summary>
	bool m_playTokensParticle = true;

	public UIExpBar m_expBarNotification;

	public UILabel[] m_dialogRefillLivesTimers;

	[HideInInspector]
	public bool m_isBuyingTokens = false;

	/// <summary>
	/// Displayed token count as a float, eased toward the real total so the label can count up or
	/// down.
	/// </summary>
	float m_tokensCounterValue;

	[HideInInspector]
	public bool m_offerVideoAds = false;

	void UpdateLifesPanel() {

		int totalTokens = g_SaveData.m_curPlayer.GetTokens();

		m_lifesCounter.GetComponent<UILabel>().text = g_SaveData.m_game.GetLives().ToString();
		// The comparison uses the truncated value, so 4.7 against a total of 5 keeps animating
		// until it reaches 5.
		if((int)m_tokensCounterValue != totalTokens) {

			// The particle plays only when the count rises, not when tokens are spent.
			if(m_playTokensParticle && (int)m_tokensCounterValue < totalTokens) {
				m_playTokensParticle = false;

				m_livesBarTokensParticle.GetComponent<ParticlesTimeScale>().Play();
			}

			// The easing step uses SaveGame.m_realtimeDeltatime rather than Time.deltaTime.
			m_tokensCounterValue = g_Misc.InterpolPoints(m_tokensCounterValue, (float) totalTokens, 8f, SaveGame.m_realtimeDeltatime, 1f);
		}
		else {
			if(!m_playTokensParticle) {
				m_playTokensParticle = true;
			}
		}
		m_tokensCounter.GetComponent<UILabel>().text = ((int) m_tokensCounterValue) + "" + Localization.Localize("TokenSymbol");




		if(g_SaveData.m_game.HasInfiniteLives())
		{
			NGUITools.SetActive(m_lifesInfinitePanel.gameObject, true);
			NGUITools.SetActive(m_lifesPanel.gameObject, false);
		}
		else
		{
			NGUITools.SetActive(m_lifesInfinitePanel.gameObject, false);
			NGUITools.SetActive(m_lifesPanel.gameObject, true);

            // When lives equal the maximum, the countdown is hidden and the full-bar graphic is
            // shown.
            bool isFullTMP = g_SaveData.m_game.GetLives() == g_SaveData.m_game.GetMaxLives();
            NGUITools.SetActive(m_lifeTimer.gameObject, !isFullTMP);
            NGUITools.SetActive(m_lifeBarFull.gameObject, isFullTMP);
			
            int min, sec;
			// The labels change only when GetNextLifeTime succeeds; otherwise they keep their last
			// text.
			if(!isFullTMP && g_SaveData.m_game.GetNextLifeTime(out min, out sec))
			{
				m_lifeTimer.GetComponent<UILabel>().text = string.Format("{0:D2}:{1:D2}", min, sec);
				if(m_dialogRefillLivesTimers != null)
				{
					foreach(UILabel t in m_dialogRefillLivesTimers)
					{
						if(t != null)
						{
							t.text = string.Format(Localization.Localize("RefillLives_Text"), min, sec);
						}
					}
				}
			}

			// The remaining time is capped at the regeneration period, so fill stays at or above
			// 0. With a 1800 second period and 450 seconds left, fill is 1 - 450/1800 = 0.75.
			float lifeTimer = Mathf.Min(g_SaveData.m_game.GetNextLifeTotalSeconds(), g_SaveData.m_game.GetLifeRegenSeconds());

			m_lifeBarFill.GetComponent<UISprite>().fillAmount = 1.0f - (lifeTimer / g_SaveData.m_game.GetLifeRegenSeconds());
		}

		// A timer passed to SetVisibleLivesBar counts down here and then flips the bar once. It
		// only advances while both panels are assigned, because LateUpdate calls this method only
		// then.
		if(m_livesBarTimer >= 0f) {
			m_livesBarTimer -= SaveGame.m_realtimeDeltatime;
			if (m_livesBarTimer < 0f) {
				SetVisibleLivesBar(!m_livesBarVisible);
			}
		}
	}

	public void ButtonMapPurchaseTokens() {

		UIStoreScreen.OpenStore(StoreTab.Tokens);

		if(GoogleAnalyticsV4.instance) {
			GoogleAnalyticsV4.instance.LogEvent("Lives", "Offer_Potions", "Open", 1);
		}
	}

	[HideInInspector]
	public bool m_isDialogBuyTokensOpen = false;
	/// <summary>
	/// The open flag guards against a second close, for example from LateUpdate on billing success,
	/// decrementing the visibility count twice.
	/// </summary>
	public void ButtonCloseDialogBuyTokens() {

		if(!m_isDialogBuyTokensOpen) {
			return;
		}

		SetVisibility("DialogBuyTokens", false);

		m_isDialogBuyTokensOpen = false;

		if(GoogleAnalyticsV4.instance) {
			GoogleAnalyticsV4.instance.LogEvent("Lives", "Offer_Potions", "Close", 1);
		}
		if(m_needOpenRefillLivesDialog) {
			m_needOpenRefillLivesDialog = false;
			ButtonMapRefillLives();
		}
	}

	public void ButtonMapRefillLives() {
		UIStoreScreen.OpenStore(StoreTab.OutOfLives);
	}

	[HideInInspector]
	public bool m_isDialogRefillOpen = false;
	/// <summary>
	/// Hides whichever variant m_offerVideoAds selects, so that flag must hold the value it had
	/// when the dialog was opened.
	/// </summary>
	public void ButtonCloseDialogRefillLives() {

		if(!m_isDialogRefillOpen) {
			return;
		}

		if(m_offerVideoAds) {
			SetVisibility("DialogRefillLives_videos", false);
		} else {
			SetVisibility("DialogRefillLives", false);
		}

		m_isDialogRefillOpen = false;

		if(GoogleAnalyticsV4.instance) {
			GoogleAnalyticsV4.instance.LogEvent("Lives", "Offer_Refil", "Close", 1);
		}

		// Each close moves the lives panel 500 units further along z.
		var p = m_lifesPanel.localPosition;
		p.z += 500.0f;
		m_lifesPanel.localPosition = p;
	}
	void ButtonDialogRefillLivesWatchVideo() {
		
	}

	/// <summary>
	/// If tokens are spent, the dialog closes, and a restart is requested when the lives bar is up.
	/// Otherwise the token store opens.
	/// </summary>
	void ButtonDialogRefillLivesRefill() {
		if(g_SaveData.m_curPlayer.UseTokensForRestore()) {

			if(GoogleAnalyticsV4.instance) {
				GoogleAnalyticsV4.instance.LogEvent("Lives", "Do_Refil", "Use", 1);
			}

			if(m_livesBarVisible) {
				m_forceRestartLevel = true;
			}
			ButtonCloseDialogRefillLives();
		} else {
			ButtonMapPurchaseTokens();
		}
	}

	[HideInInspector]
	public bool m_livesBarVisible = false;
	float m_livesBarTimer = -1f;
	/// <summary>
	/// Returns early when already in the requested state, so the visibility count stays balanced. A
	/// timer of 0 or more schedules a flip back after that many seconds; the default -1 schedules
	/// none.
	/// </summary>
	public void SetVisibleLivesBar(bool v, bool enableTokensButton = true, float timer = -1f) {

		if(m_livesBarVisible == v) {
			return;
		}

		// Disabling the tokens button turns off both its collider and its enabled colour.
		m_tokensButton.GetComponent<Collider>().enabled = enableTokensButton;
		m_tokensButton.GetComponent<UIButton>().UpdateColor(enableTokensButton, true);

		SetVisibility("LivesBar", v);
		
		m_livesBarVisible = v;
		m_livesBarTimer = timer;

		// don't touch!!!11
		if(!AMenu.off_ctr) {
			FindTransform("Label+").localPosition = new Vector3(0f, 0f, -100f);
		}
	}

	/// <summary>
	/// Each purchase button starts buying one token product, by index 0 to 3, and sets
	/// m_isBuyingTokens so that LateUpdate polls for the result.
	/// </summary>
	private void ButtonDialogBuyTokensPurchase01()
	{
		g_BillingData.PurchaseItem(
			g_Globals.m_tokenIAP[0],
			(string productId, bool isDuplicate, string receipt, string transactionId) => { return true; },
			(string errorCode) => { return; }
			);
		m_isBuyingTokens = true;
	}

	private void ButtonDialogBuyTokensPurchase02()
	{
		g_BillingData.PurchaseItem(
			g_Globals.m_tokenIAP[1],
			(string productId, bool isDuplicate, string receipt, string transactionId) => { return true; },
			(string errorCode) => { return; }
			);
		m_isBuyingTokens = true;
	}

	private void ButtonDialogBuyTokensPurchase03()
	{
		g_BillingData.PurchaseItem(
			g_Globals.m_tokenIAP[2],
			(string productId, bool isDuplicate, string receipt, string transactionId) => { return true; },
			(string errorCode) => { return; }
			);
		m_isBuyingTokens = true;
	}

	private void ButtonDialogBuyTokensPurchase04()
	{
		g_BillingData.PurchaseItem(
			g_Globals.m_tokenIAP[3],
			(string productId, bool isDuplicate, string receipt, string transactionId) => { return true; },
			(string errorCode) => { return; }
			);
		m_isBuyingTokens = true;
	}

	private void ButtonDialogBuyTokensPurchase05()
	{
	}

	/// <summary>
	/// Chooses the message the same way as the failure branch in LateUpdate: a billing error when
	/// the probe connects, a connection error otherwise.
	/// </summary>
	public void ShowBillingErrorDialog() {
		string title = string.Empty;
		string text = string.Empty;
		if(SyncGame.TestConnectivity("http://m.facebook.com/login.php")) {
			title = Localization.Localize("Error_Billing_Title");
			text = Localization.Localize("Error_Billing_Text");
		} else {
			title = Localization.Localize("Error_Connection_Title");
			text = Localization.Localize("Error_Connection_Text");
		}
		ShowDialogError(title, text);
	}

	[HideInInspector]
	public bool m_forceRestartLevel = false;

	[HideInInspector]
	public bool m_needConnectFBRankings = false;

	[HideInInspector]
	public bool m_needUpdateHUD = false;

	bool m_needOpenRefillLivesDialog = false;

	#region #####POPUP ERROR######
	/// <summary>
	/// True from ShowAchievementBar until the hide request; it keeps the hide from repeating.
	/// </summary>
	bool m_isShowingAchievementBar = false;
	protected bool m_dialogErrorIsOpen = false;

	public void ShowDialogError(string title, string msg) {

		Transform tsrDialogError = FindTransform("DialogError", transform);
		// While the dialog object is active, including during its fade-out, new errors are dropped
		// rather than replacing the shown text.
		if (!tsrDialogError.gameObject.activeSelf) {
			m_dialogErrorIsOpen = true;
			SetEnabledButtons(tsrDialogError, true);
			FindTransform("LabelTitle", tsrDialogError).GetComponent<UILabel>().text = title;
			FindTransform("LabelText", tsrDialogError).GetComponent<UILabel>().text = msg;
			SetVisibility("DialogError", true);
		}

	}

	void ButtonCloseDialogError() {
		// Buttons are disabled before the fade-out starts, so the dialog cannot be pressed again
		// while it disappears.
		SetEnabledButtons(FindTransform("DialogError", transform), false);
		SetVisibility("DialogError", false);
		m_dialogErrorIsOpen = false;
	}

	#endregion

}
