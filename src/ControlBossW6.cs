/*
 * Runs a color-memory boss fight. The boss flashes a random sequence of colors, waits for the
 * player to press the matching weak points in order, and punishes a wrong press or a timeout with
 * a door-closing attack. After a full correct sequence it raises its head to be hit. All behaviour
 * hangs on m_bossState and m_stateTimer. EnterBossState tears down the old state through
 * LeaveBossState and sets up the new one, and FixedUpdate counts the timer down and chooses each
 * transition. ControlBossW6WeakPoint calls Activate for color presses and Die for head hits, which
 * only take effect in WaitForPlayer and ShowHead respectively.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ControlBossW6 : ControlBoss
{
    public enum BossState
    {
        Null,
        Cutscene,
        PrepareForSequence,
        ShowSequence,
        WaitForPlayer,
        ShowHead,
        Attack,
        DoSwitch,
        GotHit
    }

    /// <summary>
    /// The first four values double as indices into m_signals, m_particles and the random draw in
    /// ShowSequence; Head and HeadHit are never drawn, so they only tag head weak points.
    /// </summary>
    public enum HitPointType
    {
        Red,
        Green,
        Blue,
        Yellow,
        Head,
        HeadHit
    }

    public Transform m_head;
    public Vector3 m_headOpenDeltaPos;
    /// <summary>
    /// When true, the interpolation at the end of FixedUpdate eases m_head toward m_headInitPos
    /// plus m_headOpenDeltaPos; when false, back to the rest position.
    /// </summary>
    private bool m_headDeltaActive;
    private Vector3 m_headInitPos;

    public Renderer m_eyeColors;
    public Material[] m_eyeMaterials;

    /// <summary>
    /// Indexed by color value 0 to 3, so at least four entries are required; m_particles also uses
    /// its last element as the end-of-sequence burst.
    /// </summary>
    public Transform[] m_signals;
    public Transform[] m_particles;
    public Transform m_particlePosition;

    public Transform m_sand;
    public Material m_sandMaterial;

    public ControlBossW6Attack[] m_attackDoors;
    public ControlBossW6WeakPoint[] m_buttons;

    /// <summary>
    /// Read by the same index as m_attackDoors, so when non-empty it must be at least as long.
    /// </summary>
    public Transform[] m_attackDoorsParticles;

    public AudioClip m_sndShowColor;
    public AudioClip m_sndCloseDoors;
    public AudioClip m_sndDoSwitch;
    public AudioClip m_sndOpenHead;
    public AudioClip m_sndLaugh;
    public AudioClip m_sndHourglass;

    private Material m_eyeOriginalMaterial;

    [HideInInspector]
    public BossState m_bossState;
    [HideInInspector]
    public float m_stateTimer;
    private bool m_stateFlag;
    [HideInInspector]
    public float m_bossInvulnerableTime;
    private bool m_bossAttackSoundPlayed;
    private float m_bossAttackSoundTimer;
    /// <summary>
    /// During ShowSequence this is the step being flashed; during WaitForPlayer and DoSwitch it is
    /// the next step the player must press.
    /// </summary>
    private int m_hitPointIndex;

    private List<HitPointType> m_hitPointSeq = new List<HitPointType>();

    /// <summary>
    /// Counts successful head hits in this fight; the next sequence has 2 plus this many steps.
    /// </summary>
    private int m_sequenceNum;
    /// <summary>
    /// Color of the last correct press; DoSwitch reads it to choose which door stays unopened.
    /// </summary>
    private HitPointType m_lastType = HitPointType.Head;

    public Transform m_sandVisual;

    /// <summary>
    /// Seconds since WaitForPlayer began; drives the hourglass texture offset from 0 to 0.5 over
    /// ten seconds.
    /// </summary>
    public float m_sandtimer = 0f;
    public bool m_sandSoundPlayed = false;

    public Transform m_bodyVisual;

    public override void Start()
    {
        base.Start();

        m_headInitPos = m_head.position;
        m_eyeOriginalMaterial = m_eyeColors.material;

        m_bossState = BossState.Null;
        m_sequenceNum = 0;

        // start sleeping
        if (m_visual != null)
        {
            m_visual.GetComponent<Animation>().Play("Sleep");
        }

        // Challenge mode adds one extra energy point, so one more successful head round is needed
        // to win.
        if (m_isChallenge)
        {
            m_maxEnergy++;
            m_curEnergy = m_maxEnergy;
        }
    }

    public override void InitBoss()
    {
        base.InitBoss();

        // Resetting here makes each new fight start again with two-step sequences.
        m_sequenceNum = 0;

        EnterBossState(BossState.Cutscene);
    }

    public override void FinishBoss()
    {
        base.FinishBoss();

        EnterBossState(BossState.Null);
    }

    /// <summary>
    /// LeaveBossState runs before the assignment, so it still sees the old state; every entry then
    /// resets its own timer, so a state always starts with a fresh countdown.
    /// </summary>
    private void EnterBossState(BossState newState)
    {
        LeaveBossState(m_bossState);
        m_bossState = newState;

        switch (m_bossState)
        {
            case BossState.Cutscene:
                {
                    // boss cutscene intro init
                    m_sandVisual.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, 0.5f));

                    if (m_visual != null)
                    {
                        m_visual.GetComponent<Animation>().Play("Intro");
                    }

                    SoundMan.Play(m_sndLaugh, m_head.position);
                }
                break;

            case BossState.PrepareForSequence:
                {
                    // play idle animation after fullscreen color framing
                    if (m_visual != null && m_visual.GetComponent<Animation>().IsPlaying("RerollTimer"))
                    {
                        m_visual.GetComponent<Animation>().PlayQueued("Idle");
                    }

                    SoundMan.Play(m_sndLaugh, m_head.position);

                    // setup a gap between sequences
                    m_stateTimer = 1f;
                }
                break;

            case BossState.ShowSequence:
                // generate sequence and begin showing
                {
                    // Presses and teleports stay off while colors are shown; LeaveBossState for
                    // ShowSequence switches them back on.
                    toggleButtonsAndTeleports(false);

                    m_hitPointSeq.Clear();

                    // For example, after two head hits m_sequenceNum is 2, so four colors are
                    // generated.
                    int numPoints = 2 + m_sequenceNum; // sequence count starts with two and grows with each hit
                    int i = 0;
                    while (i < numPoints)
                    {
                        // The integer Range excludes its upper bound, giving 0 to 3; a candidate
                        // equal to the previous one is redrawn, so Red, Red never occurs, though
                        // Red, Green, Red can.
                        HitPointType candidate = (HitPointType)UnityEngine.Random.Range(0, 4);
                        if (i > 0 && m_hitPointSeq[i - 1] == candidate)
                        {
                            continue; // repeat
                        }

                        m_hitPointSeq.Add(candidate);
                        ++i;
                    }

                    m_hitPointIndex = 0;
                    // Each color stays on screen for 1.25 seconds before FixedUpdate moves on to
                    // the next step.
                    m_stateTimer = 1.25f; // 2f * 0.5f + 0.25f;

                    // prepare visuals for first step
                    for (int j = 0; j < 4; j++)
                    {
                        // Only the signal whose index equals the current color is active.
                        NGUITools.SetActive(m_signals[j].gameObject, j == (int)m_hitPointSeq[m_hitPointIndex]);
                    }

                    if (m_particles != null && m_particles[(int)m_hitPointSeq[m_hitPointIndex]] != null)
                    {
                        Transform go = GameObject.Instantiate(m_particles[(int)m_hitPointSeq[m_hitPointIndex]], m_particlePosition.position, Quaternion.identity) as Transform;
                        // The spawned effect is removed after five seconds.
                        GameObject.Destroy(go.gameObject, 5f);
                    }

                    if (m_visual != null)
                    {
                        // Head values never appear in a generated sequence, so these four cases
                        // cover every step.
                        switch (m_hitPointSeq[m_hitPointIndex])
                        {
                            case HitPointType.Red:
                                m_visual.GetComponent<Animation>().Play("SmackRed");
                                break;
                            case HitPointType.Green:
                                m_visual.GetComponent<Animation>().Play("SmackGreen");
                                break;
                            case HitPointType.Blue:
                                m_visual.GetComponent<Animation>().Play("SmackBlue");
                                break;
                            case HitPointType.Yellow:
                                m_visual.GetComponent<Animation>().Play("SmackYellow");
                                break;
                        }
                    }

                    SoundMan.Play(m_sndShowColor, m_eyeColors.transform.position);
                }
                break;

            case BossState.WaitForPlayer:
                {
                    // start playing called loop animation
                    if (m_visual != null)
                    {
                        m_visual.GetComponent<Animation>().PlayQueued("RerollTimer");
                        m_visual.GetComponent<Animation>().PlayQueued("Idle");
                    }
                    
                    m_sandSoundPlayed = false;

                    // wait for player to activate hit points
                    m_stateTimer = 10f;
                    m_sandtimer = 0;
                }
                break;

            case BossState.ShowHead:
                {
                    // show boss head hit chance
                    m_stateTimer = 10f;
                    
                    SoundMan.Play(m_sndOpenHead, this.transform.position);

                    SetVunerableFX(true);
                }
                break;

            case BossState.Attack:
                {
                    SoundMan.Play(m_sndLaugh, m_head.position);

                    m_bossAttackSoundTimer = 0f;

                    if (m_visual != null)
                    {
                        m_visual.GetComponent<Animation>().Play("Attack");
                    }

                    // Every door is set unopened; each one waits out its own two-second delay
                    // before moving back. LeaveBossState reopens all of them.
                    foreach (var door in m_attackDoors)
                    {
                        door.m_opened = false;
                    }

                    m_stateTimer = 4f;

                    // Called after the door flags are set, because it only plays particles for
                    // doors whose m_opened is false.
                    EmitWallParticles();
                    toggleButtonsAndTeleports(false);
                }
                break;

            case BossState.DoSwitch:
                {
                    m_bossAttackSoundTimer = 0f;
                    m_stateTimer = 1f;

                    foreach (var door in m_attackDoors)
                    {
                        // Only doors of the pressed color are left unopened: with m_lastType
                        // Green, the Green door gets false and all others true.
                        door.m_opened = door.m_type != m_lastType;
                    }

                    EmitWallParticles();
                    toggleButtonsAndTeleports(false);
                }
                break;

            case BossState.GotHit:
                {
                    m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 1f);

                    // Raising the count here makes the following ShowSequence one step longer.
                    m_sequenceNum++;

                    SoundMan.Play(m_sndHit, m_head.position);

                    m_stateTimer = 1f;
                }
                break;
        }
    }

    /// <summary>
    /// Index i pairs each door with its particle system; only doors whose m_opened is false get an
    /// effect.
    /// </summary>
    private void EmitWallParticles()
    {
        for (int i = 0; i < m_attackDoors.Length; i++)
        {
            ControlBossW6Attack door = m_attackDoors[i];
            if (door.m_opened == false && m_attackDoorsParticles != null && m_attackDoorsParticles.Length > 0)
            {
                m_attackDoorsParticles[i].GetComponent<ParticleSystem>().Play();
            }
        }
    }

    /// <summary>
    /// Undoes the setup of the state being left, chiefly restoring input and door flags; the switch
    /// reads m_bossState rather than the parameter.
    /// </summary>
    private void LeaveBossState(BossState newState)
    {
        switch (m_bossState)
        {
            case BossState.PrepareForSequence:
                break;

            case BossState.ShowSequence:
                {
                    m_hitPointIndex = 0;

                    toggleButtonsAndTeleports(true);
                }
                break;

            case BossState.WaitForPlayer:
                break;

            case BossState.ShowHead:
                {
                    SetVunerableFX(false);
                }
                break;

            case BossState.Attack:
                {
                    m_bossAttackSoundPlayed = false;

                    foreach (var door in m_attackDoors)
                    {
                        door.m_opened = true;
                    }

                    // Restores input that was switched off when Attack began.
                    toggleButtonsAndTeleports(true);
                }
                break;

            case BossState.DoSwitch:
                {
                    m_bossAttackSoundPlayed = false;

                    toggleButtonsAndTeleports(true);
                }
                break;

            case BossState.GotHit:
                break;
        }
    }

    private void FixedUpdate()
    {
        // we gotta keep this to know if exited from battle
        float dt = Time.fixedDeltaTime;

        // While no boss fight is running, every tick forces the Sleep animation and the Null
        // state, which has no case in the switch below.
        if (!m_world.m_inBossFight)
        {
            if (m_visual != null)
            {
                m_visual.GetComponent<Animation>().Play("Sleep");
            }

            EnterBossState(BossState.Null);
        }

        // Outside WaitForPlayer the sand keeps running once past one second, so the hourglass
        // finishes filling even after the wait has ended; for example, at 5 seconds the offset is
        // 0.25.
        if (m_bossState != BossState.WaitForPlayer && m_sandVisual != null && m_sandtimer > 1)
        {
            // advance sand timer
            m_sandtimer += dt;

            if (m_sandtimer >= 10)
            {
                // set sand fifened out
                m_sandVisual.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, 0.5f));
            }
            else
            {
                // give it visual 10 sec. to fill sand in
                m_sandVisual.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, m_sandtimer / 10 * 0.5f));
            }
        }


        switch (m_bossState)
        {
            case BossState.Cutscene:
                {
                    // The intro ends only when the world cutscene reaches C4_FocusBoss and the
                    // Intro animation has stopped.
                    if (m_world.m_cutsceneState == CutsceneState.C4_FocusBoss && m_visual.GetComponent<Animation>().isPlaying == false)
                    {
                        EnterBossState(BossState.ShowSequence);
                    }
                }
                break;

            case BossState.PrepareForSequence:
                {
                    m_stateTimer -= dt;
                    if (m_stateTimer <= 0f)
                    {
                        EnterBossState(BossState.ShowSequence);
                    }
                }
                break;

            case BossState.ShowSequence:
                {
                    m_stateTimer -= dt;
                    if (m_stateTimer <= 0f)
                    {
                        // Moves on to the next color; reaching Count means every color has been
                        // shown.
                        m_hitPointIndex++;

                        if (m_hitPointIndex < m_hitPointSeq.Count)
                        {
                            // animate boss visual
                            if (m_visual != null)
                            {
                                switch (m_hitPointSeq[m_hitPointIndex])
                                {
                                    case HitPointType.Red:
                                        m_visual.GetComponent<Animation>().Play("SmackRed");
                                        break;
                                    case HitPointType.Green:
                                        m_visual.GetComponent<Animation>().Play("SmackGreen");
                                        break;
                                    case HitPointType.Blue:
                                        m_visual.GetComponent<Animation>().Play("SmackBlue");
                                        break;
                                    case HitPointType.Yellow:
                                        m_visual.GetComponent<Animation>().Play("SmackYellow");
                                        break;
                                }
                            }

                            m_stateTimer = 1.25f; // 2f * 0.5f + 0.25f;

                            // prepare for next step
                            for (int i = 0; i < 4; i++)
                            {
                                NGUITools.SetActive(m_signals[i].gameObject, i == (int)m_hitPointSeq[m_hitPointIndex]);
                            }

                            if (m_particles != null && m_particles[(int)m_hitPointSeq[m_hitPointIndex]] != null)
                            {
                                Transform go = GameObject.Instantiate(m_particles[(int)m_hitPointSeq[m_hitPointIndex]], m_particlePosition.position, Quaternion.identity) as Transform;
                                GameObject.Destroy(go.gameObject, 5f);
                            }

                            SoundMan.Play(m_sndShowColor, m_eyeColors.transform.position);
                        }
                        else
                        {
                            // finish animation
                            if (m_particles != null && m_particles[m_particles.Length - 1] != null)
                            {
                                Transform go = GameObject.Instantiate(m_particles[m_particles.Length - 1], m_particlePosition.position, Quaternion.identity) as Transform;
                                GameObject.Destroy(go.gameObject, 5f);
                            }

                            for (int i = 0; i < 4; i++)
                            {
                                NGUITools.SetActive(m_signals[i].gameObject, false);
                            }

                            // Leaving ShowSequence resets m_hitPointIndex to 0, so the player's
                            // input starts at the first color.
                            EnterBossState(BossState.WaitForPlayer);
                        }
                    }
                }
                break;

            case BossState.WaitForPlayer:
                {
                    // wait for attacks from player
                    m_stateTimer -= dt;

                    // advance sand timer
                    m_sandtimer += dt;
                    
                    // The first second of waiting changes nothing; after that the hourglass sound
                    // plays once and the sand starts filling.
                    if (m_sandVisual != null && m_sandtimer > 1)
                    {
                        if (!m_sandSoundPlayed)
                        {
                            m_sandSoundPlayed = true;
                            SoundMan.Play(m_sndHourglass, this.transform.position);
                        }

                        if (m_sandtimer >= 10)
                        {
                            // set sand fifened out
                            m_sandVisual.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, 0.5f));
                        }
                        else
                        {
                            // give it visual 10 sec. to fill sand in
                            m_sandVisual.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(0, m_sandtimer / 10 * 0.5f));
                        }
                    }

                    if (m_stateTimer <= 0f)
                    {
                        EnterBossState(BossState.Attack);
                    }
                }
                break;

            case BossState.ShowHead:
                {
                    m_stateTimer -= dt;

                    // With the timer counting down from 10, values between 8.5 and 2 keep the head
                    // raised; below 2 it drops and DropDown plays once.
                    if (m_stateTimer < 2f) // lower down during last two seconds
                    {
                        if (m_visual != null && m_visual.GetComponent<Animation>().IsPlaying("DropDown") == false)
                        {
                            m_visual.GetComponent<Animation>().Play("DropDown");
                        }

                        m_headDeltaActive = false;
                    }
                    else
                        if (m_stateTimer < 8.5f) // raise about 1.5 seconds after entering the state
                    {
                        m_headDeltaActive = true;
                    }

                    // wait for hitting the boss
                    if (m_stateTimer <= 0f)
                    {
                        EnterBossState(BossState.PrepareForSequence);
                    }
                }
                break;

            case BossState.Attack:
                {
                    m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1f);

                    m_stateTimer -= dt;

                    m_bossAttackSoundTimer += dt;
                    // The close sound plays once, 2.5 seconds in; LeaveBossState clears the flag
                    // for the next use.
                    if (m_bossAttackSoundTimer > 2.5f && !m_bossAttackSoundPlayed)
                    {
                        m_bossAttackSoundPlayed = true;
                        SoundMan.Play(m_sndCloseDoors, this.transform.position);
                    }

                    if (m_stateTimer <= 0f)
                    {
                        EnterBossState(BossState.PrepareForSequence);
                    }
                }
                break;

            case BossState.DoSwitch:
                {
                    m_stateTimer -= dt;

                    m_bossAttackSoundTimer += dt;
                    // Rumble only between 0.5 and 3 seconds after the switch began.
                    if (m_bossAttackSoundTimer > 0.5 && m_bossAttackSoundTimer < 3f)
                    {
                        m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1f);
                    }

                    if (m_bossAttackSoundTimer > 2.5f && !m_bossAttackSoundPlayed)
                    {
                        m_bossAttackSoundPlayed = true;
                        SoundMan.Play(m_sndCloseDoors, this.transform.position);
                    }
                    // From 3.2 seconds on, all doors are reopened, including the one DoSwitch left
                    // unopened.
                    if (m_bossAttackSoundTimer > 3.2f)
                    {
                        foreach (var door in m_attackDoors)
                        {
                            door.m_opened = true;
                        }
                    }

                    // Needs both the timer to expire and the Attack animation started by Activate
                    // to finish.
                    if (m_stateTimer <= 0f && m_visual != null && m_visual.GetComponent<Animation>().IsPlaying("Attack") == false)
                    {
                        m_hitPointIndex++;

                        // The increment counts the step just pressed: with a sequence of 3,
                        // pressing step 2 makes the index 3, which equals Count, so the head
                        // opens.
                        if (m_hitPointIndex == m_hitPointSeq.Count)
                        {
                            EnterBossState(BossState.ShowHead);
                        }
                        else
                        {
                            EnterBossState(BossState.WaitForPlayer);
                        }
                    }
                }
                break;

            case BossState.GotHit:
                {
                    m_stateTimer -= dt;

                    // After the Hit animation ends, a new and longer sequence starts.
                    if (m_stateTimer <= 0f && m_visual != null && m_visual.GetComponent<Animation>().IsPlaying("Hit") == false)
                    {
                        EnterBossState(BossState.ShowSequence);
                    }
                }
                break;
        }

        { // head drop down interpolation
            float crtFixedTimeKeeper = 9999999f;
            // The head eases toward its raised or rest target every tick; the camera rumbles while
            // the out value from the call exceeds 0.5.
            m_head.position = g_Misc.InterpolVector3WithFixedTime(m_head.position, m_headInitPos + (m_headDeltaActive ? m_headOpenDeltaPos : Vector3.zero), 3f, out crtFixedTimeKeeper);
            if (crtFixedTimeKeeper > 0.5f)
            {
                m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1f);
            }
        }

        // The countdown continues below zero; every check uses greater than zero or less than or
        // equal to zero.
        m_bossInvulnerableTime -= dt;
    }

    private void Update()
    {
        Transform me = this.transform;  // NOTE: local frame update, safe to not interpolate
        Renderer[] visual = m_bodyVisual.GetComponentsInChildren<Renderer>(true);
        foreach (var v in visual)
        {
            if (v != null)
            {
                // The body renders normally when the boss is not invulnerable or when it is out of
                // energy.
                if (m_bossInvulnerableTime <= 0f || m_curEnergy == 0)
                {
                    v.enabled = true;
                }
                else
                {
                    // Toggles every 1/16 second: at 1.9 seconds, 1.9 times 16 is 30.4, which
                    // truncates to 30 (even), so the body is visible; at 1.95 seconds it becomes
                    // 31 (odd), so it is hidden.
                    v.enabled = ((int)(m_bossInvulnerableTime * 16) & 1) != 0 ? false : true;
                }
            }
        }
    }

    /// <summary>
    /// Input and teleports are always switched together, so the player cannot use either while
    /// colors are shown or doors are moving.
    /// </summary>
    private void toggleButtonsAndTeleports(bool option)
    {
        m_world.m_teleportsEnabled = option;
        toggleButtons(option);
    }

    private void toggleButtons(bool option)
    {
        foreach (var btn in m_buttons)
        {
            btn.Enabled(option);
        }
    }

    /// <summary>
    /// Returns 1 whenever the boss is in WaitForPlayer, whether the press was right or wrong, and 0
    /// in any other state. The index is not advanced here; DoSwitch does that when it ends.
    /// </summary>
    public int Activate(HitPointType type)
    {
        Console.Log("BOSS ACTIVATE: " + type.ToString());

        if (m_bossState == BossState.WaitForPlayer)
        {
            if (m_world.m_playerInstance)
            {
                SoundMan.Play(m_sndDoSwitch, m_world.m_playerInstance.transform.position);
            }

            // The bounds check keeps a press after the last step from reading past the sequence.
            if (m_hitPointIndex < m_hitPointSeq.Count && type == m_hitPointSeq[m_hitPointIndex])
            {
                m_lastType = type;

                if (m_visual != null)
                {
                    m_visual.GetComponent<Animation>().Play("Attack");

                    // On the final step, the raise and vulnerable animations are queued after the
                    // attack.
                    if (m_hitPointIndex == m_hitPointSeq.Count - 1)
                    {
                        m_visual.GetComponent<Animation>().PlayQueued("Raise");
                        m_visual.GetComponent<Animation>().PlayQueued("Vulnerable");
                    }
                }

                // hit point #m_hitPointIndex pressed

                EnterBossState(BossState.DoSwitch);
            }
            else
            {
                // A wrong color starts the full attack, with every door unopened.
                EnterBossState(BossState.Attack);
            }

            return 1;
        }

        return 0;   // NOTE: possibly hitting timeout and escaping the wait state
    }

    /// <summary>
    /// Accepts a hit only in ShowHead, with energy left and no invulnerability; it returns 1 when a
    /// hit counts and 0 otherwise.
    /// </summary>
    public override int Die(DieMode mode, System.Object caller)
    {
        Console.Log("BOSS DIE");

        if (m_bossInvulnerableTime > 0f || m_curEnergy == 0 || m_bossState != BossState.ShowHead)
        {
            return 0;
        }

        // Two seconds of invulnerability block repeated hits from one contact, and the head is
        // lowered at once.
        m_bossInvulnerableTime = 2f;
        m_headDeltaActive = false;

        if (m_curEnergy > 0)
        {
            m_curEnergy--;
        }

        if (mode == DieMode.Shock)
        {
            SoundMan.Play(m_sound.m_shockHit, this.transform.position);
        }

        if (m_curEnergy == 0)
        {
            SoundMan.Play(m_sndDeath, this.transform.position);
            // Final hit: awards 6000 points, wins the fight at the star position, and plays Die.
            m_world.GiveRewards(PlumeType.Points, 6000, this.transform, 1, Localization.Localize("Plume_Victory"));

            m_world.WinBossFight(m_world.m_bossFight.m_giveStarPosition.transform.position);

            if (m_visual && m_visual.GetComponent<Animation>())
            {
                m_visual.GetComponent<Animation>().Play("Die");
            }

            // play die animation
            if (m_bodyVisual != null && m_bodyVisual.GetComponent<AnimDeath>() != null)
            {
                // Disabling this component stops its Update and FixedUpdate, so the state machine
                // and the blinking halt while AnimDeath runs.
                enabled = false;
                m_bodyVisual.GetComponent<AnimDeath>().enabled = true;
            }
            else
            {
                GameObject.Destroy(this.gameObject);
            }
        }
        else
        {
            // plays hit animation
            if (m_visual && m_visual.GetComponent<Animation>())
            {
                m_visual.GetComponent<Animation>().Play("Hit");
            }
            SoundMan.Play(m_sndHit, this.transform.position);

            // A non-final hit goes to GotHit, which raises m_sequenceNum.
            EnterBossState(BossState.GotHit);
        }

        return 1;
    }
}
