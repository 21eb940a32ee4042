/*
 * Runs the main-menu scene. Start locks the screen to portrait, loads level data, creates the two
 * music sources, applies the saved mute settings, prepares the loading overlay, picks the selected
 * world, drops blocked suit prefabs and enters m_startState. Each frame, Update pauses or resumes
 * the intro song with the game-pause flag, advances the state machine, regenerates lives and fades
 * the overlay. When a load flag is set, the overlay fades to opaque and then the matching scene
 * loads. LateUpdate places the main camera for the current m_state. Two fill methods rebuild the
 * achievement list and the endless-mode ranking grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class UIManagerMain : UIManager
{
    /// <summary>
    /// Current menu state. Start resets it to Null before the first EnterGameState call, and the
    /// camera placement in LateUpdate is switched on it.
    /// </summary>
    private GameState m_state = GameState.Null;
    private GameState m_prevState;
    private GameState m_prevStateAchievements;

    public bool m_detectFlick = true;
    private bool m_centerSuitList = true;
    private float m_suitPurchasedTimer = -1;
    private float m_dailyRewardTimer = -1;
    private bool m_showEndlessSuitTutorial = true;
    public static StorySuitTutorial m_storySuitTutorial;

    private bool m_askForConnectToFB = true;
    private bool m_updateEndlessButton = true;
    
    //
    // Sounds
    //
    public AudioClip m_sndLevelUnlocked;
    public AudioClip m_sndFlick;
    public AudioClip m_sndAskForReview;
    public AudioClip m_sndAskForLike;
    public AudioClip m_sndAskForSubscribe;
    public AudioClip m_sndAskForNewGame;
    public AudioClip m_sndApplause;

    //
    // World board
    //
    public UIExpBar m_expBarStatic;
    public UILabel m_mapWorldName;
    public UITexture m_mapWorldArt;
    public UIPanel m_mapWorldLevels;
    public Transform[] m_mapLevelButtons;
    public Transform[] m_mapLevelPods;
    public Texture2D m_mapDefaultFBPicture;
    public UIButton m_mapNextButton;
    public UIButton m_mapPrevButton;
    public Transform m_mapUnlockWorldParticle;
    public Transform m_mapStickersPackCounter;
    public Transform m_mapAchievementsCounter;
    public UIPanel m_mapWorldLockedLevels;
    public UIPanel m_mapWorldUnlockLevels;
    public Transform m_mapAlbumBalloon;

    //
    // Challenges Board
    //
    public UILabel m_challengeMapTitle;
    public UIGrid m_challengeMapTextureGrid;
    public UICenterOnChild m_challengeMapTextureCenter;
    public Transform m_challengeMapTexturePrefab;

    public ParticleSystem m_challengeMapUnlockParticles;
    public Transform m_challengeMapUnlock;
    public Transform m_challengeMapUnlockLocker; // lock sprite of Unlock panel with token button
    public Transform m_challengeMapUnlockToken;
    public UILabel m_challengeMapUnlockTokenLabel;
    public UILabel m_challengeMapUnlockTokenPriceLabel;
    public Transform m_challengeMapUnlockOther;
    public UILabel m_challengeMapUnlockOtherLabel;
    public Transform m_challengeMapLocked;
    public UILabel m_challengeMapLockedLabel;

    public Transform m_challengeMapLevels;
    public UIButton m_challengeMapNextButton;
    public UIButton m_challengeMapPrevButton;

    /// <summary>
    /// Negative values here are the initial values set at declaration.
    /// </summary>
    private float m_levelUnlockTimer = -1f;
    private int m_levelUnlockWorld = -1;
    private float m_worldUnlockTimer = -1f;
    private int m_lastWorldArt = -1;

    private Transform m_levelUnlockButton;
    private int m_indexLevelButton;
    private bool m_isExclusiveLevel;
    private bool m_currentWorldIsDone;

    //
    // Suits
    //
    public Transform[] m_suitPrefabs;
    public Transform m_suitsList;
    public Transform m_suitsFreePassBG;
    String m_suitsFreePassText;
    public Transform m_suitsBlockingBG;
    public Color m_suitCardBgColorNormal;
    public Color m_suitCardBgColorDisabled;
    public Color m_suitCardBorderColorNormal;
    public Color m_suitCardBorderColorSpecial;
    public Color m_suitCardBorderColorDisabled;
    public Transform m_suitsRankingLevelButton;
    public Transform m_suitsEndlessButton;
    public Transform m_suitsEndlessBaloonHelp;
    public Transform m_suitsScreenStars;
    public Transform m_suitStickerCheck;
    public Transform m_suitsTutorialDialog;
    public Transform m_btCloseSuitsTutorialDialog;

    //
    // Top friends
    //
    public GameObject m_topFriendsGrid;
    public UIPanel m_topFriendsPanel;
    public GameObject m_topFriendsTabPrefab;
    public GameObject m_topRankingPlayerPrefab;
    public GameObject m_topRankingLastItemPrefab;
    public GameObject m_topRankingGrid;
    public Transform m_rankingsDockTitle;
    public UIPanel m_rankingsPanel;

    //
    // Intro story (5 panels start)
    //
    public GameObject m_introStoryMain;
    public Animation m_introStoryMainAnim;
    public ParticleSystem m_initialStars;
    public AnimCameraTakes m_introAnimCameraTakes;

    //
    // Switching camera at transition
    //
    public Animation m_mapMovement;
    public Transform m_startStoryButton;
    public Transform m_startChallengesButton;
    public Transform m_startChallengesCounterPanel;
    public Transform m_startChallengesCounterLabel;
    public Transform m_startEndlessButton;
    public Transform m_startCameraHelper;
    public Transform m_restartCameraHelper;
    public Transform m_mapCameraFall;
    public Transform m_mapCameraFallInfinite;
    public Transform m_mapCameraHelper;
    public Transform m_mapCameraUpChallenges;
    public Transform m_mapDialog;
    public Transform m_achievementList;
    public Transform m_achievementTab;
    public Transform m_achievementTabNew;
    public Transform m_achievementPercent;
    public Vector3 m_achievementListPos;
    public Transform m_achievementGoogleButton;
    public UIPanel m_achievementPanel;
    public Transform m_challengesGrid;
    public Transform m_challengesTabPrefab;
    public Transform m_endlessModeTutorialPanel;
    public Transform m_endlessModeFriendGrid;
    public Transform m_endlessModeFriendTab;
    public Transform m_endlessTabEnderPrefab;
    public UISprite m_endlessModeBGGlass;
    public UIPanel m_endlessModeScrollView;
    /// <summary>
    /// Index of the first non-null achievement entry, worked out by FillAchievementsList and passed
    /// to the list populator as the starting item.
    /// </summary>
    private int m_uiScrollViewShowItemIndex;
    /// <summary>
    /// Frame countdown for the achievements list. FillAchievementsList sets it to 2, and LateUpdate
    /// repositions the grid only when it equals 2, then decrements it every frame.
    /// </summary>
    private int m_uiScrollViewResetCounter;

    //
    // One of four states
    //
    private static int m_mapMovementCurWorld = -1;
    private static bool m_mapMovementIsMoving = false;

    //
    // First start page with auto or press a button change
    //
    public GameObject m_characterIntro;
    public GameObject m_characterMap;
    public Animation[] m_introAnimations;
    public Animator[] m_introAnimators;
    public AnimSounds m_introAnimSounds;
    int m_mapCurAnimWorld;
    int m_mapStaAnimWorld;
    float m_mapDirAnimWorld;
    float m_mapEfxAnimWorld;
    int m_mapTgtAnimWorld;

    //
    // Settings
    //
    public Transform m_settingsBorder;
    public Transform m_settingsBG;
    public Transform m_settingsButtonFB;
    public Transform m_settingsButtonGoogle;
    public Transform m_settingsButtonRestorePurchases;
    public Transform m_settingsButtonPlayerCode;
    public Transform m_comicBooksCloseButton; // NOTE used for all 4 stickers.
    bool m_isDialogComicBooksOpen = false;
    static bool m_dialogComicBooksFirstOpen = true;
    public UILabel m_migrationPlayerCode;
    public UILabel m_enterPlayerCode;

    //
    // Loading sequence
    //
    public GameObject m_loadingOverlay;
    [HideInInspector]
    public static GameState m_startState = GameState.Start;
    [HideInInspector]
    public static Color m_colorOverlay = Color.white;
    private bool m_isLoading = false;
    private bool m_loadGameScene = false;
    private bool m_loadAlbumScene = false;
    private bool m_loadTutorialsScene = false;
    private bool m_loadBonusScene = false;
    private bool m_loadEndlessScene = false;
    private LevelData m_levelData;

    //
    // Song
    //
    public AudioClip m_songIntro;
    public AudioClip m_songMap;
    /// <summary>
    /// Created in Start and set not to loop. Update pauses and resumes it around the game-pause
    /// flag.
    /// </summary>
    private AudioSource m_srcSongIntroLoop;
    /// <summary>
    /// Created in Start and set to loop.
    /// </summary>
    private AudioSource m_srcSongMapLoop;
    private int m_startIntroSongCount;
    public String m_worldLockedMessage;

    public int m_characterMapDir;
    public int m_characterMapPastDir;

    private bool m_userPurchasedSuit;
    private bool m_didExchangeTokensForSuit;

    //
    // Album balloon
    //
    [HideInInspector]
    public static bool m_showAlbumBalloon;

    private GameObject m_introButtonSkip;
    private bool m_isDialogFromServerOpen = false;
    private bool m_isDialogDailyRewardsOpen = false;

    /// <summary>
    /// Static, so the total-runs counter is incremented only on the first Start after launch, not
    /// on every return to this scene.
    /// </summary>
    private static bool m_firstStart = true;

    //
    // Extra  dialogs
    //
    private bool m_isAskForReviewDialogVisible = false;
    private bool m_isAskForLikeDialogVisible = false;
    private bool m_isAskForSubscribeDialogVisible = false;
    private bool m_isAskForNewGameDialogVisible = false;
    private bool m_isCreditsDialogVisible = false;

    private bool m_isStartFBDialogVisible = false;

    public UILabel m_askForNewGameDesc;
    public UITexture m_askForNewGameTex;
    public Texture2D[] m_askForNewGameBanners;
    public Texture2D[] m_askForNewGameIcons;

    //
    // Chinese New Year screen
    //
    public GameObject m_chineseNewYearScreen;
    public UILabel m_chineseNewYearLabelTitle;
    public UILabel m_chineseNewYearLabelMessage;
    public UILabel m_chineseNewYearLabelButton;
    public UIButton m_chineseNewYearButton;
    public GameObject m_chineseNewYearBefore8Feb;
    public GameObject m_chineseNewYearAfter8Feb;
    public Transform m_chineseNewYearParticlesTokens;
    bool m_isDialogChineseNewYearOpen = false;
    static bool m_dialogChineseNewYearFirstOpen = true;

    private int m_myPlaceShareTopFriends;
    private bool m_repositionChallengesGrid = false;

    private bool m_challengeTextureCallbackEnable = true;

    static int m_lastRequestDailyRewardsDay = -1; // current day of the year for client request

    // Suit expiration offer.
    public static Gadget m_showUnlockSuitOffer = Gadget.None;
    public static bool m_canShowAdvertising = false;

    //
    // Invite friends
    //
    public string m_inviteFriendsMsg;
    public string m_inviteFriendsTitle;

    // Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
    public override void Start()
    {
        // Base initialisation runs first, before any menu state is touched.
        base.Start();

        // When this flag is set, whatever start state was stored earlier is replaced with the
        // plain Start state.
        if (AMenu.off_ctr)
        {
            m_startState = GameState.Start;
        }

        SyncGame.g_syncEnabled = true;

        // Fixes the screen to portrait and turns off every auto-rotation direction, so the device
        // cannot rotate the menu.
        Screen.orientation = ScreenOrientation.Portrait;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToLandscapeLeft = false;

        // Level data must be loaded before the selected world is derived below.
        g_AllLevels.LoadLevels(false, false);

        foreach (Animation anim in m_introAnimations)
        {
            // AlwaysAnimate keeps these intro animations playing even when their renderers are off
            // screen.
            anim.cullingType = AnimationCullingType.AlwaysAnimate;
        }

        //
        // Create intro and map song looper audio sources
        //
        m_srcSongIntroLoop = gameObject.AddComponent<AudioSource>();
        // The intro clip plays once (loop is false), while the map clip below loops. A
        // spatialBlend of 0 makes both sources play as 2D, unaffected by listener position.
        m_srcSongIntroLoop.clip = m_songIntro;
        m_srcSongIntroLoop.loop = false;
        m_srcSongIntroLoop.volume = 1.0f;
        m_srcSongIntroLoop.spatialBlend = 0;

        m_srcSongMapLoop = gameObject.AddComponent<AudioSource>();
        m_srcSongMapLoop.clip = m_songMap;
        m_srcSongMapLoop.loop = true;
        m_srcSongMapLoop.volume = 1.0f;
        m_srcSongMapLoop.spatialBlend = 0;

        // Initial mute state
        CheckboxToggleSoundFX(g_SaveData.m_game.IsSoundMute());
        CheckboxToggleMusic(g_SaveData.m_game.IsMusicMute());

        //
        // Initial loading overlay state
        //
        NGUITools.SetActive(m_loadingOverlay.gameObject, true);
        // When entering the Intro state, the overlay panel starts fully transparent, so the intro
        // is not covered by a fade-out.
        if (m_startState == GameState.Intro)
        {
            m_loadingOverlay.GetComponentInChildren<UIPanel>().alpha = 0;
        }
        m_loadingOverlay.GetComponentInChildren<Collider>().GetComponent<UISprite>().color = m_colorOverlay;

        //
        // Reset sel world on start
        //
        g_AllWorlds.SetSelWorldNum((g_SaveData.m_curPlayer.GetLastPlayedLevelIndex() / 8) + 1);

        //
        // Count the run once per application launch
        //
        if (m_firstStart)
        {
            m_firstStart = false;
            g_SaveData.m_curPlayer.IncTotalRunsCount();
        }
        
        //
        // Remove blocked suits
        //
        for (int i = 0; i < m_suitPrefabs.Length; i++)
        {
            SuitInfo suitInfo = m_suitPrefabs[i].GetComponent<SuitInfo>();
            if (SuitsAssets.m_suitBlocked[(int)suitInfo.m_gadget])
            {
                Destroy(m_suitPrefabs[i].gameObject);
                m_suitPrefabs[i] = null;
            }
        }

        // Stores the list parent's starting local position before any state change can move it.
        m_achievementListPos = m_achievementList.parent.transform.localPosition;

        Console.Log("TOTAL RUNS: " + g_SaveData.m_curPlayer.GetTotalRunsCount());

        // Resetting to Null makes EnterGameState treat the start state as a change from nothing.
        m_state = GameState.Null;
        EnterGameState(m_startState);
    }

    private void OnDestroy()
    {
    }

    int m_lastPauseTime = -1;

    void OnApplicationFocus(bool pauseStatus)
    {
        // Losing focus stores the current timestamp.
        if (!pauseStatus)
        {
            m_lastPauseTime = g_Misc.GetTimestampNow();
        }
        else
        {
            // On regaining focus, the menu returns to the Start state if more than one timestamp
            // unit has passed since focus was lost. This happens only while time is running and
            // the menu shows the Map or EndlessMode state.
            if (Mathf.Abs((m_lastPauseTime - g_Misc.GetTimestampNow())) > 1)
            {
                if (Time.timeScale > 0)
                {
                    if (m_state == GameState.Map ||
                        m_state == GameState.EndlessMode)
                    {
                        EnterGameState(GameState.Start);
                    }
                }
            }
        }
    }

    bool m_prevIsGamePaused;
    bool m_pausedSongIntroLoop;
    bool m_pausedSongMapLoop;

    // Update is called once per frame
    void Update()
    {
        // Nothing in Update runs while time is frozen, including the overlay fade and the life
        // regeneration.
        if (Time.timeScale == 0f)
        {
            return;
        }

        // Reacts only on the frame the pause flag changes. On entering pause it records whether
        // the intro song was playing and pauses it. On leaving pause it resumes the song only if
        // it had been playing.
        if (SoundMan.IsGamePaused)
        {
            if (!m_prevIsGamePaused)
            {
                m_prevIsGamePaused = true;
                m_pausedSongIntroLoop = m_srcSongIntroLoop.isPlaying;
                if (m_pausedSongIntroLoop)
                {
                    m_srcSongIntroLoop.Pause();
                }
            }
        }
        else
        {
            if (m_prevIsGamePaused)
            {
                m_prevIsGamePaused = false;
                if (m_pausedSongIntroLoop)
                {
                    m_srcSongIntroLoop.Play();
                }
            }
        }

        // State logic runs before the overlay fade, so a state change in this frame can start a
        // load that the fade picks up at once.
        UpdateGameState(Time.deltaTime);

        // Life regeneration is advanced every unfrozen frame, tagged with the main-menu context.
        g_SaveData.m_game.UpdateLifeRegen(GameSaveData.UpdateLifeRegenContext.MainMenu);
        
        if (Time.timeScale > 0)
        {
            // While loading, the overlay collider is enabled to block input. The panel alpha rises
            // by twice the frame time, so a fade from 0 takes about half a second. The chosen
            // scene loads only in the frame the alpha first reaches 1.
            if (m_isLoading)
            {
                Collider colOverlay = m_loadingOverlay.GetComponentInChildren<Collider>();
                colOverlay.enabled = true;
                if (m_colorOverlay == Color.white)
                {
                    m_colorOverlay = Color.black;
                    colOverlay.GetComponent<UISprite>().color = m_colorOverlay;
                }

                UIPanel uiOverlay = m_loadingOverlay.GetComponentInChildren<UIPanel>();
                if (uiOverlay.alpha < 1.0f)
                {
                    uiOverlay.alpha += Time.deltaTime * 2;
                    if (uiOverlay.alpha >= 1.0f)
                    {
                        uiOverlay.alpha = 1;
                        // Only one load flag is handled per fade, checked in this order: game,
                        // album, tutorials, bonus, endless. Each flag is cleared before its load
                        // so it cannot fire twice.
                        if (m_loadGameScene)
                        {
                            m_loadGameScene = false;
                            GridWorld.ResetGameCounters();
                            if (!Billing.m_blockThisVersion)
                            {
                                // Game scenes follow a fixed index offset. Story mode uses the
                                // selected world number, and other modes use the selected
                                // challenge's skin world. For example, world 1 loads scene 2 and
                                // world 3 loads scene 4.
                                if (g_AllLevels.GetGameMode() == GameMode.Story)
                                {
                                    Application.LoadLevel(2 + g_AllWorlds.GetSelWorldNum() - 1);
                                }
                                else
                                {
                                    Application.LoadLevel(2 + g_AllChallenges.GetSelChallengeBase().m_skinWorldNum - 1);
                                }
                            }
                        }
                        else if (m_loadAlbumScene)
                        {
                            m_loadAlbumScene = false;
                            Application.LoadLevel(11);
                        }
                        else if (m_loadTutorialsScene)
                        {
                            m_loadTutorialsScene = false;
                            Application.LoadLevel(10);
                        }
                        else if (m_loadBonusScene)
                        {
                            GridWorld.ResetGameCounters();
                            m_loadBonusScene = false;
                            Application.LoadLevel(20);
                        }
                        else if (m_loadEndlessScene)
                        {
                            m_loadEndlessScene = false;
                            GridWorld.ResetGameCounters();
                            WorldEndlessRenderSettings.ResetRenderSettingsIndex();
                            // When Billing.m_blockThisVersion is set, the game and endless
                            // branches clear their flag but load no scene.
                            if (!Billing.m_blockThisVersion)
                            {
                                // The endless difficulty is reset to 0 before the endless scene
                                // loads, so every run starts from the base difficulty.
                                GridWorldEndless.m_endlessDifficultyLevel = 0f;
                                Application.LoadLevel(21);
                            }
                        }
                    }
                }
            }
            else
            {
                // Outside loading, the overlay stops blocking input and fades out at the same
                // rate, clamped at 0.
                Collider colOverlay = m_loadingOverlay.GetComponentInChildren<Collider>();
                colOverlay.enabled = false;

                UIPanel uiOverlay = m_loadingOverlay.GetComponentInChildren<UIPanel>();
                if (uiOverlay.alpha > 0.0f)
                {
                    uiOverlay.alpha -= Time.deltaTime * 2;
                    if (uiOverlay.alpha < 0f)
                    {
                        uiOverlay.alpha = 0f;
                    }
                }
            }
        }
    }

    // LateUpdate is called every frame, if the Behaviour is enabled.
    // It is called after all Update functions have been called.
    public virtual void LateUpdate()
    {
        // After all Update calls, the main camera is placed for the current state. Each helper's
        // rotation is turned 180 degrees around Y before use. The field of view eases toward a
        // target scaled by UIAppleFixer.
        base.LateUpdate();
        switch (m_state)
        {
            case GameState.Start:
            case GameState.MigrationConnection:
            case GameState.MigrationDialog:
                // In these states the position and rotation snap to the helper each frame, and
                // only the field of view is smoothed.
                Camera.main.transform.position = m_startCameraHelper.position;
                Camera.main.transform.rotation = m_startCameraHelper.rotation * Quaternion.Euler(0, 180, 0);
                Camera.main.fieldOfView = g_Misc.InterpolRealWithTime(Camera.main.fieldOfView, 34.0f * UIAppleFixer.GetCameraAnimMultiplierFOV(), 2.0f); // To match 16:9
                break;
            case GameState.Fall:
                Camera.main.transform.position = m_mapCameraFall.position;
                Camera.main.transform.rotation = m_mapCameraFall.rotation * Quaternion.Euler(0, 180, 0);
                Camera.main.fieldOfView = g_Misc.InterpolRealWithTime(Camera.main.fieldOfView, 36.0f * UIAppleFixer.GetCameraAnimMultiplierFOV(), 2.0f); // To match 16:9
                break;
            case GameState.UpChallenges:
                Camera.main.transform.position = m_mapCameraUpChallenges.position;
                Camera.main.transform.rotation = m_mapCameraUpChallenges.rotation * Quaternion.Euler(0, 180, 0);
                Camera.main.fieldOfView = g_Misc.InterpolRealWithTime(Camera.main.fieldOfView, 36.0f * UIAppleFixer.GetCameraAnimMultiplierFOV(), 2.0f); // To match 16:9
                break;
            case GameState.FallEndless:
                Camera.main.transform.position = m_mapCameraFallInfinite.position;
                Camera.main.transform.rotation = m_mapCameraFallInfinite.rotation * Quaternion.Euler(0, 180, 0);
                Camera.main.fieldOfView = g_Misc.InterpolRealWithTime(Camera.main.fieldOfView, 36.0f * UIAppleFixer.GetCameraAnimMultiplierFOV(), 2.0f); // To match 16:9
                break;
            case GameState.ChallengesList:
                Camera.main.transform.position = m_mapCameraUpChallenges.position;
                Camera.main.transform.rotation = m_mapCameraUpChallenges.rotation * Quaternion.Euler(0, 180, 0);
                Camera.main.fieldOfView = g_Misc.InterpolRealWithTime(Camera.main.fieldOfView, 36.0f * UIAppleFixer.GetCameraAnimMultiplierFOV(), 2.0f); // To match 16:9
                // A requested grid reposition is consumed once here, after all Update calls for
                // the frame.
                if (m_repositionChallengesGrid)
                {
                    m_repositionChallengesGrid = false;
                    m_challengesGrid.GetComponent<UIGrid>().repositionNow = true;
                }
                break;
            case GameState.ChallengesMap:
                Camera.main.transform.position = m_mapCameraUpChallenges.position;
                Camera.main.transform.rotation = m_mapCameraUpChallenges.rotation * Quaternion.Euler(0, 180, 0);
                Camera.main.fieldOfView = g_Misc.InterpolRealWithTime(Camera.main.fieldOfView, 36.0f * UIAppleFixer.GetCameraAnimMultiplierFOV(), 2.0f); // To match 16:9
                break;
            case GameState.EndlessMode:
                Camera.main.transform.position = m_mapCameraFallInfinite.position;
                Camera.main.transform.rotation = m_mapCameraFallInfinite.rotation * Quaternion.Euler(0, 180, 0);
                Camera.main.fieldOfView = g_Misc.InterpolRealWithTime(Camera.main.fieldOfView, 36.0f * UIAppleFixer.GetCameraAnimMultiplierFOV(), 2.0f); // To match 16:9
                break;
            case GameState.Map:
                {
                    float interpolMul;
                    // The Map state, unlike the other states, eases position and rotation toward
                    // the map helper (rate 8) instead of snapping, so moving the helper glides the
                    // camera.
                    Camera.main.transform.position = g_Misc.InterpolVector3WithTime(Camera.main.transform.position, m_mapCameraHelper.position, 8.0f, out interpolMul);
                    Camera.main.transform.rotation = g_Misc.InterpolQuaternionWithTime(Camera.main.transform.rotation, m_mapCameraHelper.rotation * Quaternion.Euler(0, 180, 0), 8.0f);
                    Camera.main.fieldOfView = g_Misc.InterpolRealWithTime(Camera.main.fieldOfView, 38.0f * UIAppleFixer.GetCameraAnimMultiplierFOV(), 2.0f); // To match 16:9
                }
                break;
            case GameState.Achievements:
                // The grid is repositioned only in the LateUpdate where the counter still equals
                // the 2 set by FillAchievementsList, which is the first frame after a fill. The
                // counter keeps decreasing afterwards.
                if (m_uiScrollViewResetCounter == 2)
                {
                    m_achievementList.GetComponent<UIGrid>().Reposition();
                }
                m_uiScrollViewResetCounter--;
                break;
        }

        SoundMan.PlayScheduledSounds(Time.deltaTime);
    }

    // Fill Achievements List
    void FillAchievementsList()
    {
        // The populator sits on the list's parent. Its pool is refreshed before the new data is
        // handed over.
        InfiniteListPopulator infiniteListPopulatorAchievements = m_achievementList.parent.GetComponent<InfiniteListPopulator>();

        ArrayList arrayListAchievementsInfo = g_SaveData.m_curPlayer.GetAchievements().GetAchievementsInfoArray();

        infiniteListPopulatorAchievements.RefreshPool();

        // Calc free item to start the list from it
        {
            m_uiScrollViewShowItemIndex = 0;
            // Finds the first non-null achievement entry. If there is none, or the array is empty,
            // the start index stays 0.
            for (int i = 0; i < arrayListAchievementsInfo.Count; i++)
            {
                AchievementInfo achInfo = (AchievementInfo)arrayListAchievementsInfo[i];
                if (achInfo != null)
                {
                    m_uiScrollViewShowItemIndex = i;
                    break;
                }
            }
        }

        infiniteListPopulatorAchievements.InitView(
            arrayListAchievementsInfo,
            m_uiScrollViewShowItemIndex
        );

        // NOTE special tricky magic for android to vanish too wide panel
        m_achievementPanel.clipRange = new Vector4(
            0f,
            -654 + UIAppleFixer.GetAchievementsOffset()[0],
            m_achievementPanel.clipRange.z,
            1280 + 338 + UIAppleFixer.GetAchievementsOffset()[1]
        );
        m_achievementPanel.transform.localPosition = new Vector3(
            0f,
            654 + -UIAppleFixer.GetAchievementsOffset()[0],
            -1f
        );

        // Reposition and update achievement panel
        m_uiScrollViewResetCounter = 2;
    }

    // FillEndlessModeList
    void FillEndlessModeList(out int myPos, out int totalFriends)
    {
        // Delete all previous data in list
        foreach (Transform child in m_endlessModeFriendGrid.transform) { Destroy(child.gameObject); }

        // The background glass y is 1856 plus a device offset, and the scroll view y is -58 plus
        // another offset. The clip offset is zeroed so the list shows from its top.
        m_endlessModeBGGlass.transform.localPosition = new Vector3(
            m_endlessModeBGGlass.transform.localPosition.x,
            1540 + 58 + 258 + UIAppleFixer.GetEndlessModeBGOffset(),
            m_endlessModeBGGlass.transform.localPosition.z
        );
        m_endlessModeScrollView.transform.localPosition = new Vector3(
            m_endlessModeScrollView.transform.localPosition.x,
            -58 + UIAppleFixer.GetEndlessModeScrollOffset(),
            m_endlessModeScrollView.transform.localPosition.z
        );
        m_endlessModeScrollView.clipRange = new Vector4(
            0,
            0,
            m_endlessModeScrollView.clipRange.z,
            m_endlessModeScrollView.clipRange.w
        );

        myPos = 0;
        totalFriends = 0;
        int i = 0;

        // Generate all friends and self records and sort it in descending order
        List<PlayerSaveData> records = new List<PlayerSaveData>();
        // With a social connection, the list holds every stored player who is also connected and
        // has an endless record above 0, so a current player whose record is 0 is left out.
        // Without a connection, only the current player is listed, even with a record of 0.
        if (g_SaveData.m_curPlayer.GetFacebook().IsConnected())
        {
            foreach (PlayerSaveData playerSaveData in g_SaveData.m_allPlayers)
            {
                if (playerSaveData.GetFacebook().IsConnected()
                    && (playerSaveData.GetEndlessRecord() > 0)
                )
                {
                    records.Add(playerSaveData);
                }
            }
        }
        else
        {
            records.Add(g_SaveData.m_curPlayer);
        }
        // Sorts by endless record in descending order. List.Sort is not stable, so players with
        // equal records can appear in any order.
        records.Sort((p1, p2) =>
        {
            if (p1.GetEndlessRecord() > p2.GetEndlessRecord())
            {
                return -1;
            }
            else if (p1.GetEndlessRecord() < p2.GetEndlessRecord())
            {
                return 1;
            }
            else
            {
                return 0;
            }
        });

        // Create grid item for each record
        foreach (PlayerSaveData playerSaveData in records)
        {
            // The rank counter is increased before use, so ranks start at 1.
            i++;

            Transform newTab = NGUITools.AddChild(m_endlessModeFriendGrid.gameObject, m_endlessModeFriendTab.gameObject).transform;
            newTab.name = "EndlessRankingTab";
            // Reset position
            newTab.localPosition = new Vector3(
                newTab.localPosition.x,
                newTab.localPosition.y,
                newTab.localPosition.z - 1
            );

            EndlessTab endlessTab = newTab.GetComponent<EndlessTab>();
            // Player data is passed to the tab only for connected players. Otherwise the tab gets
            // null along with the rank and the distance text.
            PlayerSaveData savedata = null;
            if (playerSaveData.GetFacebook().IsConnected())
            {
                savedata = playerSaveData;
            }

            endlessTab.SetPlayerSaveData(
                savedata,
                i.ToString(),
                string.Format(
                    Localization.Localize("Endless_InGame_Distance_Label"),
                    g_Misc.PointsToString(playerSaveData.GetEndlessRecord(), false)
                )
            );
            NGUITools.SetActive(endlessTab.m_selfTab.gameObject, false);

            // Rows are matched to the current player by player key. The matching row gets the self
            // highlight, and its rank becomes myPos.
            if (playerSaveData.GetPlayerKey() == g_SaveData.m_curPlayer.GetPlayerKey()) // my record
            {
                myPos = i;
                NGUITools.SetActive(endlessTab.m_selfTab.gameObject, true);
            }
            
            // The cap is checked after the tab is created, so at most 50 ranking tabs are added.
            if (i == 50)
                break;
        }
        totalFriends = i;

        // Create grid item for ender background figure
        {
        // A closing background item is added after the ranking tabs, scaled like its prefab and
        // pushed 10 units back on z. Its name sorts after "EndlessRankingTab" alphabetically.
        Transform newTabEnder = NGUITools.AddChild(m_endlessModeFriendGrid.gameObject, m_endlessTabEnderPrefab.gameObject).transform;
        newTabEnder.name = "zzzz_ender";
        newTabEnder.localScale = m_endlessTabEnderPrefab.localScale;
        // Reset position
        newTabEnder.localPosition = new Vector3(
            newTabEnder.localPosition.x,
            newTabEnder.localPosition.y,
            newTabEnder.localPosition.z - 10
        );
        newTabEnder.GetComponent<RepositionEnder>().repositionEnder();

        // Asks the grid to lay out the new tabs and the ender on its next update.
        m_endlessModeFriendGrid.GetComponent<UIGrid>().repositionNow = true;
        }
    }
}
