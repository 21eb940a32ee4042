/*
 * Runs the first boss phase as a timed state machine: Start pauses, Signal picks and animates an
 * attack side, Throw drops crystal tiles column by column, WaitHit gives a window in which an
 * airborne player landing on the eye scores a hit, and Hit blinks the boss before going back to
 * Signal or ending the phase. FixedUpdate advances the current state's timers, and EnterPartState
 * calls LeavePartState first, so exit resets run before entry setup. A difficulty index, the
 * energy lost capped at m_stateMaxEnergy - 1, picks entries in the speed and wait tables and sets
 * how many waves a side volley has.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class ControlBossW8Part1 : ControlBase
{
	public enum PartState
	{
		Null = 0,
		Start = 1,
		Signal = 2,
		Throw = 3,
		WaitHit = 4,
		Hit = 5,
		Die = 6
	}

	public enum SignalType
	{
		Null = 0,
		Right = 1,
		Left = 2,
		Front = 3
	}

	public ControlBossW8Main m_main;

	public PartState m_currentState;

	public SignalType m_currentSignal;

	public int m_stateMaxEnergy;

	public List<GridTileCrystal> m_rocks;

	/// <summary>
	/// Seconds between single throws, indexed by the difficulty index, so it needs at least
	/// m_stateMaxEnergy entries.
	/// </summary>
	public float[] m_throwSpeed;

	private float m_timeToThrow;

	/// <summary>
	/// Pause after a volley, indexed by the difficulty index like m_throwSpeed.
	/// </summary>
	public float[] m_waitTimers;

	private float m_waitTimer;

	/// <summary>
	/// Column sequence for the current volley; -1 marks a step that throws nothing and leaves a
	/// gap.
	/// </summary>
	private int[] m_throwPositions;

	private int m_throwPositionIndex;

	/// <summary>
	/// Side volleys left before a Front attack; Signal picks Front once this is zero or below.
	/// </summary>
	public int m_numberOfThrows;

	private float m_testSignalTimer;

	private float m_hitTimer;

	[HideInInspector]
	public float m_eyeTimer;

	private bool m_isEyeReturning;

	private const float m_invincibleTime = 1f;

	private float m_invincibleTimer;

	private float m_startTimer;

	private float m_waitHitTimer;

	public AudioClip m_sndSignal;

	/// <summary>
	/// Wraps a column into 0..gridW-1; C# % keeps the sign of x, so -2 with a width of 9 gives -2,
	/// and the fix-up turns it into 7.
	/// </summary>
	public int WrapX(int x)
	{
		int gridW = m_world.m_gridW;
		x %= gridW;
		if (x < 0)
		{
			x += gridW;
		}
		return x;
	}

	public override void Start()
	{
		base.Start();
		m_main.m_visual.GetComponent<Animation>().PlayQueued("Phase01_Idle");
		// Challenge mode reverses the speed table, takes 0.1 off each entry and appends one more
		// 0.1 lower; {1.0, 0.8} becomes {0.7, 0.9, 0.8}. The wait table loses 0.5 per entry and
		// gains a last entry 0.5 below the previous one.
		if (m_main.m_isChallenge)
		{
			float[] array = new float[m_throwSpeed.Length + 1];
			for (int i = 0; i < m_throwSpeed.Length; i++)
			{
				array[i] = m_throwSpeed[m_throwSpeed.Length - i - 1] - 0.1f;
			}
			array[m_throwSpeed.Length] = array[m_throwSpeed.Length - 1] - 0.1f;
			m_throwSpeed = array;
			float[] array2 = new float[m_waitTimers.Length + 1];
			for (int j = 0; j < m_waitTimers.Length; j++)
			{
				array2[j] = m_waitTimers[j] - 0.5f;
			}
			array2[m_waitTimers.Length] = array2[m_waitTimers.Length - 1] - 0.5f;
			m_waitTimers = array2;
		}
		// Both tables must be non-empty here, because entry 0 drives the first cycle.
		m_timeToThrow = m_throwSpeed[0];
		m_waitTimer = m_waitTimers[0];
		m_rocks = new List<GridTileCrystal>();
		m_main.m_eye.gameObject.layer = LayerMask.NameToLayer("Default");
	}

	public void StartFight()
	{
		EnterPartState(PartState.Start);
		SoundMan.Play(m_main.m_sndCutscene, base.transform.position);
	}

	private void EnterPartState(PartState newState)
	{
		Console.Log("EnterPartState: " + newState);
		LeavePartState(m_currentState);
		// Difficulty index: energy lost so far, capped at m_stateMaxEnergy - 1; max 8, current 6
		// and m_stateMaxEnergy 4 give min(2, 3) = 2.
		int num = Mathf.Min(Mathf.Abs(m_main.m_maxEnergy - m_main.m_curEnergy), m_stateMaxEnergy - 1);
		m_currentState = newState;
		switch (m_currentState)
		{
		case PartState.Signal:
		{
			if (m_numberOfThrows <= 0)
			{
				m_currentSignal = SignalType.Front;
			}
			else
			{
				// Random.Range with int bounds excludes the maximum, so this yields Right (1) or
				// Left (2) and never Front.
				m_currentSignal = (SignalType)UnityEngine.Random.Range(1, 3);
			}
			SoundMan.Play(m_main.m_sndAngry, base.transform.position);
			switch (m_currentSignal)
			{
			case SignalType.Left:
				m_main.m_visual.GetComponent<Animation>().Play("Phase01_AttackRight");
				break;
			case SignalType.Right:
				m_main.m_visual.GetComponent<Animation>().Play("Phase01_AttackLeft");
				break;
			case SignalType.Front:
				m_main.m_visual.GetComponent<Animation>().Play("Phase01_AttackCenter_Start");
				m_main.m_visual.GetComponent<Animation>().PlayQueued("Phase01_AttackCenter");
				break;
			}
			// Signal lasts 1.06 s before FixedUpdate moves on to Throw.
			m_testSignalTimer = 1.06f;
			Console.Log("CURRENT SIGNAL ENTER -> " + m_currentSignal);
			break;
		}
		case PartState.Throw:
			Console.Log("difcult = " + num);
			// Crystals from the previous volley are destroyed before a new pattern is built.
			foreach (GridTileCrystal rock in m_rocks)
			{
				rock.Destroy();
			}
			if (m_currentSignal == SignalType.Right)
			{
				// One 7-step wave per difficulty level plus one, so index 1 gives 14 steps.
				int num2 = 7 + 7 * num;
				m_throwPositions = new int[num2];
				int num3 = 0;
				int num4 = 0;
				int num5 = 0;
				for (int num6 = num; num6 >= 0; num6--)
				{
					// First gap column in 1..6. The int Range(-1, 0) returns -1, so the second gap
					// is the first minus 3, wrapped, with column 0 moved to 1; a first gap of 5
					// gives a second gap of 2.
					num3 = UnityEngine.Random.Range(1, 7);
					int num7 = UnityEngine.Random.Range(-1, 0);
					if (num7 == 0)
					{
						num7 = 1;
					}
					num4 = WrapX(num3 + 3 * num7);
					if (num4 == 0)
					{
						num4 = 1;
					}
					int num8 = 0;
					int num9 = 7;
					// Fills columns 7 down to 1 and writes -1 at both gaps; gaps 5 and 2 give 7,
					// 6, -1, 4, 3, -1, 1.
					while (num8 < 7)
					{
						int num10 = num9;
						if (num9 == num3)
						{
							num10 = -1;
						}
						else if (num9 == num4)
						{
							num10 = -1;
						}
						m_throwPositions[num5] = num10;
						num8++;
						num9--;
						num5++;
					}
				}
			}
			else if (m_currentSignal == SignalType.Left)
			{
				// Mirror of the Right pattern, filling columns 1 up to 7.
				int num11 = 7 + 7 * num;
				m_throwPositions = new int[num11];
				int num12 = 0;
				int num13 = 0;
				int num14 = 0;
				for (int j = num; j >= 0; j--)
				{
					num12 = UnityEngine.Random.Range(1, 7);
					int num15 = UnityEngine.Random.Range(-1, 0);
					if (num15 == 0)
					{
						num15 = 1;
					}
					num13 = WrapX(num12 + 3 * num15);
					if (num13 == 0)
					{
						num13 = 1;
					}
					int num16 = 0;
					int num17 = 1;
					while (num16 < 7)
					{
						int num18 = num17;
						if (num17 == num12)
						{
							num18 = -1;
						}
						else if (num17 == num13)
						{
							num18 = -1;
						}
						m_throwPositions[num14] = num18;
						num16++;
						num17++;
						num14++;
					}
				}
			}
			else
			{
				// Front: 14 random columns in 1..7, redrawn so the same column never comes twice
				// in a row.
				m_throwPositions = new int[14];
				int num19 = -1;
				for (int k = 0; k < m_throwPositions.Length; k++)
				{
					int num20 = UnityEngine.Random.Range(1, 8);
					while (num19 == num20)
					{
						num20 = UnityEngine.Random.Range(1, 8);
					}
					num19 = (m_throwPositions[k] = num20);
				}
			}
			break;
		case PartState.WaitHit:
		{
			int num21 = num;
			// Only the Front attack opens the guard and makes the eye vulnerable, with 2 s added
			// to the wait.
			if (m_currentSignal == SignalType.Front)
			{
				m_eyeTimer = 0f;
				m_waitTimer = m_waitTimers[num21] + 2f;
				m_main.m_isVulnerable = true;
				m_main.m_eye.SetVunerableFX(true);
				m_main.m_visual.GetComponent<Animation>().Play("Phase01_OpenGuard");
				SoundMan.Play(m_main.m_sndTired, base.transform.position);
				SoundMan.Play(m_main.m_sndEyeDown, base.transform.position);
				m_main.m_visual.GetComponent<Animation>().PlayQueued("Phase01_GuardOpenCycle");
			}
			else
			{
				m_waitTimer = m_waitTimers[num21];
			}
			break;
		}
		case PartState.Hit:
			m_hitTimer = 0f;
			// The eye collider stays off for the whole Hit state and is turned back on when Hit is
			// left.
			m_main.m_eye.GetComponent<Collider>().enabled = false;
			m_main.m_visual.GetComponent<Animation>().Play("Phase01_Hit");
			SoundMan.Play(m_main.m_sndEyeUp, base.transform.position);
			break;
		case PartState.Start:
		case PartState.Null:
		case PartState.Die:
			break;
		}
	}

	/// <summary>
	/// Runs the exit resets for m_currentState; the parameter is not read.
	/// </summary>
	private void LeavePartState(PartState newState)
	{
		int num = Mathf.Min(Mathf.Abs(m_main.m_maxEnergy - m_main.m_curEnergy), m_stateMaxEnergy - 1);
		switch (m_currentState)
		{
		case PartState.Signal:
			Console.Log("CURRENT SIGNAL ENDED -> " + m_currentSignal);
			break;
		case PartState.Hit:
			m_hitTimer = 0f;
			// Side volleys before the next Front: 1 + difficulty index, so index 1 gives 2.
			m_numberOfThrows = 1 + num;
			if ((bool)m_main.m_eye)
			{
				m_main.m_eye.GetComponent<Collider>().enabled = true;
			}
			break;
		case PartState.Start:
			m_startTimer = 0f;
			break;
		case PartState.Throw:
		{
			int num3 = num;
			// Rearms the throw countdown and the volley cursor for the next Throw.
			m_timeToThrow = m_throwSpeed[num3];
			m_throwPositionIndex = 0;
			m_waitHitTimer = 0f;
			break;
		}
		case PartState.WaitHit:
			m_main.m_eye.SetVunerableFX(false);
			m_hitTimer = 0f;
			// A Front volley takes the count down to -1, and resetting it here makes the next
			// Signal choose a side attack.
			if (m_numberOfThrows < 0)
			{
				m_numberOfThrows = 1 + num;
			}
			m_main.m_isVulnerable = false;
			break;
		}
	}

	private void FixedUpdate()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		int num = Mathf.Min(Mathf.Abs(m_main.m_maxEnergy - m_main.m_curEnergy), m_stateMaxEnergy - 1);
		m_main.UpdateEye();
		switch (m_currentState)
		{
		case PartState.Start:
			m_startTimer += fixedDeltaTime;
			if (m_startTimer >= 1f)
			{
				EnterPartState(PartState.Signal);
			}
			break;
		case PartState.Signal:
			m_testSignalTimer -= fixedDeltaTime;
			if (m_testSignalTimer <= 0f)
			{
				m_main.m_visual.GetComponent<Animation>().PlayQueued("Phase01_Idle");
				SoundMan.Play(m_sndSignal, base.transform.position);
				// Raises both rumble channels to at least 1 without lowering a stronger value that
				// is already set.
				m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1f);
				m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 1f);
				EnterPartState(PartState.Throw);
			}
			break;
		case PartState.Throw:
			// A positive m_waitHitTimer is the pause after a volley's last throw, 2 s after Front
			// and 0.5 s after a side volley, and WaitHit follows when it runs out.
			if (m_waitHitTimer > 0f)
			{
				m_waitHitTimer -= fixedDeltaTime;
				if (m_waitHitTimer <= 0f)
				{
					EnterPartState(PartState.WaitHit);
				}
				break;
			}
			m_timeToThrow -= fixedDeltaTime;
			if (m_timeToThrow <= 0f)
			{
				int num2 = num;
				if (num2 < 0)
				{
					return;
				}
				if (m_currentSignal == SignalType.Front)
				{
					// Front throws are spaced 0.2 s further apart than side throws.
					m_timeToThrow = m_throwSpeed[num2] + 0.2f;
				}
				else
				{
					m_timeToThrow = m_throwSpeed[num2];
				}
				// Each step either places a crystal tile with no bonus and no points at row 33 of
				// that column and keeps it in m_rocks, or skips a -1 gap.
				if (m_throwPositions[m_throwPositionIndex] != -1)
				{
					GridPos pos = new GridPos(m_throwPositions[m_throwPositionIndex], 33);
					GridTileCrystal gridTileCrystal = new GridTileCrystal(m_world, pos);
					gridTileCrystal.m_bonusPrefab = null;
					gridTileCrystal.m_givePoints = 0;
					m_rocks.Add(gridTileCrystal);
					m_world.SetTile(gridTileCrystal, pos, SetTileFX.None);
				}
				if (m_throwPositionIndex < m_throwPositions.Length)
				{
					m_throwPositionIndex++;
				}
				// When the cursor reaches the end, m_waitHitTimer becomes positive, so later ticks
				// take the early branch above and the array is never read past its end.
				if (m_throwPositionIndex < m_throwPositions.Length || !(m_waitHitTimer <= 0f))
				{
					break;
				}
				m_numberOfThrows--;
				if (m_currentSignal == SignalType.Front)
				{
					m_waitHitTimer = 2f;
					break;
				}
				m_waitHitTimer = 0.5f;
			}
			else if (m_currentSignal == SignalType.Front)
			{
				m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1f);
				m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 1f);
			}
			break;
		case PartState.WaitHit:
			m_waitTimer -= fixedDeltaTime;
			{
				// A player within 0.85 of the eye who is in the air and more than 0.5 above it is
				// bounced upward and scores a hit through Die; this check runs in WaitHit for
				// every signal type.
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
						component.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0f, 2500f, 0f));
						Die(DieMode.SmashCharacter, this);
					}
				}
			}
			// When the wait ends, Front plays the guard-closing clip and sets the signal to Null,
			// which also stops this block from running again; side attacks go back to Signal at
			// once.
			if (m_waitTimer <= 0f && m_currentSignal != 0)
			{
				if (m_currentSignal == SignalType.Front)
				{
					m_currentSignal = SignalType.Null;
					m_main.m_visual.GetComponent<Animation>().Play("Phase01_CloseGuard");
					SoundMan.Play(m_main.m_sndEyeUp, base.transform.position);
				}
				else
				{
					EnterPartState(PartState.Signal);
				}
			}
			// With the signal at Null, Signal starts once the closing clip has finished.
			if (m_currentSignal == SignalType.Null && !m_main.m_visual.GetComponent<Animation>().IsPlaying("Phase01_CloseGuard"))
			{
				EnterPartState(PartState.Signal);
			}
			break;
		case PartState.Hit:
			m_hitTimer += fixedDeltaTime;
			// The eye blinks for the whole Hit state and the body for its first 0.5 s, switching
			// every 1/16 s because the parity of hitTimer * 16 changes at that rate.
			m_main.m_eye.SetVisible(((int)(m_hitTimer * 16f) & 1) == 0);
			if (m_hitTimer <= 0.5f)
			{
				m_main.SetVisible(((int)(m_hitTimer * 16f) & 1) == 0);
			}
			else
			{
				m_main.SetVisible(true);
			}
			if (m_hitTimer >= 2.5f)
			{
				// After 2.5 s the phase ends at energy 4 or less (5 in challenge mode); otherwise
				// the cycle starts again at Signal.
				if (m_main.m_curEnergy <= ((!m_main.m_isChallenge) ? 4 : 5))
				{
					m_main.PartEnd();
					m_main.m_eye.SetVisible(true);
					EnterPartState(PartState.Null);
				}
				else
				{
					EnterPartState(PartState.Signal);
				}
			}
			break;
		case PartState.Die:
		case PartState.Null:
			break;
		}
	}

	/// <summary>
	/// Removes the volley's crystal tiles and the shared eye object, then clears m_main.m_eye so
	/// the main controller holds no reference to it.
	/// </summary>
	private void OnDestroy()
	{
		if (m_rocks != null)
		{
			foreach (GridTileCrystal rock in m_rocks)
			{
				rock.Destroy();
			}
		}
		if (m_main.m_eye != null)
		{
			UnityEngine.Object.Destroy(m_main.m_eye.gameObject);
		}
		m_main.m_eye = null;
	}

	/// <summary>
	/// Every call counts as a hit, whatever the mode or vulnerability: energy drops by one, Hit
	/// starts, and the method returns 1.
	/// </summary>
	public override int Die(DieMode mode, object caller)
	{
		Console.Log("Part1 DIE");
		m_main.m_particleHit.Play();
		SoundMan.Play(m_main.m_sndHit, base.transform.position);
		m_main.m_isVulnerable = false;
		m_main.m_curEnergy--;
		m_hitTimer = 0f;
		EnterPartState(PartState.Hit);
		return 1;
	}
}
