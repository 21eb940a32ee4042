using UnityEngine;

/// <summary>
/// Walking enemy of the grid levels. It patrols its row from cell to cell, turning at walls, ledges
/// and other enemies, falls when its ground goes, hurts the player on contact and dies by the
/// DieMode rules with its death animation, giving points and combos. It holds a GridTileTemp in its
/// cell, so falling tiles land on it (smash) and pushed tiles ask it to give way (squeeze). With a
/// ControlSarcophagus it is a mummy that sleeps until the player comes near.
/// </summary>
public class ControlEnemy : ControlBase
{
	public Transform m_visual;
	public int m_givePoints = 100;
	public float m_speed = 1.0f;
	public AudioClip m_sndDie;
	// Skeleton texture, shown by the shock effect and by the lantern trap's silhouette.
	public Texture m_shockTextureFX;
	// Starting walk direction (1 right, -1 left); a mummy faces it in its sarcophagus and walks it on waking.
	public int m_zombieDir = 1;

	[HideInInspector]
	public ControlSarcophagus m_sarcophagus;
	[HideInInspector]
	public bool m_isZombieAwake;

	// Kills closer together than this chain into a combo; the combo text shows for as long.
	const float COMBO_TIME = 2.0f;
	const float GRAVITY = 20.0f;
	const float MAX_FALL_SPEED = 12.0f;
	const float ZOMBIE_WAKE_DISTANCE = 2.5f;
	const float ESCAPE_TIME = 0.75f;
	const float BUBBLE_TIME = 4.0f;

	static float m_lastKillTime = -100.0f;
	static float m_comboFXTime = -100.0f;

	int m_dir = 1;
	float m_targetX;
	bool m_falling;
	float m_fallSpeed;
	float m_escapeTimer;
	bool m_isDead;
	bool m_isFrozen;
	bool m_inBubble;
	float m_bubbleTimer;
	GridTileTemp m_cellTile;
	GridTileIce m_iceTile;

	public override void Awake()
	{
		base.Awake();
		// The mummy's sarcophagus sits on the same object; taken here so the mummy never walks
		// before the sarcophagus's Start links it.
		m_sarcophagus = GetComponent<ControlSarcophagus>();
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().isKinematic = true;
	}

	public override void Start()
	{
		base.Start();
		m_dir = m_zombieDir >= 0 ? 1 : -1;
		m_targetX = Mathf.Round(transform.position.x);
		transform.rotation = FacingRotation();
		ReserveCell();
	}

	Quaternion FacingRotation()
	{
		return Quaternion.Euler(0.0f, m_dir * 90.0f, 0.0f);
	}

	void Update()
	{
		if (m_isDead || m_isFrozen)
			return;
		transform.rotation = g_Misc.InterpolQuaternionWithTime(transform.rotation, FacingRotation(), 10.0f);
	}

	void FixedUpdate()
	{
		float dt = Time.fixedDeltaTime;

		if (m_isDead)
		{
			// Caught in a trap: float up, then go.
			if (m_inBubble)
			{
				transform.position += Vector3.up * dt;
				m_bubbleTimer -= dt;
				if (m_bubbleTimer <= 0.0f)
					Destroy(gameObject);
			}
			return;
		}

		if (m_isFrozen)
		{
			// The enemy rides its ice block and dies when the block breaks.
			if (!m_iceTile.m_alive)
				Die(DieMode.Frozen, this);
			else if (m_iceTile.m_cube != null)
				transform.position = m_iceTile.m_cube.position;
			return;
		}

		if (m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position) && m_world.m_waterSim.TestDeadlyAtPosition(transform.position))
		{
			Die(DieMode.Fire, this);
			return;
		}

		if (m_sarcophagus != null && !m_isZombieAwake)
		{
			ControlPlayer player = m_world.m_playerInstance;
			if (player != null && Mathf.Abs(player.transform.position.x - transform.position.x) <= ZOMBIE_WAKE_DISTANCE
				&& Mathf.Abs(player.transform.position.y - transform.position.y) < 1.0f)
			{
				m_isZombieAwake = true;
				PlayAnim("Intro");
			}
			return;
		}

		Move(dt);
		if (m_isDead)
			return;
		ReserveCell();
		HitPlayer();
	}

	/* -- GRID -- */

	GridTile TileAt(float x, float y)
	{
		return m_world.GetTile(new GridPos(new Vector3(x, y, 0.0f)));
	}

	// Free: empty, our own cell, or the player's cell (walking into the player is the attack).
	bool IsFree(float x, float y)
	{
		GridTile t = TileAt(x, y);
		return t == null || t == m_cellTile || (t is GridTileTemp && ((GridTileTemp)t).m_owner is ControlPlayer);
	}

	// A step is blocked by anything in the next cell or by a ledge.
	bool IsBlocked(int dir)
	{
		Vector3 p = transform.position;
		return !IsFree(p.x + dir, p.y) || TileAt(p.x + dir, p.y - 1.0f) == null;
	}

	void Move(float dt)
	{
		Vector3 p = transform.position;

		if (m_falling)
		{
			m_fallSpeed = Mathf.Min(m_fallSpeed + GRAVITY * dt, MAX_FALL_SPEED);
			float y = p.y - m_fallSpeed * dt;
			// The fall step is under one cell, so at most one cell centre is crossed.
			int landY = -Mathf.FloorToInt(-y);
			if (landY <= p.y && TileAt(p.x, landY - 1) != null)
			{
				y = landY;
				m_falling = false;
				m_fallSpeed = 0.0f;
			}
			transform.position = new Vector3(p.x, y, p.z);

			// Fell out of the level.
			if (y < -m_world.m_gridH - 2)
				Die(DieMode.Cleanup, this);
			return;
		}

		if (Mathf.Abs(p.x - m_targetX) < 0.001f)
		{
			// On a cell centre: fall, or pick the next step, turning when blocked.
			if (TileAt(p.x, p.y - 1.0f) == null)
			{
				m_falling = true;
				PlayAnim("Idle");
				return;
			}
			if (IsBlocked(m_dir))
				m_dir = -m_dir;
			if (!IsBlocked(m_dir))
				m_targetX = Mathf.Round(p.x) + m_dir;
		}
		else if (!IsFree(m_targetX, p.y))
		{
			// Something moved into the cell ahead: go back.
			m_dir = -m_dir;
			m_targetX += m_dir;
		}

		bool walking = Mathf.Abs(p.x - m_targetX) >= 0.001f;
		float speed = m_escapeTimer > 0.0f ? m_speed * 3.0f : m_speed;
		m_escapeTimer -= dt;
		float x = p.x + Mathf.Clamp(m_targetX - p.x, -speed * dt, speed * dt);
		transform.position = new Vector3(x, p.y, p.z);
		PlayAnim(walking ? "Walk" : "Idle");
	}

	// Keeps a temp tile owned by this enemy in the cell it stands in.
	void ReserveCell()
	{
		GridPos cell = new GridPos(transform.position);
		if (m_cellTile != null && m_cellTile.m_gridPos.IsEqual(cell) && m_world.GetTile(cell) == m_cellTile)
			return;

		ReleaseCell();
		if (m_world.GetTile(cell) == null)
		{
			m_cellTile = new GridTileTemp(m_world, cell, false, this);
			if (!m_world.SetTile(m_cellTile, cell, SetTileFX.None))
				m_cellTile = null;
		}
	}

	void ReleaseCell()
	{
		if (m_cellTile != null)
		{
			m_cellTile.Destroy();
			m_cellTile = null;
		}
	}

	void HitPlayer()
	{
		ControlPlayer player = m_world.m_playerInstance;
		// A dashing player rides the dash, which strikes what it reaches; one hidden inside a teleport cannot be touched.
		if (player == null || player.m_isDead || player.m_isDashing || !player.gameObject.activeInHierarchy)
			return;

		Vector3 d = player.transform.position - transform.position;
		if (d.magnitude > m_damageHitRadius + player.m_damageHitRadius)
			return;

		if (player.m_isSuperTimer >= 0.0f || player.m_isTelefragTimer >= 0.0f)
		{
			Die(DieMode.SmashCharacter, player);
		}
		else if (!player.m_onGround && d.y > 0.5f)
		{
			// Jumped on from above: the player bounces off.
			player.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0, 1200, 0));
			Die(DieMode.SmashCharacter, player);
		}
		else
		{
			SoundMan.Play(m_sound.m_beat, transform.position);
			player.Die(DieMode.SmashCharacter, this);
		}
	}

	/* -- ANIMATION -- */

	void PlayAnim(string clip)
	{
		Animation anim = m_visual ? m_visual.GetComponent<Animation>() : null;
		if (anim && anim[clip] != null && !anim.IsPlaying(clip))
			anim.Play(clip);
	}

	public void PlayDieAnimation()
	{
		PlayAnim("Die");
	}

	/* -- ACTIONS -- */

	// Runs away from a point (a bomb being dropped next to it).
	public void EscapeFrom(Vector3 pos)
	{
		if (m_isDead || m_isFrozen)
			return;

		int dir = transform.position.x < pos.x ? -1 : 1;
		if (dir != m_dir && Mathf.Abs(transform.position.x - m_targetX) >= 0.001f)
			m_targetX += dir;
		m_dir = dir;
		m_escapeTimer = ESCAPE_TIME;
	}

	public override bool TryPush(TilePush dir)
	{
		// A tile pushed into the enemy squeezes it and takes the cell.
		return Die(DieMode.SqueezeTile, this) > 0;
	}

	public override bool IsFrozen()
	{
		return m_isFrozen;
	}

	public override bool InBubble()
	{
		return m_inBubble;
	}

	/// <summary>
	/// Enemy shots do not hurt enemies. The first freeze by the player turns the enemy into an ice
	/// block and returns 0; any other mode (or a freeze of a frozen enemy) kills it and returns 1.
	/// </summary>
	public override int Die(DieMode mode, object caller)
	{
		if (m_isDead)
			return 0;

		if (mode == DieMode.Shot || mode == DieMode.Freeze_Enemy)
			return 0;

		if (!m_isFrozen && (mode == DieMode.Freeze_Player || mode == DieMode.Frozen || mode == DieMode.FrozenPlayer))
		{
			Freeze();
			return 0;
		}

		Kill(mode, caller);
		return 1;
	}

	void Freeze()
	{
		GridPos cell = new GridPos(transform.position);
		ReleaseCell();
		if (m_world.GetTile(cell) != null)
			return;

		GridTileIce ice = new GridTileIce(m_world, cell);
		if (!m_world.SetTile(ice, cell, SetTileFX.None))
			return;

		m_iceTile = ice;
		m_isFrozen = true;
		m_falling = false;
		transform.position = cell.GridToVector3();
		// The ice shields the enemy; it dies when the block breaks.
		if (GetComponent<Collider>())
			GetComponent<Collider>().enabled = false;
		if (m_visual && m_visual.GetComponent<Animation>())
			m_visual.GetComponent<Animation>().Stop();
	}

	void Kill(DieMode mode, object caller)
	{
		m_isDead = true;
		ReleaseCell();
		if (m_iceTile != null)
		{
			if (m_iceTile.m_alive)
				m_iceTile.DoExplode();
			m_iceTile = null;
		}
		if (m_sarcophagus != null && m_sarcophagus.enabled)
			m_sarcophagus.ExplodeSarcophagus();

		if (mode == DieMode.Cleanup)
		{
			Destroy(gameObject);
			return;
		}

		SoundMan.Play(m_sndDie, transform.position);
		m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
		EnemyGivePointsAndCombo(m_world, transform, mode, m_givePoints);

		// The body is no longer the live instance of its respawn entry.
		m_world.UnrefInstanceFromRespawnListEntities(transform);
		m_world.OptimizerDel(gameObject);

		ControlTrap trap = caller as ControlTrap;
		if (mode == DieMode.Trapped && trap != null && trap.m_trapCapturedFX != null)
		{
			m_inBubble = true;
			m_bubbleTimer = BUBBLE_TIME;
			if (GetComponent<Collider>())
				GetComponent<Collider>().enabled = false;
			Transform fx = (Transform)Instantiate(trap.m_trapCapturedFX, transform.position, Quaternion.identity);
			if (fx.GetComponent<ControlTrapFX>())
				fx.GetComponent<ControlTrapFX>().ApplyTrapFX(this);
			return;
		}

		if (mode == DieMode.Shock && m_world.m_shockFX != null && m_visual)
		{
			// Flickering skeleton on the body while it falls.
			Transform fx = (Transform)Instantiate(m_world.m_shockFX, m_visual.position, m_world.m_shockFX.rotation);
			fx.parent = m_visual;
			ControlShockFX shock = fx.GetComponent<ControlShockFX>();
			if (shock != null && shock.m_skeletonRenderer != null && m_shockTextureFX != null)
				shock.m_skeletonRenderer.material.mainTexture = m_shockTextureFX;
		}

		PlayDieAnimation();
		AnimDeath animDeath = GetComponent<AnimDeath>();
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

	void OnDestroy()
	{
		// The world is gone already when the scene unloads.
		if (!m_world)
			return;
		m_world.OptimizerDel(gameObject);
		ReleaseCell();
		if (m_iceTile != null && m_iceTile.m_alive)
			m_iceTile.Destroy();
	}

	/* -- POINTS -- */

	/// <summary>
	/// Credits a kill: points times the combo multiplier (kills less than COMBO_TIME apart chain),
	/// with the SMASH/SQUEEZE/TELEFRAG or COMBO text, and counts it for the level and the save.
	/// </summary>
	public static void EnemyGivePointsAndCombo(GridWorld world, Transform origin, DieMode mode, int points)
	{
		float now = Time.time;
		float since = now - m_lastKillTime;
		world.m_comboMultiplier = (since >= 0.0f && since <= COMBO_TIME) ? world.m_comboMultiplier + 1 : 1;
		m_lastKillTime = now;

		int mult = world.m_comboMultiplier;
		if (mult > 1)
			m_comboFXTime = now;

		string msg = string.Empty;
		if (mode == DieMode.SmashTile)
			msg = "SMASH!";
		else if (mode == DieMode.SqueezeTile)
			msg = "SQUEEZE!";
		else if (mode == DieMode.Telefrag)
			msg = "TELEFRAG!";
		else if (mult > 1)
			msg = "COMBO!";

		world.GiveRewards(PlumeType.Points, points, origin, mult, msg);

		GridWorld.m_killedEnemies++;
		g_SaveData.m_curPlayer.AddKilledEnemy();
	}

	/// <summary>
	/// Progress of the combo text: from 0 at the last combo kill to 1 after COMBO_TIME; outside
	/// (0,1) no combo is shown.
	/// </summary>
	public static float GetComboFX()
	{
		return (Time.time - m_comboFXTime) / COMBO_TIME;
	}
}
