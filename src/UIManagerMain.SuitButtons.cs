/*
 * Handles the main menu's buttons for the subscribe and new-game prompts, the suit screens, the
 * album and the quit and sign-in callbacks. Each dialog handler logs the choice to analytics if an
 * instance exists, hides the dialog, clears its visibility flag and reports the choice to the
 * prompt's logic. ButtonSuitHelp sets m_selSuitInfo, and the play and purchase handlers then read
 * it. Handlers that change scene set m_isLoading plus one load flag rather than loading the scene
 * themselves.
 */
using UnityEngine;

public partial class UIManagerMain : UIManager
{
    #region ask for subscribe
    void ButtonAskForSubscribeLater()
    {
        // Logging is skipped when no analytics instance exists, so the dialog still closes without
        // it.
        if (GoogleAnalyticsV4.instance)
        {
            GoogleAnalyticsV4.instance.LogEvent("AskForSubscribe", "Selected", "Later", (long)1);
        }

        SetVisibility("DialogAskForSubscribe", false);
        // The flag is kept in step with the dialog's visibility so other code can tell it is
        // closed.
        m_isAskForSubscribeDialogVisible = false;
        AskForSubscribe.UserSelected_RemindMeLaterEvent();
    }
    #endregion
    #region ask for new game 
    bool OpenAskForNewGameDialog()
    {
        // Returns false without touching the UI when the prompt is not due, so the caller knows
        // whether a dialog opened.
        if (AskForNewGame.TestIfMustShowDialogNow())
        {
            m_isAskForNewGameDialogVisible = true;

            // A game with an empty URL is skipped by advancing once, and the text, banner and
            // later analytics events all use the game chosen after that step.
            if (AskForNewGame.GetNewGameURL(AskForNewGame.GetNewGameToShow()).Length == 0)
            {
                AskForNewGame.SeekNextGameToShow();
            }

            m_askForNewGameDesc.text = Localization.Localize("NewGame_Desc" + AskForNewGame.GetNewGameToShow().ToString());
            // The game index wraps onto the banner array, e.g. game 5 with 3 banners shows banner
            // 2. The array must not be empty.
            m_askForNewGameTex.mainTexture = m_askForNewGameBanners[(int)AskForNewGame.GetNewGameToShow() % m_askForNewGameBanners.Length];
            SetVisibility("DialogAskForNewGame", true);

            SoundMan.Play(m_sndAskForNewGame, transform.position);
            return true;
        }
        else
        {
            return false;
        }
    }

    void ButtonAskForNewGameYes()
    {
        if (GoogleAnalyticsV4.instance)
        {
            // The game id is part of the event name, so each advertised game's answers are counted
            // apart.
            GoogleAnalyticsV4.instance.LogEvent("AskForNewGame_" + AskForNewGame.GetNewGameToShow().ToString(), "Selected", "Yes", (long)1);
        }

        SetVisibility("DialogAskForNewGame", false);
        m_isAskForNewGameDialogVisible = false;
        // The Yes, No and Later handlers differ only in the label logged and the result reported.
        AskForNewGame.UserSelected_Yes();
    }

    void ButtonAskForNewGameNo()
    {
        if (GoogleAnalyticsV4.instance)
        {
            GoogleAnalyticsV4.instance.LogEvent("AskForNewGame_" + AskForNewGame.GetNewGameToShow().ToString(), "Selected", "No", (long)1);
        }

        SetVisibility("DialogAskForNewGame", false);
        m_isAskForNewGameDialogVisible = false;
        AskForNewGame.UserSelected_DontAskAgain();
    }

    void ButtonAskForNewGameLater()
    {
        if (GoogleAnalyticsV4.instance)
        {
            GoogleAnalyticsV4.instance.LogEvent("AskForNewGame_" + AskForNewGame.GetNewGameToShow().ToString(), "Selected", "Later", (long)1);
        }

        SetVisibility("DialogAskForNewGame", false);
        m_isAskForNewGameDialogVisible = false;
        AskForNewGame.UserSelected_RemindMeLaterEvent();
    }

    #endregion

    #region suits
    void ButtonSuitsLevelSelect()
    {
        // Any mode other than Story or Challenge opens the endless screen.
        if (g_AllLevels.GetGameMode() == GameMode.Story)
        {
            EnterGameState(GameState.Map);
        }
        else if (g_AllLevels.GetGameMode() == GameMode.Challenge)
        {
            EnterGameState(GameState.ChallengesMap);
        }
        else
        {
            EnterGameState(GameState.EndlessMode);
        }
    }

    void ButtonSuitScreenPlay()
    {
        ButtonSuitPlay();   // Click on Play symbol
    }
    void ButtonSuitScreenSelect()
    {
        bool isNew = (g_SaveData.m_game.GetSuitState(m_selSuitInfo.m_gadget) == SuitState.UnlockedNew);
        // isNew is read from the save data before SuitCardPressed runs, and the card's return
        // value decides m_updateEndlessButton.
        m_updateEndlessButton = m_selSuitInfo.GetComponent<UISuitCard>().SuitCardPressed(g_SaveData.m_game.IsSuitSelected(m_selSuitInfo.m_gadget), isNew);
    }

    void ButtonSuitsLevelRanking()
    {
        EnterGameState(GameState.RankingsLevel);
    }

    void ButtonSuitHelp(GameObject sender)
    {
        // The sender is either the suit object or a control two levels below it, so without a
        // SuitInfo its grandparent is used.
        Transform tSuit = (sender.GetComponent<SuitInfo>() == null) ? sender.transform.parent.parent : sender.transform;

        m_selSuitInfo = tSuit.GetComponent<SuitInfo>();
        // The suit screen for the current mode is rebuilt only after a purchase, and nothing is
        // rebuilt for an unlisted mode.
        UIStoreScreen.OpenStore(StoreTab.SuitDetails, delegate(bool didPurchase)
        {
            if (didPurchase)
            {
                if (g_AllLevels.GetGameMode() == GameMode.Story)
                {
                    ScreenSuitsStory();
                }
                else if (g_AllLevels.GetGameMode() == GameMode.Challenge)
                {
                    ScreenSuitsChallenge();
                }
                else if (g_AllLevels.GetGameMode() == GameMode.Endless)
                {
                    ScreenSuitsEndless();
                }
            }
        });
    }
     
    void ButtonSuitSelect(GameObject sender)
    {
        ButtonSuitHelp(sender);
    }

    void ButtonPurchaseSuit()
    {
    }

    void ButtonSuitPlay()
    {
        // With no lives left, the refill flow opens and neither the gadget nor the scene changes.
        if (g_SaveData.m_game.GetLives() < 1)
        {
            ButtonMapRefillLives();
            return;
        }

        g_Globals.m_gadget = m_selSuitInfo.m_gadget;
        if (g_AllLevels.GetGameMode() == GameMode.Challenge)
        {
            // Challenge mode loads the game at once and skips the tutorial checks.
            g_SaveData.m_game.SetLastSelSuit(m_selSuitInfo.m_gadget);

            m_isLoading = true;
            m_loadGameScene = true;
        }
        else if (AMenu.off_ctr && g_AllLevels.GetSelLevelIndex() == 0 && !g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex() + 1).IsUnlocked())
        {
            // When AMenu.off_ctr is set, level 0 or 1 with the next level still locked opens the
            // tutorial at the matching step. These branches do not save the last selected suit.
            UIManagerTutorials.m_startState = TutorialState.HoldDevice;
            m_isLoading = true;
            m_loadTutorialsScene = true;
        }
        else if (AMenu.off_ctr && g_AllLevels.GetSelLevelIndex() == 1 && !g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex() + 1).IsUnlocked())
        {
            UIManagerTutorials.m_startState = TutorialState.SuitPower;
            m_isLoading = true;
            m_loadTutorialsScene = true;
        }
        else
        {
            g_SaveData.m_game.SetLastSelSuit(m_selSuitInfo.m_gadget);

            m_isLoading = true;
            m_loadGameScene = true;
        }
    }

    void ButtonPurchaseScreenSuitDialogHelp()
    {
        // The stage flag is passed to ExchangeItem along with the suit's unlock id.
        bool isSecondStageSuit = (m_storySuitTutorial == StorySuitTutorial.Stage_2);

        // Is enough tokens ?
        if (g_BillingData.ExchangeItem("unlock_" + SuitsAssets.m_suitIAP[(int)m_selSuitInfo.m_gadget], isSecondStageSuit))
        {
            m_didExchangeTokensForSuit = true;
            m_userPurchasedSuit = true;
        }
        else
        {
            // treasury isn't enough tokens see to shop
            m_didExchangeTokensForSuit = false;
            // When the exchange fails, the token store opens and m_userPurchasedSuit is left
            // unchanged.
            UIStoreScreen.OpenStore(StoreTab.Tokens, null);
        }
    }

    public void ButtonPurchaseScreenUnlockAll()
    {
        // call to google store
        PurchaseResultOk okResult = delegate(string productId, bool isDuplicate, string receipt, string transactionId)
        {
            // The success callback only returns true, and the error callback ignores the code.
            return true;
        };
        PurchaseResultError errorResult = delegate(string errorCode)
        {
            return;
        };
        g_BillingData.PurchaseItem("suit7_all", okResult, errorResult);

        // The flag is set after PurchaseItem returns, whichever callback ran.
        m_userPurchasedSuit = true;
    }

    void ButtonCloseScreenSuitDialogHelp()
    {
        EnterGameState(GameState.Suits);
    }
    #endregion 
    void ButtonAlbum()
    {
        // Go to Album Scene
        m_isLoading = true;
        m_loadAlbumScene = true;
    }

    void ButtonMigrationOk()
    {
    }

    /// <summary>
    /// Sorts by endless record from highest to lowest: with records 10 and 20, p2 is larger, so 1
    /// is returned and 20 comes first.
    /// </summary>
    static int CompareEndlessRecords(PlayerSaveData p1, PlayerSaveData p2) { return p1.GetEndlessRecord() == p2.GetEndlessRecord() ? 0 : (p2.GetEndlessRecord() > p1.GetEndlessRecord() ? 1 : -1); }
    static void OnSocialAuthenticated(bool success)
    {
        if (success)
        {
            // On success the local user's id goes to the save system.
            SaveGame.GPS_authenticationSucceededEvent(Social.localUser.id);
        }
        else
        {
            SaveGame.GPS_authenticationFailedEvent("Social.localUser.Authenticate failed");
        }
    }
    /// <summary>
    /// The app quits only when the user confirms.
    /// </summary>
    static void OnQuitConfirmed(bool ok) { if (ok) { Application.Quit(); } }
    public void OnGUI()
    {
        // The label is drawn only on the start screen. OnGUI can run several times a frame, so a
        // new style is built on each call.
        if (m_state == GameState.Start)
        {
            GUIStyle _textstyle = new GUIStyle();
            _textstyle.fontSize = 30;
            _textstyle.normal.textColor = new Color(1, 1, 1);
            // The label starts at the horizontal centre, 30 pixels above the bottom edge, in a 200
            // by 30 box.
            GUI.Label(new Rect( Screen.width * 0.5f, Screen.height - 30,  200, 30), "客服QQ:123456789", _textstyle);
        }
    }
}
