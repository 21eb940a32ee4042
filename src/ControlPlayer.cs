using UnityEngine;

/// <summary>
/// The hero on every Suits/Player&lt;Gadget&gt; prefab. It reads the HUD's left, right, dig and
/// action buttons, walks and turns on the grid of 1-unit tiles, digs and pushes tiles, falls,
/// jumps, swims, dives and flies, rides clouds, platforms, hooks and dashes, drives its ControlSuit,
/// charges and runs super mode, and dies through Die, after which GridWorld restarts it.
/// Movement: the Rigidbody carries the velocity (others read it and add forces to it), gravity is
/// applied here, and each fixed step the velocity is clamped against the solid cells of the grid
/// so the physics step never moves the player into a tile.
/// </summary>
public class ControlPlayer : ControlBase
{
	// Visual and the assets the suits read
	public Transform m_visual;
	public Transform m_prefabShockFX;
	public Transform m_prefabPlaneShock;
	public Material m_matLightning;
	public ParticleSystem m_hookSuperParticles;
	public Transform m_electricRangeFX;
	public AudioClip m_sndShockLong;
	public AudioClip m_sndShockShort;
	public AudioClip m_sndExplode;
	public AudioClip m_soundCreateBubble;
	public AudioClip m_sndJump;
	public AudioClip m_sndDie;

	// Movement tuning, in tiles and seconds
	public float m_walkSpeed = 3.5f;
	public float m_swimSpeed = 2.0f;
	public float m_flySpeed = 3.0f;
	public float m_turnSpeed = 10.0f;
	public float m_gravity = 30.0f;
	public float m_maxFallSpeed = 12.0f;
	public float m_maxRiseSpeed = 12.0f;
	public float m_jumpSpeed = 9.0f;
	public float m_jumpTime = 0.3f;
	public float m_hookJumpSpeed = 10.0f;
	public float m_hookJumpTime = 0.6f;
	public float m_bubbleSpeed = 1.0f;
	public float m_bubbleTime = 5.0f;
	public float m_digTime = 0.3f;
	public float m_restartTime = 2.5f;
	/// <summary>
	/// A press younger than this still moves one tile after release, so a tap walks exactly one
	/// tile (ControlCloud uses the same rule).
	/// </summary>
	public float m_autoKeyTime = 0.15f;

	/// <summary>
	/// Holding left and right together charges the suit's super action for this long; releasing
	/// after a full charge fires it.
	/// </summary>
	public float m_superChargeTime = 1.0f;
	/// <summary>
	/// Length of super mode (StartSuper): invulnerable, and tiles that can die break on contact.
	/// </summary>
	public float m_superTotalTime = 10.0f;
	/// <summary>
	/// Seconds under water before the HUD shows the dive timer, and before the player drowns.
	/// </summary>
	public int m_divingMinSeconds = 3;
	public int m_divingMaxSeconds = 8;
	/// <summary>
	/// Grid row the Wings suit cannot fly above (bosses lower it); the default is no limit.
	/// </summary>
	public float m_maxFlyY = -10000.0f;

	[HideInInspector]
	public ControlSuit m_controlSuit;
	[HideInInspector]
	public Transform m_bubbleCapturedFX;

	// Facing: m_dir is -1 or 1; m_rot follows it smoothly and turns the visual
	[HideInInspector]
	public int m_dir = 1;
	[HideInInspector]
	public float m_rot = 1;

	/// <summary>
	/// HUD input: seconds each button has been held (0 when up), and the previous step's values
	/// of dig and action, so "x &gt; 0 and prev == 0" is the press step.
	/// </summary>
	[HideInInspector]
	public float m_currLeft, m_currRight, m_currDig, m_prevDig, m_currAction, m_prevAction;
	[HideInInspector]
	public bool m_blockLeft, m_blockRight;
	[HideInInspector]
	public float m_lastTimePressLeft = -100, m_lastTimePressRight = -100;
	[HideInInspector]
	public int m_lastPressDir;

	/// <summary>
	/// m_actionTimer locks the controls while positive (the suits set it); m_actionTrigger counts
	/// down from PrepareForAction to PerformAction and is negative when nothing is pending.
	/// </summary>
	[HideInInspector]
	public float m_actionTimer = 0, m_actionTrigger = -1;
	[HideInInspector]
	public float m_doSuperElectricTimer = -1, m_electricRangeFXScale, m_hookJumpKillTimer = -1;

	[HideInInspector]
	public bool m_onGround, m_onWater, m_isDead, m_isFlying, m_inBubble, m_isDashing, m_prevCloud, m_activateJump, m_isDrumJump, m_snapFinished, m_playVictory;
	/// <summary>
	/// Timers are negative when idle: m_jumpTimer while a jump rises, m_isSuperTimer in super
	/// mode, m_isTelefragTimer just after a teleport.
	/// </summary>
	[HideInInspector]
	public float m_jumpTimer = -1, m_isSuperTimer = -1, m_isTelefragTimer = -1;
	[HideInInspector]
	public float m_superTimer, m_divingTime;

	[HideInInspector]
	public Transform m_snapObject;
	[HideInInspector]
	public Vector3 m_snapObjectOffset;

	Rigidbody m_body;
	Collider m_collider;
	UIManagerHUD m_hud;
	Camera m_hudCamera;
	GridTileTemp m_tempTile;
	Vector3 m_visualPos, m_visualScale;
	Quaternion m_visualRot;
	string m_animClip = "";

	float m_snapSpeed;
	bool m_snapFlying;
	float m_targetX;
	float m_lastVx;
	float m_fallSpeed;
	bool m_momentum;
	bool m_autoStep;
	float m_digTimer;
	float m_bubbleTimer;
	bool m_actionIsSuper;
	bool m_superCharged;
	bool m_victory;
	bool m_introDig;
	int m_row;
	bool m_rawLeft, m_rawRight, m_rawDig, m_rawAction;
	bool m_seenLeft, m_seenRight, m_seenDig, m_seenAction;

	const float m_halfW = 0.4f;
	const float m_halfH = 0.45f;
	const int m_hitMask = 15238913 & ~ControlBase.BIT_ControlPlayer;

	//--------------------------------------------------------------------------------------------

	public override void Awake()
	{
		base.Awake();

		m_body = GetComponent<Rigidbody>();
		// Gravity is applied in FixedUpdate, so bubbles, flight and swimming can replace it.
		m_body.useGravity = false;
		m_collider = GetComponent<Collider>();

		if (m_visual == null)
			m_visual = FindTransform("Visual");
		if (m_visual != null)
		{
			m_visualPos = m_visual.localPosition;
			m_visualScale = m_visual.localScale;
			m_visualRot = m_visual.localRotation;
		}

		// Set here rather than in Start: GridWorld may cancel the suit's action right after spawning.
		m_controlSuit = GetComponent<ControlSuit>();
		if (m_controlSuit != null)
			m_controlSuit.Init(this);

		m_targetX = Mathf.Round(transform.position.x);
	}

	public override void Start()
	{
		base.Start();

		if (m_world.m_userInterface != null)
		{
			m_hud = m_world.m_userInterface.GetComponent<UIManagerHUD>();
			m_hudCamera = m_world.m_userInterface.GetComponent<Camera>();
			if (m_hudCamera == null)
				m_hudCamera = m_world.m_userInterface.GetComponentInChildren<Camera>();
		}
		m_rot = m_dir;
	}

	void OnDestroy()
	{
		ReleaseTempTile();
	}

	//--------------------------------------------------------------------------------------------
	// ControlBase

	/// <summary>
	/// DieMode rules: a dead player, Cleanup and the freeze modes meant for enemies and tiles do
	/// nothing; super mode, the moment after a teleport and the end-of-level and victory cutscenes
	/// make the player untouchable. Any other mode kills: one heart goes and GridWorld restarts the
	/// player (or ends the game) after m_restartTime. Returns 1 when the player died.
	/// </summary>
	public override int Die(DieMode mode, object caller)
	{
		if (m_isDead || mode == DieMode.Cleanup || mode == DieMode.Frozen || mode == DieMode.FrozenPlayer || mode == DieMode.Freeze_Player
		    || mode == DieMode.UnfrozenByPlayer || mode == DieMode.UnfrozenByEnemy)
			return 0;
		if (m_isSuperTimer >= 0 || m_isTelefragTimer >= 0 || m_victory || m_world.m_gameOver || m_world.m_endOfLevel || IsEndingCutscene())
			return 0;

		m_isDead = true;
		m_world.m_isPlayerDie = true;
		m_world.m_lastPlayerDeathMode = mode;
		m_world.m_lastPlayerDeathPos = transform.position;
		if (GridWorld.m_lifeCur > 0)
			GridWorld.m_lifeCur--;
		m_world.m_restartPlayer = m_restartTime;
		m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 0.5f);

		if (m_controlSuit != null)
			m_controlSuit.CancelAction();
		m_actionTrigger = -1;
		ReleaseFromObject(Vector3.zero);
		DestroyBubble();
		EndHookJump();
		m_isFlying = false;
		m_currLeft = m_currRight = m_currDig = m_prevDig = m_currAction = m_prevAction = 0;
		ReleaseTempTile();
		m_body.velocity = Vector3.zero;

		if (m_visual != null && m_visual.GetComponent<Animation>())
			m_visual.GetComponent<Animation>().Play("Die", PlayMode.StopAll);
		if (m_sndDie != null)
			SoundMan.Play(m_sndDie, transform.position);
		g_Misc.HapticFeedback(HapticFeedbackType.Strong);

		// As for the projectiles, an AnimDeath component takes the body over.
		AnimDeath animDeath = GetComponent<AnimDeath>();
		if (animDeath != null)
			animDeath.enabled = true;

		return 1;
	}

	/// <summary>
	/// The player's temp tile does not give way to a pushed tile.
	/// </summary>
	public override bool TryPush(TilePush dir)
	{
		return false;
	}

	public override bool InBubble()
	{
		return m_inBubble;
	}

	//--------------------------------------------------------------------------------------------
	// Called by clouds, platforms, hooks, dashes, flowers and GridWorld

	/// <summary>
	/// Carries the player with pivot at offset. The player first moves there at speed
	/// (m_snapFinished is false meanwhile), then follows exactly. flyingMode (dashes) keeps the
	/// player in the air; otherwise it stands on the object.
	/// </summary>
	public void SnapToObject(Transform pivot, Vector3 offset, float speed, bool flyingMode = false)
	{
		m_snapObject = pivot;
		m_snapObjectOffset = offset;
		m_snapSpeed = speed;
		m_snapFlying = flyingMode;
		m_snapFinished = false;
		m_isDrumJump = false;
		m_momentum = false;
		m_body.velocity = Vector3.zero;
	}

	/// <summary>
	/// Lets go of the snap object (which gets PlayerReleased) and pushes the player with force.
	/// </summary>
	public void ReleaseFromObject(Vector3 force)
	{
		Transform obj = m_snapObject;
		m_snapObject = null;
		m_snapFinished = false;
		if (obj != null)
			obj.SendMessage("PlayerReleased", this, SendMessageOptions.DontRequireReceiver);

		// Whatever the ride played (a hook cycle, a dash) stops; the loop clips take over again.
		if (obj != null && m_visual != null && m_visual.GetComponent<Animation>())
			m_visual.GetComponent<Animation>().Stop();
		m_animClip = "";

		m_body.velocity = Vector3.zero;
		m_body.AddForce(force);
		m_lastVx = 0;
		m_momentum = false;
		m_targetX = Mathf.Round(transform.position.x);
	}

	public bool IsSnappedToObject()
	{
		return m_snapObject != null;
	}

	/// <summary>
	/// The plain jump (None suit action, or leaving a cloud or platform with a jump).
	/// </summary>
	public void DoNoneJump()
	{
		m_activateJump = false;
		m_jumpTimer = m_jumpTime;
		m_isDrumJump = false;
		PlayAnim("Jump");
		if (m_sndJump != null)
			SoundMan.Play(m_sndJump, transform.position);
		if (m_snapObject == null)
			m_body.velocity = new Vector3(m_body.velocity.x, m_jumpSpeed, 0);
	}

	/// <summary>
	/// The Hook suit's super action: a long rise that kills what it touches until it ends.
	/// </summary>
	public void DoHookJump()
	{
		m_activateJump = false;
		m_jumpTimer = m_hookJumpTime;
		m_hookJumpKillTimer = m_hookJumpTime;
		m_isDrumJump = false;
		PlayAnim("Jump");
		if (m_sndJump != null)
			SoundMan.Play(m_sndJump, transform.position);
		if (m_hookSuperParticles != null)
			m_hookSuperParticles.Play();
	}

	/// <summary>
	/// Super mode (a grown flower): invulnerable and breaking tiles for m_superTotalTime.
	/// </summary>
	public void StartSuper()
	{
		if (m_isDead)
			return;
		if (m_isSuperTimer < 0 && m_world.m_userInterface != null)
			m_world.m_userInterface.SendMessage("PlaySuperParticles", SendMessageOptions.DontRequireReceiver);
		m_isSuperTimer = m_superTotalTime;
	}

	/// <summary>
	/// Pops the floating bubble of the Diving or Unicorn super and gives the visual back.
	/// </summary>
	public void DestroyBubble()
	{
		if (!m_inBubble)
			return;
		m_inBubble = false;
		m_bubbleTimer = 0;
		if (m_bubbleCapturedFX != null)
		{
			if (m_visual != null)
			{
				m_visual.parent = transform;
				m_visual.localPosition = m_visualPos;
				m_visual.localScale = m_visualScale;
			}
			Destroy(m_bubbleCapturedFX.gameObject);
			m_bubbleCapturedFX = null;
		}
	}

	public void PlayVictory()
	{
		m_playVictory = false;
		m_victory = true;
		m_isFlying = false;
		if (m_visual != null && m_visual.GetComponent<Animation>())
			m_visual.GetComponent<Animation>().Play("Victory", PlayMode.StopAll);
		m_animClip = "Victory";
	}

	//--------------------------------------------------------------------------------------------
	// Frame step

	void FixedUpdate()
	{
		if (m_isDead)
			return;

		float dt = Time.fixedDeltaTime;
		bool controls = ReadInput(dt);
		UpdateTimers(dt);

		Vector3 p = transform.position;
		// The level wraps around by 8 units at x = +-4, through the side pipes.
		if (p.x < -4f || p.x > 4f)
		{
			float wrap = p.x < -4f ? 8f : -8f;
			p.x += wrap;
			m_targetX += wrap;
			transform.position = p;
		}

		if (m_snapObject != null)
		{
			UpdateSnapped(dt, controls);
		}
		else if (HoldAtStart())
		{
			m_onGround = true;
			m_body.velocity = Vector3.zero;
		}
		else
		{
			UpdateFree(dt, controls);
		}

		if (m_isDead)
			return;
		UpdateTempTile();
		UpdateVisual(dt);

		// Falling out of a boss tile's cell starts the level's boss fight, or the fight's next part.
		int row = -Mathf.RoundToInt(transform.position.y);
		if (row == m_row + 1 && m_world.m_isBossLevel && IsBossTile(m_row, transform.position.x) && !m_world.StartBossFight())
			m_world.ContinueBossFight();
		m_row = row;
	}

	bool IsBossTile(int row, float x)
	{
		int[,] tiles = g_AllLevels.GetSelLevel().GetEntitiesLayer().m_tiles;
		int col = Mathf.RoundToInt(x) + 4;
		return row >= 0 && row < tiles.GetLength(0) && col >= 0 && col < tiles.GetLength(1) && tiles[row, col] == (int)IndexEntities.BOSS_FOREMAN;
	}

	/// <summary>
	/// The start cutscene keeps the player on the spot above the level, then it digs down.
	/// </summary>
	bool HoldAtStart()
	{
		CutsceneState state = m_world.m_cutsceneState;
		if (state == CutsceneState.C1_Dig && !m_introDig)
		{
			m_introDig = true;
			PlayAnim("DigDown");
		}
		return state == CutsceneState.C1_Stay || (state == CutsceneState.C1_Dig && m_world.m_cutsceneCurTime < 0.5f);
	}

	bool IsEndingCutscene()
	{
		CutsceneState state = m_world.m_cutsceneState;
		return state == CutsceneState.C2_Move || state == CutsceneState.C2_Dig || state == CutsceneState.C2_Open || state == CutsceneState.C2_End
			|| state == CutsceneState.C2_Wait || state == CutsceneState.C3_Victory || state == CutsceneState.C3_Wait;
	}

	//--------------------------------------------------------------------------------------------
	// Input

	/// <summary>
	/// Reads the four HUD buttons and updates the m_curr*/m_prev* fields. A button counts only
	/// from a fresh press, so a value cleared by someone else (ControlTeleport clears m_currDig)
	/// stays 0 until the button is pressed again. Returns whether the controls are free.
	/// </summary>
	bool ReadInput(float dt)
	{
		bool active = m_world.m_cutsceneState == CutsceneState.None && !m_world.m_gameOver && !m_world.m_endOfLevel && !m_victory;

		PollButtons();
		bool left = active && m_seenLeft, right = active && m_seenRight, dig = active && m_seenDig, action = active && m_seenAction;
		m_seenLeft = m_seenRight = m_seenDig = m_seenAction = false;

		if (left && !m_rawLeft)
		{
			m_lastTimePressLeft = Time.time;
			m_lastPressDir = -1;
			m_autoStep = true;
		}
		if (right && !m_rawRight)
		{
			m_lastTimePressRight = Time.time;
			m_lastPressDir = 1;
			m_autoStep = true;
		}

		m_currLeft = Held(left, m_rawLeft, m_currLeft, dt);
		m_currRight = Held(right, m_rawRight, m_currRight, dt);
		m_prevDig = m_currDig;
		m_currDig = Held(dig, m_rawDig, m_currDig, dt);
		m_prevAction = m_currAction;
		m_currAction = Held(action, m_rawAction, m_currAction, dt);

		m_rawLeft = left;
		m_rawRight = right;
		m_rawDig = dig;
		m_rawAction = action;

		return active && m_actionTimer <= 0;
	}

	// Polled every frame too, so a press shorter than a fixed step is not lost.
	void Update()
	{
		if (!m_isDead)
			PollButtons();
	}

	void PollButtons()
	{
		if (m_hud == null)
			return;
		m_seenLeft |= IsButtonHeld(m_hud.m_buttonLeftCollider, m_hud.m_buttonLeft);
		m_seenRight |= IsButtonHeld(m_hud.m_buttonRightCollider, m_hud.m_buttonRight);
		m_seenDig |= IsButtonHeld(m_hud.m_buttonDigCollider, m_hud.m_buttonDig);
		m_seenAction |= IsButtonHeld(m_hud.m_buttonActionCollider, m_hud.m_buttonAction);
	}

	static float Held(bool down, bool wasDown, float value, float dt)
	{
		if (!down)
			return 0;
		if (!wasDown)
			return dt;
		return value > 0 ? value + dt : 0;
	}

	/// <summary>
	/// A button is held while a touch (or mouse button 0) seen through the HUD camera lies on
	/// its collider object (m_button*Collider, else the button itself).
	/// </summary>
	bool IsButtonHeld(GameObject colliderObj, GameObject button)
	{
		GameObject go = colliderObj != null ? colliderObj : button;
		if (go == null || !go.activeInHierarchy || m_hudCamera == null)
			return false;
		Collider col = go.GetComponent<Collider>();
		if (col == null)
			col = go.GetComponentInChildren<Collider>();
		if (col == null || !col.enabled)
			return false;

		RaycastHit hit;
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled
			    && col.Raycast(m_hudCamera.ScreenPointToRay(touch.position), out hit, 10000f))
				return true;
		}
		return Input.GetMouseButton(0) && col.Raycast(m_hudCamera.ScreenPointToRay(Input.mousePosition), out hit, 10000f);
	}

	//--------------------------------------------------------------------------------------------
	// Timers, actions and super

	void UpdateTimers(float dt)
	{
		m_actionTimer = Mathf.Max(0, m_actionTimer - dt);
		m_digTimer -= dt;
		m_isTelefragTimer = CountDown(m_isTelefragTimer, dt);

		if (m_jumpTimer >= 0 || m_hookJumpKillTimer >= 0)
		{
			m_jumpTimer = CountDown(m_jumpTimer, dt);
			m_hookJumpKillTimer = CountDown(m_hookJumpKillTimer, dt);
			if (m_hookJumpKillTimer >= 0)
				HookJumpKill();
			else if (m_jumpTimer < 0)
				EndHookJump();
		}

		if (m_isSuperTimer >= 0)
		{
			m_isSuperTimer -= dt;
			if (m_isSuperTimer < 0)
				EndSuper();
		}

		if (m_inBubble)
		{
			m_bubbleTimer += dt;
			if (m_bubbleTimer >= m_bubbleTime)
				DestroyBubble();
		}

		// The electric suit's own bolt coming round charges its super shock.
		if (m_doSuperElectricTimer >= 0)
		{
			m_doSuperElectricTimer -= dt;
			if (m_doSuperElectricTimer < 0)
			{
				m_doSuperElectricTimer = -1;
				Prepare(true);
			}
		}

		if (m_actionTrigger >= 0)
		{
			m_actionTrigger -= dt;
			if (m_actionTrigger < 0)
			{
				m_actionTrigger = -1;
				if (m_controlSuit != null)
					m_controlSuit.PerformAction(m_actionIsSuper);
			}
		}
	}

	static float Approach(float value, float target, float step)
	{
		return value + Mathf.Clamp(target - value, -step, step);
	}

	static float CountDown(float timer, float dt)
	{
		if (timer < 0)
			return timer;
		timer -= dt;
		return timer < 0 ? -1 : timer;
	}

	void EndSuper()
	{
		m_isSuperTimer = -1;
		if (m_world.m_userInterface != null)
			m_world.m_userInterface.SendMessage("StopSuperParticles", SendMessageOptions.DontRequireReceiver);
	}

	void EndHookJump()
	{
		m_hookJumpKillTimer = -1;
		m_jumpTimer = -1;
		if (m_hookSuperParticles != null && m_hookSuperParticles.isPlaying)
		{
			m_hookSuperParticles.Stop();
			m_hookSuperParticles.Clear();
		}
	}

	void HookJumpKill()
	{
		foreach (Collider c in Physics.OverlapSphere(transform.position, 0.6f, m_hitMask))
		{
			ControlBase cb = c.GetComponent<ControlBase>();
			if (cb != null && cb != this && !(cb is ControlStone) && !(cb is ControlBonus) && !(cb is ControlProjectile))
				cb.Die(DieMode.Hook, this);
		}
	}

	/// <summary>
	/// Starts a suit action; PerformAction follows when m_actionTrigger runs out.
	/// </summary>
	void Prepare(bool isSuper)
	{
		if (m_controlSuit == null)
			return;
		m_actionIsSuper = isSuper;
		if (!m_controlSuit.PrepareForAction(isSuper))
			m_actionTrigger = -1;
	}

	/// <summary>
	/// The action button, Wings flight, and the super charge with left and right held together.
	/// </summary>
	void UpdateActions(float dt, bool controls)
	{
		bool wings = m_controlSuit is ControlSuitWings;
		if (controls && m_currAction > 0 && m_prevAction == 0 && m_actionTrigger < 0)
		{
			Prepare(false);
			if (wings)
				m_isFlying = true;
			HideTutorial(ShowTutorial.BasicButtons);
		}
		if (m_isFlying && (!wings || m_currAction <= 0))
			m_isFlying = false;

		bool charging = controls && m_currLeft > 0 && m_currRight > 0 && m_actionTrigger < 0;
		if (charging)
		{
			m_superTimer = Mathf.Min(m_superTimer + dt, m_superChargeTime);
			if (m_superTimer >= m_superChargeTime && !m_superCharged)
			{
				m_superCharged = true;
				if (m_hud != null && m_hud.m_showTutorial == ShowTutorial.Super)
					m_hud.ChangeSuperTutorial();
			}
		}
		else
		{
			if (m_superCharged && controls)
			{
				Prepare(true);
				HideTutorial(ShowTutorial.Super);
			}
			m_superTimer = 0;
			m_superCharged = false;
		}
		m_electricRangeFXScale = m_superChargeTime > 0 ? m_superTimer / m_superChargeTime : 0;
	}

	void HideTutorial(ShowTutorial which)
	{
		if (m_hud != null && m_hud.m_showTutorial == which)
			m_hud.HideTutorial();
	}

	//--------------------------------------------------------------------------------------------
	// Riding a cloud, platform, hook or dash

	void UpdateSnapped(float dt, bool controls)
	{
		Vector3 p = transform.position;
		Vector3 target = m_snapObject.position + m_snapObjectOffset;
		// A far target (the object wrapped around) is joined at once.
		if (m_snapFinished || (target - p).magnitude > 4f)
		{
			p = target;
			m_snapFinished = true;
		}
		else
		{
			Vector3 delta = target - p;
			float step = m_snapSpeed * dt;
			m_snapFinished = delta.magnitude <= step;
			p = m_snapFinished ? target : p + delta * (step / delta.magnitude);
		}
		transform.position = p;

		Rigidbody objBody = m_snapObject.GetComponent<Rigidbody>();
		m_body.velocity = m_snapFinished && objBody != null ? objBody.velocity : Vector3.zero;
		m_lastVx = m_body.velocity.x;
		m_targetX = Mathf.Round(p.x);

		m_onGround = !m_snapFlying;
		m_onWater = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(p);

		// Clouds and platforms steer, dig and jump for their rider; the player keeps turning and acting.
		controls = controls && !m_snapFlying;
		if (controls)
		{
			int h = (m_currRight > 0 ? 1 : 0) - (m_currLeft > 0 ? 1 : 0);
			if (h != 0)
				m_dir = h;
		}
		if (m_snapFlying)
			m_activateJump = false;
		UpdateActions(dt, controls);
		m_blockLeft = IsSideBlocked(p, -1);
		m_blockRight = IsSideBlocked(p, 1);
	}

	//--------------------------------------------------------------------------------------------
	// Walking, falling, swimming, flying

	void UpdateFree(float dt, bool controls)
	{
		UpdateActions(dt, controls);

		if (m_activateJump)
		{
			if (m_controlSuit is ControlSuitHook)
				DoHookJump();
			else if (m_onGround || m_onWater)
				DoNoneJump();
			else
				m_activateJump = false;
		}

		Vector3 p = transform.position;
		Vector3 v = m_body.velocity;
		v.z = 0;

		// A sideways change the player did not make (a force or a knock) carries it for a while;
		// a jump of position (a teleport) drops the walk target.
		if (Mathf.Abs(v.x - m_lastVx) > 0.5f)
			m_momentum = true;
		if (Mathf.Abs(m_targetX - p.x) > 1.5f)
			m_targetX = Mathf.Round(p.x);

		// Squeezed by a tile that appeared in the player's cell.
		GridTile inside = TileAt(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y));
		if (IsSolid(inside) && !(inside is GridTileTemp))
		{
			Die(DieMode.SqueezeTile, inside);
			return;
		}

		bool wasGround = m_onGround;
		m_onWater = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(p);
		bool underWater = m_onWater && m_world.m_waterSim.TestWaterAtPosition(p + new Vector3(0, 0.45f, 0));
		float gap = 0;
		m_onGround = v.y <= 0.01f && SolidBelow(p, out gap);

		if (m_onWater && m_world.m_waterSim.TestDeadlyAtPosition(p))
		{
			Die(DieMode.Fire, m_world);
			return;
		}
		m_divingTime = underWater ? m_divingTime + dt : 0;
		if (m_divingTime >= m_divingMaxSeconds)
		{
			Die(DieMode.Alone, this);
			return;
		}

		if (m_onGround)
		{
			GridTile below = TileAt(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y) - 1);
			if (below is GridTileSpikesUp && Mathf.Abs(p.x - Mathf.Round(p.x)) < 0.3f)
			{
				Die(DieMode.SmashTile, below);
				return;
			}
			if (!wasGround)
				Landed(p);
		}
		else if (m_onWater)
		{
			m_prevCloud = false;
			m_isDrumJump = false;
		}

		m_blockLeft = m_blockRight = false;

		// Facing and walking
		int h = controls ? (m_currRight > 0 ? 1 : 0) - (m_currLeft > 0 ? 1 : 0) : 0;
		if (h != 0)
			m_dir = h;
		int want = h;
		if (want == 0 && controls && (m_currLeft <= 0 || m_currRight <= 0) && m_autoStep && m_lastPressDir == m_dir
		    && Time.time - (m_dir > 0 ? m_lastTimePressRight : m_lastTimePressLeft) < m_autoKeyTime)
			want = m_dir;

		bool canStep = m_onGround || m_onWater || m_isFlying || m_inBubble || v.y > 0;
		if (controls && want != 0 && want == m_dir && m_rot * m_dir > 0.95f && !m_momentum && Mathf.Abs(m_targetX - p.x) < 0.02f && canStep)
			TryStep(p);

		if (controls && m_currDig > 0 && m_digTimer <= 0)
			DigDown(p);

		// Vertical speed
		bool hookJump = m_hookJumpKillTimer >= 0;
		if (m_inBubble)
		{
			v.y = m_bubbleSpeed;
		}
		else if (hookJump)
		{
			v.y = m_hookJumpSpeed;
		}
		else if (m_isFlying)
		{
			v.y = -Mathf.Round(p.y) > m_maxFlyY ? m_flySpeed : Mathf.Min(v.y, 0);
		}
		else if (m_onWater && m_jumpTimer < 0)
		{
			// Float up to the surface row, or dive while dig is held.
			float swim = (controls && m_currDig > 0) ? -m_swimSpeed : (underWater ? m_swimSpeed : (Mathf.Round(p.y) - p.y) / dt);
			v.y = Approach(v.y, Mathf.Clamp(swim, -m_swimSpeed, m_swimSpeed), m_gravity * dt);
		}
		else if (m_onGround)
		{
			// Settles exactly on the tile top.
			v.y = Mathf.Max(v.y, 0) - gap / dt;
		}
		else
		{
			v.y -= m_gravity * dt;
		}
		v.y = Mathf.Clamp(v.y, -m_maxFallSpeed, m_maxRiseSpeed);
		m_fallSpeed = v.y;

		// Horizontal speed
		if (m_momentum)
		{
			v.x *= m_onGround ? 0.8f : 0.98f;
			if (Mathf.Abs(v.x) < 1f)
			{
				m_momentum = false;
				m_targetX = v.x >= 0 ? -Mathf.Floor(0.05f - p.x) : Mathf.Floor(p.x + 0.05f);
			}
		}
		else
		{
			float speed = m_onWater && !m_onGround ? m_swimSpeed : m_walkSpeed;
			v.x = Mathf.Clamp((m_targetX - p.x) / dt, -speed, speed);
		}
		if (m_victory)
			v.x = 0;

		// Clamp against the grid so the physics step lands exactly on tiles.
		bool headHit;
		Vector3 d = Sweep(p, v * dt, out headHit);
		if (headHit)
		{
			GridTile above = TileAt(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y) + 1);
			if (above is GridTileSpikesDown || above is GridTileSpikesDownFall)
			{
				Die(DieMode.SmashTile, above);
				return;
			}
			if (hookJump)
				EndHookJump();
			else
				m_jumpTimer = -1;
		}
		if (Mathf.Abs(d.x) < Mathf.Abs(v.x * dt) - 0.0001f)
		{
			m_momentum = false;
			m_targetX = Mathf.Round(p.x + d.x);
		}
		v = d / dt;
		m_body.velocity = v;
		m_lastVx = v.x;

		UpdateLoopAnim(v);
	}

	void Landed(Vector3 p)
	{
		m_prevCloud = false;
		m_isDrumJump = false;
		if (m_fallSpeed < -6f && m_world.m_landFX != null)
		{
			Transform fx = (Transform)Instantiate(m_world.m_landFX, p + new Vector3(0, -0.5f, 0), m_world.m_landFX.rotation);
			Destroy(fx.gameObject, 3.0f);
		}
		if (m_playVictory)
			PlayVictory();
	}

	/// <summary>
	/// One tile in the facing direction: walk into a free cell, or break, push or dig the tile
	/// there (only from the ground).
	/// </summary>
	void TryStep(Vector3 p)
	{
		int nx = Mathf.RoundToInt(p.x) + m_dir;
		GridTile t = TileAt(nx, Mathf.RoundToInt(p.y));
		if (!IsSolid(t))
		{
			m_targetX = nx;
			m_autoStep = false;
			HideTutorial(ShowTutorial.BasicMove);
			return;
		}
		if (!m_onGround || m_digTimer > 0)
			return;

		m_autoStep = false;
		bool done = false;
		if (m_isSuperTimer >= 0 && t.CanDie())
		{
			t.DoExplode();
			done = true;
		}
		else if (t.CanPush())
		{
			TilePushResult res = t.DoPush(m_dir > 0 ? TilePush.Right : TilePush.Left, true);
			if (res == TilePushResult.Ok)
				done = true;
			else if (res == TilePushResult.TryDig && t.CanDig())
				done = t.DoDig();
		}
		else if (t.CanDig())
		{
			done = t.DoDig();
		}

		m_digTimer = m_digTime;
		if (done)
		{
			PlayAnim("DigSide");
			HideTutorial(ShowTutorial.BasicMove);
		}
	}

	/// <summary>
	/// Dig held on the ground (or in water) digs or, in super mode, breaks the tile below; in a
	/// bubble it pops the bubble.
	/// </summary>
	void DigDown(Vector3 p)
	{
		if (m_inBubble)
		{
			if (m_prevDig == 0)
				DestroyBubble();
			return;
		}
		if (!(m_onGround || m_onWater) || Mathf.Abs(p.x - Mathf.Round(p.x)) > 0.05f)
			return;

		GridTile t = TileAt(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y) - 1);
		if (!IsSolid(t))
			return;

		bool done = false;
		if (m_isSuperTimer >= 0 && t.CanDie())
		{
			t.DoExplode();
			done = true;
		}
		else if (t.CanDig())
		{
			done = t.DoDig();
		}

		m_digTimer = m_digTime;
		if (done)
		{
			m_targetX = Mathf.Round(p.x);
			PlayAnim("DigDown");
			HideTutorial(ShowTutorial.BasicButtons);
		}
	}

	//--------------------------------------------------------------------------------------------
	// Grid collision: the player is a box of 2*m_halfW by 1 (2*m_halfH when testing sideways)
	// among the 1x1 cells centred on whole coordinates.

	GridTile TileAt(int x, int y)
	{
		if (x > 4)
			x -= 8;
		else if (x < -4)
			x += 8;
		return m_world.GetTile(new GridPos(new Vector3(x, y, 0)));
	}

	bool IsSolid(GridTile t)
	{
		if (t == null || t == m_tempTile)
			return false;
		return !(t is GridTileTemp) || ((GridTileTemp)t).m_owner != this;
	}

	bool SolidRow(int row, float x)
	{
		for (int c = Mathf.RoundToInt(x - m_halfW); c <= Mathf.RoundToInt(x + m_halfW); c++)
			if (IsSolid(TileAt(c, row)))
				return true;
		return false;
	}

	bool SolidColumn(int col, float y)
	{
		for (int r = Mathf.RoundToInt(y - m_halfH); r <= Mathf.RoundToInt(y + m_halfH); r++)
			if (IsSolid(TileAt(col, r)))
				return true;
		return false;
	}

	bool SolidBelow(Vector3 p, out float gap)
	{
		float feet = p.y - 0.5f;
		int row = Mathf.RoundToInt(feet - 0.5f);
		gap = feet - (row + 0.5f);
		return Mathf.Abs(gap) < 0.05f && SolidRow(row, p.x);
	}

	/// <summary>
	/// The part of the move d that stays clear of solid cells, vertical first.
	/// </summary>
	Vector3 Sweep(Vector3 p, Vector3 d, out bool headHit)
	{
		headHit = false;
		if (d.y < 0)
		{
			float feet = p.y - 0.5f;
			for (int k = Mathf.FloorToInt(feet - 0.5f + 0.01f); k + 0.5f > feet + d.y; k--)
			{
				if (SolidRow(k, p.x))
				{
					d.y = Mathf.Min(0, k + 0.5f - feet);
					break;
				}
			}
		}
		else if (d.y > 0)
		{
			float head = p.y + 0.5f;
			for (int k = -Mathf.FloorToInt(0.01f - head - 0.5f); k - 0.5f < head + d.y; k++)
			{
				if (SolidRow(k, p.x))
				{
					d.y = Mathf.Max(0, k - 0.5f - head);
					headHit = true;
					break;
				}
			}
		}

		float y = p.y + d.y;
		if (d.x > 0)
		{
			float edge = p.x + m_halfW;
			for (int k = -Mathf.FloorToInt(0.01f - edge - 0.5f); k - 0.5f < edge + d.x; k++)
			{
				if (SolidColumn(k, y))
				{
					d.x = Mathf.Max(0, k - 0.5f - edge);
					break;
				}
			}
		}
		else if (d.x < 0)
		{
			float edge = p.x - m_halfW;
			for (int k = Mathf.FloorToInt(edge - 0.5f + 0.01f); k + 0.5f > edge + d.x; k--)
			{
				if (SolidColumn(k, y))
				{
					d.x = Mathf.Min(0, k + 0.5f - edge);
					break;
				}
			}
		}
		return d;
	}

	/// <summary>
	/// Blocked sideways: a solid tile that cannot be dug, pushed or (in super mode) broken.
	/// </summary>
	bool IsSideBlocked(Vector3 p, int dir)
	{
		GridTile t = TileAt(Mathf.RoundToInt(p.x) + dir, Mathf.RoundToInt(p.y));
		if (!IsSolid(t))
			return false;
		if (t.CanDig() || (m_isSuperTimer >= 0 && t.CanDie()))
			return false;
		return !(t.CanPush() && t.TestPush(dir > 0 ? TilePush.Right : TilePush.Left) == TilePushResult.Ok);
	}

	/// <summary>
	/// Keeps a temp tile owned by the player in its cell, so falling tiles land on (and crush)
	/// the player, and falling spikes see it below them.
	/// </summary>
	void UpdateTempTile()
	{
		GridPos g = new GridPos(transform.position + m_body.velocity * Time.fixedDeltaTime);
		if (m_tempTile != null && m_tempTile.m_gridPos.IsEqual(g) && m_world.GetTile(g) == m_tempTile)
			return;
		ReleaseTempTile();
		if (m_world.m_grid != null && m_world.TestTilePos(g) && m_world.GetTile(g) == null)
		{
			m_tempTile = new GridTileTemp(m_world, g, false, this);
			m_world.SetTile(m_tempTile, g, SetTileFX.None);
			// The reserving cube must not push its owner out of the cell.
			if (m_tempTile.m_cube != null && m_collider != null)
				foreach (Collider c in m_tempTile.m_cube.GetComponentsInChildren<Collider>(true))
					Physics.IgnoreCollision(m_collider, c, true);
		}
	}

	void ReleaseTempTile()
	{
		if (m_tempTile != null)
		{
			if (m_world != null && m_world.m_grid != null)
				m_tempTile.Destroy();
			m_tempTile = null;
		}
	}

	//--------------------------------------------------------------------------------------------
	// Visual

	void UpdateVisual(float dt)
	{
		m_rot = Approach(m_rot, m_victory ? 0 : m_dir, m_turnSpeed * dt);
		if (m_visual != null)
			m_visual.localRotation = Quaternion.Euler(0, -90.0f * m_rot, 0) * m_visualRot;
		if (m_electricRangeFX != null)
			m_electricRangeFX.localScale = Vector3.one * m_electricRangeFXScale;
	}

	void UpdateLoopAnim(Vector3 v)
	{
		if (m_victory)
			return;
		string clip;
		if (m_inBubble)
			clip = "Idle";
		else if (m_isFlying)
			clip = "Fly";
		else if (m_onWater && !m_onGround)
			clip = "Swim";
		else if (m_onGround)
			clip = Mathf.Abs(v.x) > 0.1f ? "Walk" : "Idle";
		else
			clip = v.y > 0 ? "Jump" : "Fall";

		Animation anim = m_visual != null ? m_visual.GetComponent<Animation>() : null;
		if (anim == null)
			return;
		// A one-shot clip (an action or a dig) plays to its end first.
		if (anim.isPlaying && !anim.IsPlaying(m_animClip))
			return;
		if (clip != m_animClip || !anim.isPlaying)
		{
			anim.Play(clip);
			m_animClip = clip;
		}
	}

	void PlayAnim(string clip)
	{
		if (m_visual != null && m_visual.GetComponent<Animation>())
			m_visual.GetComponent<Animation>().Play(clip);
	}
}
