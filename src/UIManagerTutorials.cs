/*
 * Shows one tutorial screen at a time and, once the player confirms, fades a loading overlay in
 * before switching scenes. Start clears the loading flags, turns the overlay on and enters the
 * static m_startState; Update then fades the overlay out. EnterTutorialState hides the previous
 * screen through LeaveTutorialState, logs the new screen, shows it and plays a sound.
 * ButtonTutorialsOk sets m_isLoading plus one scene flag, and Update loads that scene on the frame
 * the overlay alpha reaches 1. Update also ticks life regeneration every frame.
 */
using UnityEngine;

public enum TutorialState
{
    HoldDevice,
    Star,
    SpecialStar,
    Sticker,
    SuitPower,
    Null
}

public class UIManagerTutorials : UIManager
{
    public TutorialState m_testState;
    /// <summary>
    /// Static, so it keeps its value across scene loads and is read once in Start; it defaults to
    /// Sticker.
    /// </summary>
    static public TutorialState m_startState = TutorialState.Sticker;
    /// <summary>
    /// The screen currently shown; Null means none, since no switch case matches it.
    /// </summary>
    TutorialState m_state;

    public GameObject m_loadingOverlay;
    /// <summary>
    /// Chooses the fade direction in Update: true fades the overlay in, false fades it out.
    /// </summary>
    [HideInInspector]
    public bool m_isLoading = false;
    [HideInInspector]
    public bool m_loadMainMenuScene = false;
    [HideInInspector]
    public bool m_loadGameScene = false;

    #region Star Localization
    public UILabel m_tutorialStarTitleLabel;
    public UILabel m_tutorialStarMsg1Label;
    public UILabel m_tutorialStarMsg2Label;
    public UILabel m_tutorialSpecialStarTitleLabel;
    public UILabel m_tutorialSpecialStarMsg1Label;
    public UILabel m_tutorialSpecialStarMsg2Label;
    #endregion Star Localization

    #region Sticker Localization
    public UILabel m_tutorialStickerTitleLabel;
    public UILabel m_tutorialStickerMsg1Label;    
    #endregion Sticker Localization
    #region init
    // Use this for initialization
    void Start()
    {
        base.Start();
        SyncGame.g_syncEnabled = true;

        m_isLoading = false;
        m_loadMainMenuScene = false;
        m_loadGameScene = false;
        // The overlay is switched on here; with m_isLoading false, Update lowers its panel alpha
        // to 0 and disables its collider.
        m_loadingOverlay.SetActive(true);

        // Resetting to Null first keeps EnterTutorialState from returning early, and
        // LeaveTutorialState then hides nothing because Null has no case.
        m_state = TutorialState.Null;
        EnterTutorialState(m_startState);

        // The true branch does nothing; otherwise the label under each screen's Anchor_B gets a
        // fixed text.
        if (AMenu.off_ctr)
        {

        }
        else
        {
            // GetComponentInChildren(true) includes inactive children, so hidden screens are
            // relabelled too; each path must exist in the hierarchy or Find returns null and the
            // call throws.
            transform.Find("_AppleFixer/TutorialHoldDevice/Anchor_B").GetComponentInChildren<UILabel>(true).text = "开始";
            transform.Find("_AppleFixer/TutorialStar/Anchor_B").GetComponentInChildren<UILabel>(true).text = "开始";
            transform.Find("_AppleFixer/TutorialSpecialStar/Anchor_B").GetComponentInChildren<UILabel>(true).text = "开始";
            transform.Find("_AppleFixer/TutorialSticker/Anchor_B").GetComponentInChildren<UILabel>(true).text = "开始";
            transform.Find("_AppleFixer/TutorialSuitPower/Anchor_B").GetComponentInChildren<UILabel>(true).text = "开始";      
        }
    }
    #endregion

    void OnDestroy()
    {
    }
    #region engine callbacks
    void Update()
    {
        // Runs every frame, whether or not a load is pending.
        g_SaveData.m_game.UpdateLifeRegen(GameSaveData.UpdateLifeRegenContext.MainMenu);

        if (m_isLoading)
        {
            // Enabled while loading so the overlay catches touches during the fade.
            Collider collider = m_loadingOverlay.GetComponentInChildren<Collider>();
            collider.enabled = true;

            UIPanel loadingPanel = m_loadingOverlay.GetComponentInChildren<UIPanel>();
            if (loadingPanel.alpha < 1.0f)
            {
                // Alpha rises by 2 per second, so a fade from 0 to 1 takes about 0.5 s. The scene
                // load fires only on the frame the alpha reaches 1 from below.
                loadingPanel.alpha += Time.deltaTime * 2;
                if (loadingPanel.alpha >= 1.0f)
                {
                    loadingPanel.alpha = 1.0f;
                    if (m_loadMainMenuScene)
                    {
                        // Cleared before loading so the request fires only once.
                        m_loadMainMenuScene = false;
                        Application.LoadLevel(1);
                    }
                    else if (m_loadGameScene)
                    {
                        GridWorld.ResetGameCounters();
                        m_loadGameScene = false;
                        // Build index is 2 + world − 1: world 1 loads scene 2, and world 3 loads
                        // scene 4. Index 1 is the main menu scene used above.
                        Application.LoadLevel(2 + g_AllWorlds.GetSelWorldNum() - 1);
                    }
                }
            }
        }
        else
        {
            Collider collider = m_loadingOverlay.GetComponentInChildren<Collider>();
            collider.enabled = false;

            UIPanel loadingPanel = m_loadingOverlay.GetComponentInChildren<UIPanel>();
            if (loadingPanel.alpha > 0.0f)
            {
                // Falls at the same 2 per second and is clamped to 0.
                loadingPanel.alpha -= Time.deltaTime * 2;
                if (loadingPanel.alpha < 0.0f)
                {
                    loadingPanel.alpha = 0.0f;
                }
            }
        }
    }

    #endregion engine callbacks

    #region tutorial states
    void EnterTutorialState(TutorialState newState)
    {
        // Re-entering the current state does nothing, so the sound and analytics call don't
        // repeat.
        if (m_state == newState)
            return;
        // Must run before m_state is overwritten, because it switches on the old state.
        LeaveTutorialState(newState);

        m_state = newState;

        if (GoogleAnalyticsV4.instance)
        {
            // The enum name is appended, for example "Tutorials_Star".
            GoogleAnalyticsV4.instance.LogScreen("Tutorials_" + m_state);
        }

        // Each state shows the object that shares its name and plays m_sound.m_levelDone. Entering
        // Null only hides the previous screen.
        switch (m_state)
        {
            case TutorialState.HoldDevice:
                {
                    SetVisibility("TutorialHoldDevice", true);
                    SoundMan.Play(m_sound.m_levelDone, Vector3.zero);
                    break;
                }

            case TutorialState.Star:
                {
                    SetVisibility("TutorialStar", true);
                    SoundMan.Play(m_sound.m_levelDone, Vector3.zero);
                    break;
                }
            case TutorialState.SpecialStar:
                {
                    SetVisibility("TutorialSpecialStar", true);
                    SoundMan.Play(m_sound.m_levelDone, Vector3.zero);
                    break;
                }
            case TutorialState.Sticker:
                {
                    SetVisibility("TutorialSticker", true);
                    SoundMan.Play(m_sound.m_levelDone, Vector3.zero);
                    break;
                }
            case TutorialState.SuitPower:
                {
                    SetVisibility("TutorialSuitPower", true);
                    SoundMan.Play(m_sound.m_levelDone, Vector3.zero);
                    break;
                }
        }
    }
    void LeaveTutorialState(TutorialState newState)
    {
        switch (m_state)
        {
            case TutorialState.HoldDevice:
                {
                    SetVisibility("TutorialHoldDevice", false);
                    break;
                }
            case TutorialState.Star:
                {
                    SetVisibility("TutorialStar", false);

                    break;
                }
            case TutorialState.SpecialStar:
                {
                    SetVisibility("TutorialSpecialStar", false);
                    break;
                }
            case TutorialState.Sticker:
                {
                    SetVisibility("TutorialSticker", false);
                    break;
                }
            case TutorialState.SuitPower:
                {
                    SetVisibility("TutorialSuitPower", false);
                    break;
                }
        }
    }
    #endregion tutorial states

    #region tutorials actions
    void ButtonTutorialsOk()
    {
        // HoldDevice and SuitPower go straight to the selected world's game scene. The other
        // screens return to the main menu scene.
        if(m_state == TutorialState.HoldDevice || m_state == TutorialState.SuitPower)
        {
            m_isLoading = true;
            m_loadGameScene = true;
        }
        else
        {
            // Set before loading so the main menu scene opens on the map.
            UIManagerMain.m_startState = GameState.Map;
            m_isLoading = true;
            m_loadMainMenuScene = true;
        }
    }
    #endregion
}
