/*
 * Runs a three-part boss fight as a state machine: an intro cutscene, three fight parts, and an
 * ending cutscene. Each fight part has its own behaviour component in m_behaviors, and
 * m_currentPart indexes both that array and the boss part positions. EnterBossState first lets
 * LeaveBossState close the old state, which disables the finished part's behaviour and advances
 * m_currentPart. Only then does it set up the new state. FixedUpdate polls cutscene state and
 * per-state timers to start each part's fight, play intro animations, show, hide or move the eye
 * weak point, and remove a strip of ground. PartEnd chains to the next state, and Die forwards
 * hits to the current part.
 */
using UnityEngine;
using System;

class ControlBossW8Main : ControlBoss
{
    public enum BossState
    {
        Null,
        CutsceneBegin,
        Part1,
        Part2,
        Part3,
        CutSceneEnd,
    }

    /// <summary>
    /// Changed only through EnterBossState, so LeaveBossState still sees the previous value when it
    /// runs.
    /// </summary>
    public BossState m_bossState;

    // Eye
    public Transform m_eyePivot;
    public Transform m_eyePrefab;
    /// <summary>
    /// Separate scene object spawned in Start rather than a child, so SetVisible does not reach it
    /// and it is shown or hidden on its own; PartEnd destroys it and sets it to null after the last
    /// part.
    /// </summary>
    [HideInInspector]
    public ControlBossW8WeakPoint m_eye;

    // Hit particle
    public ParticleSystem m_particleHit;

    // Boss parts
    public Transform m_particlePrefab;
    /// <summary>
    /// Indices 0, 1 and 2 are cast to the Part1, Part2 and Part3 behaviours respectively; only the
    /// entry for the active part is enabled.
    /// </summary>
    public Behaviour[] m_behaviors;

    /// <summary>
    /// Die forwards damage only while this is true, unless the hit comes from a bomb.
    /// </summary>
    [HideInInspector]
    public bool m_isVulnerable = false;
    /// <summary>
    /// Holds 0, 1 or 2 during the fight parts; leaving Part3 raises it to 3, which CutSceneEnd then
    /// uses as a position index.
    /// </summary>
    public int m_currentPart = 0;
    /// <summary>
    /// One-shot guard that each state clears on entry, so its start-up work in FixedUpdate runs
    /// once.
    /// </summary>
    bool m_partBegan;
    /// <summary>
    /// Lets DestroyGround run once per state; cleared whenever a fight part is left.
    /// </summary>
    bool m_destroyedGround;
    /// <summary>
    /// Together with m_lastPlayerXPos, moves the cloud again only when it was never placed or the
    /// player has moved horizontally.
    /// </summary>
    bool m_isCloudInPosition;
    public Transform m_groundParticles;
    float m_lastPlayerXPos;
    /// <summary>
    /// Per-state timer that LeaveBossState resets, except when leaving the intro; Part3 also resets
    /// it while the eye descends.
    /// </summary>
    float m_animTimer;
    /// <summary>
    /// Set in Part3 once the eye starts sliding to the part's start position; from then on
    /// UpdateEye no longer snaps it back.
    /// </summary>
    bool m_moveEye;

    public AudioClip m_sndSniff;
    bool m_sndSniffPlayed;
    public AudioClip m_sndDestroyGround;
    public AudioClip m_sndEyeDown;
    public AudioClip m_sndEyeUp;
    public AudioClip m_sndTired;
    public AudioClip m_sndAngry;

    bool m_part3SoundEyeUpPlayed;
    bool m_part3SoundEyeDownPlayed;

    public override void Start()
    {
        base.Start();

        // Spawns the eye hidden at the origin and links it back to this controller; UpdateEye
        // later places it.
        Transform newEyeTransform = Instantiate(m_eyePrefab, Vector3.zero, Quaternion.Euler(0f, 0f, 0f)) as Transform;
        m_eye = newEyeTransform.GetComponent<ControlBossW8WeakPoint>();
        m_eye.SetVisible(false);
        // Next, in challenge mode parts 1 and 2 each get one extra energy, which raises the total
        // summed into m_maxEnergy on entering Part1.
        m_eye.m_main = this;

        ((ControlBossW8Part1)m_behaviors[0]).m_stateMaxEnergy += m_isChallenge ? 1 : 0;
        ((ControlBossW8Part2)m_behaviors[1]).m_stateMaxEnergy += m_isChallenge ? 1 : 0;

        // Re-enables every floor and roof renderer, so strips hidden in a previous attempt become
        // visible again.
        RestoreGround();
    }

    /// <summary>
    /// Snaps the eye onto the pivot; called every fixed step in several states so the eye follows
    /// the animated boss.
    /// </summary>
    public void UpdateEye()
    {
        m_eye.transform.position = m_eyePivot.position;
    }

    /// <summary>
    /// Toggles every renderer under this object, which does not include the separately spawned eye.
    /// </summary>
    public void SetVisible(bool option)
    {
        Renderer[] parts = GetComponentsInChildren<Renderer>();
        foreach (Renderer part in parts)
        {
            part.enabled = option;
        }
    }

    public override void InitBoss()
    {
        Console.Log("INIT BOSS!");

        base.InitBoss();
        // Reset to Null first, which matches no case in LeaveBossState, so no previous part is
        // disabled or counted when a fight restarts.
        m_bossState = BossState.Null;
        EnterBossState(BossState.CutsceneBegin);
    }

    public override void FinishBoss()
    {
        base.FinishBoss();
    }

    /// <summary>
    /// The checks read the index of the part that just finished, because the increment happens
    /// inside EnterBossState via LeaveBossState. For example, 0 leads to Part2, and by the time
    /// Part2 is set up the index is 1.
    /// </summary>
    public void PartEnd()
    {
        if(m_currentPart == 0)
        {
            m_visual.GetComponent<Animation>().Play("Phase01_GoAway");
            SoundMan.Play(m_sndAngry, transform.position);
            EnterBossState(BossState.Part2);
        }
        else if(m_currentPart == 1)
        {
            m_visual.GetComponent<Animation>().Play("Phase02_GoAway");
            SoundMan.Play(m_sndAngry, transform.position);
            EnterBossState(BossState.Part3);
        }
        else
        {
            // Last part: spawns ten particle copies at the eye, gives 8000 points at the eye's
            // transform, then destroys the eye before the ending cutscene.
            m_visual.GetComponent<Animation>().Play("Phase03_End");
            SoundMan.Play(m_sndDeath, transform.position);
            if (m_particlePrefab != null)
            {
                for (int i = 0; i < 10; i++)
                {
                    Instantiate(m_particlePrefab.gameObject, m_eye.transform.position, Quaternion.Euler(Vector3.zero));
                }
            }
            if (m_eye != null)
            {
                m_world.GiveRewards(PlumeType.Points, 8000, m_eye.transform, 1
                    , Localization.Localize("Plume_Victory"));
                Destroy(m_eye.gameObject);
                m_eye = null;
            }
            EnterBossState(BossState.CutSceneEnd);
        }
    }

    /// <summary>
    /// Sets the player's flight ceiling; the states use 38, 53, 73 and 91 as each part moves the
    /// fight higher. Does nothing when no player exists.
    /// </summary>
    public void RestrictPlayerFlight(int y)
    {
        if (m_world.m_playerInstance != null)
        {
            m_world.m_playerInstance.m_maxFlyY = y;
        }
    }

    /// <summary>
    /// Walks rows 1 to gridH-2 over all columns. Names use three-digit zero padding, so x=5, y=12
    /// gives "Floor_005_012".
    /// </summary>
    public void RestoreGround()
    {
        for (int y = 1; y < m_world.m_gridH - 1; y++)
        {
            for (int x = 0; x < m_world.m_gridW; x++)
            {
                var floor = GameObject.Find("Floor_" + x.ToString("D3") + "_" + y.ToString("D3"));
                var roof = GameObject.Find("Roof_" + x.ToString("D3") + "_" + y.ToString("D3"));
                if (floor && floor.GetComponent<Renderer>()) { floor.GetComponent<Renderer>().enabled = true; }
                if (roof && roof.GetComponent<Renderer>()) { roof.GetComponent<Renderer>().enabled = true; }
            }
        }
    }

    /// <summary>
    /// Raises both camera rumble channels to at least 1 without lowering a stronger shake already
    /// running.
    /// </summary>
    public void DestroyGround()
    {
        LevelData level = g_AllLevels.GetSelLevel();
        LevelLayer iaLayer = level.GetIALayer();
        LevelLayer scLayer = level.GetSceneryLayer();
        m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1f);
        m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 1f);

        SoundMan.Play(m_sndDestroyGround, transform.position);

        // Scans column 0 row by row for marker rows: an IA tile of 80 over scenery tile 1, 6 or
        // 12. Markers pair up, each pair bounding a patch, counted from 0, and only the patch
        // numbered m_currentPart-1 is removed, marker rows included. For example, with markers at
        // rows 10 and 14 and m_currentPart 1, row 10 opens patch 0 and is removed, rows 11 to 13
        // follow, and row 14 is removed before returning.
        int currentPart = 0;
        bool patch = false;
        bool startedDestroy = false;
        for (int y = 1; y < m_world.m_gridH - 1; y++)
        {
            if (iaLayer.m_tiles[y, 0] == 80)
            {
                int sc = scLayer.m_tiles[y, 0];
                bool validData = sc == 1 || sc == 6 || sc == 12;
                if (validData)
                {
                    // A second marker closes the patch: it returns after the target patch, or
                    // otherwise counts the skipped patch and moves on.
                    if (patch)
                    {
                        patch = false;
                        if (startedDestroy)
                        {
                            DestroyGroundStrip(y);
                            return;
                        }
                        currentPart++;
                        continue;
                    }
                    else
                        patch = true;
                }
            }
            // Reached by the opening marker row too, so that row is removed along with the rows
            // inside the patch.
            if (patch && currentPart == (m_currentPart - 1))
            {
                DestroyGroundStrip(y);
                startedDestroy = true;
            }
        }
    }

    /// <summary>
    /// Removes one grid row at tile_y, firing the ground effect once for the whole strip.
    /// </summary>
    public void DestroyGroundStrip(int tile_y)
    {
        Vector3 pPos = Vector3.zero;
        // The effect position comes from column 4; if that cell is empty the position stays zero
        // and no effect is spawned.
        if (m_world.m_grid[tile_y, 4] != null)
        {
            pPos = m_world.m_grid[tile_y,4].m_gridPos.GridToVector3();
        }

        if (m_groundParticles != null && pPos != Vector3.zero)
        {
            Instantiate(m_groundParticles.gameObject, pPos, Quaternion.Euler(Vector3.zero));
        }

        // Only columns that still hold a grid cell get destroyed and have their floor and roof
        // renderers hidden.
        for (int x = 0; x < m_world.m_gridW; x++)
        {
            if (m_world.m_grid[tile_y, x] != null)
            {
                m_world.m_grid[tile_y, x].Destroy();
                var floor = GameObject.Find("Floor_" + x.ToString("D3") + "_" + tile_y.ToString("D3"));
                var roof = GameObject.Find("Roof_" + x.ToString("D3") + "_" + tile_y.ToString("D3"));
                if (floor && floor.GetComponent<Renderer>()) { floor.GetComponent<Renderer>().enabled = false; }
                if (roof && roof.GetComponent<Renderer>()) { roof.GetComponent<Renderer>().enabled = false; }
            }
        }
    }

    void EnterBossState(BossState newState)
    {
        Console.Log("EnterBossState: " + newState);
        // The old state is closed before the switch, so cases that read m_currentPart already see
        // the next part's index.
        LeaveBossState(m_bossState);
        m_bossState = newState;
        switch (m_bossState)
        {
            case BossState.CutsceneBegin:
                {
                    m_world.m_bossFight.m_bossFocusDeltaPos = new Vector3(1f, 1.5f, -1.5f);
                    m_world.m_cutsceneFocusBossTime = 1.95f;
                    // At this point m_currentPart is normally 0, placing the boss at the first
                    // part position, hidden until the intro animation starts.
                    transform.position = m_world.m_bossFight.m_bossPartPosition[m_currentPart].position;
                    SetVisible(false);
                }
                break;
            case BossState.Part1:
                {
                    m_behaviors[m_currentPart].enabled = true;
                    // The health bar covers the whole fight: the energies of all three parts are
                    // summed here once and filled to the maximum.
                    m_maxEnergy = ((ControlBossW8Part1)m_behaviors[0]).m_stateMaxEnergy + ((ControlBossW8Part2)m_behaviors[1]).m_stateMaxEnergy + ((ControlBossW8Part3)m_behaviors[2]).m_stateMaxEnergy;
                    m_curEnergy = m_maxEnergy;
                    m_world.m_userInterface.SendMessage("UpdateBossHUD");
                    m_partBegan = false;
                    RestrictPlayerFlight(38);
                }
                break;
            case BossState.Part2:
                {
                    m_world.m_bossFight.m_bossFocusDeltaPos = new Vector3(0f, 5f, 0f);
                    m_behaviors[m_currentPart].enabled = true;
                    m_world.m_userInterface.SendMessage("UpdateBossHUD");
                    m_partBegan = false;
                    RestrictPlayerFlight(53);
                }
                break;
            case BossState.Part3:
                {
                    m_behaviors[m_currentPart].enabled = true;
                    m_world.m_userInterface.SendMessage("UpdateBossHUD");
                    m_partBegan = false;
                    RestrictPlayerFlight(73);
                }
                break;
            case BossState.CutSceneEnd:
                {
                    m_partBegan = false;
                    RestrictPlayerFlight(91);
                }
                break;
        }
    }

    /// <summary>
    /// Acts on m_bossState, which still holds the state being left when EnterBossState calls it.
    /// </summary>
    void LeaveBossState(BossState newState)
    {
        switch (m_bossState)
        {
            case BossState.CutsceneBegin:
                break;
            case BossState.Part1:
                {
                    m_behaviors[m_currentPart].enabled = false;
                    m_destroyedGround = false;
                    m_currentPart++;
                    m_partBegan = false;
                    m_animTimer = 0f;
                }
                break;
            case BossState.Part2:
                {
                    m_behaviors[m_currentPart].enabled = false;
                    m_destroyedGround = false;
                    m_currentPart++;
                    m_animTimer = 0f;
                    // The boss and eye become visible again and the eye's fire is switched off
                    // before Part3 begins.
                    SetVisible(true);
                    m_eye.SetVisible(true);
                    m_eye.SetFire(false);
                }
                break;
            case BossState.Part3:
                {
                    m_behaviors[m_currentPart].enabled = false;
                    m_destroyedGround = false;
                    m_currentPart++;
                    m_animTimer = 0f;
                }
                break;
            case BossState.CutSceneEnd:
                {
                    m_animTimer = 0f;
                }
                break;
        }
    }

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        switch (m_bossState)
        {
            // Intro timeline in seconds: the boss appears and its intro plays at 1.2, the eye
            // shows after 1.7 while that animation plays, and the sniff sounds once after 3.5.
            // Part1 begins when the cutscene focuses on the player.
            case BossState.CutsceneBegin:
                {
                    UpdateEye();
                    m_animTimer += dt;
                    if (m_animTimer >= 1.2f && !m_partBegan)
                    {
                        m_partBegan = true;
                        m_visual.GetComponent<Animation>().Play("Phase01_Intro");
                        SetVisible(true);
                    }

                    if (m_visual.GetComponent<Animation>().IsPlaying("Phase01_Intro") && m_animTimer > 1.7f)
                    {
                        m_eye.SetVisible(true);
                    }
                    if (m_animTimer > 3.5f && !m_sndSniffPlayed)
                    {
                        SoundMan.Play(m_sndSniff, transform.position);
                        m_sndSniffPlayed = true;
                    }
                    if (m_world.m_cutsceneState == CutsceneState.C4_FocusPlayer)
                    {
                        EnterBossState(BossState.Part1);
                    }
                    break;
                }
            case BossState.Part1:
                {
                    if (!m_partBegan)
                    {
                        ((ControlBossW8Part1)m_behaviors[0]).StartFight();
                        m_partBegan = true;
                    }
                    break;
                }
            case BossState.Part2:
                {
                    // Until the cutscene focuses on the boss, the player cannot fly with wings and
                    // the cloud platform is kept under the player's x position.
                    if (!m_partBegan)
                    {
                        UpdateEye();

                        if (g_Globals.m_gadget == Gadget.Wings)
                        {
                            if (m_world.m_playerInstance != null)
                            {
                                m_world.m_playerInstance.m_isFlying = false;
                            }
                        }

                        if (m_isCloudInPosition == false || (
                            m_world.m_playerInstance != null
                            && m_lastPlayerXPos != m_world.m_playerInstance.transform.position.x)
                            )
                        {
                            GameObject cloud = GameObject.Find("CloudPlatform(Clone)");
                            if (cloud != null)
                            {
                                cloud.transform.position = new Vector3(
                                    m_world.m_playerInstance.transform.position.x,
                                    cloud.transform.position.y);
                                m_isCloudInPosition = true;
                                m_lastPlayerXPos = m_world.m_playerInstance.transform.position.x;
                            }
                        }

                        // The boss moves to the second part position only now, once the camera is
                        // on it.
                        if (m_world.m_cutsceneState == CutsceneState.C4_FocusBoss)
                        {
                            ((ControlBossW8Part2)m_behaviors[1]).StartFight();
                            m_visual.GetComponent<Animation>().Play("Phase02_Intro");
                            m_partBegan = true;
                            transform.position = m_world.m_bossFight.m_bossPartPosition[m_currentPart].position;
                        }
                    }
                    // Runs every step of Part2. Ground patch 0 goes at 0.866 s, and the eye is
                    // visible only between 4 and 5 s. After 5 s this code stops changing the eye's
                    // visibility.
                    m_animTimer += dt;
                    if (m_animTimer >= 0.866f && !m_destroyedGround)
                    {
                        DestroyGround();
                        m_destroyedGround = true;
                    }
                    if (m_animTimer < 5f && m_animTimer >= 4f)
                    {
                        m_eye.SetVisible(true);
                    }
                    else if (m_animTimer < 5f)
                    {
                        m_eye.SetVisible(false);
                    }
                    break;
                }
            case BossState.Part3:
                {
                    // Before the fight starts, the timer advances further down, since the intro is
                    // not playing yet. The eye eases toward the pivot by timer*0.05 of the
                    // remaining distance each step; at 2 s the eye covers one tenth of the gap per
                    // step.
                    if (!m_partBegan)
                    {
                        if (!m_part3SoundEyeUpPlayed)
                        {
                            SoundMan.Play(m_sndEyeUp, transform.position);
                            m_part3SoundEyeUpPlayed = true;
                        }
                        if (m_eye.m_isDeadly)
                        {
                            m_eye.m_isDeadly = false;
                        }
                        m_eye.transform.position = Vector3.Lerp(m_eye.transform.position, m_eyePivot.position,
                            m_animTimer * 5f / 100f);
                        if (g_Globals.m_gadget == Gadget.Wings)
                        {
                            if (m_world.m_playerInstance != null)
                            {
                                m_world.m_playerInstance.m_isFlying = false;
                            }
                        }
                        if (m_world.m_cutsceneState == CutsceneState.C4_FocusBoss)
                        {
                            ((ControlBossW8Part3)m_behaviors[2]).StartFight();
                            m_partBegan = true;

                            UpdateEye();
                            m_eye.SetVisible(false);
                            m_visual.GetComponent<Animation>().Play("Phase03_Intro");
                            SoundMan.Play(m_sndCutscene, transform.position);
                            transform.position = m_world.m_bossFight.m_bossPartPosition[m_currentPart].position;
                        }
                    }
                    else
                    {
                        // After start, the eye is hidden until 3.5 and shown until 6.5 on the
                        // timer. While Phase03_Intro plays, the timer runs at 0.75 speed, so 6.5
                        // takes about 8.7 s.
                        if (m_animTimer < 6.5f && !m_moveEye && m_animTimer > 3.5f)
                        {
                            m_eye.SetVisible(true);
                        }
                        else if (m_animTimer < 6.5f && !m_moveEye && m_animTimer <= 3.5f)
                        {
                            m_eye.SetVisible(false);
                        }

                        // At 6.5 the eye starts descending: its sound plays once, m_moveEye is set
                        // and the timer restarts from 0.
                        if (m_visual.GetComponent<Animation>().IsPlaying("Phase03_Intro") && m_animTimer > 6.5f)
                        {
                            if (!m_part3SoundEyeDownPlayed)
                            {
                                SoundMan.Play(m_sndEyeDown, transform.position);
                                m_part3SoundEyeDownPlayed = true;
                            }
                            m_moveEye = true;
                            m_animTimer = 0f;
                        }
                        // Lerp clamps t to 0..1, so at 0.75 speed the eye reaches the Part3 start
                        // position after about 1.33 s. Before m_moveEye is set, the UpdateEye call
                        // below overrides this position every step.
                        if (m_visual.GetComponent<Animation>().IsPlaying("Phase03_Intro"))
                        {
                            m_animTimer += dt * 0.75f;
                            m_eye.transform.position = Vector3.Lerp(m_eyePivot.position,
                                ((ControlBossW8Part3)m_behaviors[2]).m_startPosition.GridToVector3(), m_animTimer);
                        }
                        SetVisible(true);

                    }
                    if (!m_moveEye)
                    {
                        UpdateEye();
                    }
                    // Once the intro animation has finished, ground patch 1 and the cloud platform
                    // are removed 0.866 s later.
                    if (!m_visual.GetComponent<Animation>().IsPlaying("Phase03_Intro"))
                    {
                        m_animTimer += dt;
                        if (m_animTimer >= 0.866f && !m_destroyedGround)
                        {
                            DestroyGround();

                            GameObject cloud = GameObject.Find("CloudPlatform(Clone)");
                            if (cloud != null)
                            {
                                var control = cloud.GetComponent<ControlCloud>();
                                if (control)
                                {
                                    control.DestroyCloud();
                                }
                            }
                            m_destroyedGround = true;
                        }
                    }
                    break;
                }
            case BossState.CutSceneEnd:
                {
                    // Ending timeline: the last patch goes at 1.56 s, together with ten particles
                    // and a move to bossPartPosition[3]. Flight is blocked for the first 3 s. Once
                    // the timer passes 4.56, WinBossFight is called on every later step.
                    m_animTimer += dt;
                    if (!m_destroyedGround && m_animTimer > 156f / 100f)
                    {
                        DestroyGround();
                        m_destroyedGround = true;
                        if (m_particlePrefab != null)
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                Instantiate(m_particlePrefab.gameObject, transform.position, Quaternion.Euler(Vector3.zero));
                            }
                        }
                        m_partBegan = true;
                        transform.position = m_world.m_bossFight.m_bossPartPosition[m_currentPart].position;
                    }
                    if (m_animTimer < 3f)
                    {
                        if (g_Globals.m_gadget == Gadget.Wings)
                        {
                            if (m_world.m_playerInstance != null)
                            {
                                m_world.m_playerInstance.m_isFlying = false;
                            }
                        }
                    }
                    if (m_animTimer > 4.56f)
                    {
                        m_world.WinBossFight(m_world.m_bossFight.m_giveStarPosition.transform.position);
                    }
                }
                break;
        }
    }
    
    void Update()
    {
    }

    /// <summary>
    /// Overrides the base reaction with no action.
    /// </summary>
    public override void PlayerHit()
    {
    }

    public override int Die(DieMode mode, object caller)
    {
        // Returns 0 when the boss is not vulnerable and the hit is not a bomb, or when
        // m_currentPart is outside 0 to 2.
        if (m_isVulnerable || mode == DieMode.Bomb)
        {
            if (m_currentPart == 0)
            {
                return ((ControlBossW8Part1)m_behaviors[m_currentPart]).Die(mode, caller);
            }
            if (m_currentPart == 1)
            {
                return ((ControlBossW8Part2)m_behaviors[m_currentPart]).Die(mode, caller);
            }
            if (m_currentPart == 2)
            {
                return ((ControlBossW8Part3)m_behaviors[m_currentPart]).Die(mode, caller);
            }
        }
        return 0;
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Only writes to the log; the fight state is left untouched.
    /// </summary>
    public void ContinueBossFight()
    {
        Console.Log("ContinueBossFight");
    }
}
