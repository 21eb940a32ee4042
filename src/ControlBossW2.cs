/*
 * Drives a boss through a timed state machine. It enters a vulnerable focus cutscene, runs to an
 * arena point, hops twice, throws antler projectiles, rests, and then exposes itself to a stomp.
 * EnterBossState always calls LeaveBossState first, so exit effects such as spawning antlers run
 * on every transition. FixedUpdate advances the state, moves the body along x, and tests the
 * collision sphere against players and bombs. Update handles the colour tint, hit blinking and
 * run-loop audio, and LateUpdate turns the body toward the direction of travel. Die is the only
 * path that takes energy.
 */
using UnityEngine;

public class ControlBossW2 : ControlBoss
{
	private Color m_colorCurrent = default(Color);
	private Color m_colorCurrentRim = default(Color);
	private Color m_colorVulnerable = new Color(184.0f/255.0f, 208.0f/255.0f, 210.0f/255.0f);
	private Color m_colorVulnerableRim = new Color(100.0f/255.0f, 100.0f/255.0f, 81.0f/255.0f);
	private Color m_colorInvulnerable = new Color(254.0f/255.0f, 135.0f/255.0f, 103.0f/255.0f);
	private Color m_colorInvulnerableRim = new Color(159.0f/255.0f, 108.0f/255.0f, 94.0f/255.0f);
	
	/// <summary>
	/// Each transform is a spawn point; one projectile is launched from each when LaunchAntlers is
	/// left.
	/// </summary>
	public Transform[] m_antlers = default(Transform[]);
	public Transform m_projectilePrefab = default(Transform);
	public Transform m_collider = default(Transform);
	public Transform m_rotPivot = default(Transform);

	public AudioClip m_runLoop = default(AudioClip);
	[HideInInspector]
	private AudioSource m_srcRunLoop = default(AudioSource);
	
	private enum BossState : int
	{
		Null = 0,
		SceneStart,
		SceneFocus,
		MoveTo,
		Jumping,
		GotHit,
		LaunchAntlers,
		Rest,
		Vulnerable,
	}
	private BossState m_bossState = BossState.Null;

	public float m_bossMoveSpeed = 2.0f;
	public float m_bossTurnSpeed = 4.0f;
	public float m_bossWidth = 2.0f;
	public float m_bossCollisionRadius = 0.85f;
	public float m_playerHitForceUp = 7500.0f;
	public float m_throwAntlerForce = 100.0f;
	public float m_sideRotation = 30.0f;
	
	/// <summary>
	/// Horizontal position; FixedUpdate copies it into transform.position.x on every step.
	/// </summary>
	private float m_pos = 0.0f;
	/// <summary>
	/// Height of the jump arc; it raises the collision transform and is reset to zero when Jumping
	/// ends.
	/// </summary>
	private float m_jump = 0.0f;
	private int m_dir = 0;
	private float m_stateTimer = 0.0f;
	private float m_moveToPosX = 0.0f;
	/// <summary>
	/// Alternates between 0 and 1 on each MoveTo entry and picks a side target or the centre.
	/// </summary>
	private int m_moveToCycle = 0;
	private float m_runStartTimer = 0.0f;
	private float m_runSoundTimer = 0.0f;
	private float m_runDustTimer = 0.0f;
	/// <summary>
	/// Counts down every fixed step and may go negative; while it is positive the boss blinks,
	/// takes no damage and cannot be stomped.
	/// </summary>
	private float m_bossInvulnerableTime = 0.0f;
	private float m_sceneryLimit = 0.0f;
	private float m_runJumpHeight = 2.0f;
	private float m_runJumpBias = 0.75f;
	private float m_initJumpPos = 0.0f;
	private int m_landsToGo = 0;
	private bool m_prevLanded = false;

	/// <summary>
	/// Facing value in [-1, 1] that LateUpdate maps to a yaw angle.
	/// </summary>
	private float m_rot = 0.0f;
	
	public override void Start()
	{
		base.Start();
		m_srcRunLoop = gameObject.AddComponent<AudioSource>() as AudioSource;
		m_srcRunLoop.clip = m_runLoop;
		m_srcRunLoop.loop = true;
		m_srcRunLoop.volume = 0.0f;
		m_srcRunLoop.spatialBlend = 0.0f;
		
		m_bossState = BossState.Null;
		EnterBossState(BossState.SceneStart);

		// The direction starts at random, but MoveTo overwrites it once the run starts.
		m_dir = Random.Range(0, 2) != 0 ? 1 : -1;
		// Half-width of the walkable strip; with the default width of 2 it is 3.5 - 1 = 2.5.
		m_sceneryLimit = 3.5f - m_bossWidth * 0.5f;
		
		m_colorCurrent = m_colorVulnerable;
		m_colorCurrentRim = m_colorVulnerableRim;
		
		// Challenge mode gives the boss one extra hit.
		if(m_isChallenge)
		{
			m_maxEnergy++;
			m_curEnergy = m_maxEnergy;
		}
	}

	void CreateDustFX()
	{
		if(m_world.m_landBigFX != null)
		{
			Vector3 spawnPos = transform.position + new Vector3(0.0f, -1.0f, 0.0f);
			Transform obj = Instantiate(m_world.m_landBigFX, spawnPos, m_world.m_landBigFX.transform.rotation) as Transform;
			Destroy(obj.gameObject, 3.0f);
		}
	}
	
	void LeaveBossState(BossState newState)
	{
		BossState prevState = m_bossState;
		// The exit action depends on the state being left, which is read from m_bossState rather
		// than from the argument.
		switch(prevState)
		{
		case BossState.SceneFocus: 
			SetVunerableFX(false);
			break;
		case BossState.LaunchAntlers:
			// Antlers spawn only when the attack state ends, 1.6 s after the attack animation
			// starts.
			foreach(Transform antler in m_antlers)
			{
				Transform obj = Instantiate(m_projectilePrefab, antler.position, antler.rotation) as Transform;
				obj.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0.0f, m_throwAntlerForce, 0.0f));
				obj.parent = m_world.m_entitiesRoot.transform;
			}
			CreateDustFX();
			break;
		case BossState.MoveTo:
			break;
		case BossState.Jumping:
			m_jump = 0.0f;
			break;
		case BossState.Vulnerable:
			SetVunerableFX(false);
			break;
		}
	}
	
	void EnterBossState(BossState newState)
	{
		LeaveBossState(m_bossState);
		m_bossState = newState;
		switch(m_bossState)
		{
		case BossState.SceneStart:
			m_pos = 0.0f;
			if(m_visual)
			{
				m_visual.GetComponent<Animation>().Play("Idle", PlayMode.StopAll);
			}
			break;
		case BossState.SceneFocus:
			if(m_sndCutscene)
			{
				SoundMan.Play(m_sndCutscene, transform.position);
			}
			m_stateTimer = 4.0f;
			if(m_visual)
			{
				m_visual.GetComponent<Animation>().Play("Vulnerable_start", PlayMode.StopAll);
				m_visual.GetComponent<Animation>().PlayQueued("Vulnerable");
				m_visual.GetComponent<Animation>().PlayQueued("Vulnerable_end");
			}
			break;
		case BossState.MoveTo:
			if(m_world.m_playerInstance != null)
			{
				Vector3 playerPos = m_world.m_playerInstance.transform.position;
				if(playerPos.x < 0.0f)
				{
					// On cycle 0 the boss runs to the edge opposite the player, and on cycle 1 to
					// the centre. For example, a player at x = -1 with a limit of 2.5 gives a
					// target of +2.5.
					m_moveToPosX = m_moveToCycle != 0 ? 0.0f : m_sceneryLimit;
				}
				else
				{
					m_moveToPosX = m_moveToCycle != 0 ? 0.0f : -m_sceneryLimit;
				}
			}
			else
			{
				m_moveToPosX = m_moveToCycle != 0 ? 0.0f : transform.position.x > 0.0f ? -m_sceneryLimit : m_sceneryLimit;
			}
			m_moveToCycle++;
			// Masking with 1 keeps the cycle at 0 or 1.
			m_moveToCycle = m_moveToCycle&1;
			m_runSoundTimer = 1.0f;
			// The boss waits 0.5 s before moving, while Walk_start plays.
			m_runStartTimer = 0.5f;
			m_runDustTimer = 0.5f;
			if(m_visual)
			{
				m_visual.GetComponent<Animation>().Play("Walk_start", PlayMode.StopAll);
				m_visual.GetComponent<Animation>().PlayQueued("Walk");
			}
			break;
		case BossState.Jumping:
			m_runSoundTimer = 2.0f;
			m_stateTimer = 1.0f;
			m_initJumpPos = m_pos;
			m_jump = 0.0f;
			m_landsToGo = 2;
			// Starting as landed stops the first frame at height zero from counting as one of the
			// two landings.
			m_prevLanded = true;
			m_visual.GetComponent<Animation>().Play("Jump");
			break;
		case BossState.GotHit:
			m_stateTimer = 2.0f;
			
			if(m_isChallenge)
			{
				m_throwAntlerForce += 25.0f;
			}
			
			break;
		case BossState.LaunchAntlers:
			SoundMan.Play(m_sndAttack, transform.position);
			m_stateTimer = 1.6f;
			if(m_visual)
			{
				m_visual.GetComponent<Animation>().Play("Walk_end", PlayMode.StopAll);
				m_visual.GetComponent<Animation>().PlayQueued("Attack");
			}
			break;
		case BossState.Rest:
			m_stateTimer = 2.0f;
			if(m_visual)
			{
				m_visual.GetComponent<Animation>().PlayQueued("Idle");
			}
			break;
		case BossState.Vulnerable:
			m_stateTimer = 4.0f;
			SetVunerableFX(true);
			if(m_visual)
			{
				m_visual.GetComponent<Animation>().Play("Vulnerable_start", PlayMode.StopAll);
				m_visual.GetComponent<Animation>().PlayQueued("Vulnerable");
				m_visual.GetComponent<Animation>().PlayQueued("Vulnerable_end");
			}
			break;
		}
	}
	
	void Update()
	{
		// The tint eases toward the vulnerable colours during the focus and vulnerable states, and
		// toward the invulnerable colours otherwise.
		m_colorCurrent = g_Misc.InterpolColorWithTime(m_colorCurrent, m_bossState == BossState.Vulnerable || m_bossState == BossState.SceneFocus ? m_colorVulnerable : m_colorInvulnerable, 3.0f);
		m_colorCurrentRim = g_Misc.InterpolColorWithTime(m_colorCurrentRim, m_bossState == BossState.Vulnerable || m_bossState == BossState.SceneFocus ? m_colorVulnerableRim : m_colorInvulnerableRim, 2.0f);
		
		System.Array meshRenderers = m_visual.GetComponentsInChildren<Renderer>(true);
		foreach(Renderer meshRenderer in meshRenderers)
		{
			if(meshRenderer != null)
			{
				meshRenderer.material.SetColor("_Color", m_colorCurrent);
				meshRenderer.material.SetColor("_RimColor", m_colorCurrentRim);
				if(m_bossInvulnerableTime <= 0.0f || m_curEnergy == 0)
				{
					meshRenderer.enabled = true;
				}
				else
				{
					// The renderer toggles every 1/16 s. For example, 1.9 s gives 30 (visible) and
					// 1.85 s gives 29 (hidden). Once energy reaches zero, the boss stays visible
					// for the death animation.
					meshRenderer.enabled = ((int)(m_bossInvulnerableTime*16)&1) == 0;
				}
			}
		}
		
		if(m_bossState == BossState.SceneStart)
		{
			// The boss stays idle until the world cutscene reaches the focus-on-boss step.
			if(m_world.m_cutsceneState == CutsceneState.C4_FocusBoss)
			{
				EnterBossState(BossState.SceneFocus);
			}
		}
		else
		{
			if(!SoundMan.IsGamePaused)
			{
				if(m_bossState == BossState.MoveTo && m_runSoundTimer > 0.0f)
				{
					// The run loop fades in at 1 per second while running and fades out at 1.5 per
					// second otherwise.
					if(m_srcRunLoop.volume < 1.0f)
					{
						m_srcRunLoop.volume += 1.0f * Time.deltaTime;
						if(m_srcRunLoop.volume > 1.0f)
						{
							m_srcRunLoop.volume = 1.0f;
						}
					}
				}
				else
				{
					if(m_srcRunLoop.volume > 0.0f)
					{
						m_srcRunLoop.volume -= 1.5f * Time.deltaTime;
						if(m_srcRunLoop.volume < 0.0f)
						{
							m_srcRunLoop.volume = 0.0f;
						}
					}
				}
				// The source plays only while its volume is above zero, so a fully faded loop is
				// stopped.
				if(m_srcRunLoop.volume > 0.0f && !m_srcRunLoop.isPlaying)
				{
					m_srcRunLoop.Play();
				}
				else if(m_srcRunLoop.volume == 0.0f && m_srcRunLoop.isPlaying)
				{
					m_srcRunLoop.Stop();
				}
			}
			else
			{
				m_srcRunLoop.Stop();
			}
		}
	}

	void LateUpdate()
	{
		// m_rot = -1 gives +m_sideRotation, 0 gives 0 and +1 gives -m_sideRotation.
		m_rotPivot.localRotation = Quaternion.Euler(0.0f, Mathf.Lerp(m_sideRotation, -m_sideRotation, m_rot * 0.5f + 0.5f), 0.0f);
	}
	
	void FixedUpdate()
	{
		float dt = Time.fixedDeltaTime;
		bool vunerable = true;
		bool hasJumpCollider = false;
		switch(m_bossState)
		{
		case BossState.SceneStart:
			break;
			
		case BossState.SceneFocus:
			m_stateTimer -= dt;
			if(m_stateTimer <= 0.0f)
			{
				EnterBossState(BossState.MoveTo);
			}
			if(m_visual)
			{
				SetVunerableFX(m_visual.GetComponent<Animation>().IsPlaying("Vulnerable"));
			}
			break;
			
		case BossState.MoveTo:
			if(m_runStartTimer <= 0.0f)
			{
				// Each step moves toward the target at m_bossMoveSpeed and clamps so the target is
				// not overshot.
				if(m_pos < m_moveToPosX)
				{
					m_dir = 1;
					m_pos += m_bossMoveSpeed * dt;
					if(m_pos > m_moveToPosX)
					{
						m_pos = m_moveToPosX;
					}
				}
				else
				{
					m_dir = -1;
					m_pos -= m_bossMoveSpeed * dt;
					if(m_pos < m_moveToPosX)
					{
						m_pos = m_moveToPosX;
					}
				}
				
				if(Mathf.Abs(m_pos - m_moveToPosX) < 0.0001f)
				{
					m_pos = m_moveToPosX;
					// Jumping records its start position here. The direction flip afterwards sends
					// the hops back the way the boss came.
					EnterBossState(BossState.Jumping);
					m_dir = -m_dir;
				}
			}
			m_runStartTimer -= dt;
			m_rot = g_Misc.InterpolReal(m_rot, (float)m_dir, m_bossTurnSpeed, dt);
			
			m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1.0f);
			break;
			
		case BossState.Jumping:
			m_pos += m_dir * dt * m_bossMoveSpeed;
			if(m_pos > m_sceneryLimit)
			{
				m_pos = m_sceneryLimit;
				m_dir = -m_dir;
			}
			else if(m_pos < -m_sceneryLimit)
			{
				m_pos = -m_sceneryLimit;
				m_dir = -m_dir;
			}
			
			// The height is |sin(d / (2 * limit) * PI)|^bias * height, where d is the distance
			// from the start. With limit 2.5, d = 2.5 gives the full height of 2 and d = 5 gives
			// 0, which is a landing.
			m_jump = Mathf.Pow(Mathf.Abs(Mathf.Sin(Mathf.Abs(m_initJumpPos - m_pos) / (m_moveToCycle != 0 ? m_sceneryLimit * 2.0f : m_sceneryLimit * 2.0f) * Mathf.PI)), m_runJumpBias) * m_runJumpHeight;
			// A landing counts only on the step the height first drops below 0.1, and after two
			// landings the antler attack starts.
			bool land = m_jump < 0.1f;
			if(land && !m_prevLanded)
			{
				SoundMan.Play(m_sndLand, transform.position);
				m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
				CreateDustFX();
				m_visual.GetComponent<Animation>().Play("Jump");
				m_landsToGo--;
			}
			m_prevLanded = land;
			if(m_landsToGo == 0)
			{
				EnterBossState (BossState.LaunchAntlers);
			}
			
			m_rot = g_Misc.InterpolReal(m_rot, (float)m_dir, m_bossTurnSpeed, dt);
			break;
			
		case BossState.GotHit:
			m_stateTimer -= dt;
			if(m_stateTimer <= 0.0f)
			{
				EnterBossState(BossState.MoveTo);
			}
			m_rot = g_Misc.InterpolReal(m_rot, 0.0f, 4.0f, dt);
			break;
			
		case BossState.LaunchAntlers:
			m_stateTimer -= dt;
			if(m_stateTimer <= 0.0f)
			{
				EnterBossState(BossState.Rest);
			}
			m_rot = g_Misc.InterpolReal(m_rot, 0.0f, 4.0f, dt);
			
			m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
			
			break;
			
		case BossState.Rest:
			m_stateTimer -= dt;
			if(m_stateTimer <= 0.0f)
			{
				EnterBossState(BossState.Vulnerable);
			}
			m_rot = g_Misc.InterpolReal(m_rot, 0.0f, 4.0f, dt);
			break;
			
		case BossState.Vulnerable:
			hasJumpCollider = true;
			m_stateTimer -= Time.fixedDeltaTime;
			if(m_stateTimer <= 0.0f)
			{
				EnterBossState(BossState.MoveTo);
			}
			m_rot = g_Misc.InterpolReal(m_rot, 0.0f, 4.0f, dt);
			break;
		}

		for(int i = -1; i <= 1; ++i)
		{
			// Stationary ice tiles at offsets -1, 0 and +1 from the boss are exploded every step.
			GridTile targetTile = GetDeltaTile(i, 0);
			if(targetTile != null && targetTile is GridTileIce)
			{
				if(((GridTileIce)targetTile).m_move == TileMove.None)
				{
					targetTile.DoExplode();
				}
			}
		}
		
		transform.position = new Vector3(m_pos, transform.position.y, transform.position.z);

		// The collision sphere rides on the jump height, so it is airborne while hopping.
		m_collider.localPosition = new Vector3(0.0f, m_jump, 0.0f);
		
		if(m_bossInvulnerableTime > 0.0f)
		{
			// A stomp is possible only in Vulnerable and only after the previous hit's
			// invulnerability has run out.
			hasJumpCollider = false;
		}
		
		if(vunerable)
		{
			Collider[] colliders = Physics.OverlapSphere(m_collider.position, m_bossCollisionRadius, (1 << 8) | (1 << 10));
			for(int p = 0; p < colliders.Length; ++p)
			{
				ControlPlayer player = colliders[p].gameObject.GetComponent<ControlPlayer>();
				if(player != null)
				{
					if(hasJumpCollider && !player.m_onGround)
					{
						Vector3 playerPos = player.transform.position;
						// A stomp needs an airborne player more than 0.5 above the sphere centre.
						// It bounces the player, clears all antlers and damages the boss.
						if(playerPos.y > m_collider.position.y + 0.5f)
						{
							SoundMan.Play(m_sound.m_beat, m_collider.position);
							g_Misc.HapticFeedback(HapticFeedbackType.Strong);
							player.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0.0f, m_playerHitForceUp, 0.0f));
							m_world.RemoveAllEntities<ControlBossW2Antler>(true, m_world.m_entitiesRoot);
							Die (DieMode.SmashCharacter, this);
							// Die has already set the state to GotHit or disabled the boss, so
							// this call only enters GotHit when Die did not.
							if(m_bossState != BossState.GotHit)
							{
								EnterBossState(BossState.GotHit);
							}
							continue;
						}
					}
					SoundMan.Play(m_sound.m_beat, m_collider.position);
					m_world.RemoveAllEntities<ControlBossW2Antler>(true, m_world.m_entitiesRoot);
					// Any other contact with a player, including a grounded one during Vulnerable,
					// kills the player and clears the antlers.
					player.Die (DieMode.SmashCharacter, this);
				}
				else
				{
					ControlBomb bomb = colliders[p].gameObject.GetComponent<ControlBomb>();
					if(bomb)
					{
						bomb.Disarm();
					}
				}
			}
		}
		
		m_bossInvulnerableTime -= Time.fixedDeltaTime;
		
	}
	
	public override int Die(DieMode mode, System.Object caller)
	{
		// Hits outside Vulnerable do nothing but still return 1.
		if(m_bossState != BossState.Vulnerable)
		{
			return 1;
		}

		if(m_bossInvulnerableTime > 0.0f || m_curEnergy == 0)
		{
			return 0;
		}
		// Each accepted hit grants 2 s of invulnerability, so one stomp cannot remove more than
		// one energy.
		m_bossInvulnerableTime = 2.0f;

		if (m_curEnergy > 0) 
		{
			m_curEnergy--;
		}

		if (mode == DieMode.Shock)
		{
			SoundMan.Play(m_sound.m_shockHit, transform.position);
		}

		CreateDustFX();

		if(m_curEnergy == 0)
		{
			SoundMan.Play(m_sndDeath, transform.position);
			m_world.GiveRewards(PlumeType.Points, 2000, transform, 1, Localization.Localize("Plume_Victory"));
			m_world.WinBossFight(m_world.m_bossFight.m_giveStarPosition.transform.position);
			m_visual.GetComponent<Animation>().Play("Die");
			AnimDeath objectToEnable = gameObject.GetComponent<AnimDeath>();
			if(objectToEnable != null)
			{
				this.enabled = false;
				// If an AnimDeath component exists, the boss hands over to it instead of being
				// destroyed, and this script stops updating.
				objectToEnable.enabled = true;
			}
			else
			{
				Destroy(gameObject);
			}
		}
		else
		{
			// Entering GotHit leaves Vulnerable, which turns the vulnerable effects off before the
			// 2 s recovery.
			EnterBossState(BossState.GotHit);
			m_visual.GetComponent<Animation>().Play("Hit");
			SoundMan.Play(m_sndHit, transform.position);
		}
		return 1;
	}
}
