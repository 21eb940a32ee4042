/*
 * Runs the in-level HUD. Start picks a tutorial mode, sets how far the control buttons may fade,
 * spends a life and sizes the energy bar. LateUpdate counts down the title timer that
 * SetVisibleTitle starts, and keeps polling Billing for the continue-token count. m_showTutorial
 * is shared state: Start sets it, and the two button-alpha methods and HideTutorial read it.
 * ShowOffersOnContinue counts continues and chooses which store tab, if any, to open.
 */
using UnityEngine;

public class UIManagerHUD : UIManager
{ 
	[HideInInspector]
	public float m_inGameTitleFadeOutTimer = -1f;
	[HideInInspector]
	public float m_lifeAnimEndScoreTimer = -1f;
	[HideInInspector]
	public float m_lifeAnimEndScoreSpeed = 2.0f;
	[HideInInspector]
	public float m_blinkLifePointTimer = -1f;
	public AnimationCurve m_curve = AnimationCurve.Linear(0, 0, 1, 1);
	
	public UILabel m_scoreLabel;
	[HideInInspector]
	public float m_scoreValue = 0f;
	[HideInInspector]
	public float m_scoreScaleUpTimer;
	
	public UILabel m_gemsLabel;
	[HideInInspector]
	public float m_gemsValue = 0f;
	[HideInInspector]
	public float m_gemsScaleUpTimer;
	
    public UILabel m_keysLabel;
	[HideInInspector]
	public float m_keysValue = 0f;
	[HideInInspector]
	public float m_keysScaleUpTimer;
	
	public UILabel m_inGameTitle;
	
	public UICheckbox[] m_hearts; 
	public Transform[] m_lifePoints;	
	[HideInInspector]
	public int m_bonusLifeTotalPoints = 0;
	[HideInInspector]
	public int m_currentHeartParticleIndex = 0;
	
	public UISprite[] m_keys;
	public UIFruitHUD m_monkeyKeysHUD = null;
	
	public GameObject m_diveTimer;
	public UILabel m_diveSeconds;
	public UISprite m_diveAmount;
	
	public GameObject m_specialTimer;
	public UILabel m_specialSeconds;
	public UISprite m_specialAmount;
	
	public UILabel m_comboLabel = null;
	public Transform m_comboTransform = null;
	public UIPanel m_comboPanel = null;
	
	public GameObject m_panelScore;
	
	public UILabel m_endOfLevelWorldName;
	public UILabel m_endOfLevelLevelNum;
	public UILabel m_endOfLevelScoreLabel;
	public GameObject m_endOfLevelShareNewHighScore;
	public GameObject m_endOfLevelNewHighScoreLabel;
	public GameObject m_endOfLevelConnectToFB;
	public UILabel m_endOfLevelLifeBonusLabel;
	[HideInInspector]
	public bool m_newHighscore;
	[HideInInspector]
	public Vector3 m_endOfLevelScoreLabelScale;
	[HideInInspector]
	public float m_endOfLevelScoreValueCur;
	[HideInInspector]
	public int m_endOfLevelScoreValueTgt = -1;
	[HideInInspector]
	public int m_endOfLevelBonusValueTgt = 0 ;
	
	public EnergyScore m_energyScore;
	public UILabel m_endOfLevelBonusCounter;
	public UILabel m_endOfLevelBonusLabel;
	[HideInInspector]
	public float m_endOfLevelBonusValueCur = -1f;
	[HideInInspector]
	public float m_newHighscoreAnimTimer = -1f;
	[HideInInspector]
	public float m_hideTutorialTimer = -1f;
	[HideInInspector]
	public bool m_updateHighscoreTab = false;
	
	[HideInInspector]
    public int m_lastEnergyCount = 0;
	
	[HideInInspector]
	public float m_scoreTimer = -1;
	
	[HideInInspector]
    public bool m_startLevel = false;
	
	/// <summary>
	/// Chosen in Start. Super pins the left and right buttons at alpha 1 and the dig button at 0.5
	/// in both alpha methods. While it is None, HideTutorial does nothing.
	/// </summary>
	[HideInInspector]
	public ShowTutorial m_showTutorial = ShowTutorial.None;
	
	[HideInInspector]
	public bool m_gameControlsVisible = false;
	
	/// <summary>
	/// Lowest alpha UpdateButtonsAlpha lets a button fade to. Start raises it to 1 for Story levels
	/// whose index is below m_levelMinAlphaStart, so buttons on early levels never fade.
	/// </summary>
	public float m_buttonsMinAlpha = 0.5f;
	public int m_levelMinAlphaStart = 5;
	
	[HideInInspector]
	public float m_buttonsAlphaDelay = 4.0f;
	/// <summary>
	/// Each button's own alpha loses deltaTime on every UpdateButtonsAlpha call and jumps back to 1
	/// while its input is held.
	/// </summary>
	float m_buttonLeftAlpha = 1f;
	float m_buttonRightAlpha = 1f;
	float m_buttonDigAlpha = 1f;
	float m_buttonActionAlpha = 1f;
	
	
	public Transform m_superTutorialDevice;
	public UILabel m_superTutorialLabelTop;
	public UILabel m_superTutorialLabelBottom;
	public UILabel m_superTutorialLabelRelease;
	public Transform m_superTutorialParticleLeft;
	public Transform m_superTutorialParticleRight;
	
	public GameObject m_buttonLeft;
	public GameObject m_buttonLeftCollider;
	public GameObject m_buttonRight;
	public GameObject m_buttonRightCollider;
	public GameObject m_buttonDig;
	public GameObject m_buttonDigCollider;
	public GameObject m_buttonAction;
	public GameObject m_buttonActionCollider;
	
	public GameObject m_loadingOverlay;
	
	[HideInInspector]
	public bool m_isLoading = false;
	
	[HideInInspector]
	public bool m_loadMainMenuScene = false;
	[HideInInspector]
	public bool m_loadTutorialsScene = false;
	[HideInInspector]
    public bool m_loadCutscene = false;

	public UIReplayKitEnd m_uiReplayKitEnd;

	[HideInInspector]
	public ScoreState m_scoreState = ScoreState.Null;
	
    private bool m_inGameTitleVis;

    // Special offers: Count the number of continues
    protected int m_continuesInARow;
    /// <summary>
    /// This count only goes up while the world reports a boss fight. Nothing in this class resets
    /// either counter.
    /// </summary>
    protected int m_bossFightContinuesInARow;

    public override void Start()
    {
        base.Start();

        // Sync is switched off for the whole time the HUD scene is running.
        SyncGame.g_syncEnabled = false;
		
        // Levels are loaded first, because every GetGameMode and GetSelLevel call below reads from
        // them.
        g_AllLevels.LoadLevels(false, false);

        m_scoreValue = 0;
        m_gemsValue = 0;
        m_keysValue = 0;
		
		m_needConnectFBRankings = !g_SaveData.m_curPlayer.GetFacebook().IsConnected();
		
        GameMode gameMode = g_AllLevels.GetGameMode();
        m_showTutorial = ShowTutorial.None;
		
		//Setup the tutorial
		SuitType suitType = g_SaveData.m_curPlayer.GetSuitType(g_Globals.m_gadget);
		// Story mode picks Super when the gadget is not Wings and either the selected index is 2
		// with level 3 still locked, or the level is non-exclusive at index 2 or higher and the
		// suit has no played levels. Example: index 5, non-exclusive, played count 0 gives Super.
		// Otherwise index 0 gives BasicMove, index 1 gives BasicButtons, and anything higher keeps
		// None.
		if (gameMode == GameMode.Story) //Force super mode
		{
			if (g_AllLevels.GetSelLevel() != null)
			{
				if (((g_Globals.m_gadget != Gadget.Wings) && 
					((g_AllLevels.GetSelLevelIndex() == 2 && !g_SaveData.m_curPlayer.GetLevel(3).IsUnlocked()) 
					|| (!g_AllLevels.GetSelLevel().IsExclusiveLevel() && g_AllLevels.GetSelLevelIndex() >= 2 && g_SaveData.m_curPlayer.GetSuitPlayedLevelsCount(g_Globals.m_gadget) == 0))))
				{
					m_showTutorial = ShowTutorial.Super;
					NGUITools.SetActive(m_superTutorialParticleLeft.gameObject, true);
					NGUITools.SetActive(m_superTutorialParticleRight.gameObject, true);
				}
				else
				{
					if (g_AllLevels.GetSelLevelIndex() <= 1)
						m_showTutorial = (g_AllLevels.GetSelLevelIndex() == 0) ? ShowTutorial.BasicMove : ShowTutorial.BasicButtons;
				}
			}
		}
		else if (gameMode == GameMode.Challenge)
		{
			// In Challenge mode, Super is shown only when this suit has no played levels, and
			// never with Wings.
			if (g_Globals.m_gadget != Gadget.Wings && g_SaveData.m_curPlayer.GetSuitPlayedLevelsCount(g_Globals.m_gadget) == 0)
			{
				m_showTutorial = ShowTutorial.Super;
				NGUITools.SetActive(m_superTutorialParticleLeft.gameObject, true);
				NGUITools.SetActive(m_superTutorialParticleRight.gameObject, true);
			}
		}
		
		//Make buttons semi transparent
		if (((gameMode == GameMode.Story) && (g_AllLevels.GetSelLevelIndex() < m_levelMinAlphaStart)))
        {
            m_buttonsMinAlpha = 1f;
		}

		m_gameControlsVisible = false;
	    m_startLevel = true;
	    m_scoreState = ScoreState.Null;
	
        //Blue overlay
	    m_loadingOverlay.SetActive(true);

        // Don't decrement a life in bonus stage.
        if (gameMode != GameMode.BonusStage)
        {
            g_SaveData.m_game.UseLife();
        }

        g_SaveData.m_curPlayer.IncTotalPlaysCount();
        g_SaveData.m_curPlayer.SetLastPlayedLevelIndex(g_AllLevels.GetSelLevelIndex());
        // Sets the starting hearts before UpgradeEnergy rebuilds the bar from the same count.
        GridWorld.m_lifeCur = g_SaveData.m_game.GetInitialHearts();
        UpgradeEnergy(g_SaveData.m_game.GetInitialHearts());
        // The division is integer division. World 1, index 7 gives 8/1 = 8. World 2, index 15
        // gives 16/2 = 8, and index 16 gives 17/2 = 8 as well. When the test fails, the static
        // skip flag keeps whatever value it already had.
        if (gameMode == GameMode.Story && ((g_AllLevels.GetSelLevelIndex() + 1) / g_AllWorlds.GetSelWorldNum()) == 8)
        {
            LevelSaveData data = g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex());
            // The cutscene skip button is enabled only when star 2 of this level is earned and
            // counts as special.
            if (data.HasStar(2) && data.IsSpecialStar(g_AllLevels.GetSelLevelIndex(), 2))
            {
                UIManagerCutscene.m_enableSkipButton = true;
            }
            else
            {
                UIManagerCutscene.m_enableSkipButton = false;
            }
        }
    }

	public override void LateUpdate()
    {
        base.LateUpdate();

		// Once the timer goes negative it stays negative, so the title is hidden once per
		// SetVisibleTitle(true).
		if (m_inGameTitleFadeOutTimer >= 0f)
		{
			m_inGameTitleFadeOutTimer -= Time.deltaTime;
			if (m_inGameTitleFadeOutTimer < 0f)
			{
				SetVisibleTitle(false);
			}
		}

        // Polled every frame until a positive count arrives. The field stays -1 until Billing has
        // a "continue" entry.
        if (m_continueTokens <= 0)
        {
            if (Billing.g_Tokens.ContainsKey("continue"))
            {
                m_continueTokens = Billing.g_Tokens["continue"];
            }
        }

    }

    public void UpgradeEnergy(int count)
    {
        m_lastEnergyCount = count;
        GridWorld.m_lifeCur = count;

        // Looks the bar up by name under the InGameHUD child on every call, so both names must
        // exist in the hierarchy.
        Transform claustro_bar = FindTransform("CircleSmall_dock", FindTransform("InGameHUD", transform));
        // The bar is 104 wide for one point and grows by 91 per extra point. Example: count 3
        // gives 104 + 273 - 91 = 286.
        float newSize = 104f + ((count * 91f) - 91f);
        claustro_bar.localScale = new Vector3(newSize, claustro_bar.localScale.y, claustro_bar.localScale.z);

        // Life-point markers at an index of count or above are hidden. A count larger than the
        // array shows all of them.
        for (int i = 0; i < m_lifePoints.Length; i++)
        {
            NGUITools.SetActive(m_lifePoints[i].gameObject, (i < count));
        }

        m_energyScore.Ajust(count);
    }

	public void UpdateButtonsAlpha (float deltaTime)
	{
		//Update current alpha of buttons
		m_buttonLeftAlpha -= deltaTime;
		m_buttonRightAlpha -= deltaTime;
		m_buttonDigAlpha -= deltaTime;
		m_buttonActionAlpha -= deltaTime;
		
		//Check if moving
		if (m_world.m_playerInstance && m_world.m_playerInstance.m_currLeft > 0.0f) m_buttonLeftAlpha = 1f;
		if (m_world.m_playerInstance && m_world.m_playerInstance.m_currRight > 0.0f) m_buttonRightAlpha = 1f;
		if (m_world.m_playerInstance && m_world.m_playerInstance.m_currDig > 0.0f) m_buttonDigAlpha = 1f; 
		if (m_world.m_playerInstance && m_world.m_playerInstance.m_currAction > 0.0f) m_buttonActionAlpha = 1f; 
		
		//Set buttons' alphas
		AnimatedAlpha[] alphasLeft = m_buttonLeft.GetComponentsInChildren<AnimatedAlpha>(true);
		foreach (AnimatedAlpha alphaLeft in alphasLeft)
            alphaLeft.alpha = (m_showTutorial != ShowTutorial.Super) ? Mathf.Max(m_buttonLeftAlpha, m_buttonsMinAlpha) : 1f;
		AnimatedAlpha[] alphasRight = m_buttonRight.GetComponentsInChildren<AnimatedAlpha>(true);
		foreach (AnimatedAlpha alphaRight in alphasRight)
            alphaRight.alpha = (m_showTutorial != ShowTutorial.Super) ? Mathf.Max(m_buttonRightAlpha, m_buttonsMinAlpha) : 1f;
		AnimatedAlpha[] alphasDig = m_buttonDig.GetComponentsInChildren<AnimatedAlpha>(true);
		foreach (AnimatedAlpha alphaDig in alphasDig)
            alphaDig.alpha =  (m_showTutorial != ShowTutorial.Super) ? Mathf.Max(m_buttonDigAlpha, m_buttonsMinAlpha) : 0.5f;
		AnimatedAlpha[] alphasAction = m_buttonAction.GetComponentsInChildren<AnimatedAlpha>(true);
		foreach (AnimatedAlpha alphaAction in alphasAction)
            alphaAction.alpha = Mathf.Max(m_buttonActionAlpha, m_buttonsMinAlpha);
	}
	
	/// <summary>
	/// Overwrites the stored per-button values, so the next UpdateButtonsAlpha decays from
	/// newAlpha. The value is applied without the m_buttonsMinAlpha floor.
	/// </summary>
	public void SetButtonsAlpha (float newAlpha)
	{
		//Overwrite current alpha of buttons
		m_buttonLeftAlpha = newAlpha;
		m_buttonRightAlpha = newAlpha;
		m_buttonDigAlpha = newAlpha;
        m_buttonActionAlpha = newAlpha;
		
		//Set buttons' alphas
		AnimatedAlpha[] alphasLeft = m_buttonLeft.GetComponentsInChildren<AnimatedAlpha>(true);
		foreach (AnimatedAlpha alphaLeft in alphasLeft) 
			alphaLeft.alpha = (m_showTutorial != ShowTutorial.Super) ? newAlpha : 1f;
		AnimatedAlpha[] alphasRight = m_buttonRight.GetComponentsInChildren<AnimatedAlpha>(true);
		foreach (AnimatedAlpha alphaRight in alphasRight) 
			alphaRight.alpha = (m_showTutorial != ShowTutorial.Super) ? newAlpha : 1f;
        AnimatedAlpha[] alphasDig = m_buttonDig.GetComponentsInChildren<AnimatedAlpha>(true);
		foreach (AnimatedAlpha alphaDig in alphasDig) 
			alphaDig.alpha = (m_showTutorial != ShowTutorial.Super) ? newAlpha : 0.5f;
		AnimatedAlpha[] alphasAction = m_buttonAction.GetComponentsInChildren<AnimatedAlpha>(true);
		foreach(AnimatedAlpha alphaAction in alphasAction) 
            alphaAction.alpha = newAlpha;
	}
	
	/// <summary>
	/// Swaps the super-tutorial prompt: the device and the top and bottom labels hide, and the
	/// release label shows.
	/// </summary>
	public void ChangeSuperTutorial ()
	{	
        NGUITools.SetActive(m_superTutorialDevice.gameObject, false);
		NGUITools.SetActive(m_superTutorialLabelTop.gameObject, false);
		NGUITools.SetActive(m_superTutorialLabelBottom.gameObject, false);
		NGUITools.SetActive(m_superTutorialLabelRelease.gameObject, true);
	}
	
	public void HideTutorial()
	{
		// Starts the hide timer only when it is idle, so repeated calls do not restart it. Bonus
		// stages and a None tutorial are ignored.
		if (g_AllLevels.GetGameMode() != GameMode.BonusStage && m_hideTutorialTimer < 0f && m_showTutorial != ShowTutorial.None)
		{
            if (m_showTutorial == ShowTutorial.BasicButtons)
            {
                // The BasicButtons tutorial waits 1.5 seconds before hiding. The other modes wait
                // 0.5 seconds.
                m_hideTutorialTimer = 1.5f;
            }
            else
            {
                m_hideTutorialTimer = 0.5f;
            }
		}
	}
		
	public void SetVisibleTitle(bool vis)
	{
		// Acts only on a change of state. Showing the title starts the 2-second countdown that
		// LateUpdate uses to hide it; hiding it leaves the timer unchanged.
		if (m_inGameTitleVis != vis)
		{
			m_inGameTitleVis = vis;
			if (vis)
			{
				m_inGameTitleFadeOutTimer = 2f;
			}
			SetVisibility("InGameTitle", vis);
		}
	}

    
	/// <summary>
	/// Button callback that goes through HideTutorial, so the same mode and timer checks apply.
	/// </summary>
	public void ButtonTutorial03Close()
	{
		HideTutorial();
	}

    /// <summary>
    /// Starts at -1 and is filled in by LateUpdate from Billing.
    /// </summary>
    protected int m_continueTokens = -1;

    /// <summary>
    /// Shows store offers after the player runs out of lives (or performs a continue).
    /// </summary>
    public void ShowOffersOnContinue()
    {
        // Counted on every call, before either offer check.
        ++m_continuesInARow;
        if (m_world != null && m_world.m_inBossFight)
        {
            ++m_bossFightContinuesInARow;
        }
        
        // The one-time offer takes priority. When m_world is null, this check is skipped and only
        // the special-offer branch can run.
        if (m_world != null && UIStoreScreen.MustShowOneTimeOffer(m_continuesInARow, m_bossFightContinuesInARow, m_world.m_inBossFight))
        {
            UIStoreScreen.OpenStore(StoreTab.OneTimeOffer, null);
        }
        else if (UIStoreScreen.CanShowSpecialOffer())
        {
            // The counter is kept in PlayerPrefs, so it carries across sessions. It goes up only
            // when a special offer can be shown.
            int count = PlayerPrefs.GetInt("ContinueSpecialOfferCount", 0) + 1;
            PlayerPrefs.SetInt("ContinueSpecialOfferCount", count);
            // Opens on every third eligible continue. Counts 1 and 2 open nothing, 3 and 6 open
            // the special-offer tab.
            if ((count % 3) == 0)
            {
                UIStoreScreen.OpenStore(StoreTab.SpecialOffer, null);
            }
        }
    }
}
