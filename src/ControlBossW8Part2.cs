/*
 * Runs the second boss phase: after an intro, the eye sweeps left and right firing aimed shots
 * (Throw), then after a set number of shots it opens its guard for a timed window (Signal) in
 * which an airborne player landing on it scores a hit. A hit (Die state) waits for the hit
 * animation, then either ends the phase through m_main.PartEnd or returns to Throw with more
 * bullets per volley and a longer interval. Marker tiles in the level's IA layer give the starting
 * position, and a one-second invincibility timer blinks the boss after each hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class ControlBossW8Part2 : ControlBase
{
	public enum PartState
	{
		Null = 0,
		Beginning = 1,
		Signal = 2,
		Throw = 3,
		Die = 4
	}

	public ControlBossW8Main m_main;

	/// <summary>
	/// Grid positions of the marker tiles in row-major order; entry 0 places the part in
	/// StartFight.
	/// </summary>
	public List<GridPos> m_positions;

	public PartState m_currentState;

	public int m_stateMaxEnergy;

	private const float m_signalTime = 6f;

	private float m_signalTimer;

	private float m_throwTimer;

	private const float m_invincibleTime = 1f;

	private float m_invincibleTimer;

	/// <summary>
	/// Shots fired in one Throw before Signal, counted per bullet rather than per volley.
	/// </summary>
	private const int m_shootAmount = 12;

	private int m_shootCount;

	public Transform m_shotPrefab;

	/// <summary>
	/// Seconds between volleys: 1.2, or 0.6 in challenge mode, plus 0.6 for each hit taken.
	/// </summary>
	private float m_throwTime = 1.2f;

	/// <summary>
	/// Bullets per volley, raised by one after each hit.
	/// </summary>
	private int m_bulletAmount = 1;

	private int m_currentPos;

	private int m_lastPos;

	private float m_currentPosFactor;

	private int m_eyeCurrentPos;

	private int m_eyeLastPos;

	/// <summary>
	/// Counts elapsed seconds during Beginning and serves as the interpolation factor in
	/// MoveEyeToPosition.
	/// </summary>
	private float m_eyePosFactor;

	private float m_sizeAmount;

	private int m_dir;

	private bool m_sndEyeDownPlayed;

	private bool m_sndCutscenePlayed;

	public AudioClip m_sndShoot;

	public override void Start()
	{
		base.Start();
		findPartPositions();
		m_currentPos = 0;
		m_lastPos = 0;
		m_eyeCurrentPos = 0;
		m_eyeLastPos = 0;
		m_main.m_isVulnerable = true;
		m_dir = 1;
		m_main.m_eye.gameObject.layer = LayerMask.NameToLayer("Boss");
		m_throwTime = ((!m_main.m_isChallenge) ? 1.2f : 0.6f);
	}

	/// <summary>
	/// Collects each IA-layer tile equal to 63, skipping the top and bottom rows; tiles are indexed
	/// [row, column], so GridPos gets (column, row).
	/// </summary>
	private void findPartPositions()
	{
		LevelData selLevel = g_AllLevels.GetSelLevel();
		LevelLayer iALayer = selLevel.GetIALayer();
		LevelLayer sceneryLayer = selLevel.GetSceneryLayer();
		m_positions = new List<GridPos>();
		for (int i = 1; i < m_world.m_gridH - 1; i++)
		{
			for (int j = 0; j < m_world.m_gridW; j++)
			{
				if (iALayer.m_tiles[i, j] == 63)
				{
					m_positions.Add(new GridPos(j, i));
				}
			}
		}
	}

	/// <summary>
	/// Moves the eye from marker m_eyeLastPos toward m_eyeCurrentPos with an eased factor clamped
	/// at 1. The only caller sets the factor to 1 first, so the eye lands exactly on the target
	/// marker, and both indices are 0 after Start.
	/// </summary>
	private void MoveEyeToPosition(float dt)
	{
		Vector3 vector = m_positions[m_eyeLastPos].GridToVector3();
		Vector3 vector2 = m_positions[m_eyeCurrentPos].GridToVector3();
		Vector3 vector3 = Vector3.zero;
		m_eyePosFactor += dt * 0.4f + dt * Mathf.Cos(m_eyePosFactor * 2f) * 0.6f;
		if (m_eyePosFactor >= 1f)
		{
			m_eyePosFactor = 1f;
		}
		vector3.x = Mathf.Lerp(vector.x, vector2.x, m_eyePosFactor);
		vector3.y = Mathf.Lerp(vector.y, vector2.y, m_eyePosFactor);
		vector3.z = 0f;
		m_main.m_eye.transform.position = vector3;
	}

	/// <summary>
	/// Places this part on the first marker while keeping the main boss's depth, so at least one
	/// marker must exist.
	/// </summary>
	public void StartFight()
	{
		EnterPartState(PartState.Beginning);
		Vector3 position = Vector3.zero;
		Vector3 vector = m_positions[0].GridToVector3();
		position.x = vector.x;
		Vector3 vector2 = m_positions[0].GridToVector3();
		position.y = vector2.y;
		position.z = m_main.transform.position.z;
		base.transform.position = position;
	}

	private void EnterPartState(PartState newState)
	{
		Console.Log("EnterPartState: " + newState);
		LeavePartState(m_currentState);
		m_currentState = newState;
		switch (m_currentState)
		{
		case PartState.Signal:
		{
			m_main.m_visual.GetComponent<Animation>().Play("Phase02_OpenGuard");
			SoundMan.Play(m_main.m_sndTired, base.transform.position);
			m_main.m_visual.GetComponent<Animation>().PlayQueued("Phase02_GuardOpenCycle");
			m_main.m_isVulnerable = true;
			m_main.m_eye.SetFire(false);
			m_main.m_eye.SetVunerableFX(true);
			m_signalTimer = 0f;
			// Snaps the eye to whole x and y values through int casts, which truncate toward zero.
			int x = (int)m_main.m_eye.transform.position.x;
			Vector3 position = m_main.m_eye.transform.position;
			int y = (int)position.y;
			Vector3 position2 = m_main.m_eye.transform.position;
			m_main.m_eye.transform.position = new Vector3(x, y, position2.z);
			break;
		}
		case PartState.Throw:
			m_main.m_visual.GetComponent<Animation>().PlayQueued("Phase02_Attack");
			m_main.m_isVulnerable = false;
			m_main.m_eye.SetFire(true);
			m_throwTimer = 0f;
			m_shootCount = 0;
			break;
		case PartState.Die:
			m_main.m_visual.GetComponent<Animation>().Play("Phase02_Hit");
			m_invincibleTimer = 1f;
			m_main.m_isVulnerable = false;
			// Each hit makes later volleys wider and slower: one more bullet and 0.6 s more
			// between volleys.
			m_main.m_curEnergy--;
			m_bulletAmount++;
			m_throwTime += 0.6f;
			break;
		}
	}

	private void LeavePartState(PartState newState)
	{
		// Restores the base eye scale that the Signal pulse changes.
		if (m_currentState == PartState.Signal)
		{
			m_main.m_eye.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			m_main.m_eye.SetVunerableFX(false);
		}
	}

	private void FixedUpdate()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		// Invincibility counts down to 0, and while it runs the eye and body blink every 1/16 s.
		m_invincibleTimer -= fixedDeltaTime;
		if (m_invincibleTimer <= 0f)
		{
			m_invincibleTimer = 0f;
		}
		if (m_invincibleTimer != 0f)
		{
			m_main.m_eye.SetVisible(((int)(m_invincibleTimer * 16f) & 1) == 0);
			m_main.SetVisible(((int)(m_invincibleTimer * 16f) & 1) == 0);
		}
		switch (m_currentState)
		{
		case PartState.Beginning:
			// Counts seconds here: the cutscene sound plays at 2.5 s, the eye-down sound at 3.5 s,
			// and Throw starts once 1 s has passed and the intro clip has stopped, so the sounds
			// only play if the intro is still running by then.
			m_eyePosFactor += fixedDeltaTime;
			m_main.UpdateEye();
			if (m_eyePosFactor >= 2.5f && !m_sndCutscenePlayed)
			{
				SoundMan.Play(m_main.m_sndCutscene, base.transform.position);
				m_sndCutscenePlayed = true;
			}
			if (m_eyePosFactor >= 3.5f && !m_sndEyeDownPlayed)
			{
				SoundMan.Play(m_main.m_sndEyeDown, base.transform.position);
				m_sndEyeDownPlayed = true;
			}
			if (m_eyePosFactor >= 1f && !m_main.m_visual.GetComponent<Animation>().IsPlaying("Phase02_Intro"))
			{
				m_eyePosFactor = 1f;
				MoveEyeToPosition(fixedDeltaTime);
				EnterPartState(PartState.Throw);
			}
			break;
		case PartState.Signal:
		{
			m_signalTimer += fixedDeltaTime;
			m_sizeAmount += fixedDeltaTime;
			// The eye pulses between scale 1.25 and 1.75; the guard closes at 5.5 s and Throw
			// follows at 6 s.
			float num = 1.5f + Mathf.Sin(m_sizeAmount * 3.3f) * 0.25f;
			m_main.m_eye.transform.localScale = new Vector3(num, num, num);
			if (m_signalTimer >= 5.5f && !m_main.m_visual.GetComponent<Animation>().IsPlaying("Phase02_CloseGuard"))
			{
				m_main.m_visual.GetComponent<Animation>().Play("Phase02_CloseGuard");
			}
			if (m_signalTimer >= m_signalTime)
			{
				EnterPartState(PartState.Throw);
			}
			// Same stomp check as the first phase, with a stronger upward bounce.
			foreach (Collider item in Physics.OverlapSphere(m_main.m_eye.transform.position, 0.85f, 1280))
			{
				ControlPlayer component = item.gameObject.GetComponent<ControlPlayer>();
				if (!(component != null) || component.m_onGround)
				{
					continue;
				}
				Vector3 position = component.transform.position;
				if (position.y > m_main.m_eye.transform.position.y + 0.5f)
				{
					component.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0f, 7500f, 0f));
					Die(DieMode.SmashCharacter, this);
				}
			}
			break;
		}
		case PartState.Throw:
		{
			// The sweep bounds are the x values of columns 1 and 7 in grid row 1; the direction
			// flips only after the eye passes a bound, so it can overshoot by one 1.5 * dt step.
			Vector3 vector = new GridPos(1, 1).GridToVector3();
			Vector3 vector2 = new GridPos(7, 1).GridToVector3();
			float num2 = (float)m_dir * fixedDeltaTime * 1.5f;
			if (m_dir == 1)
			{
				if (m_main.m_eye.transform.position.x >= vector2.x)
				{
					m_dir = -1;
				}
			}
			else if (m_dir == -1 && m_main.m_eye.transform.position.x <= vector.x)
			{
				m_dir = 1;
			}
			m_main.m_eye.transform.position = new Vector3(m_main.m_eye.transform.position.x + num2, m_main.m_eye.transform.position.y, m_main.m_eye.transform.position.z);
			m_throwTimer += fixedDeltaTime;
			// On game over the timer is held at 0, so no more shots fire.
			if (m_main.m_world.m_gameOver)
			{
				m_throwTimer = 0f;
			}
			// The eye grows with the timer: scale 1.2 at 0 and 2.16 at 1.2 s.
			m_main.m_eye.transform.localScale = new Vector3(1.2f + m_throwTimer * 0.8f, 1.2f + m_throwTimer * 0.8f, 1.2f + m_throwTimer * 0.8f);
			if (m_throwTimer >= m_throwTime)
			{
				// Entering Signal does not leave this case, so the shots below still fire on this
				// tick.
				if (m_shootCount >= m_shootAmount)
				{
					EnterPartState(PartState.Signal);
				}
				for (int i = 0; i < m_bulletAmount; i++)
				{
					if (!(m_world.m_playerInstance != null))
					{
						continue;
					}
					float num3 = 0.1f;
					// Leads the target: the aim point is the player's position plus its velocity
					// times 0.1 times the distance, so a player 10 units away is aimed at where it
					// will be in 1 s.
					float num4 = num3 * Vector3.Distance(m_main.m_world.m_playerInstance.transform.position, m_main.m_eye.transform.position);
					Vector3 vector3 = m_main.m_world.m_playerInstance.transform.position + m_main.m_world.m_playerInstance.GetComponent<Rigidbody>().velocity * num4;
					vector3 -= m_main.m_eye.transform.position;
					// Atan2(-x, y) gives the z rotation that turns +Y onto the aim vector, and
					// negative results get 2π added before conversion to degrees; a target
					// straight to the right gives -π/2, then 270°.
					float num5 = Mathf.Atan2(vector3.x * -1f, vector3.y);
					float num6 = ((!(num5 > 0f)) ? (6.28318548f + num5) : num5) * 360f / 6.28318548f;
					// Bullet 0 is aimed straight, odd bullets are offset by -30° and later even
					// ones by +30°, so three bullets fan out at 0, -30 and +30.
					float num7 = ((i > 0 && i % 2 != 0) ? (-30) : 30);
					if (i > 0)
					{
						num6 += num7;
					}
					Vector3 vector4 = new Vector3(0f, 0f, num6);
					Transform transform = UnityEngine.Object.Instantiate(m_shotPrefab, new Vector3(m_main.m_eye.transform.position.x, m_main.m_eye.transform.position.y, 0f), Quaternion.Euler(vector4));
					// Each shot's m_force is scaled by 1.5 in challenge mode.
					transform.GetComponent<ControlBossW8Part2Shot>().m_force *= ((!m_main.m_isChallenge) ? 1f : 1.5f);
					transform.GetComponent<ControlProjectile>().Launch(0, 0, this, m_world, Vector3.zero);
					transform.parent = m_world.m_entitiesRoot.transform;
					// The counter and the timer are updated per bullet, so a volley of 3 counts as
					// 3 toward m_shootAmount.
					m_shootCount++;
					m_throwTimer = 0f;
					SoundMan.Play(m_sndShoot, m_main.m_eye.transform.position);
				}
			}
			break;
		}
		case PartState.Die:
			if (!m_main.m_visual.GetComponent<Animation>().IsPlaying("Phase02_Hit"))
			{
				// At energy 2 or less the phase ends; otherwise the code goes back into Throw.
				if (m_main.m_curEnergy <= 2)
				{
					m_main.PartEnd();
					EnterPartState(PartState.Null);
					m_main.m_eye.SetVisible(true);
					m_main.m_eye.SetFire(false);
				}
				else
				{
					EnterPartState(PartState.Throw);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Clears all shots first, even when the hit is refused. The hit counts when invincibility has
	/// run out or the mode is Bomb, returning 1; otherwise it returns 0.
	/// </summary>
	public override int Die(DieMode mode, object caller)
	{
		Console.Log("Part2 DIE");
		m_main.m_world.RemoveAllEntities<ControlBossW8Part2Shot>(true, m_main.m_world.m_entitiesRoot);
		if (m_invincibleTimer <= 0f || mode == DieMode.Bomb)
		{
			m_main.m_particleHit.Play();
			SoundMan.Play(m_main.m_sndHit, base.transform.position);
			EnterPartState(PartState.Die);
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Turns off the eye's fire effect before destroying the shared eye and clearing the main
	/// controller's reference to it.
	/// </summary>
	private void OnDestroy()
	{
		if (m_main.m_eye != null)
		{
			m_main.m_eye.SetFire(false);
			UnityEngine.Object.Destroy(m_main.m_eye.gameObject);
			m_main.m_eye = null;
		}
	}
}
