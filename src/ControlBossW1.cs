/*
 * A boss that rests on the ground, then flies up and drops crystal rocks onto random grid columns,
 * with timers in FixedUpdate driving every phase change. Die takes the damage: it lowers energy,
 * and for a non-fatal hit BossHit opens a two-second invulnerable window and raises the
 * difficulty, which shortens later landed spells and rock intervals. At zero energy, BossKilled
 * grants rewards and wins the fight once. Update does only visuals, while movement eases m_pos
 * toward m_tgtPos and adds a sine bob during flight. Rocks are tracked in m_rocks so OnDestroy can
 * remove them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControlBossW1 : ControlBoss
{
	/// <summary>
	/// Its renderer is shown only while the Idle animation plays.
	/// </summary>
	public Transform m_sleepFX;
	public AudioClip m_sndTakeoff;

	float m_time;
	/// <summary>
	/// Sign used by DoRandPosX, so target x alternates between +2.5 and -2.5.
	/// </summary>
	int m_side = 1;
	bool m_doWakeUp = true;

	/// <summary>
	/// Base position before the flight bob is added; FixedUpdate moves it toward m_tgtPos.
	/// </summary>
	Vector3 m_pos;
	[HideInInspector] public Vector3 m_tgtPos;
	[HideInInspector] public bool m_isLanded = true;

	/// <summary>
	/// m_doLandFX is armed during flight and m_doCeiling while landed, so the landing effects and
	/// the ceiling attack animations each fire once per transition.
	/// </summary>
	bool m_doLandFX;
	bool m_doCeiling;

	/// <summary>
	/// Bob amplitude factor from 0 to 1, rising at 2 per second in flight and falling at 4 per
	/// second on the ground.
	/// </summary>
	float m_flyFX;
	float m_timerBossFly;
	float m_timerThrowStuff;
	float m_timerBossChangePos;
	bool m_doLaugh;
	int m_difficulty;

	bool m_bossHit;
	bool m_bossKilled;
	bool m_playerHit;
	/// <summary>
	/// While m_bossAttackOffTimer is above zero, contact never kills the player; while
	/// m_bossHitTimer is above zero, Die ignores damage and the model flickers.
	/// </summary>
	float m_bossAttackOffTimer;
	float m_bossHitTimer;
	bool m_feelingPain;
	bool m_cutSceneSoundPlayed;
	List<GridTileCrystal> m_rocks;

	public override void Start()
	{
		base.Start();
		m_pos = transform.position;
		m_tgtPos = m_pos;
		m_timerBossFly = 0;
		m_timerThrowStuff = 0;
		m_timerBossChangePos = 0;
		m_doLaugh = false;
		m_difficulty = 1;
		m_bossHit = false;
		m_bossKilled = false;
		m_playerHit = false;
		m_bossAttackOffTimer = 0;
		m_bossHitTimer = 0;

		// The first takeoff comes after 4 seconds on the ground.
		m_timerBossFly = 4;
		m_timerThrowStuff = 0;

		m_visual.GetComponent<Animation>().Stop();
		m_visual.GetComponent<Animation>().PlayQueued("Idle");
		m_visual.GetComponent<Animation>().PlayQueued("WakeUp");

		m_rocks = new List<GridTileCrystal>();

		if(m_isChallenge)
		{
			// Integer division, so a max energy of 5 becomes 5 + 2 = 7.
			m_maxEnergy += m_maxEnergy/2;
			m_curEnergy = m_maxEnergy;
		}

	}

	public void DoFly()
	{
		if(m_isLanded)
		{
			m_isLanded = false;
			m_tgtPos.y += 5;
			m_tgtPos.z = 2;
			// Lift is skipped while Hit plays, so the hit reaction is not cut short.
			if(!m_visual.GetComponent<Animation>().IsPlaying("Hit"))
				m_visual.GetComponent<Animation>().Play("Lift");

			if (m_sndTakeoff) SoundMan.Play(m_sndTakeoff, transform.position);
		}
		
	}

	public void DoLand()
	{
		if(m_isLanded == false)
		{
			m_isLanded = true;
			m_tgtPos.y -= 5;
			m_tgtPos.z = 0;
			m_visual.GetComponent<Animation>().Play("Fall");
		}
	}

	public void DoAttack()
	{
		SoundMan.Play(m_sndAttack, transform.position);
	}

	/// <summary>
	/// The first call sets x to 2.5, the next to -2.5, and so on.
	/// </summary>
	public void DoRandPosX()
	{
		m_tgtPos.x = m_side*2.5f;
		
		m_side = -m_side;
	}

	public void BossHit()
	{
		m_bossHit = true;
		m_difficulty++;
		m_bossHitTimer = 2;
		m_bossAttackOffTimer = 1;
	}

	public void BossKilled()
	{
		// Guard so rewards and the win are given only once.
		if(m_bossKilled)return;

		m_bossKilled = true;

		m_world.GiveRewards( PlumeType.Points, 1000, transform, 1, Localization.Localize("Plume_Victory"));
		m_world.WinBossFight(m_world.m_bossFight.m_giveStarPosition.transform.position);
	}

	public override void PlayerHit()
	{
		// Read on the next FixedUpdate, which sets energy to zero, after which FixedUpdate returns
		// early.
		m_playerHit = true;
	}

	void Update()
	{
		Renderer r = m_visual.GetComponentInChildren<Renderer>();

		if(r==null)
		{
			// Falls back to a skinned mesh renderer when no plain Renderer is found.
			r = m_visual.GetComponentInChildren<SkinnedMeshRenderer>();
		}

		if(r != null)
		{
			if(m_bossHitTimer <= 0 || m_curEnergy == 0)
			{
				r.enabled = true;
			}
			else
			{
				// Toggles every 1/16 second: a timer of 1.9 gives 30, which is even, so the model
				// is visible; 1.85 gives 29, so it is hidden.
				r.enabled = ((int)(m_bossHitTimer*16)&1) == 0;
			}
		}

		if(m_sleepFX)
		{
			m_sleepFX.GetComponent<Renderer>().enabled = m_visual.GetComponent<Animation>().IsPlaying("Idle");

		}

		// The vulnerable effect shows only outside cutscenes, after the hit window ends, and while
		// Idle plays.
		SetVunerableFX( m_world.m_cutsceneState == CutsceneState.None && m_bossHitTimer <= 0 && m_visual.GetComponent<Animation>().IsPlaying("Idle") );
	}

	void DestroyRocks()
	{
		foreach(GridTileCrystal gtc in m_rocks)
		{
			gtc.Destroy();
		}
		m_rocks.Clear();
	}

	void FixedUpdate()
	{
		if(m_curEnergy == 0 || m_bossKilled)
		{
			return;
		}

		float dt = Time.fixedDeltaTime;
		m_time += dt;


		if(!m_cutSceneSoundPlayed && m_world.m_cutsceneState == CutsceneState.C4_FocusBoss && m_world.m_cutsceneCurTime > 0)
		{
			if (m_sndCutscene) SoundMan.Play(m_sndCutscene, transform.position);
			m_cutSceneSoundPlayed = true;
		}


		// Only the first matching branch runs in a step, so a hit is handled one step and its
		// landing or takeoff the next.
		if(m_playerHit)
		{
			m_playerHit = false;
			m_curEnergy = 0;
		}
		else if(m_bossHit)
		{
			m_timerBossFly = 1.5f;
			// A pending throw countdown is kept; otherwise a throw with a laugh is queued one
			// second ahead.
			if(m_timerThrowStuff <= 0)
			{
				m_timerThrowStuff = 1;
				m_doLaugh = true;
			}
			m_timerBossChangePos = 2;
			m_feelingPain = true;
			m_bossHit = false;
		}
		else if(m_feelingPain)
		{
			if(m_timerBossFly <= 0 && m_isLanded)
			{
				DoFly();
				m_feelingPain = false;
			}
			else
			{
				DoLand();
				m_feelingPain = false;
			}
		}
		else if(m_isLanded)
		{
			// On the ground the timer counts the landed spell; at expiry a 10-second flight
			// starts, with the first rock due after 2 seconds.
			if(m_timerBossFly > 0)
			{
				m_timerBossFly -= dt;
				if(m_timerBossFly <= 0)
				{
					m_timerBossFly = 10;
					m_timerThrowStuff = 2;
					m_doLaugh = true;
					m_timerBossChangePos = 2;

					DoFly();
				}
			}
		}
		else
		{
			if(m_timerBossFly > 0)
			{
				m_timerBossFly -= dt;
				if(m_timerBossFly <= 0)
				{
					// The same timer now holds the next landed spell: 7, 6 or 5 seconds by
					// difficulty.
					if(m_difficulty == 1)
						m_timerBossFly = 7;
					else if(m_difficulty == 2)
						m_timerBossFly = 6;
					else
						m_timerBossFly = 5;

					if(m_isLanded == false)
					{
						DoLand();
					}
				}
			}

			if(m_timerBossChangePos > 0)
			{
				m_timerBossChangePos -= dt;
				if(m_timerBossChangePos <= 0)
				{
					DoRandPosX();
				}
			}

			// Rocks fall only in flight and only while more than 2 seconds of flight remain, with
			// camera rumble during each countdown.
			if(m_timerThrowStuff > 0 && m_timerBossFly > 2 && !m_isLanded)
			{
				m_world.m_camRumbleAmountLF = Mathf.Max( m_world.m_camRumbleAmountLF, 1 );
				m_world.m_camRumbleAmountHF = Mathf.Max( m_world.m_camRumbleAmountHF, 1 );

				m_timerThrowStuff -= dt;
				if(m_timerThrowStuff <= 0)
				{
					if(m_doLaugh)
					{
						m_doLaugh = false;
						DoAttack();
					}
					//drop a rock
					GridPos p = new GridPos(Random.Range(1, 8), 87);
					GridTileCrystal gtc = new GridTileCrystal(m_world, p);
					m_rocks.Add(gtc);
					gtc.m_bonusPrefab = null;
					gtc.m_givePoints = 0;
					m_world.SetTile(gtc, p, SetTileFX.None);

					if(!m_isChallenge)
					{
						if(m_difficulty == 1)
						{
							m_timerThrowStuff = 1.15f;
						}
						else if(m_difficulty == 2)
						{
							m_timerThrowStuff = 1f;
						}
						else if(m_difficulty == 3)
						{
							m_timerThrowStuff = 0.85f;
						}
						else
						{	
							m_timerThrowStuff = 0.7f;
						}
					}
					else
					{
						// Difficulty 1 gives 1.0 seconds and difficulty 3 gives 0.8.
						m_timerThrowStuff = 1.1f - m_difficulty * 0.1f;
					}
				}
			}
		}

		if(m_isLanded)
		{
			m_flyFX -= dt*4;
			if(m_flyFX < 0)
				m_flyFX = 0;
		}
		else
		{
			m_flyFX += dt*2;
			if(m_flyFX > 1)
				m_flyFX = 1;
		}

		// At full m_flyFX the bob spans ±0.25 units, cycling at 4 radians per second.
		transform.position = m_pos + new Vector3(0, 0.25f * m_flyFX * Mathf.Sin(m_time*4f), 0);

		if(!m_isLanded)
		{
			m_doLandFX = true;
			float dist = (m_tgtPos - m_pos).magnitude;
			// Near the flight target, the ceiling and attack animations are started once.
			if(dist < 0.5f)
			{
				if(m_doCeiling)
				{
					m_doCeiling = false;
					m_visual.GetComponent<Animation>().Stop();
					m_visual.GetComponent<Animation>().Play("Ceiling");
					m_visual.GetComponent<Animation>().PlayQueued("AttackStart");
					m_visual.GetComponent<Animation>().PlayQueued("Attack");
				}
			}
			else
			{
				m_pos = g_Misc.InterpolVector3WithFixedTime(m_pos, m_tgtPos, 2f, out dist);
			}
		}
		else
		{
			m_doCeiling = true;
			// Descent moves at a constant 12 units per second; at dt 0.02 that is 0.24 units per
			// step, and the position snaps once it is within that step.
			float tgtSpeed = 12 * dt;
			float dist = (m_tgtPos - m_pos).magnitude;
			if(dist < 0.001f + tgtSpeed)
			{
				m_pos = m_tgtPos;
				if(m_doLandFX)
				{
					m_doLandFX = false;
					SoundMan.Play(m_sndLand, m_pos);
					m_visual.GetComponent<Animation>().Stop();
					m_visual.GetComponent<Animation>().Play("Land");
					m_visual.GetComponent<Animation>().PlayQueued("Idle");
					m_visual.GetComponent<Animation>().PlayQueued("WakeUp");

					Vector3 p = m_pos + new Vector3(0,0,0);
					if(m_world.m_landBigFX != null)
					{
						Transform fx = (Transform)Instantiate(m_world.m_landBigFX, p, m_world.m_landBigFX.transform.rotation);
						GameObject.Destroy(fx.gameObject, 3);
					}
					m_world.m_camRumbleAmountHF = Mathf.Max( m_world.m_camRumbleAmountHF, 2 );

					// Bombs on layer 8 within 0.85 units of the landing point are smashed.
					Collider[] toKill = Physics.OverlapSphere(p, 0.85f, 1<<8);
					foreach(Collider c in toKill)
					{
						ControlBomb cb = c.gameObject.GetComponent<ControlBomb>();
						if(cb != null)
						{
							cb.Die(DieMode.SmashCharacter, this);
						}
					}
				}
			}
			else
			{
				m_pos += tgtSpeed * ((m_tgtPos - m_pos)/(m_tgtPos - m_pos).magnitude);
			}

		}

		if(m_bossAttackOffTimer <= 0)
		{
			Collider[] toKill = Physics.OverlapSphere(gameObject.transform.position, 0.75f, 1<<10);
			foreach(Collider c in toKill)
			{
				ControlPlayer cb = c.gameObject.GetComponent<ControlPlayer>();
				if(cb != null)
				{
					// An airborne player more than 0.5 units above the boss's centre stomps it:
					// the player is pushed up and the boss takes a Bomb hit. Any other contact
					// kills the player.
					if(!cb.m_onGround)
					{
						Vector3 pos = cb.transform.position;
						if(pos.y > transform.position.y + 0.5f)
						{
							SoundMan.Play(m_sound.m_beat, transform.position);
							g_Misc.HapticFeedback(HapticFeedbackType.Strong);
							cb.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0,1200,0));
							Die(DieMode.Bomb, this);
							continue;
						}
					}
					SoundMan.Play(m_sound.m_beat, transform.position);
					cb.Die(DieMode.SmashCharacter, this);
				}
			}
		}

		// These timers keep falling below zero; the checks only test whether they are at or below
		// zero.
		m_bossAttackOffTimer -= dt;
		m_bossHitTimer -= dt;
	}

	public override int Die(DieMode mode, object caller)
	{
		// Returns 0 when the hit is ignored and 1 when it counts.
		if(m_bossHitTimer > 0 || m_curEnergy == 0)return 0;

		if(m_curEnergy > 0)
			m_curEnergy--;

		if(mode == DieMode.Shock)
		{
			SoundMan.Play(m_sound.m_shockHit, transform.position);
		}

		if(m_curEnergy == 0)
		{
			SoundMan.Play(m_sndDeath, transform.position);
			BossKilled();
			m_visual.GetComponent<Animation>().Play("Die");

			// With an AnimDeath component, this script is disabled and the death animation takes
			// over; otherwise the object is destroyed at once.
			AnimDeath ad = gameObject.GetComponent<AnimDeath>();
			if(ad != null)
			{
				enabled = false;
				ad.enabled = true;
			}
			else
			{
				Destroy(gameObject);
			}
		}
		else
		{
			m_visual.GetComponent<Animation>().Play("Hit");
			SoundMan.Play(m_sndHit, transform.position);
			BossHit();
		}

		return 1;
	}

	void OnDestroy()
	{
		// Spawned rocks are removed along with the boss.
		DestroyRocks();
	}
}
