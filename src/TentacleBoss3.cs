/*
 * Drives a boss whose tentacles slide sideways, strike forward and pull back, while the boss body
 * loses energy when hit. ControlBossW3 owns the shared slide value, the timers and the energy.
 * Each fixed step it advances its own slide and then steps every Tentacle's state machine, which
 * reads the boss's slide speed, energy and challenge flag. Trigger handlers route by tentacle
 * name: entering a trigger asks that tentacle to start an attack, a striking tentacle kills the
 * player, and a player landing above a tentacle damages the boss. Tentacle.Start must run before
 * its FixedUpdate because it sets the boss reference.
 */
using UnityEngine;

[System.Serializable]
public class Tentacle
{
	public Transform m_tentacle;
	public Transform m_arm;
	public Transform m_debris;
	public Transform m_debrisFXPosition;
	public float m_debrisDist = 16.0f;
	public ParticleSystem m_debrisFX;
	public ParticleSystem m_debrisSignalFX;

	/// <summary>
	/// m_slide in 0..1 picks a local X between the two slide limits, and m_attack in 0..1 picks a
	/// local Y between m_attackMinY and m_attackMaxX.
	/// </summary>
	public float  m_slideMinX;
	public float  m_slideMaxX;
	public float  m_attackMinY;
	public float  m_attackMaxX;

	public float m_initSlide;
	/// <summary>
	/// Zero makes the tentacle bounce on its own. A positive value follows the boss's m_slideLR,
	/// and a negative value follows its mirror, 1 - m_slideLR.
	/// </summary>
	public float m_useGlobalSlide;
	private float m_slideDir = 1.0f;

	[HideInInspector]
	public float  m_slide;
	public ParticleSystem[] m_vulnerableFX;
	private bool m_vulnerableFXState;

	/// <summary>
	/// 0 is fully retracted and 1 is fully struck out.
	/// </summary>
	private float m_attack;
	[HideInInspector]
	public TentacleState m_state;
	[HideInInspector]
	public ControlBossW3 m_boss;
	/// <summary>
	/// Countdown shared by the Waiting, AttackStay and Resting states.
	/// </summary>
	private float m_timer;
	[HideInInspector]
	public float m_attackSign; // for the arm

	public void Start(ControlBossW3 boss)
	{
		m_boss=boss;
		m_slide=m_initSlide;

		// EnterState(Searching) flips this direction once more, so the starting direction is still
		// random.
		m_slideDir=Random.Range(0,2)!=0?1.0f:-1.0f;
		EnterState(TentacleState.Searching);
	}

	public void FixedUpdate()
	{
		float dT=Time.fixedDeltaTime;

		switch(m_state)
		{
		case TentacleState.Searching:
			// In self-driven mode, with m_slideSpeed 0.1 one sweep from 0 to 1 takes 10 seconds
			// before the direction reverses. In global mode the slide eases toward the boss value
			// instead.
			if (m_useGlobalSlide==0.0f)
			{
				m_slide+=m_slideDir*dT*m_boss.m_slideSpeed;
				if (m_slide>1.0f)
				{
					m_slide=1.0f;
					m_slideDir=-1.0f;
				}
				else if (m_slide<0.0f)
				{
					m_slide=0.0f;
					m_slideDir=1.0f;
				}
			}
			else
				m_slide=g_Misc.InterpolReal(m_slide, m_useGlobalSlide>0.0f ? m_boss.m_slideLR : 1-m_boss.m_slideLR, 2.0f, dT);

			m_attackSign-=dT;
			if (m_attackSign<0.0f)
				m_attackSign=0.0f;

			break;
		case TentacleState.Waiting:
			m_attackSign+=dT;
			if (m_attackSign>1.0f)
				m_attackSign=1.0f;

			m_timer-=dT;
			if (m_timer<0.0f)
				EnterState(TentacleState.AttackForward);
			break;
		case TentacleState.AttackForward:
			m_attackSign+=dT;
			if (m_attackSign>1.0f)
				m_attackSign=1.0f;

			// A strike reaches full extent in 0.25 s; the retraction below takes 2 s at 0.5 per
			// second.
			m_attack+=dT*4.0f;
			if (m_attack>1.0f)
			{
				m_attack=1.0f;
				EnterState(TentacleState.AttackStay);
			}
			break;
		case TentacleState.AttackStay:
			m_attackSign+=dT;
			if (m_attackSign>1.0f)
				m_attackSign=1.0f;

			m_timer-=dT;
			if (m_timer<0.0f)
				EnterState(TentacleState.AttackBackward);
			break;
		case TentacleState.AttackBackward:
			m_attackSign-=dT;
			if (m_attackSign<0.0f)
				m_attackSign=0.0f;

			m_attack-=dT*0.5f;
			if (m_attack<0.0f)
			{
				m_attack=0.0f;
				EnterState(TentacleState.Resting);
			}
			break;
		case TentacleState.BossHit:
			m_attackSign-=dT;
			if (m_attackSign<0.0f)
				m_attackSign=0.0f;

			// A hit on the boss snaps the tentacle back at the fast strike rate.
			m_attack-=dT*4.0f;
			if (m_attack<0.0f)
			{
				m_attack=0.0f;
				EnterState(TentacleState.Resting);
			}
			break;
		case TentacleState.Resting:
			m_attackSign-=dT;
			if (m_attackSign<0.0f)
				m_attackSign=0.0f;

			m_timer-=dT;
			if (m_timer<0.0f)
				EnterState(TentacleState.Searching);
			break;
		}

		// Position is rebuilt each step from the two lerps, so m_slide and m_attack fully define
		// where the tentacle sits.
		m_tentacle.localPosition=m_tentacle.right*Mathf.Lerp(m_slideMinX, m_slideMaxX, m_slide)+m_tentacle.up*Mathf.Lerp(m_attackMinY, m_attackMaxX, m_attack);
		// The debris moves opposite to the strike: at m_attack 0 it sits m_debrisDist beyond
		// m_attackMaxX-0.5, and at 1 it sits m_debrisDist beyond m_attackMinY.
		m_debris.localPosition=m_tentacle.localPosition + m_tentacle.up*(m_debrisDist + Mathf.Lerp(m_attackMinY, m_attackMaxX-0.5f, 1.0f-m_attack));
		// The 0.15 power makes the debris grow early. At m_attack 0.01 the scale is already about
		// 0.506, and at 0 it is the minimum 0.01.
		m_debris.localScale=Vector3.one*(0.01f+0.99f*Mathf.Pow(m_attack, 0.15f));

		m_debrisFXPosition.localPosition=m_tentacle.localPosition + m_tentacle.up*(m_debrisDist + Mathf.Lerp(m_attackMinY, m_attackMaxX-0.5f, 1.0f-m_attack));
	}

	private void LeaveState(TentacleState nextState)
	{
		TentacleState lastState=m_state;
		
		// Only leaving AttackStay needs cleanup, which switches the vulnerable effects off.
		switch(lastState)
		{
		case TentacleState.AttackStay:
			SetVunerableFX(false);
			break;
		}
	}

	private void EnterState(TentacleState newState)
	{
		// Captured before m_state changes so the Resting case can tell whether it came from
		// Waiting.
		TentacleState lastState=m_state;
		LeaveState(newState);
		m_state=newState;
		switch(m_state)
		{
		case TentacleState.Searching:
			m_slideDir=-m_slideDir;
			break;
		case TentacleState.Waiting:
			SoundMan.Play(m_boss.m_sndTentaclePrepare, m_tentacle.transform.position);
			if (m_debrisSignalFX!=null)
				m_debrisSignalFX.Play();
			if (m_boss.m_face!=null && !m_boss.m_face.IsPlaying("Angry"))
				m_boss.m_face.Play("Angry");
			// In challenge mode at half energy or less, the wind-up shortens from 1 to 0.5
			// seconds.
			if (m_boss.m_isChallenge && m_boss.m_curEnergy<=m_boss.m_maxEnergy/2)
				m_timer=0.5f;
			else
				m_timer=1;
			break;
		case TentacleState.AttackForward:
			if (m_debrisFX!=null)
				m_debrisFX.Play();
			// When another tentacle is striking, this one drops straight to Resting. The nested
			// EnterState has already set m_state, so the break only ends this case.
			if (!m_boss.CanAttack(m_tentacle.name))
			{
				EnterState(TentacleState.Resting);
				break;
			}
			m_boss.ResetLaughTimer();
			SoundMan.Play(m_boss.m_sndTentacleForward, m_tentacle.transform.position);
			if (m_boss.m_face!=null && !m_boss.m_face.IsPlaying("Attack"))
				m_boss.m_face.Play("Attack");
			break;
		case TentacleState.AttackStay:
			if (m_boss.m_isChallenge && m_boss.m_curEnergy<=m_boss.m_maxEnergy/2)
				m_timer=0.5f;
			else
				m_timer=2;
			m_boss.ResetLaughTimer();
			SetVunerableFX(true);
			break;
		case TentacleState.AttackBackward:
			if (m_debrisFX!=null)
				m_debrisFX.Play();
			SoundMan.Play(m_boss.m_sndTentacleBackward, m_tentacle.transform.position);
			m_boss.ResetLaughTimer();
			break;
		case TentacleState.BossHit:
			m_boss.ResetLaughTimer();
			break;
		case TentacleState.Resting:
			// Resting reached from Waiting through CancelAttack keeps the leftover wind-up
			// countdown; every other entry rests a full second.
			if (lastState!=TentacleState.Waiting)
				m_timer=1;
			break;
		}
	}

	public void BossHit()
	{
		// Only states in the attack cycle are interrupted; Searching, Resting and BossHit are left
		// alone.
		if (m_state==TentacleState.Waiting || m_state==TentacleState.AttackForward || m_state==TentacleState.AttackStay || m_state==TentacleState.AttackBackward)
			EnterState(TentacleState.BossHit);
	}

	public void BossKilled()
	{
		// Matches the minimum scale that FixedUpdate gives at m_attack 0.
		m_debris.localScale=Vector3.one*0.01f;
	}

	public void PlayerHit(ControlPlayer ctrlPlayer)
	{
		// The player dies only during the forward stroke, and only while the boss still has
		// energy.
		if (m_state==TentacleState.AttackForward
			&& m_boss.m_curEnergy>0)
		{
			SoundMan.Play(m_boss.m_sndTentacleHit, m_tentacle.transform.position);
			ctrlPlayer.Die(DieMode.Hook, this);
		}
	}

	public void StartAttack()
	{
		// Attacks start only from Searching and cancel only from Waiting, so repeated trigger
		// calls change nothing.
		if (m_state==TentacleState.Searching)
			EnterState(TentacleState.Waiting);
	}
	public void CancelAttack()
	{
		if (m_state==TentacleState.Waiting)
			EnterState(TentacleState.Resting);
	}

	public void SetVunerableFX(bool state)
	{
		// Effects play or stop only when the state actually changes.
		if (state!=m_vulnerableFXState)
		{
			m_vulnerableFXState=state;
			if (state)
			{
				if (m_vulnerableFX!=null)
				{
					foreach(ParticleSystem ps in m_vulnerableFX)
						ps.Play();
				}
			}
			else
			{
				if (m_vulnerableFX!=null)
				{
					foreach(ParticleSystem ps in m_vulnerableFX)
						ps.Stop();
				}
			}
		}
	}
}


public class ControlBossW3 : ControlBoss {
	public AudioClip m_sndLaugh;
	public AudioClip m_sndTentacleForward;
	public AudioClip m_sndTentacleBackward;
	public AudioClip m_sndTentacleHit;
	public AudioClip m_sndTentaclePrepare;

	public Transform m_head;
	public Animation m_face;
	public AnimLookAtPlayer[] m_lookAtPlayer;
	/// <summary>
	/// Shared slide followed by tentacles whose m_useGlobalSlide is nonzero.
	/// </summary>
	[HideInInspector]
	public float m_slideLR;
	[HideInInspector]
	public float m_slideDirLR;
	/// <summary>
	/// Starts at 0.1 and grows by 0.05 with each hit that doesn't kill.
	/// </summary>
	[HideInInspector]
	public float m_slideSpeed;
	/// <summary>
	/// While positive, StartTentacleAttack refuses new attacks.
	/// </summary>
	private float m_stopTimer;
	private float m_laughTimer;

	public Tentacle[] m_tentacles;
	private Vector3 m_headLocalPos;

	/// <summary>
	/// While positive, Die ignores hits and Update makes the body flicker.
	/// </summary>
	private float m_bossInvulnerableTime;

	public void ResetLaughTimer()
	{
		m_laughTimer=Random.Range(10.0f,15.0f);
	}

	public override void Start()
	{
		m_stopTimer=2;
		m_laughTimer=2;
		m_slideLR=0.5f;
		m_slideDirLR=1.0f;
		m_slideSpeed=0.1f;
		// The challenge bonus below comes after base.Start, which therefore sees the unmodified
		// energy.
		base.Start();
		foreach(Tentacle tentacle in m_tentacles)
			tentacle.Start(this);
		m_headLocalPos=m_head.transform.localPosition;
		if (m_isChallenge)
		{
			m_maxEnergy++;
			m_curEnergy=m_maxEnergy;
		}
	}

	private void FixedUpdate()
	{
		float dT=Time.fixedDeltaTime;
		m_slideLR+=m_slideDirLR*dT*m_slideSpeed;
		if (m_slideLR>1.0f)
		{
			m_slideLR=1.0f;
			m_slideDirLR=-1.0f;
		}
		else if (m_slideLR<0.0f)
		{
			m_slideLR=0.0f;
			m_slideDirLR=1.0f;
		}

		foreach(Tentacle tentacle in m_tentacles)
			tentacle.FixedUpdate();
		// The head wobbles within ±1 on X and Y, sampling Perlin noise along separate rows at
		// different speeds.
		m_head.transform.localPosition=m_headLocalPos+new Vector3(-1.0f+2.0f*Mathf.PerlinNoise(0, 34224.0f+Time.fixedTime*0.43f), -1.0f+2.0f*Mathf.PerlinNoise(45396.0f+Time.fixedTime*0.33f, 0), 0);
		
		// This value can run below zero; every check uses a sign test.
		m_bossInvulnerableTime-=dT;
	}

	void Update()
	{
		m_stopTimer-=Time.deltaTime;
		m_laughTimer-=Time.deltaTime;
		if (m_laughTimer<=0.0f)
		{
			ResetLaughTimer();
			SoundMan.Play(m_sndLaugh, transform.position);
			if (m_face!=null && !m_face.IsPlaying("Laugh"))
				m_face.Play("Laugh");
		}

		// Falls back to Idle whenever no face clip is playing.
		if (m_face!=null && !m_face.isPlaying)
			m_face.Play("Idle");

		if (m_lookAtPlayer != null)
		{
			// Looking at the player is turned off during any other face clip, such as Hit or Die.
			bool state = m_face!=null && (m_face.IsPlaying("Idle") || m_face.IsPlaying("Attack") || m_face.IsPlaying("Angry") || m_face.IsPlaying("Laugh"));

			foreach (AnimLookAtPlayer anim in m_lookAtPlayer)
			{
				anim.enabled = state;
			}
		}	

		foreach(Tentacle tentacle in m_tentacles)
		{
			// arm texture
			Vector2 offs=new Vector2(0, tentacle.m_attackSign*-0.75f);
			// At m_attackSign 1 the arm texture is offset by -0.75 in V.
			tentacle.m_arm.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offs);

			// shake screen
			if (tentacle.m_state==TentacleState.Waiting)
				m_world.m_camRumbleAmountHF=Mathf.Max(m_world.m_camRumbleAmountHF, 1);
			else if (tentacle.m_state==TentacleState.AttackForward)
				m_world.m_camRumbleAmountLF=Mathf.Max(m_world.m_camRumbleAmountLF, 1);
		}

		// flicker after getting hit
		Renderer[] childrenRenderers=m_visual.GetComponentsInChildren<Renderer>(true);
		// The visibility flips every 1/16 s. For example, 1.85 s left gives (int)29.6 = 29, which
		// is odd, so the body is hidden; 1.9 s gives 30, so it is shown.
		foreach(Renderer childRenderer in childrenRenderers)
		{
			if (childRenderer!=null)
			{
				if (m_bossInvulnerableTime<=0.0f || m_curEnergy==0)
					childRenderer.enabled=true;
				else
					childRenderer.enabled=((int)(m_bossInvulnerableTime*16.0f)&1)==0 ? true : false;
			}
		}
	}

	/// <summary>
	/// Returns null when no tentacle transform has this name.
	/// </summary>
	public Tentacle GetTentacleByName(string tentacleName)
	{
		foreach(Tentacle tentacle in m_tentacles)
		{
			if (tentacle.m_tentacle.name==tentacleName)
				return tentacle;
		}
		return null;
	}
	
	private void TentaclePlayerHit(string tentacleName, Collider other) {
		ControlPlayer ctrlPlayer=other.GetComponent<ControlPlayer>();
		if (ctrlPlayer)
			GetTentacleByName(tentacleName).PlayerHit(ctrlPlayer);
	}

	private void StartTentacleAttack(string tentacleName)
	{
		// No attack starts while the boss is invulnerable or the stop timer is still running.
		if (m_bossInvulnerableTime>0.0f || m_stopTimer>0.0f)
			return;
		GetTentacleByName(tentacleName).StartAttack();
	}
	private void CancelTentacleAttack(string tentacleName)
	{
	}

	/// <summary>
	/// Each handler only fixes which tentacle name is passed on.
	/// </summary>
	private void OnTriggerEnter_PlayerHit_TentacleD(Collider other)
	{
		TentaclePlayerHit("TentacleD", other);
	}
	
	private void OnTriggerEnter_PlayerHit_TentacleL(Collider other)
	{
		TentaclePlayerHit("TentacleL", other);
	}

	private void OnTriggerEnter_PlayerHit_TentacleR(Collider other)
	{
		TentaclePlayerHit("TentacleR", other);
	}

	private void OnTriggerEnter_TentacleD(Collider other)
	{
		StartTentacleAttack("TentacleD");
	}

	private void OnTriggerEnter_TentacleL(Collider other)
	{
		StartTentacleAttack("TentacleL");
	}
	
	private void OnTriggerEnter_TentacleR(Collider other)
	{
		StartTentacleAttack("TentacleR");
	}

	
	private void OnTriggerExit_TentacleD(Collider other)
	{
		CancelTentacleAttack("TentacleD");
	}
	
	private void OnTriggerExit_TentacleL(Collider other)
	{
		CancelTentacleAttack("TentacleL");
	}

	private void OnTriggerExit_TentacleR(Collider other)
	{
		CancelTentacleAttack("TentacleR");
	}

	// weak points
	private void OnCollisionEnter_WeakPointPlayer_D(Collider other) {
		SmashAttackPlayer("TentacleD", other);
	}
	
	private void OnCollisionEnter_WeakPointPlayer_L(Collider other) {
		SmashAttackPlayer("TentacleL", other);
	}
	
	private void OnCollisionEnter_WeakPointPlayer_R(Collider other) {
		SmashAttackPlayer("TentacleR", other);
	}

	public void SmashAttackPlayer(string tentacleName, Collider other)
	{
		
		ControlPlayer ctrlPlayer=other.GetComponent<ControlPlayer>();
		if (ctrlPlayer)
		{
			Tentacle tentacle=GetTentacleByName(tentacleName);
			Vector3 loc=tentacle.m_tentacle.position;
			// The player must be higher than the tentacle's origin by at least its own vertical
			// scale. With the tentacle at y 2 and a scale of 1, the player must be above y 3.
			if (loc.y+ctrlPlayer.transform.lossyScale.y < ctrlPlayer.transform.position.y)
			{
				// The player is bounced upward, and the boss then takes a hit through Die.
				ctrlPlayer.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0, 1000.0f, 0));
				
				Die(DieMode.SmashCharacter, this);
			}
		}
	}

	public bool CanAttack(string tentacleName)
	{
		foreach(Tentacle tentacle in m_tentacles)
		{
			// Only the other tentacles are checked; one in AttackBackward does not block an
			// attack.
			if (tentacle.m_tentacle.name!=tentacleName)
			{
				if (tentacle.m_state==TentacleState.AttackForward || tentacle.m_state==TentacleState.AttackStay)
					return false;
			}
		}
		return true;
	}

	public override int Die(DieMode mode, object caller) {
		// A blocked hit, during invulnerability or after death, returns 0.
		if (m_bossInvulnerableTime>0.0f || m_curEnergy==0)
			return 0;
		m_bossInvulnerableTime=2;

		// loose energy
		if (m_curEnergy>0)
			m_curEnergy--;

		// play hit sound
		if (mode==DieMode.Shock)
			SoundMan.Play(m_sound.m_shockHit, transform.position);


		// Interrupts any tentacle that is mid-attack.
		foreach(Tentacle tentacle in m_tentacles)
			tentacle.BossHit();

		// set for moves for challenge levels
		if (m_isChallenge && m_curEnergy<=m_maxEnergy/2)
		{
			m_stopTimer=2;
			m_laughTimer=2;
			m_slideLR=0.5f;
			m_slideDirLR=1.0f;
			m_slideSpeed=0.35f;
		}


		if (m_curEnergy == 0)
		{
			foreach(Tentacle tentacle in m_tentacles)
				tentacle.BossKilled();

			if (m_face!=null) {
				m_face.Play("Die");
			}
			if (m_sndDeath) {
				SoundMan.Play(m_sndDeath, transform.position);
			}
			
			m_world.GiveRewards(PlumeType.Points, 3000, transform, 1, Localization.Localize("Plume_Victory"));
			m_world.WinBossFight(m_world.m_bossFight.m_giveStarPosition.transform.position);

			AnimDeath animDeath = gameObject.GetComponent<AnimDeath>();
			if (animDeath != null)
			{
				// Disabling this component stops its Update and FixedUpdate while AnimDeath takes
				// over.
				enabled = false;
				animDeath.enabled = true;
			}
			else
			{
				Destroy(gameObject);
			}
		}
		else {
			m_slideSpeed+=0.05f;
			if (m_visual.GetComponent<Animation>())
				m_visual.GetComponent<Animation>().Play("Hit");

			if (m_face!=null) {
				m_face.Play("Hit");
			}

			if (m_sndHit)
			{
				SoundMan.Play(m_sndHit, transform.position);
			}
		}

		return 1; // hit it
	}
}
