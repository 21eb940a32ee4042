/*
 * Saw trap that crawls around solid grid cells. InitSaw fixes the turn sense and starting side,
 * which give its travel vector. Each FixedUpdate moves the saw forward, probes two points just
 * ahead to turn at corners, and digs or explodes the tile half a unit to one side. Update spins
 * the visual faster as the player nears and records the nearest distance in the sound manager. It
 * dies to crates, sponges and super or telefragging players, and kills any other player it
 * touches.
 */
using UnityEngine;

public enum TrapRot
{
	ClockWise = 0,
	CounterClockWise = 1
};

public enum TrapSide
{
	Bottom,
	Left,
	Top,
	Right
};

public class ControlTrapSaw : ControlBase
{
	public Transform m_visual;
	public AudioClip m_sndDie;

	private TrapRot m_rot;
	private TrapSide m_side;
	private Vector3 m_dir;

	private bool m_up;
	private bool m_down;

	public float m_vel = 0.25f;
	public int m_givePoints = 500;

	public ControlTrapSaw()
	{
	}

	/// <summary>
	/// Maps the pair to a unit axis vector: clockwise gives Bottom +x, Left -y, Top -x and Right
	/// +y, and counter-clockwise gives the opposite of each. An unmatched pair logs an error and
	/// returns zero.
	/// </summary>
	Vector3 GetDir(TrapRot rot, TrapSide side)
	{
		switch (rot)
		{
			case TrapRot.ClockWise:
				switch (side)
				{
					case TrapSide.Bottom:
						return new Vector3(1, 0, 0);
					case TrapSide.Left:
						return new Vector3(0, -1, 0);
					case TrapSide.Top:
						return new Vector3(-1, 0, 0);
					case TrapSide.Right:
						return new Vector3(0, 1, 0);
				}
				break;
			case TrapRot.CounterClockWise:
				switch (side)
				{
					case TrapSide.Bottom:
						return new Vector3(-1, 0, 0);
					case TrapSide.Left:
						return new Vector3(0, 1, 0);
					case TrapSide.Top:
						return new Vector3(1, 0, 0);
					case TrapSide.Right:
						return new Vector3(0, -1, 0);
				}
				break;
		}
		Console.LogError("weird!");
		return Vector3.zero;
	}

	/// <summary>
	/// Until this is called, m_dir is zero and FixedUpdate does not move the saw.
	/// </summary>
	public void InitSaw(TrapRot rot, TrapSide side)
	{
		m_rot = rot;
		m_side = side;
		m_dir = GetDir(m_rot, m_side);
	}

    void Start()
    {
		base.Start();

	}

	/// <summary>
	/// A cell counts as solid only when its tile index is in this fixed set.
	/// </summary>
	bool TestSolidPoint(Vector3 p)
	{
		GridPos gridPos = new GridPos(p);
		int i = m_world.GetTileIndex(gridPos);
		return	i == 1 ||
				i == 6 ||
				i == 7 ||
				i == 11 ||
				i == 24 ||
				(i >= 74 && i < 78);
	}

    void Update()
    {
		/// rotate
		float dt = Time.deltaTime;
		float dist = 99999.0f;

		if (m_world.m_playerInstance != null)
		{
			dist = Vector3.Distance(transform.position, m_world.m_playerInstance.transform.position);
			// Keeps the smallest saw-to-player distance over all saws in the shared sound manager.
			m_sound.m_sawMinPlayerDist = Mathf.Min(m_sound.m_sawMinPlayerDist, dist);
		}

		// Spin speed rises from 0.01 at five or more units to 0.03 at zero distance; for example,
		// 2.5 units gives a factor of 0.5 and a speed of 0.02. With no player, dist stays 99999,
		// giving 0.01.
		float rotSpeed = Mathf.Lerp(0.01f, 0.03f, Mathf.Max(0.0f, 1.0f - dist / 5.0f));
		if (m_rot == TrapRot.CounterClockWise)
			rotSpeed = -rotSpeed;

		m_visual.localRotation = m_visual.localRotation * Quaternion.EulerAngles(0.0f, dt * rotSpeed * 360.0f, 0.0f);

	}

	void FixedUpdate()
    {
		float dt = Time.fixedDeltaTime;

		/// move on the outside perip of wall
		float z = (m_rot == TrapRot.ClockWise) ? 90.0f : -90.0f;
		Vector3 perpDir = Quaternion.Euler(0.0f, 0.0f, z) * m_dir;

		/// move forward
		transform.position = transform.position + m_dir * m_vel * dt;

		/// check solid shifted
		if (TestSolidPoint(transform.position + m_dir * 0.05f + perpDir * 0.05f))
		{
			/// rotate inside
			if (m_rot == TrapRot.ClockWise)
			{
				switch (m_side)
				{
					case TrapSide.Bottom:
						m_side = TrapSide.Right;
						break;
					case TrapSide.Left:
						m_side = TrapSide.Bottom;
						break;
					case TrapSide.Top:
						m_side = TrapSide.Left;
						break;
					case TrapSide.Right:
						m_side = TrapSide.Top;
						break;
				}
			}
			else
			{
				switch (m_side)
				{
					case TrapSide.Bottom:
						m_side = TrapSide.Left;
						break;
					case TrapSide.Left:
						m_side = TrapSide.Top;
						break;
					case TrapSide.Top:
						m_side = TrapSide.Right;
						break;
					case TrapSide.Right:
						m_side = TrapSide.Bottom;
						break;
				}
			}

			m_dir = GetDir(m_rot, m_side);
		}
		else
		/// check solid center
		if (!TestSolidPoint(transform.position + m_dir * 0.05f - perpDir * 0.05f))
		{
			/// rotate outside
			if (m_rot == TrapRot.ClockWise)
			{
				switch (m_side)
				{
					case TrapSide.Bottom:
						m_side = TrapSide.Left;
						break;
					case TrapSide.Left:
						m_side = TrapSide.Top;
						break;
					case TrapSide.Top:
						m_side = TrapSide.Right;
						break;
					case TrapSide.Right:
						m_side = TrapSide.Bottom;
						break;
				}
			}
			else
			{
				switch (m_side)
				{
					case TrapSide.Bottom:
						m_side = TrapSide.Right;
						break;
					case TrapSide.Left:
						m_side = TrapSide.Bottom;
						break;
					case TrapSide.Top:
						m_side = TrapSide.Left;
						break;
					case TrapSide.Right:
						m_side = TrapSide.Top;
						break;
				}
			}

			m_dir = GetDir(m_rot, m_side);
		}

		/// attack front tile
		GridTile tile = m_world.GetTile(new GridPos(transform.position + perpDir * 0.5f));
		if (tile != null)
		{
			if (tile.CanDig())
			{
				/// add to queue
				tile.DoDig();
			}
			else
			if (tile.CanDie())
			{
				tile.DoExplode(); 
			}
		}
	}

	/// <summary>
	/// Die also calls this directly when an AnimDeath takes over, since the object then stays alive
	/// and would not otherwise leave the optimizer.
	/// </summary>
	void OnDestroy()
	{
		m_world.OptimizerDel(gameObject);
	}

    /// <summary>
    /// Only Alone and Telefrag kill the saw and return 1. Every other mode returns 0, including the
    /// Shock mode used by the electric suits, so shocks never count a saw as killed.
    /// </summary>
    public override int Die(DieMode mode, object caller)
	{
		if (mode == DieMode.Alone || mode == DieMode.Telefrag)
		{
			// Raises the camera rumble to at least 0.5 without lowering a stronger one.
			m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
			SoundMan.PlayClipAtPoint(m_sndDie, transform.position);

			ControlEnemy.EnemyGivePointsAndCombo(m_world, transform, mode, m_givePoints);

			AnimDeath animDeath = gameObject.GetComponent<AnimDeath>();
			if (animDeath != null) {
				OnDestroy ();
				enabled = false;
				animDeath.enabled = true;
			} else {
				Destroy(gameObject);
			}
			return 1;
		}

		return 0;
	}

    void OnTriggerEnter_Kill(Collider other)
    {
		ControlStone tileElem = other.GetComponent<ControlStone>();
		if (tileElem != null)
		{
			GridTile tile = tileElem.m_tile;
			// Touching a crate or sponge destroys the saw; the player check below still runs.
			if (tile is GridTileCrate || tile is GridTileSponge)
			{
				Die(DieMode.Alone, this);
			}
		}

		if (other != null)
		{
			ControlPlayer player = other.GetComponent<ControlPlayer>();
			if (player != null)
			{
				// A timer below zero means the effect is off. So the player dies only when neither
				// the super nor the telefrag timer is running; otherwise the saw dies.
				if (player.m_isSuperTimer < 0.0f && player.m_isTelefragTimer < 0.0f)
				{
					player.Die(DieMode.TrapSaw, this);
				}
				else
				{
					Die(DieMode.Alone, this);
				}
			}
		}
	}
}
