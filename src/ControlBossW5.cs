/*
 * Runs a boss whose telescoping turret rises and falls through a list of height stops, fires a fan
 * of projectiles at each raised stop and shows its head once the sequence returns to the bottom.
 * FixedUpdate drives a small state machine of Cutscene, Searching, Shoot, ShowHead and GotHit
 * through EnterBossState, which always calls LeaveBossState first. After the state logic, each
 * step applies the telescope and head positions and checks the head for player contact. Energy
 * lost, m_maxEnergy minus m_curEnergy, selects the stop sequence, the turret visual and the shot
 * pattern, so each hit changes the attack. Die only takes energy while the head is showing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ControlBossW5 : ControlBoss
{
	public Transform m_telescopeBase;
	public Transform m_turretBase;
	public Transform[] m_turretVisuals;
	public Transform m_headBase;
	public AnimLookAtPlayer m_eyeControl;

	public Transform m_shotPrefab;

    public float m_telescopeMinY = -1f;
    public float m_telescopeMaxY = 10f;

    /// <summary>
    /// Each entry is one sequence of normalized telescope heights, where 0 is retracted and 1 fully
    /// extended. The sequence is picked by energy lost, and its trailing 0 is the point where the
    /// head shows.
    /// </summary>
    private List<float[]> m_telescopeStopsList = new List<float[]>();
    /// <summary>
    /// Position within the current sequence. Searching advances it when a stop is reached and
    /// resets it to 0 once it runs past the end.
    /// </summary>
    private int m_telescopeStopIndex = 0;
    /// <summary>
    /// Current normalized extension, eased toward the active stop and mapped between
    /// m_telescopeMinY and m_telescopeMaxY.
    /// </summary>
    public float m_telescopeFX = 0f;

    public float m_headMinY = -2f;
    public float m_headMaxY = 0f;
    /// <summary>
    /// Head rise amount, eased each physics step toward m_headTgtFX; at 1 the head sits at
    /// m_headMaxY.
    /// </summary>
    private float m_headCurFX;
    private float m_headTgtFX;

    public AudioClip m_sndTeleUp;
    public AudioClip m_sndTeleDown;
    public AudioClip m_sndDoorClose;
    public AudioClip m_sndDoorOpen;
    public AudioClip m_sndShoot;
    public AudioClip m_sndLaugh;

    private bool m_playCutsceneSound = true;

    private enum BossState
    {
        Null,
        Cutscene,
        Searching,
        Shoot,
        ShowHead,
        GotHit,
    };

    private BossState m_bossState;
    /// <summary>
    /// Countdown for timed states. m_stateFlag marks a one-shot action that has not run yet: the
    /// volley in Shoot, the laugh in ShowHead.
    /// </summary>
    private float m_stateTimer;
    private bool m_stateFlag;
    /// <summary>
    /// Seconds left during which hits are ignored and the boss flickers. It keeps going negative
    /// after it expires.
    /// </summary>
    private float m_bossInvulnerableTime;

	public override void Start()
	{
		base.Start();

		m_telescopeStopsList.Clear();
		m_telescopeStopsList.Add(new float[]{0f, 0.4f, 0.7f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.7f, 0.15f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.4f, 0.15f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.15f, 0.4f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.7f, 0.4f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.15f, 0.7f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.7f, 0.4f, 0.15f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.4f, 0.7f, 0.15f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.7f, 0.4f, 0.15f, 0f});
		m_telescopeStopsList.Add(new float[]{0f, 0.4f, 0.7f, 0.15f, 0f});

		// In challenge mode a Fisher–Yates pass shuffles the sequences, so their order no longer
		// follows damage taken; j covers 0..i inclusive.
		if (m_isChallenge)
		{
			int i = m_telescopeStopsList.Count;
			while (i>1)
			{
				i--;
				int j = Random.Range(0, i+1);
				float[] temp = m_telescopeStopsList[j];
				m_telescopeStopsList[j] = m_telescopeStopsList[i];
				m_telescopeStopsList[i] = temp;
			}
		}

        m_telescopeStopIndex = 0;
        m_telescopeFX = 0f;

        m_playCutsceneSound = true;

        // Setting Null first makes LeaveBossState do nothing on the first Cutscene entry.
        m_bossState = BossState.Null;
        EnterBossState(BossState.Cutscene);

		// m_curEnergy is refilled to the raised maximum, and energy lost can then reach one more
		// index, which the clamps on the lists absorb.
		if (m_isChallenge)
		{
			//super hard!
			m_maxEnergy += 1;
			m_curEnergy = m_maxEnergy;
		}
	}

    private void EnterBossState(BossState newState)
    {
        // The old state's exit actions run before the switch and receive the new state, so leaving
        // ShowHead can skip its door sound when heading to GotHit.
        LeaveBossState(newState);
        m_bossState = newState;

        switch (m_bossState)
        {
        case BossState.Cutscene:
            m_headTgtFX = 1f;
            m_visual.GetComponent<Animation>().Play("Intro");
            break;
        case BossState.Searching:
            {
                m_headTgtFX = 0f;
                // Both the sequence and the stop index are clamped, so the lookup stays in range.
                // The up or down sound only plays when the telescope actually has to move.
                int energyIndex = Mathf.Min(m_maxEnergy - m_curEnergy, m_telescopeStopsList.Count - 1);
                int stopIndex = Mathf.Min(m_telescopeStopIndex, m_telescopeStopsList[energyIndex].Length - 1);
                if (m_telescopeFX < m_telescopeStopsList[energyIndex][stopIndex])
                {
                    SoundMan.Play(m_sndTeleUp, m_turretBase.position);
                }
                else if (m_telescopeFX > m_telescopeStopsList[energyIndex][stopIndex])
                {
                    SoundMan.Play(m_sndTeleDown, m_turretBase.position);
                }
            }
            break;
        case BossState.Shoot:
            // The volley fires when the timer falls to 1, so the telescope pauses one second
            // before it and one after.
            m_stateTimer = 2f;
            m_stateFlag = true;
            break;
        case BossState.ShowHead:
            m_visual.GetComponent<Animation>().Play("Popup");
            m_visual.GetComponent<Animation>().PlayQueued("Idle");
            SoundMan.Play(m_sndDoorOpen, this.transform.position);
            // The head stays up 5 seconds, and the laugh plays once the timer drops below 3.5.
            m_stateTimer = 5f;
            m_stateFlag = true;//play laugh sound
                m_headTgtFX = 1f;
                SetVunerableFX(true);
            break;
        case BossState.GotHit:
            m_visual.GetComponent<Animation>().Play("Hit");
            m_visual.GetComponent<Animation>().PlayQueued("PopAway");
            // Hit and then PopAway play back to back, and Searching resumes after 1.5 seconds.
            m_stateTimer = 1.5f;
            break;
        }
    }

    private void LeaveBossState(BossState newState)
    {
        switch (m_bossState)
        {
        case BossState.Cutscene:
            break;
        case BossState.Searching:
                {
                    // On leaving Searching, only the turret visual for the current energy lost is
                    // shown, clamped to the last one. For example, after two hits index 2 is
                    // active and all others are hidden.
                    int activeIndex = Mathf.Min(m_maxEnergy - m_curEnergy, m_turretVisuals.Length-1);
                    for (int i=0 ; i<m_turretVisuals.Length ; i++)
                    {
                        NGUITools.SetActive(m_turretVisuals[i].gameObject, (i == activeIndex));
                    }
                }
            break;
        case BossState.Shoot:
            break;
        case BossState.ShowHead:
			m_visual.GetComponent<Animation>().Play("PopAway");
            // GotHit plays the door-close sound when it ends, so it is skipped here to avoid
            // playing it twice.
            if (newState != BossState.GotHit)
            {
                SoundMan.Play(m_sndDoorClose, this.transform.position);
            }
                SetVunerableFX(false);
            break;
        case BossState.GotHit:
            SoundMan.Play(m_sndDoorClose, this.transform.position);
            break;
        }
    }

	private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;

        switch (m_bossState)
        {
        case BossState.Cutscene:
            // The cutscene sound plays once, a quarter second into the boss-focus shot. The fight
            // starts when the cutscene focuses on the player.
            if (m_world.m_cutsceneState == CutsceneState.C4_FocusBoss && m_world.m_cutsceneCurTime > 0.25f && m_playCutsceneSound)
            {
                m_playCutsceneSound = false;
                SoundMan.Play(m_sndCutscene, this.transform.position);
            }
            if (m_world.m_cutsceneState == CutsceneState.C4_FocusPlayer)
            {
                EnterBossState(BossState.Searching);
            }
            break;
        case BossState.Searching:
            {
                int energyIndex = Mathf.Min(m_maxEnergy - m_curEnergy, m_telescopeStopsList.Count - 1);
                int stopIndex = Mathf.Min(m_telescopeStopIndex, m_telescopeStopsList[energyIndex].Length - 1);
                // Eases toward the current stop and counts it as reached within 0.01. With {0,
                // 0.4, 0.7, 0}, stop 0 is already reached, so the index becomes 1 and Shoot
                // follows. Reaching 0.4 and then 0.7 each also lead to Shoot. Reaching the final 0
                // makes the index 4, equal to the length, so it resets and the head shows.
                m_telescopeFX = m_telescopeFX.InterpolReal(m_telescopeStopsList[energyIndex][stopIndex], 8f, dt, 0.01f);
                if (Mathf.Abs(m_telescopeFX - m_telescopeStopsList[energyIndex][stopIndex]) <= 0.01f)
                {
                    m_telescopeStopIndex += 1;
                    if (m_telescopeStopIndex < m_telescopeStopsList[energyIndex].Length)
                    {
                        EnterBossState(BossState.Shoot);
                    }
                    else
                    {
                        m_telescopeStopIndex = 0;
                        EnterBossState(BossState.ShowHead);
                    }
                }
            }
            break;
        case BossState.Shoot:
            // Fires once, and only with the telescope above 0, so a Shoot entered at the bottom
            // stop just waits out its two seconds.
            if (m_telescopeFX > 0f && m_stateFlag && m_stateTimer <= 1f)
            {
                m_stateFlag = false;
                float angle = 225f;
                ArrayList colliders = new ArrayList();
                // Rows are energy lost, clamped to 5. Each row lists which of the seven directions
                // fire, with -1 padding the unused slots.
                int[,] squirtNumber = new int[,]
                {
                    {1, 5, -1, -1, -1, -1, -1},
                    {1, 5, 3, -1, -1, -1, -1},
                    {0, 2, 4, 6, -1, -1, -1},
                    {1, 5, 3, -1, -1, -1, -1},
                    {0, 2, 4, 6, -1, -1, -1},
                    {0, 1, 2, 3, 4, 5, 6},
                };
                // Direction i points at 225 + 45*i degrees around Z, giving 225, 270, 315, 360,
                // 45, 90 and 135. For example, row 0 {1, 5} fires at 270 and 90 degrees.
                for (int i=0 ; i<7 ; i++)
                {
                    bool found = false;
                    for (int j=0 ; j<7 ; j++)
                    {
                        if (i == squirtNumber[Mathf.Min(m_maxEnergy - m_curEnergy, 5), j])
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
                        Transform shot = (Transform)Instantiate(m_shotPrefab, m_turretBase.position, rotation);
                        shot.GetComponent<ControlProjectile>().Launch(0, 0, this, m_world, Vector3.zero);
                        shot.parent = m_world.m_entitiesRoot.transform;
                        // Shots in the same volley ignore collisions with each other, so they
                        // cannot hit one another at the turret.
                        for (int j=0 ; j<colliders.Count ; j++)
                        {
                            Physics.IgnoreCollision((Collider)colliders[j], shot.GetComponent<Collider>(), true);
                        }
                        colliders.Add(shot.GetComponent<Collider>());
                    }
                    angle += 45f;
                }
                SoundMan.Play(m_sndShoot, m_turretBase.position);
            }
            m_stateTimer -= dt;
            if (m_stateTimer <= 0f)
            {
                EnterBossState(BossState.Searching);
            }
            break;
        case BossState.ShowHead:
            m_stateTimer -= dt;

            if (m_stateTimer < 3.5f && m_stateFlag)
            {
                m_stateFlag = false;
                SoundMan.Play(m_sndLaugh, this.transform.position);
            }

            if (m_stateTimer <= 0f)
            {
                EnterBossState(BossState.Searching);
            }
            break;
        case BossState.GotHit:
            m_stateTimer -= dt;

            if (m_stateTimer <= 0f)
            {
                EnterBossState(BossState.Searching);
            }
            break;
        }


        // With min -1, max 10 and FX 0.4, turret Y is 3.4 and the telescope Y scale is 1 + 11*0.4
        // = 5.4, so the shaft stretches up beneath the turret.
        float turretY = Mathf.Lerp(m_telescopeMinY, m_telescopeMaxY, m_telescopeFX);
        m_turretBase.localPosition = new Vector3(m_turretBase.localPosition.x, turretY, m_turretBase.localPosition.z);
        m_telescopeBase.localPosition = m_turretBase.localPosition;
        m_telescopeBase.localScale = new Vector3(m_telescopeBase.localScale.x, 1f + Mathf.Abs(m_telescopeMaxY - m_telescopeMinY) * m_telescopeFX, m_telescopeBase.localScale.z);

        m_headCurFX = m_headCurFX.InterpolReal(m_headTgtFX, 8f, dt);
        float headY = Mathf.Lerp(m_headMinY, m_headMaxY, m_headCurFX);
        m_headBase.localPosition = new Vector3(m_headBase.transform.localPosition.x, headY, m_headBase.transform.localPosition.z);

        // Checks players on layer 10 near the head. An airborne player above the head is bounced
        // up and hurts the boss, though Die ignores this outside ShowHead. Any other contact kills
        // the player.
        if (m_bossInvulnerableTime <= 0f)
        {
			foreach (Collider hit in Physics.OverlapSphere(m_headBase.position, m_damageHitRadius, 1 << 10))
	        {
		        ControlPlayer player = hit.gameObject.GetComponent<ControlPlayer>();
		        if (player != null)
		        {
                    if (!player.m_onGround && player.transform.position.y > m_headBase.position.y)
                    {
		                SoundMan.Play(m_sound.m_beat, this.transform.position);
                        g_Misc.HapticFeedback(HapticFeedbackType.Strong);

                        player.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0f, 1200f, 0f));
						this.Die(DieMode.SmashCharacter, this);
                    }
                    else
                    {
		                SoundMan.Play(m_sound.m_beat, this.transform.position);
                        player.Die(DieMode.SmashCharacter, this);
                    }
		        }
	        }
        }

        m_bossInvulnerableTime -= dt;
    }

    private void Update()
    {
        for (int part=0 ; part<=2 ; part++)
        {
            Transform root;
            if (part == 0)
            {
                root = m_visual;
            }
            else if (part == 1)
            {
                root = m_telescopeBase;
            }
            else
            {
                root = m_turretBase;
            }
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer rend in renderers)
            {
                if (rend != null)
                {
                    // While the boss is invulnerable and still alive, renderers toggle every 1/16
                    // second. At 1.9 s the value is 30, so they are shown; at 1.85 s it is 29, so
                    // they are hidden.
                    if (m_bossInvulnerableTime <= 0f || m_curEnergy == 0)
                    {
                        rend.enabled = true;
                    }
                    else
                    {
                        rend.enabled = (((int)(m_bossInvulnerableTime * 16f) & 1) == 0);
                    }
                }
            }
        }

        // Eye tracking only runs while the Idle clip plays.
        m_eyeControl.enabled = m_visual.GetComponent<Animation>().IsPlaying("Idle");
    }

    private void PlayerHit(ControlPlayer ctrlPlayer)
    {
        // Body contact kills the player, except during the boss's invulnerability window.
        if (m_bossInvulnerableTime <= 0f)
        {
            ctrlPlayer.Die(DieMode.SmashCharacter, this);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        ControlPlayer player = other.GetComponent<ControlPlayer>();
        if (player)
        {
            PlayerHit(player);
        }
    }

    private void OnTriggerEnter_PlayerHit(Collider other)
    {
        ControlPlayer player = other.GetComponent<ControlPlayer>();
        if (player)
        {
            PlayerHit(player);
        }
    }

    private void LateUpdate()
    {
        float dt = Time.deltaTime;
    }

    private void OnDestroy()
    {
        if (m_world)
        {
            // Clears any of the boss's shots still in the world when the boss goes away.
            m_world.RemoveAllEntities<ControlBossW5Shot>(false, m_world.m_entitiesRoot);
        }
    }

    public override int Die(DieMode mode, object caller)
	{
		// Returns 0 and changes nothing unless the head is showing and the boss is alive and not
		// invulnerable. A return of 1 means the hit counted.
		if (m_bossInvulnerableTime > 0f || m_curEnergy == 0 || m_bossState != BossState.ShowHead)
		{
			return 0;
		}

		// These two seconds also drive the flicker in Update.
		m_bossInvulnerableTime = 2f;

		if (m_curEnergy > 0)
		{
			m_curEnergy--;
		}

       switch (mode)
        {
		case DieMode.Shock:
			SoundMan.Play(m_sound.m_shockHit, this.transform.position);
			break;
        }

		if (m_curEnergy == 0)
		{
			SoundMan.Play(m_sndDeath, this.transform.position);
			m_world.GiveRewards(PlumeType.Points, 5000, this.transform, 1, Localization.Localize("Plume_Victory"));
			m_world.WinBossFight(m_world.m_bossFight.m_giveStarPosition.transform.position);

			if (m_visual.GetComponent<Animation>())
			{
			    m_visual.GetComponent<Animation>().Play("Die");
            }

            // With an AnimDeath component, this script is disabled and that component takes over;
            // without one, the object is destroyed at once.
            AnimDeath animDeath = gameObject.GetComponent<AnimDeath>();
			if (animDeath != null)
            {
				enabled = false;
				animDeath.enabled = true;
            }
            else
			{
				Destroy(gameObject);
			}
		}
		else
		{
			if (m_visual.GetComponent<Animation>())
            {
                m_visual.GetComponent<Animation>().Play("Hit");
            }
			SoundMan.Play(m_sndHit, this.transform.position);
            // Entering GotHit from ShowHead skips the door-close sound there, because GotHit plays
            // it when it ends.
            EnterBossState(BossState.GotHit);
		}
		return 1;
	}
}
