/*
 * Handles the main menu's button, checkbox and dialog callbacks: each handler either changes the
 * menu state through EnterGameState, shows or hides a named dialog while keeping its matching
 * visibility flag in step, or updates saved player data and then redraws. Challenge and world
 * navigation go through the shared selection objects g_AllChallenges and g_AllWorlds, and scene
 * loads are not started here: handlers only set m_isLoading together with a scene-specific flag.
 * The numeric keypad builds a code of at most ten digits, which ProcessPromoCode sends either to
 * promo validation or to player-data migration, depending on its length. Facebook, Google Play
 * Games and analytics calls are guarded so that a missing connection or analytics instance leads
 * to a reconnect attempt or a skipped log.
 */
using System;
using GooglePlayGames;
using UnityEngine;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine.SocialPlatforms;

public partial class UIManagerMain : UIManager
{
	void ButtonSkip()
	{
        EnterGameState(GameState.Start);
	}

	void ButtonPlay()
	{
        EnterGameState(GameState.Fall);
	}

    void ButtonFBConnectStart()
    {
        // A failed connectivity check only shows an error dialog; the Facebook login is attempted
        // only when the check passes.
        if (!SyncGame.TestConnectivity("http://m.facebook.com/login.php"))
        {
            ShowDialogError(Localization.Localize("Error_Connection_Title"), Localization.Localize("Error_Connection_Text"));
        }
        else
        {
            g_FacebookSync.ConnectToFB();
            // The analytics instance can be absent, so each event is logged only when it exists;
            // this guard repeats throughout the file.
            if (GoogleAnalyticsV4.instance)
                GoogleAnalyticsV4.instance.LogEvent("FB", "Main", "Connect", 1);
        }
    }

    void ButtonAchievements()
    {
    }

    void ButtonFBDialogClose()
    {
        SetVisibility("DialogFBStart", false);
        // The flag is cleared along with hiding the dialog so the two stay in step;
        // ButtonXPBarHelp sets both back.
        m_isStartFBDialogVisible = false;
    }

    void ButtonStartChallenges()
    {
        EnterGameState(GameState.UpChallenges);
    }

    void ButtonStartEndlessMode()
    {
        EnterGameState(GameState.FallEndless);
    }

    void ButtonDailyRewardCollect()
    {
        // The open flag is cleared before the claim, so the dialog counts as closed even when
        // there is no pending reward.
        m_isDialogDailyRewardsOpen = false;
        if (SyncGame.m_dailyReward != null)
        {
            // The sound plays only when ClaimPrize reports success; the reward is cleared either
            // way, so the same reward cannot be claimed twice.
            if (SyncGame.m_dailyReward.ClaimPrize(false))
            {
                SoundMan.Play(m_sndLevelUnlocked, Vector3.zero);
            }
            SyncGame.m_dailyReward = null;
        }
        SetVisibility("DialogDailyRewards", false);
    }

    void ButtonDailyRewardCollectAds()
    {
    }

    void ButtonChineseNewYear()
    {
        m_isDialogChineseNewYearOpen = false;
        SetVisibility("ChineseNewYear", false);
    }

    void ButtonChallengeTab(GameObject sender)
    {
        ChallengesTab tab = NGUITools.FindInParents<ChallengesTab>(sender);
        // Token challenges skip the prerequisite check; any other challenge needs either no
        // previous challenge or a finished one.
        if (tab.m_challengeBase is ChallengeForTokens || tab.m_challengeBase.m_prevChallenge == null || tab.m_challengeBase.m_prevChallenge.WasFinished())
        {
            // Token challenges also skip the unlocked check, so they can always be opened and
            // later bought with tokens.
            if (tab.m_challengeBase.IsUnlocked() || tab.m_challengeBase is ChallengeForTokens)
            {
                // The selection is applied and the map opened only when SetSelChallengeNum accepts
                // the number; every failed check drops through to ResetSelInfo, which clears any
                // partial selection.
                if (g_AllChallenges.SetSelChallengeNum(tab.m_challengeBase.GetChallengeNum()))
                {
                    g_AllChallenges.SetSelChallengeBase(tab.m_challengeBase);
                    EnterGameState(GameState.ChallengesMap);
                    return;
                }
            }
        }
        g_AllChallenges.ResetSelInfo();
    }

    void ButtonUnlockChallenge()
    {
        if (g_AllChallenges.GetSelChallengeBase() is ChallengeForTokens)
        {
            ChallengeForTokens CHFT = g_AllChallenges.GetSelChallengeBase() as ChallengeForTokens;
            // Without enough tokens the store opens on the tokens tab and nothing is deducted; the
            // early return leaves the challenge locked.
            if (g_SaveData.m_curPlayer.GetTokens() < CHFT.m_tokensCost)
            {
                UIStoreScreen.OpenStore(StoreTab.Tokens);
                return;
            }

            // Tokens are deducted before Unlock, so the cost is paid exactly once for each
            // successful unlock.
            g_SaveData.m_curPlayer.DecTokens(CHFT.m_tokensCost);
            CHFT.Unlock();
        }
        else if (g_AllChallenges.GetSelChallengeBase() is ChallengeForSuit)
        {
            ChallengeForSuit CHFS = (g_AllChallenges.GetSelChallengeBase() as ChallengeForSuit);
            // The store opens only when the suit is locked both for the player and in the game's
            // suit state; if either reports it as available, the challenge proceeds as unlocked.
            if (g_SaveData.m_curPlayer.GetSuitType(CHFS.m_suitType) == SuitType.Locked)
                if (g_SaveData.m_game.GetSuitState(CHFS.m_suitType) == SuitState.Locked)
                {
                    UIStoreScreen.OpenStore(StoreTab.SuitDetails);
                    return;
                }
        }

        // Reached for every challenge type that passed the checks above, including types that are
        // neither token nor suit challenges, which go straight here.
        g_AllChallenges.GetSelChallengeBase().GetSaveData().SetOld(false);

        // Redraws the map centred on the selected challenge's order, with the unlock feedback
        // turned on.
        UpdateChallengesMap(
            g_AllChallenges.GetSelChallengeBase().m_challengeOrder,
            feedbackUnlock: true
        );
    }

    bool ButtonChallengesMapNext()
    {
        bool res;
        // Orders run from 0 to GetNumChallenges() - 1; with 5 challenges, order 4 is the last, so
        // the method returns false and nothing changes.
        if (g_AllChallenges.GetSelChallengeBase().m_challengeOrder < g_ChallengesConfig.GetNumChallenges() - 1)
        {
            // The next challenge is looked up by index in GetChallenges(true) using order + 1,
            // which relies on list position matching m_challengeOrder.
            g_AllChallenges.SetSelChallengeBase(g_ChallengesConfig.GetChallenges(true)[g_AllChallenges.GetSelChallengeBase().m_challengeOrder + 1]);
            g_AllChallenges.SetSelChallengeNum(g_AllChallenges.GetSelChallengeBase().GetChallengeNum());
            // The grid child with the same order index is centred so the texture strip follows the
            // new selection.
            m_challengeMapTextureCenter.CenterOn(m_challengeMapTextureGrid.transform.GetChild(g_AllChallenges.GetSelChallengeBase().m_challengeOrder));
            res = true;
        }
        else res = false;
        return res;
    }

    bool ButtonChallengesMapPrev()
    {
        bool res;
        // Order 0 is the first challenge, so moving back from it returns false and changes
        // nothing.
        if (g_AllChallenges.GetSelChallengeBase().m_challengeOrder > 0)
        {
            g_AllChallenges.SetSelChallengeBase(g_ChallengesConfig.GetChallenges(true)[g_AllChallenges.GetSelChallengeBase().m_challengeOrder - 1]);
            g_AllChallenges.SetSelChallengeNum(g_AllChallenges.GetSelChallengeBase().GetChallengeNum());
            m_challengeMapTextureCenter.CenterOn(m_challengeMapTextureGrid.transform.GetChild(g_AllChallenges.GetSelChallengeBase().m_challengeOrder));
            res = true;
        }
        else res = false;
        return res; 
    }

    void ButtonChallengesPortrait(GameObject sender)
    {
        // The parent's name must start with the portrait index followed by '_'; for example
        // "3_..." selects index 3, and a non-numeric prefix makes Convert.ToInt32 throw.
        string[] parts = sender.transform.parent.name.Split('_');
        int portraitIdx = Convert.ToInt32(parts[0]);

        g_AllChallenges.SetSelChallengeBase(g_ChallengesConfig.GetChallenges(true)[portraitIdx]);
        g_AllChallenges.SetSelChallengeNum(g_AllChallenges.GetSelChallengeBase().GetChallengeNum());
        m_challengeMapTextureCenter.CenterOn(m_challengeMapTextureGrid.transform.GetChild(g_AllChallenges.GetSelChallengeBase().m_challengeOrder));
    }

    void ChallengeTextureCallback()
    {
        // The first call only sets the enable flag and returns, so that first centring event
        // changes no selection; every later call does.
        if (!m_challengeTextureCallbackEnable)
        {
            m_challengeTextureCallbackEnable = true;
            return;
        }

        // Reads the index from the name of the object the centring component reports as centred,
        // using the same "index_" pattern as the portrait buttons.
        string[] parts = m_challengeMapTextureCenter.centeredObject.name.Split('_');
        int portraitIdx = Convert.ToInt32(parts[0]);

        g_AllChallenges.SetSelChallengeBase(g_ChallengesConfig.GetChallenges(true)[portraitIdx]);
        g_AllChallenges.SetSelChallengeNum(g_AllChallenges.GetSelChallengeBase().GetChallengeNum());
        // Re-centres on the chosen child, so the snapped position matches the selected challenge
        // exactly.
        m_challengeMapTextureCenter.CenterOn(m_challengeMapTextureGrid.transform.GetChild(g_AllChallenges.GetSelChallengeBase().m_challengeOrder));
    }

    void ButtonPlayEndless()
    {
        // The game mode is set before entering suit selection so the suits screen knows the run is
        // endless.
        g_AllLevels.SetGameMode(GameMode.Endless);
        EnterGameState(GameState.Suits);
    }

    void ButtonFBActionEndless()
    {
        ButtonFBConnectStart();
    }

    void ButtonEndlessInvite()
    {
        ButtonTabInviteFriends();
    }

    void ButtonSuitsEndlessPlay()
	{
        // With no lives left the refill flow opens instead, and no loading flags are set.
        if (g_SaveData.m_game.GetLives() < 1)
        {
            ButtonMapRefillLives();
            return;
        }
		g_AllLevels.m_mainMenuLevelSelected = true;
		// The endless scene is not loaded here; setting m_isLoading together with
		// m_loadEndlessScene asks for it.
		m_isLoading = true;
        m_loadEndlessScene = true;
	}

    void ButtonEndlessTutorialClose()
    {
        NGUITools.SetActive(m_endlessModeTutorialPanel.gameObject, false);
    }

	void ButtonSettings()
	{
		// The same button opens Settings or, when Settings is already showing, closes it.
		if(m_state == GameState.Settings)
		{
			ButtonCloseSettingsDialog();
		}
		else
		{
			EnterGameState(GameState.Settings);
		}
	}

    void ButtonCloseSettingsDialog()
    {
        // Does nothing outside Settings; otherwise returns to whatever state was active before
        // Settings, held in m_prevState.
        if (m_state == GameState.Settings)
        {
            EnterGameState(m_prevState);
        }
    }

    void CheckboxToggleSoundFX(bool disabled)
    {
        if (disabled)
        {
            // AudioListener.volume is Unity's master volume, so muting effects here also silences
            // every other sound the listener hears.
            AudioListener.volume = 0;
        }
        else
        {
            AudioListener.volume = 1;
        }
        // The choice is saved so it survives restarts, whichever volume was applied.
        g_SaveData.m_game.SetSoundMute(disabled);
    }

    void CheckboxToggleMusic(bool disabled)
    {
        if (disabled)
        {
            // Only the two menu song sources are changed; effects keep their volume.
            m_srcSongIntroLoop.volume = 0;
            m_srcSongMapLoop.volume = 0;
        }
        else
        {
            m_srcSongIntroLoop.volume = 1;
            m_srcSongMapLoop.volume = 1;
        }
        g_SaveData.m_game.SetMusicMute(disabled);
    }

    void ButtonRestoreIAP()
    {
        // The restore callback ignores its status, and the settings dialog closes right away
        // without waiting for the result.
        g_BillingData.RestorePurchases((bool status) =>
        {
        });
        ButtonCloseSettingsDialog();
    }

    void ButtonPromoCode()
    {
        EnterGameState(GameState.EnterCodeDialog);
    }

    void ProcessPromoCode(string promoCode)
    {
        // Keeps only digits, so separators are dropped; for example "12-34 56 78 90" becomes
        // "1234567890", ten digits, which goes to promo validation.
        string s = promoCode.ToLower();
        promoCode = string.Empty;
        for (int i = 0; i < s.Length; i++)
            if (s[i] >= '0' && s[i] <= '9')
                promoCode += s[i];

        // Ten digits is treated as a promo code, nine digits as a player-data migration code, and
        // any other length as invalid.
        if (promoCode.Length == 10)
        {
            // Validation finishes in a callback, so the code dialog may already be closed when the
            // result arrives.
            SyncGame.PromoCodeValidation(promoCode, (PromoCodeResult pcr) =>
            {
                switch (pcr)
                {
                    case PromoCodeResult.SpecialSuits:
                        // Every Gadget value whose suit tag is Special is unlocked;
                        // SuitsAssets.m_suitTags is indexed by the enum's integer value.
                        foreach (Gadget suit in Enum.GetValues(typeof(Gadget)))
                            if(SuitsAssets.m_suitTags[(int)suit] == SuitTag.Special)
                                g_SaveData.m_curPlayer.SuitUnlock(suit, true);
                        // Each reward branch saves right after changing the player data and before
                        // opening the store tab that shows the result.
                        g_SaveData.Save();
                        UIStoreScreen.OpenStore(StoreTab.PromoCodeSpecialSuits);
                        break;
                    case PromoCodeResult.Dragon:
                        g_SaveData.m_curPlayer.SuitUnlock(Gadget.Dragon, true);
                        g_SaveData.Save();
                        UIStoreScreen.OpenStore(StoreTab.PromoCodeDragon);
                        break;
                    case PromoCodeResult.Unicorn:
                        g_SaveData.m_curPlayer.SuitUnlock(Gadget.Unicorn, true);
                        g_SaveData.Save();
                        UIStoreScreen.OpenStore(StoreTab.PromoCodeUnicorn);
                        break;
                    case PromoCodeResult.Dino:
                        g_SaveData.m_curPlayer.SuitUnlock(Gadget.Dino, true);
                        g_SaveData.Save();
                        UIStoreScreen.OpenStore(StoreTab.PromoCodeDino);
                        break;
                    case PromoCodeResult.Tokens:
                        // Adds 2500 tokens through the free-token method.
                        g_SaveData.m_curPlayer.AddTokensFree(2500);
                        g_SaveData.Save();
                        UIStoreScreen.OpenStore(StoreTab.PromoCodeTokens);
                        break;
                    case PromoCodeResult.GoldenHeart:
                        g_SaveData.m_game.BuyInfiniteLives();
                        g_SaveData.Save();
                        UIStoreScreen.OpenStore(StoreTab.PromoCodeGoldenHeart);
                        break;
                    default:
                        ShowDialogError(Localization.Localize("Settings_PromoCode"), Localization.Localize("Error_Invalid_Info"));
                        break;
                }
                // Every result except Error is logged with the cleaned code, so the default branch
                // still logs any other unrecognised result value.
                if (pcr != PromoCodeResult.Error && GoogleAnalyticsV4.instance)
                    GoogleAnalyticsV4.instance.LogEvent("PromoCode", pcr.ToString(), promoCode, 1);
            });
        }
        else if (promoCode.Length == 9)
        {
            // Migration also finishes in a callback; on failure only the error dialog appears.
            SyncGame.m_instance.MigPlayerData(promoCode, (bool result) =>
            {
                if (result)
                {
                    // After a successful migration the comic-books first-open flag is cleared and
                    // every prompt is pushed back to remind-me-later before the menu resets to
                    // Start.
                    m_dialogComicBooksFirstOpen = false;
                    AskForReview.UserSelected_RemindMeLaterEvent();
                    AskForLike.UserSelected_RemindMeLaterEvent();
                    AskForSubscribe.UserSelected_RemindMeLaterEvent();
                    AskForNewGame.UserSelected_RemindMeLaterEvent();

                    // Leaves Settings first so m_prevState does not carry the menu back there,
                    // then goes to Start.
                    ButtonCloseSettingsDialog();
                    EnterGameState(GameState.Start);
                }
                else
                    ShowDialogError(Localization.Localize("Settings_PromoCode"), Localization.Localize("Error_Invalid_Info"));
            });
        }
        else
        {
            ShowDialogError(Localization.Localize("Settings_PromoCode"), Localization.Localize("Error_Invalid_Info"));
        }
    }

    void ButtonEnterCode01()
    {
        // Each digit button appends only while the code is shorter than 10 characters, which
        // matches the longest length ProcessPromoCode accepts.
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '1';
    }

    void ButtonEnterCode02()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '2';
    }

    void ButtonEnterCode03()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '3';
    }

    void ButtonEnterCode04()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '4';
    }

    void ButtonEnterCode05()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '5';
    }

    void ButtonEnterCode06()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '6';
    }

    void ButtonEnterCode07()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '7';
    }

    void ButtonEnterCode08()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '8';
    }

    void ButtonEnterCode09()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '9';
    }

    void ButtonEnterCode00()
    {
        if (m_enterPlayerCode.text.Length < 10)
            m_enterPlayerCode.text += '0';
    }

    void ButtonEnterCodeDel()
    {
        // Deleting from an empty code does nothing instead of calling Substring with a negative
        // length.
        if (m_enterPlayerCode.text.Length > 0)
            m_enterPlayerCode.text = m_enterPlayerCode.text.Substring(0, m_enterPlayerCode.text.Length - 1);
    }

    void ButtonEnterCodeOk()
    {
        // The dialog closes right after processing starts; for 9- or 10-digit codes the result
        // comes later in a callback.
        ProcessPromoCode(m_enterPlayerCode.text);
        ButtonCloseEnterCodeDialog();
    }

    void ButtonCloseEnterCodeDialog()
    {
        // Returns to Settings only from the code dialog, so this is a no-op in any other state.
        if (m_state == GameState.EnterCodeDialog)
        {
            EnterGameState(GameState.Settings);
        }
    }

    void ButtonCredits()
    {
        // The settings buttons are disabled while the credits show, so taps cannot reach the
        // hidden dialog.
        SetEnabledButtons(FindTransform("SettingsDialog"), false);
        // The name string lists two objects, and both the settings dialog and the comic books
        // panel are hidden.
        SetVisibility("SettingsDialog, ComicBooks", false);
        Transform dlgCredits = FindTransform("DialogCredits");
        TextAsset asset = (TextAsset)Resources.Load("Credits", typeof(TextAsset));
        // When no Credits text asset loads, the label keeps its existing text and the dialog still
        // opens.
        if (asset != null)
        {
            Transform panel = FindTransform("PanelClipped", dlgCredits);
            Transform label = FindTransform("LabelText", panel);
            label.GetComponent<UILabel>().text = asset.text;
        }
        SetEnabledButtons(dlgCredits, true);
        m_isCreditsDialogVisible = true;
        SetVisibility("DialogCredits", true);
    }

    void ButtonCloseCredits()
    {
        // Reverses each step of ButtonCredits: it re-enables and shows the settings, then disables
        // and hides the credits.
        SetEnabledButtons(FindTransform("SettingsDialog"), true);
        SetVisibility("SettingsDialog, ComicBooks", true);
        SetEnabledButtons(FindTransform("DialogCredits"), false);
        SetVisibility("DialogCredits", false);
        m_isCreditsDialogVisible = false;
    }

    void ButtonLanguage()
    {
        int id = g_SaveData.m_game.GetLanguageIndex();
        ++id;
        // Wraps back to the first language after the last; with 3 languages, index 2 steps to 3,
        // which is past the end, so it becomes 0.
        if (id > g_Globals.m_availableLanguages.Length - 1)
            id = 0;
        g_SaveData.m_game.SetLanguageIndex(id);
    }

    void ButtonEULA()
    {
        // Uses the same disable-and-hide pattern as the credits dialog, without a visibility flag.
        SetEnabledButtons(FindTransform("SettingsDialog"), false);
        SetVisibility("SettingsDialog, ComicBooks", false);
        SetEnabledButtons(FindTransform("DialogEULA"), true);
        SetVisibility("DialogEULA", true);
    }

    void ButtonCloseEULA()
    {
        SetEnabledButtons(FindTransform("SettingsDialog"), true);
        SetVisibility("SettingsDialog, ComicBooks", true);
        SetEnabledButtons(FindTransform("DialogEULA"), false);
        SetVisibility("DialogEULA", false);
    }

    void ButtonDisconnectFB()
    {
        // The saved Facebook link and the live session are checked separately; only when both are
        // active does this button disconnect.
        if (g_SaveData.m_curPlayer.GetFacebook().IsConnected())
        {
            // When the saved link exists but the session does not, the button reconnects instead
            // of disconnecting.
            if (!g_FacebookSync.IsConnectedToFacebook())
            {
                ButtonFBConnectStart();
                ButtonCloseSettingsDialog();
            }
            else
            {
                if (GoogleAnalyticsV4.instance)
                    GoogleAnalyticsV4.instance.LogEvent("FB", "Main", "Disconnect", 1);

                // The local player is switched in before the Facebook disconnect, and the rankings
                // are flagged to reconnect.
                g_SaveData.SetLocalPlayer();
                m_needConnectFBRankings = true;
                g_FacebookSync.DisconnectFB();
                ButtonCloseSettingsDialog();
            }
        }
        else
        {
            ButtonFBConnectStart();
            ButtonCloseSettingsDialog();
        }
    }

    void ButtonDisconnectGoogle()
    {
        // A signed-in user is signed out; otherwise the platform is configured and activated
        // before Authenticate, which is the order the Play Games plugin needs.
        if (Social.localUser.authenticated)
        {
            PlayGamesPlatform.Instance.SignOut();
            PlayerPrefs.SetInt("GPS_AutoSignIn", 0);
        }
        else
        {
            PlayGamesPlatform.InitializeInstance(SaveGame.m_configGPS);
            PlayGamesPlatform.Activate();

            Debug.Log(">>> Social.localUser.Authenticate: called <<<");
            // Authentication result arrives asynchronously and is passed to SaveGame's success or
            // failure event along with the user id or a message.
            Social.localUser.Authenticate((bool success) =>
            {
                Debug.Log(">>> Social.localUser.Authenticate: result = " + success + " <<<");
                if (success)
                    SaveGame.GPS_authenticationSucceededEvent(Social.localUser.id);
                else
                    SaveGame.GPS_authenticationFailedEvent("Social.localUser.Authenticate failed");
            });
            PlayerPrefs.SetInt("GPS_AutoSignIn", 0);
        }
        // Closes settings in both branches, without waiting for authentication to finish.
        ButtonCloseSettingsDialog();
    }

    void ButtonComicsGo()
    {
        // Resets the stored counter that this key tracks for the comic books prompt.
        PlayerPrefs.SetInt("ShowComicBooksCounter", 0);
        // The promo dialog is closed only when opened outside Settings; from Settings the settings
        // view stays as it is.
        if (m_state != GameState.Settings)
            ButtonComicsClose();

        // Opens the comics page in the external browser and passes the current language name as a
        // query parameter.
        Application.OpenURL(String.Format("http://www.game-comics.example/comics?L={0}", g_SaveData.m_game.GetLanguageName()));
    }

    void ButtonComicsClose()
    {
        m_isDialogComicBooksOpen = false;
        SetVisibility("ComicBooksPromo, ComicBooks", false);
    }

    void ButtonRankings()
    {
        EnterGameState(GameState.Achievements);
    }

    void ButtonScreenMapReturn()
    {
        // From a challenge map, return goes back to the challenge list; from any other state it
        // goes back to Start.
        if (m_state == GameState.ChallengesMap)
        {
            EnterGameState(GameState.ChallengesList);
        }
        else
        {
            EnterGameState(GameState.Start);
        }
    }

    bool ButtonMapNext()
    {
        bool res;
        // Worlds are numbered 1 to 8 here: Next works only below 8 and Prev only above 1, and each
        // returns false at its edge.
        if (g_AllWorlds.GetSelWorldNum() < 8)
        {
            // The interstitial request is made before the world number changes, and only when the
            // move is allowed.
            AMenu.mInstance.showInterstitial(6, 0);
            g_AllWorlds.SetSelWorldNum(g_AllWorlds.GetSelWorldNum() + 1);
            res = true;
        }
        else res = false;
        return res;
    }

    bool ButtonMapPrev()
    {
        bool res;
        if (g_AllWorlds.GetSelWorldNum() > 1)
        {
            AMenu.mInstance.showInterstitial(6, 1);
            g_AllWorlds.SetSelWorldNum(g_AllWorlds.GetSelWorldNum() - 1);
            res = true;
        }
        else res = false;
        return res;
    }

    void ButtonLevel(GameObject sender)
    {
        if(g_AllLevels.GetGameMode() == GameMode.Challenge)
        {
            // Get the level index encoded in the sender's name.
            g_AllLevels.m_mainMenuLevelSelected = true;
            // Characters 11 and 12 of the sender's name are parsed as the level number; for
            // example, if they are "07" the level is 7. A shorter or non-numeric name makes the
            // call throw.
            if(g_AllChallenges.SetSelLevelNum(int.Parse(sender.name.Substring(11, 2))))
            {
                // In challenge mode a rejected level number does nothing, with no dialog shown.
                EnterGameState(GameState.Suits);
            }
        }
        else if (g_AllLevels.GetGameMode() == GameMode.Story)
        {
            // Get the level index encoded in the sender's name.
            g_AllLevels.m_mainMenuLevelSelected = true;
            if (g_AllWorlds.SetSelLevelNum(int.Parse(sender.name.Substring(11, 2))))
            {
                AMenu.mInstance.showInterstitial(8, 0);
                m_levelData = g_AllLevels.GetSelLevel();

                // Level 1 while level 2 is still locked skips suit selection and starts at once
                // with no suit.
                if (m_levelData.m_levelNum == 1 && !g_SaveData.m_curPlayer.GetLevel(2).IsUnlocked())
                {
                    m_selSuitInfo = GetSuitInfo(Gadget.None);
                    ButtonSuitPlay();
                }
                else
                    EnterGameState(GameState.Suits);
            }
            else
            {
                // A story level that is not accepted shows the generic info dialog instead of
                // opening suits.
                SetVisibility("DialogGenericInfo", true);
            }
        }
    }

    void ButtonCloseScreenMapPopupUnlockLevel()
    {
        Console.Log("ButtonCloseScreenMapPopupUnlockLevel");
    }

    void ButtonCloseScreenMapPopupLevelLocked()
    {
        Console.Log("ButtonCloseScreenMapPopupLevelLocked");
    }

    void ButtonPurchaseLevel()
    {
    }

    void ButtonUnlockWorld()
    {
        // Redraws the current world's level buttons with the recently-unlocked flag, so the unlock
        // feedback plays.
        UpdateLevelButtons(g_AllWorlds.GetSelWorldNum(), recentlyUnlockWorld: true);
    }

    void ButtonXPBarTopFriends()
    {
        EnterGameState(GameState.RankingTopFriends);
    }

    void ButtonXPBarAchievements()
    {
        EnterGameState(GameState.Achievements);
        AMenu.mInstance.showInterstitial(10, 0);
    }

    void ButtonXPBarConnectFB()
    {
        ButtonFBConnectStart();
    }

    void ButtonXPBarLevelUp()
    {
        g_AllLevels.SetGameMode(GameMode.BonusStage);
        // The current state is saved before the bonus stage loads so the menu can return to it
        // afterwards.
        m_levelUpLastGameState = m_state;

        m_expBarStatic.LevelUp();
        // Like the endless play button, this only sets loading flags; m_loadBonusScene picks the
        // bonus stage.
        m_isLoading = true;
        m_loadBonusScene = true;
        AMenu.mInstance.showVideo(12, 0);
    }

    void ButtonXPBarHelp()
    {
        SetVisibility("DialogFBStart", true);
        m_isStartFBDialogVisible = true;
    }

    void ButtonTopFriendsReturn()
    {
        EnterGameState(GameState.Start);
    }

    void ButtonTopFriendsShare()
    {
        // Sharing needs both the saved Facebook link and a live session; otherwise a pending-share
        // value is set and the connect flow starts.
        if (!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
        {
            m_shareScoreOnConnect = 0.5f;
            ButtonFBConnectStart();
        }
        else
        {
            // The "{0}" placeholder is removed from the image text, since this share has no suit
            // to put in it.
            string shareImage = Localization.Localize("ShareScoreDialog_Image").Replace("{0}", string.Empty);
            g_FacebookSync.Share(Localization.Localize("ShareScoreDialog_Name"), Localization.Localize("ShareScoreDialog_Link"),
                Localization.Localize("TopFriends_Share_Caption"), string.Format(Localization.Localize("TopFriends_Share_Desc"), m_myPlaceShareTopFriends), shareImage);

            if (GoogleAnalyticsV4.instance)
                GoogleAnalyticsV4.instance.LogEvent("FB", "Main", "Share Rank", 1);
        }
    }

    void ButtonRankingsReturn()
    {
        EnterGameState(GameState.Suits);
    }

    void ButtonFBShareRanking()
    {
        if (!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
        {
            m_shareScoreOnConnect = 0.5f;
            ButtonFBConnectStart();
        }
        else
        {
            // The caption shows a 1-based level number, so selected index 0 appears as level 1,
            // and the image text is filled with the suit used for that level's high score.
            g_FacebookSync.Share(Localization.Localize("ShareScoreDialog_Name"), Localization.Localize("ShareScoreDialog_Link"),
                string.Format(Localization.Localize("ShareScoreDialog_Caption"), g_AllLevels.GetSelLevelIndex() + 1),
                string.Format(Localization.Localize("ShareScoreDialog_Desc"), g_Misc.PointsToString(g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex()).GetHighScore(), false)),
                string.Format(Localization.Localize("ShareScoreDialog_Image"), g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex()).GetHighScoreSuit()));

            if (GoogleAnalyticsV4.instance)
                GoogleAnalyticsV4.instance.LogEvent("FB", "Main", "Share Score", 1);
        }
    }

    void ButtonTabInviteFriends()
    {
        if (!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
        {
            // Uses the same pattern as sharing: without a full connection, a pending-invite value
            // is set and the connect flow starts.
            m_inviteFriendOnConnect = 0.5f;
            ButtonFBConnectStart();
        }
        else
        {
            g_FacebookSync.InviteFriend(Localization.Localize("InviteFriendsDialog_Title"), Localization.Localize("InviteFriendsDialog_Message"));

            if (GoogleAnalyticsV4.instance)
                GoogleAnalyticsV4.instance.LogEvent("FB", "Main", "Invite_Friends", 1);
        }
    }

    void ButtonAchievementsReturn()
    {
        // Returns to the state saved when the achievements screen opened, not to a fixed state.
        EnterGameState(m_prevStateAchievements);
    }

    void ButtonFBShareAchievement()
    {
        
    }


    void ButtonAchievementsGetXP(GameObject sender)
    {
        AchievementTab tab = NGUITools.FindInParents<AchievementTab>(sender);
        // The tab's XP is collected first, then the notification bar plays a fixed 1000 XP gain,
        // and then the list is rebuilt from the fresh achievements array so the collected entry
        // updates.
        tab.GetXP();
        m_expBarNotification.GiveXP(1000, m_isExpBarNotificationVisible);

        m_achievementList.parent.GetComponent<InfiniteListPopulator>().UpdateDataList(g_SaveData.m_curPlayer.GetAchievements().GetAchievementsInfoArray());
        AMenu.mInstance.showVideo(11, 0);
    }

    void ButtonAchievementsGoogle(GameObject sender)
    {
        Social.ShowAchievementsUI();
    }

    void ButtonGenericConfirmYes()
    {
        if (SyncGame.m_dataDialog != null)
        {
            // A link is opened only when it is present and not empty; either way the server dialog
            // data is cleared afterwards.
            if (SyncGame.m_dataDialog["Link"] != null && SyncGame.m_dataDialog["Link"].ToString() != String.Empty)
            {
                if (GoogleAnalyticsV4.instance)
                    GoogleAnalyticsV4.instance.LogEvent("Announcement", "OpenURL", SyncGame.m_dataDialog["Link"].ToString(), 1);
                Application.OpenURL(SyncGame.m_dataDialog["Link"].ToString());
            }
            SyncGame.m_dataDialog = null;
        }
        SetVisibility("DialogGenericConfirm", false);
        m_isDialogFromServerOpen = false;
    }

    void ButtonGenericConfirmNo()
    {
        // No and Close both drop the server dialog data without opening anything.
        SyncGame.m_dataDialog = null;
        SetVisibility("DialogGenericConfirm", false);
        m_isDialogFromServerOpen = false;
    }

    void ButtonGenericConfirmClose()
    {
        SyncGame.m_dataDialog = null;
        SetVisibility("DialogGenericConfirm", false);
        m_isDialogFromServerOpen = false;
    }

    void ButtonGenericInfoClose()
    {
        SetVisibility("DialogGenericInfo", false);
    }

    bool OpenAskForReviewDialog()
    {
        // Returns whether the dialog was shown, so callers can tell if a prompt is now on screen.
        if (AskForReview.TestIfMustShowDialogNow())
        {
            m_isAskForReviewDialogVisible = true;
            SetVisibility("DialogAskForReview", true);

            SoundMan.Play(m_sndAskForReview, transform.position);
            return true;
        }
        else return false;
    }

    void ButtonAskForReviewYes()
    {
        if (GoogleAnalyticsV4.instance)
            GoogleAnalyticsV4.instance.LogEvent("AskForReview", "Selected", "Yes", 1);
        SetVisibility("DialogAskForReview", false);
        m_isAskForReviewDialogVisible = false;
        // Every answer handler logs the choice, hides the dialog, clears its visibility flag and
        // then records the answer, so the dialog flag and the prompt's schedule stay in step.
        AskForReview.UserSelected_Yes();
    }

    void ButtonAskForReviewNo()
    {
        if (GoogleAnalyticsV4.instance)
            GoogleAnalyticsV4.instance.LogEvent("AskForReview", "Selected", "No", 1);
        SetVisibility("DialogAskForReview", false);
        m_isAskForReviewDialogVisible = false;
        AskForReview.UserSelected_DontAskAgain();
    }

    void ButtonAskForReviewLater()
    {
        if (GoogleAnalyticsV4.instance)
            GoogleAnalyticsV4.instance.LogEvent("AskForReview", "Selected", "Later", 1);
        SetVisibility("DialogAskForReview", false);
        m_isAskForReviewDialogVisible = false;
        AskForReview.UserSelected_RemindMeLaterEvent();
    }

    bool OpenAskForLikeDialog()
    {
        // The like prompt also requires AMenu.off_ctr as well as its own timing test.
        if (AskForLike.TestIfMustShowDialogNow() && AMenu.off_ctr)
        {
            m_isAskForLikeDialogVisible = true;
            SetVisibility("DialogAskForLike", true);

            SoundMan.Play(m_sndAskForLike, transform.position);
            return true;
        }
        else return false;
    }

    void ButtonAskForLikeYes()
    {
        if (GoogleAnalyticsV4.instance)
            GoogleAnalyticsV4.instance.LogEvent("AskForLike", "Selected", "Yes", 1);
        SetVisibility("DialogAskForLike", false);
        m_isAskForLikeDialogVisible = false;
        AskForLike.UserSelected_Yes();
    }

    void ButtonAskForLikeNo()
    {
        if (GoogleAnalyticsV4.instance)
            GoogleAnalyticsV4.instance.LogEvent("AskForLike", "Selected", "No", 1);
        SetVisibility("DialogAskForLike", false);
        m_isAskForLikeDialogVisible = false;
        AskForLike.UserSelected_DontAskAgain();
    }

    void ButtonAskForLikeLater()
    {
        if (GoogleAnalyticsV4.instance)
            GoogleAnalyticsV4.instance.LogEvent("AskForLike", "Selected", "Later", 1);
        SetVisibility("DialogAskForLike", false);
        m_isAskForLikeDialogVisible = false;
        AskForLike.UserSelected_RemindMeLaterEvent();
    }

    bool OpenAskForSubscribeDialog()
    {
        // Follows the same show-and-flag pattern as the review prompt, with its own sound.
        if (AskForSubscribe.TestIfMustShowDialogNow())
        {
            m_isAskForSubscribeDialogVisible = true;
            SetVisibility("DialogAskForSubscribe", true);

            SoundMan.Play(m_sndAskForSubscribe, transform.position);
            return true;
        }
        else return false;
    }

    void ButtonAskForSubscribeYes()
    {
        if (GoogleAnalyticsV4.instance)
            GoogleAnalyticsV4.instance.LogEvent("AskForSubscribe", "Selected", "Yes", 1);
        SetVisibility("DialogAskForSubscribe", false);
        m_isAskForSubscribeDialogVisible = false;
        AskForSubscribe.UserSelected_Yes();
    }

    void ButtonAskForSubscribeNo()
    {
        // Declining records don't-ask-again, unlike Later, which only postpones the prompt.
        if (GoogleAnalyticsV4.instance)
            GoogleAnalyticsV4.instance.LogEvent("AskForSubscribe", "Selected", "No", 1);
        SetVisibility("DialogAskForSubscribe", false);
        m_isAskForSubscribeDialogVisible = false;
        AskForSubscribe.UserSelected_DontAskAgain();
    }
}
