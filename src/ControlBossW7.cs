/*
 * Runs a lava boss fight as a state machine ticked in FixedUpdate: an intro cutscene, then Attack
 * rounds that throw timed volleys of fireballs from pipes while a water simulation is held at a
 * lava height, then a Waiting window where the boss can be stomped, looping back to Attack through
 * WaitToAttack or GotHit. EnterBossState always runs LeaveBossState for the old state before
 * assigning and initialising the new one, so entry code runs after the exit cleanup. The volley
 * patterns are rebuilt from the remaining energy each time Attack starts. Die counts energy down,
 * ends the fight at zero and otherwise sends the boss to GotHit.
 */
using System.Collections.Generic;
using UnityEngine;

////////////////
// CONTROLLER //

public class ControlBossW7 : ControlBoss
{
	/// <summary>
	/// FixedUpdate switches on this value. Null has no case there, so in Null only the shared
	/// fireball, lava and audio code below the switch runs.
	/// </summary>
	public enum BossState
	{
		Null,
		Cutscene,
		WaitToAttack,
		Attack,
		Waiting,
		GotHit
	}
	
	// -------- //
	// VARIABLE //
	
	public AudioClip m_sndLaugh;
	public AudioClip m_sndUpset;
	public AudioClip m_sndEureka;
	public AudioClip m_sndSit;
	public Transform m_fireballPrefab;
	public Transform m_charVisual;
	public Transform m_charRenderer;
	public Transform[] m_pipes;
	public AudioClip[] m_fireballSounds;

	private int m_lavaPositionsIndex = 0;
	
    /// <summary>
    /// For entry n the lava surface is kept between probes at y = -n - 1.25 and y = -n - 0.45, so
    /// 78 gives -79.25 and -78.45. Only indexes 0 to Length - 2 are held; Length - 1 and Length
    /// both make the lava drain.
    /// </summary>
    private int[] m_lavaPositions = new int[] { 78, 82, 87, 91, 96 };
	public BossState m_bossState = BossState.Null;
    public float m_stateTimer = 0;
	/// <summary>
	/// Set to 2 by each accepted hit and lowered every fixed tick without a floor; Die and both
	/// stomp checks test it against zero.
	/// </summary>
	[HideInInspector]
	public float m_bossInvulnerableTime = 0;

	/// <summary>
	/// Each array is one volley of x positions from -3 to 3, fired in order, one shot per
	/// m_fireballRate seconds.
	/// </summary>
	private List<int[]> m_fireballsList = new List<int[]>();
	/// <summary>
	/// Counts volleys finished in the current Attack; SetupFireballs resets it.
	/// </summary>
	private int m_fireballListIndex = 0;
	/// <summary>
	/// Index and timer of -1 mean no volley is in progress; the fireball step runs only while both
	/// are at least 0.
	/// </summary>
	private int m_fireballItemIndex = -1;
	private float m_fireballItemTimer = -1;
	private float m_fireballRate = 0.5f;
	private int m_frameCount = 0;
	/// <summary>
	/// Cleared only on entering Waiting. While set, Die returns 0 and the weak point skips its
	/// stomp check.
	/// </summary>
	[HideInInspector]
	public bool m_bossInvulnerable = true;

    private bool m_startAnim = false;

    private float m_animTimer = 0.5f;
    /// <summary>
    /// Not clamped here, so values above 1 keep the lava sound at full volume for a while; clamped
    /// to 0..1 when applied.
    /// </summary>
    private float m_lavaVolume = 1;

    private bool m_soundPlayed = false;
    private bool m_soundSitPlayed = false;

    // ------ //
    // UNITY //

    public override void Start()
    {
        Console.Log("START BOSS!");
        base.Start();

        if (m_isChallenge) // Adds an extra hit
        {
            // Refilling to the raised maximum keeps curEnergy equal to maxEnergy, which
            // SetupFireballs needs to pick the first pattern set.
            m_maxEnergy += 1;
            m_curEnergy = m_maxEnergy;
        }
    }

    /// <summary>
    /// Picks the volleys by hits taken: none gives the first set, one the second, two the third,
    /// more the last. Challenge mode appends one volley, two in the last set. Setting the item
    /// index to 0 fires nothing, since the timer stays -1 until ThrowFireballs.
    /// </summary>
    private void SetupFireballs()
    {
        m_isChallenge = (g_AllLevels.GetGameMode() == GameMode.Challenge) ? true : false; // Done this way because cache takes a while to setup
        m_fireballsList.Clear();
        m_fireballListIndex = 0;
        m_fireballItemIndex = 0;
        if (m_curEnergy == m_maxEnergy)
        {
            m_fireballsList.Add(new int[] { 3, 0, -3 });
            m_fireballsList.Add(new int[] { -2, 2, 0 });
            m_fireballsList.Add(new int[] { 1, 0, -1 });
            if (m_isChallenge) { m_fireballsList.Add(new int[] { -3, 0, 3 }); } // Challenge adds extra attack    
        }
        else if (m_curEnergy == m_maxEnergy - 1)
        {
            m_fireballsList.Add(new int[] { -3, 2, -2, 3 });
            m_fireballsList.Add(new int[] { 3, -2, 0, 2, -3 });
            m_fireballsList.Add(new int[] { -2, -1, 1, 2 });
            if (m_isChallenge) { m_fireballsList.Add(new int[] { 3, 0, -3 }); } // Challenge adds extra attack      
        }
        else if (m_curEnergy == m_maxEnergy - 2)
        {
            m_fireballsList.Add(new int[] { 0, 1, -1, 2, -2 });
            m_fireballsList.Add(new int[] { 3, -3, 1, -1 });
            m_fireballsList.Add(new int[] { 0, -1, 1, -2, 2 });
            if (m_isChallenge) { m_fireballsList.Add(new int[] { -3, 3, -1, 1 }); } // Challenge adds extra attack     
        }
        else
        {
            m_fireballsList.Add(new int[] { -3, -2, -1, 0, 1, 2 });
            m_fireballsList.Add(new int[] { 3, 1, -1, -3 });
            m_fireballsList.Add(new int[] { 3, 2, 1, 0, -1, -2 });
            if (m_isChallenge) { m_fireballsList.Add(new int[] { 3, 2, 1, 0, -1, -2 }); } // Challenge adds extra attack
            if (m_isChallenge) { m_fireballsList.Add(new int[] { 3, 0, -3 }); } // Challenge adds extra attack    
        }
    }

    public override void InitBoss()
    {
        Console.Log("INIT BOSS!");
        base.InitBoss();

		// Cleanup any flying fireballs
        m_world.RemoveAllEntities<ControlBossW7Fireball>(true, m_world.m_entitiesRoot);

        SetupFireballs();
        // Resetting to Null first means LeaveBossState runs no exit code for an earlier state
        // before the cutscene begins.
        m_bossState = BossState.Null;
        EnterBossState(BossState.Cutscene);
    }

    private void OnDestroy()
    {
        // Unity's object check also fails for a world that is already destroyed.
        if (m_world)
        {
            // Cleanup any flying fireballs
            m_world.RemoveAllEntities<ControlBossW7Fireball>(true, m_world.m_entitiesRoot);
        }
    }

    public override void FinishBoss()
    {
        base.FinishBoss();
        // Going to Null runs the current state's exit code and stops all state-driven timers.
        EnterBossState(BossState.Null);
    }

    /// <summary>
    /// Starts a new volley from its first item and raises the lava target one step. The index is
    /// clamped to Length - 1.
    /// </summary>
    private void ThrowFireballs(float fireRate)
    {
        // With the timer at 0, the first shot fires on the next fixed tick, because the step fires
        // once the timer drops below zero.
        m_fireballItemTimer = 0;
        m_fireballItemIndex = 0;
        m_fireballRate = fireRate;
        m_lavaPositionsIndex++;
        // 1.5 holds the lava sound at full volume for the first 0.5 s; the volley step then fades
        // it to silence by 1.5 s.
        m_lavaVolume = 1.5f;
        if (m_lavaPositionsIndex > (m_lavaPositions.Length - 1)) { m_lavaPositionsIndex = (m_lavaPositions.Length - 1); }
    }

    private void StopFireballs(bool destroyFlyingFireballs)
    {
        if (destroyFlyingFireballs)
        {
            // Cleanup any flying fireballs
            m_world.RemoveAllEntities<ControlBossW7Fireball>(true, m_world.m_entitiesRoot);
        }

        // m_fireballListIndex is left alone; Attack's entry resets it through SetupFireballs.
        m_fireballItemTimer = -1;
        m_fireballItemIndex = -1;
    }

	////////////
	// STATES //

	private void EnterBossState(BossState newState)
	{
		Console.Log("EnterBossState: " + (BossState)newState);
		// Saved before m_bossState is overwritten, for the Attack entry check.
		BossState oldState = m_bossState;
		LeaveBossState(m_bossState);
		m_bossState = newState;
		
		switch (m_bossState)
		{
			case BossState.Cutscene:
			{
				m_animTimer = 0;
				m_soundSitPlayed = false;
				m_world.m_cutsceneFocusBossTime = 11.0f;
				// Length is outside the held range, so lava drains during the cutscene.
				m_lavaPositionsIndex = m_lavaPositions.Length;
			}
			break;

            case BossState.WaitToAttack:
            {
                m_bossInvulnerable = true;
                // Three-second countdown; FixedUpdate adds camera rumble during the last 1.5 s.
                m_stateTimer = 3;
            }
            break;

			case BossState.Attack:
			{
				m_lavaVolume = 1;
				// Patterns follow current energy, so after one hit the second set is used.
				SetupFireballs();
				// Skipped after GotHit because Die already queues "Play".
				if (oldState != BossState.GotHit) { m_visual.GetComponent<Animation>().PlayQueued("Play"); }
                // Teleports turn off at 3, one second in, and the first volley is thrown at 0,
                // four seconds in.
                m_stateTimer = 4;
                SoundMan.Play(m_sndLaugh, transform.position);
			}
			break;

            case BossState.Waiting:
            {
                m_soundPlayed = false;
                m_soundSitPlayed = false;
                // Only state that clears this flag, so only here can Die succeed and the stomp
                // check run.
                m_bossInvulnerable = false;
                m_visual.GetComponent<Animation>().Play("Up");
                m_visual.GetComponent<Animation>().PlayQueued("OpenGuard");
                m_lavaPositionsIndex = m_lavaPositions.Length;
                m_lavaVolume = 1;
                // Ten-second window: upset sound below 8, Eureka and teleports back below 3, sit
                // sound below 1.
                m_stateTimer = 10;
                SetVunerableFX(true);
            }
            break;

            case BossState.GotHit:
            {
                m_bossInvulnerable = true;
                m_soundSitPlayed = false;
                m_lavaPositionsIndex = m_lavaPositions.Length;
                // Max keeps any stronger rumble already set.
                m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1.0f);
                m_stateTimer = 4;
            }
            break;
        }
	}

	private void LeaveBossState(BossState newState)
	{		
		// m_bossState still holds the old state here, because EnterBossState calls this before
		// assigning.
		switch (m_bossState)
		{
			case BossState.Cutscene:
			{
                m_startAnim = false; 
			}
			break;

            case BossState.WaitToAttack:
            {
                // Attack then starts filling lava to the first target, 78.
                m_lavaPositionsIndex = 0;
            }
            break;

			case BossState.Attack:
			{
				m_lavaPositionsIndex = m_lavaPositions.Length;
				// Passing false ends the volley but leaves launched fireballs flying.
				StopFireballs(false);
			}
			break;

            case BossState.Waiting:
            {
                m_startAnim = false;
                SetVunerableFX(false);
            }
            break;
		}
	}
	
    // -------- //
	// ( FIXED) //
	
	void FixedUpdate()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;

		switch (m_bossState)
		{
			case BossState.Cutscene:
			{
                m_animTimer += fixedDeltaTime;
                // From the cutscene start: intro animation at 2.3 s, cutscene sound at 5.3 s, sit
                // sound at 9.0 s.
                if (m_animTimer > 2.3f) // Intro animation
                {
                    if (m_visual.GetComponent<Animation>() && !m_startAnim)
                    {								
                        m_visual.GetComponent<Animation>().Play("Intro");
                        m_visual.GetComponent<Animation>().PlayQueued("Sit");
                        m_startAnim = true;
                    }
                }
                if (m_animTimer > 5.3f && !m_soundPlayed)
                {
                    m_soundPlayed = true;
                    SoundMan.Play(m_sndCutscene, transform.position);
                }
                if (m_animTimer > 9.0f && !m_soundSitPlayed)
                {
                    m_soundSitPlayed = true;
                    SoundMan.Play(m_sndSit, transform.position);
                }
                if (m_world.m_cutsceneState == CutsceneState.C4_WaitBoss) // Fight!
                {
                    // Set before entering Attack; leaving Cutscene doesn't touch it, so Attack
                    // begins holding lava at the first target.
                    m_lavaPositionsIndex = 0;
					var lavaAS = m_charVisual.gameObject.GetComponent<AudioSource>();
					if (!lavaAS.isPlaying)
					{
						// A spatialBlend of 0 plays the lava loop as 2D sound.
						lavaAS.spatialBlend = 0;
						lavaAS.Play();
					}
                    EnterBossState(BossState.Attack);
                }
			}
			break;

            case BossState.WaitToAttack:
            {
                m_stateTimer -= fixedDeltaTime;
                if (m_stateTimer < 1.5f) { m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1.0f); }
                if (m_stateTimer <= 0) { EnterBossState(BossState.Attack); }
            }
            break;

			case BossState.Attack:
			{
                m_stateTimer -= fixedDeltaTime;
                if (m_stateTimer <= 3)
                {
                    m_world.m_teleportsEnabled = false;
                }
                // One volley every 10 seconds. Once every volley in the list has been thrown, the
                // next tick moves to Waiting instead of throwing.
                if (m_stateTimer <= 0)
                {
                    m_stateTimer = 10;
                    // With three volleys they are thrown at 4, 14 and 24 s into Attack; at 34 s
                    // the index equals Count and the boss moves to Waiting.
                    if (m_fireballListIndex >= m_fireballsList.Count) { EnterBossState(BossState.Waiting); }
                    else { ThrowFireballs(0.75f); }
                }
			}
			break;

            case BossState.Waiting:
            {
                m_stateTimer -= fixedDeltaTime;
                if (m_stateTimer < 8 && !m_soundPlayed)
                {
                    if (m_sndUpset) { SoundMan.Play(m_sndUpset, transform.position); }
                    m_soundPlayed = true;
                }
                // Fades the lava sound from 1 to 0 over the second after the upset sound.
                if (m_soundPlayed) { m_lavaVolume -= fixedDeltaTime; }
                if (m_stateTimer < 3 && !m_startAnim)
                {
                    m_visual.GetComponent<Animation>().Play("Eureka");
                    if (m_sndCutscene) { SoundMan.Play(m_sndCutscene, transform.position); }
                    m_startAnim = true;
                    m_world.m_teleportsEnabled = true;
                }
                if (m_stateTimer < 1 && !m_soundSitPlayed)
                {
                    m_soundSitPlayed = true;
                    SoundMan.Play(m_sndSit, transform.position);
                }
                if (m_stateTimer <= 0) { EnterBossState(BossState.WaitToAttack); }
            }
            break;

            case BossState.GotHit:
            {
                m_stateTimer -= fixedDeltaTime;
                if (m_stateTimer <= 1 && !m_soundSitPlayed)
                {
                    m_soundSitPlayed = true;
                    SoundMan.Play(m_sndSit, transform.position);
                }
                if (m_stateTimer <= 0)
                {
                    // Teleports come back here or at Eureka in Waiting; Attack turns them off.
                    m_world.m_teleportsEnabled = true;
                    EnterBossState(BossState.WaitToAttack);
                }
            }
            break;

		// No default
		}

        // Hit players when jumping on-top
        if (m_bossInvulnerableTime <= 0 && m_bossState == BossState.Waiting)
        {
            // Only colliders in layer mask 1024 within m_damageHitRadius of the boss visual are
            // checked.
            Collider[] outColliders = Physics.OverlapSphere(m_visual.position, m_damageHitRadius, 1024);
            for (int i = 0; i < outColliders.Length; ++i)
            {
                Collider collider = outColliders[i];
                ControlPlayer player = collider.gameObject.GetComponent<ControlPlayer>();
                if (player != null)
                {
                    if (!player.m_onGround) // Ok if on ground
                    {
                        Vector3 playerPos = player.transform.position;
                        // An airborne player above the visual is launched up and hurts the boss;
                        // Die then moves to GotHit, so later stomps in this loop return 0.
                        if (playerPos.y > m_visual.position.y)
                        {
                            player.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0, 1200, 0));
                            g_Misc.HapticFeedback(HapticFeedbackType.Strong);
                            Die(DieMode.SmashCharacter, this);
                            continue; // This boss doesn't hurt players on top
                        }
                    }

                    // Players on the ground or not above the visual die instead.
                    SoundMan.Play(m_sound.m_beat, transform.position);
                    player.Die(DieMode.SmashCharacter, this);
                }
            }
        }

		// Fireballs
		if (m_fireballItemTimer >= 0 && m_fireballItemIndex >= 0)
		{
			m_fireballItemTimer -= fixedDeltaTime;
			m_lavaVolume -= fixedDeltaTime;
			
			if (m_fireballItemTimer < 0)
			{
                // The modulo keeps the index valid when ThrowFireballs runs after the last volley,
                // as the J key can trigger.
                int listIndex = m_fireballListIndex % (m_fireballsList.Count);
                int listPositionX = m_fireballsList[listIndex][m_fireballItemIndex];
				Vector3 fireballPos = new Vector3(listPositionX, transform.position.y, 0);

                // Adding 3 maps x from -3..3 to indexes 0..6, so x = -2 uses pipe and sound 1 and
                // spawns at x = -2.
                SoundMan.Play(m_fireballSounds[listPositionX + 3], fireballPos);
                m_pipes[listPositionX + 3].gameObject.GetComponent<Animation>().Play("Shoot");
                m_pipes[listPositionX + 3].GetComponentInChildren<ParticleSystem>().Play();

                Transform fireball = (Transform)Instantiate(m_fireballPrefab, fireballPos, Quaternion.identity);
                fireball.parent = m_world.m_entitiesRoot.transform;

                // For {3, 0, -3} at 0.75 s, shots fire about 0, 0.75 and 1.5 s after the throw;
                // then the volley ends and the list index advances.
                if (m_fireballItemIndex < m_fireballsList[listIndex].Length - 1)
                {
                    m_fireballItemIndex++;
                    m_fireballItemTimer = m_fireballRate;                    	
                }
                else
                {
                    m_fireballItemIndex = -1;
                    m_fireballItemTimer = -1;
                    m_fireballListIndex++;
                }
			}
		}

		// Lava is adjusted on every fourth fixed tick.
		if ((m_frameCount & 3) == 0)
		{
			if (m_lavaPositionsIndex > -1 && m_lavaPositionsIndex < (m_lavaPositions.Length - 1))
			{
				// With target 78: no water at -79.25 adds some at the bottom, and water at -78.45
				// drains some.
				if (!m_world.m_waterSim.TestWaterAtPosition(new Vector3(0, -m_lavaPositions[m_lavaPositionsIndex] - 1.25f, 0)))
				{
					float used = m_world.m_waterSim.CreateWaterAtBottom();
				}
				if (m_world.m_waterSim.TestWaterAtPosition(new Vector3(0, -m_lavaPositions[m_lavaPositionsIndex] - 0.45f, 0)))
				{
					m_world.m_waterSim.DrainWaterAtBottom();
				}
			}
			else
			{
				// Cleanup unwanted lava
				m_world.m_waterSim.DrainWaterAtBottom();
			}
		}
		m_frameCount++;
		// Clamps the raw volume, so 1.5 plays at 1 and -0.3 at 0.
		m_charVisual.gameObject.GetComponent<AudioSource>().volume = Mathf.Max(0, Mathf.Min(m_lavaVolume, 1.0f));
		m_charVisual.gameObject.GetComponent<AudioSource>().spatialBlend = 0.0f;
		m_bossInvulnerableTime -= fixedDeltaTime;
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.J))
		{
            ThrowFireballs(0.75f);
		}
		if (m_charVisual.GetComponent<Renderer>() != null)
		{
			// Blink faster for each hit
			m_charVisual.GetComponent<Renderer>().enabled = ((int)(m_bossInvulnerableTime * 16.0f) & 1) != 0 ? false : true;
		}
	}

	/// <summary>
	/// Fireballs call this when they kill a player.
	/// </summary>
	public override void PlayerHit() { /* Hurt Player(s) */ }

	// ----- //
	// DIE //
	
	public override int Die(DieMode mode, object caller)
	{
		Console.Log("BOSS DIE");

		// Returns 0 to ignore the hit: while invulnerable, within 2 s of the last hit, or at zero
		// energy.
		if (m_bossInvulnerable || m_bossInvulnerableTime > 0 || m_curEnergy == 0) { return 0; }

		SoundMan.Play(m_sound.m_beat, transform.position);
		
		m_bossInvulnerableTime = 2.0f;
		// Passing true removes every flying fireball and cancels the volley.
		StopFireballs(true);		
		
		if (m_curEnergy > 0) { m_curEnergy--; }
		if (mode == DieMode.Shock) { SoundMan.Play(m_sound.m_shockHit, transform.position); } // Just play sound for special shock hits
		
		// At zero energy, the fight is won and 7000 points are given.
		if (m_curEnergy == 0)
		{
			SoundMan.Play(m_sndDeath, transform.position);
            m_world.GiveRewards(PlumeType.Points, 7000, transform, 1, Localization.Localize("Plume_Victory"));
			m_world.WinBossFight(m_world.m_bossFight.m_giveStarPosition.transform.position);
			
			if (m_visual && m_visual.GetComponent<Animation>())
			{
				m_visual.GetComponent<Animation>().Play("Die");				
			}

			AnimDeath deathAnim = m_charRenderer.gameObject.GetComponent<AnimDeath>();
			if (deathAnim != null)
			{
				// With AnimDeath the object stays but this script is disabled, so FixedUpdate
				// stops.
				this.enabled = false;
				deathAnim.enabled = true;
			}
			else
			{
				Destroy(gameObject);
			}
		}
		else
		{
			if (m_visual && m_visual.GetComponent<Animation>())
			{
				m_visual.GetComponent<Animation>().Play("Hit");				
				m_visual.GetComponent<Animation>().PlayQueued("Sit");
                m_visual.GetComponent<Animation>().PlayQueued("Play");
            }
            SoundMan.Play(m_sndHit, transform.position);
            // GotHit sets the invulnerable flag and later returns to WaitToAttack.
            EnterBossState(BossState.GotHit);
		}

		// 1 reports an accepted hit.
		return 1;
	}
}
