/*
 * A cloud platform that drifts sideways on its own when empty and carries the player once they
 * land on it. The trigger callbacks feed TryCloudSnapping, which attaches a falling player.
 * FixedUpdate wraps the cloud between x = -4 and 4 and, when empty, patrols and bounces off tiles
 * and walls. When ridden, FixedUpdate turns the player's input into forces, settles the cloud on
 * whole x cells, digs or pushes tiles and releases the player on jumps, ledges, dig or wings
 * actions. m_ctrlPlayer, m_ignoreTriggerTimer (blocks re-snapping) and m_stopMoveTimer (pauses
 * drifting) are shared by all these paths, and InitCloud must run before Respawn so an origin
 * exists.
 */
using System;
using UnityEngine;

public class ControlCloud : ControlBase
{
	private ControlPlayer m_ctrlPlayer;

	public Transform m_cloudLandFX;

	public Transform m_cloudDestroyFX;

	public AudioClip m_sndStep;

	public AudioClip m_sndLeave;

	public AudioClip m_sndDestroy;

	public ParticleSystem[] m_visual;

	public float m_forcePlayerOn = 100f;

	public float m_forceAlone = 50f; // alone force will cause cloud to move around if there's nobody riding it.

	public float m_maxVel = 4f;

	private float m_ignoreTriggerTimer;

	private float m_stopMoveTimer;

	private int m_dir;

	public Vector3 m_originalPos;

	public int m_originalDir;

	private int m_wrapDir;

	private const float m_snapDeltaY = 0.85f;

	/// <summary>
	/// A null dir picks -1 or 1 at random, since Random.Range with ints excludes the upper bound (0
	/// or 1). The position and direction recorded here are what Respawn restores.
	/// </summary>
	public void InitCloud(int? dir)
	{
		if (dir == null)
		{
			m_dir = ((UnityEngine.Random.Range(0, 2) != 0) ? 1 : (-1));
		}
		else
		{
			m_dir = dir.Value;
		}
		m_originalPos = base.transform.position;
		m_originalDir = m_dir;
	}

	protected new void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Restores only position and direction; timers, rider and enabled state are left as they are.
	/// </summary>
	public void Respawn()
	{
		base.transform.position = m_originalPos;
		m_dir = m_originalDir;
	}

	/// <summary>
	/// Restarts the particle visuals looping at normal speed and clears both timers and the rider,
	/// so the cloud can catch a player and move immediately.
	/// </summary>
	public void EnableCloud()
	{
		base.enabled = true;
		ParticleSystem[] visual = m_visual;
		foreach (ParticleSystem particleSystem in visual)
		{
			particleSystem.Stop();
			particleSystem.loop = true;
			particleSystem.playbackSpeed = 1f;
			particleSystem.Play();
		}
		m_ignoreTriggerTimer = 0f;
		m_stopMoveTimer = 0f;
		m_ctrlPlayer = null;
	}

	/// <summary>
	/// A rider is flagged with m_prevCloud, which TryCloudSnapping checks to refuse a re-snap, and
	/// is thrown up with 5x m_forcePlayerOn (500 by default).
	/// </summary>
	public void DestroyCloud()
	{
		m_ignoreTriggerTimer = 0.5f;
		m_stopMoveTimer = 2f;
		if (m_ctrlPlayer != null)
		{
			m_ctrlPlayer.m_prevCloud = true;
			m_ctrlPlayer.ReleaseFromObject(new Vector3(0f, m_forcePlayerOn * 5f, 0f));
		}
		DisableCloud(forever: true);
	}

	/// <summary>
	/// With forever false only the rider is dropped and the effect and sound play; the visuals keep
	/// looping and the component stays enabled. With forever true the particles stop looping and
	/// run 20x faster so they fade quickly, and disabling the component halts FixedUpdate.
	/// </summary>
	private void DisableCloud(bool forever)
	{
		m_ctrlPlayer = null;
		if (forever)
		{
			ParticleSystem[] visual = m_visual;
			foreach (ParticleSystem particleSystem in visual)
			{
				particleSystem.loop = false;
				particleSystem.playbackSpeed = 20f;
			}
		}
		CreateCloudDestroyFX();
		if ((bool)m_sndDestroy)
		{
			SoundMan.Play(m_sndDestroy, base.transform.position);
		}
		if (forever)
		{
			base.enabled = false;
		}
	}

	/// <summary>
	/// Snaps only when no ignore timer is running, there is no current rider, and the collider is a
	/// ControlPlayer that is not already snapped and not flagged m_prevCloud. The player must also
	/// be above cloud y - 0.45 and either falling or in a drum jump. The 0.85 offset matches
	/// m_snapDeltaY.
	/// </summary>
	private void TryCloudSnapping(Collider other)
	{
		if (!(m_ignoreTriggerTimer > 0f) && !(m_ctrlPlayer != null))
		{
			ControlPlayer player = other.GetComponent<ControlPlayer>();
			if (!(player == null) && !player.IsSnappedToObject())
			{
				Vector3 position = player.transform.position;
				if (position.y > base.transform.position.y - 0.45f && !player.m_prevCloud && (player.GetComponent<Rigidbody>().velocity.y < 0f || player.m_isDrumJump))
				{
					m_ctrlPlayer = player;
					m_ctrlPlayer.SnapToObject(base.transform, new Vector3(0f, 0.85f, 0f), 30f, flyingMode: false);
					CreateCloudLandFX();
					if ((bool)m_sndStep)
					{
						SoundMan.Play(m_sndStep, base.transform.position);
					}
				}
			}
		}
	}

	private void OnTriggerEnter_Cloud(Collider other)
	{
		TryCloudSnapping(other);
	}

	/// <summary>
	/// Retrying on stay catches a player who entered while the ignore timer was still running.
	/// </summary>
	private void OnTriggerStay_Cloud(Collider other)
	{
		TryCloudSnapping(other);
	}

	private void OnTriggerExit_Cloud(Collider other)
	{
	}

	/// <summary>
	/// Clearing the rider sends FixedUpdate back to the drifting path.
	/// </summary>
	private void PlayerReleased(ControlPlayer ctrlPlayer)
	{
		m_ctrlPlayer = null;
	}

	/// <summary>
	/// Skipped when no prefab is assigned; the spawned effect removes itself after 3 seconds.
	/// </summary>
	private void CreateCloudLandFX()
	{
		if ((bool)m_cloudLandFX)
		{
			Transform transform = UnityEngine.Object.Instantiate(m_cloudLandFX, base.transform.position, m_cloudLandFX.transform.rotation);
			UnityEngine.Object.Destroy(transform.gameObject, 3f);
		}
	}

	private void CreateCloudDestroyFX()
	{
		if ((bool)m_cloudDestroyFX)
		{
			Transform transform = UnityEngine.Object.Instantiate(m_cloudDestroyFX, base.transform.position, m_cloudDestroyFX.transform.rotation);
			UnityEngine.Object.Destroy(transform.gameObject, 3f);
		}
	}

	private void FixedUpdate()
	{
		// Crossing an edge moves the cloud 8 units (x = -4.1 becomes 3.9). m_wrapDir remembers the
		// crossing so a ridden cloud keeps moving the same way.
		if (base.transform.position.x <= -4f)
		{
			base.transform.position = base.transform.position + new Vector3(8f, 0f, 0f);
			m_wrapDir = -1;
		}
		else if (base.transform.position.x >= 4f)
		{
			base.transform.position = base.transform.position - new Vector3(8f, 0f, 0f);
			m_wrapDir = 1;
		}
		// After wrapping from the right edge, the flag clears once x is past -3; the mirror case
		// clears below 3.
		if (m_wrapDir == 1 && base.transform.position.x > -3f)
		{
			m_wrapDir = 0;
		}
		if (m_wrapDir == -1 && base.transform.position.x < 3f)
		{
			m_wrapDir = 0;
		}
		// Timers are not clamped and go negative; every check uses > 0.
		m_ignoreTriggerTimer -= Time.fixedDeltaTime;
		m_stopMoveTimer -= Time.fixedDeltaTime;
		if (m_ctrlPlayer == null)
		{
			// m_dir 0 keeps an empty cloud still.
			if (m_dir == 0)
			{
				return;
			}
			bool blocked = false;
			// Probes 0.501 ahead in the travel direction. Any grid tile there blocks except temp
			// and ice tiles, and a raycast against layer mask 65536 covers the same distance.
			GridPos pos = new GridPos(base.transform.position + new Vector3((float)m_dir * 0.501f, 0f, 0f));
			GridTile tile = m_world.GetTile(pos);
			if (tile != null && !(tile is GridTileTemp) && !(tile is GridTileIce))
			{
				blocked = true;
			}
			RaycastHit wallHit;
			if (!blocked && Physics.Raycast(base.gameObject.transform.position, new Vector3(1f * (float)m_dir, 0f, 0f), out wallHit, 0.501f, 65536))
			{
				blocked = true;
			}
			// On a block the cloud reverses and pauses its own push for 0.5 s.
			if (blocked)
			{
				m_dir = -m_dir;
				m_stopMoveTimer = 0.5f;
			}
			if (!(m_stopMoveTimer > 0f))
			{
				GetComponent<Rigidbody>().AddForce((float)m_dir * m_forceAlone, 0f, 0f);
			}
			return;
		}
		// Driving waits until the snap animation has placed the player.
		if (!m_ctrlPlayer.m_snapFinished)
		{
			return;
		}
		// The rider bobs between 0.80 and 0.90 above the cloud, one cycle per second of fixed
		// time.
		m_ctrlPlayer.m_snapObjectOffset = new Vector3(0f, 0.85f + 0.05f * Mathf.Sin(Time.fixedTime * (float)Math.PI * 2f), 0f);
		int prevDir = m_ctrlPlayer.m_dir;
		// Held input adds a flat force here, and a second force scaled by m_rot below when that
		// side is not blocked.
		if (m_ctrlPlayer.m_currRight > 0f)
		{
			GetComponent<Rigidbody>().AddForce(m_forcePlayerOn, 0f, 0f);
		}
		if (m_ctrlPlayer.m_currLeft > 0f)
		{
			GetComponent<Rigidbody>().AddForce((0f - m_forcePlayerOn) * 1f, 0f, 0f);
		}
		bool moving = false;
		// A recent wrap counts as held input in that direction, so the rider keeps moving after
		// crossing the edge; it also sets the player's facing.
		if ((m_ctrlPlayer.m_currRight > 0f || m_wrapDir == 1) && !m_ctrlPlayer.m_blockRight)
		{
			GetComponent<Rigidbody>().AddForce((float)m_ctrlPlayer.m_rot * m_forcePlayerOn, 0f, 0f);
			m_ctrlPlayer.m_dir = 1;
			moving = true;
		}
		if ((m_ctrlPlayer.m_currLeft > 0f || m_wrapDir == -1) && !m_ctrlPlayer.m_blockLeft)
		{
			GetComponent<Rigidbody>().AddForce((float)m_ctrlPlayer.m_rot * m_forcePlayerOn, 0f, 0f);
			m_ctrlPlayer.m_dir = -1;
			moving = true;
		}
		// Without movement, the cloud is pulled to the nearest whole x, or one cell further toward
		// a key pressed within m_autoKeyTime. At x = 2.3 with no recent press: delta = -0.3 and
		// force = -(0.3^1.5)*1.25*100 ≈ -20.5. A ±0.01 dead zone avoids jitter.
		if (!moving)
		{
			float autoOffset = 0f;
			if (m_ctrlPlayer.m_lastPressDir == 1 && m_ctrlPlayer.m_lastTimePressRight > m_ctrlPlayer.m_lastTimePressLeft && Time.time - m_ctrlPlayer.m_lastTimePressRight < m_ctrlPlayer.m_autoKeyTime)
			{
				autoOffset += 1f;
			}
			if (m_ctrlPlayer.m_lastPressDir == -1 && m_ctrlPlayer.m_lastTimePressLeft > m_ctrlPlayer.m_lastTimePressRight && Time.time - m_ctrlPlayer.m_lastTimePressLeft < m_ctrlPlayer.m_autoKeyTime)
			{
				autoOffset -= 1f;
			}
			float delta = Mathf.Round(base.transform.position.x) + autoOffset - base.transform.position.x;
			if (delta > 0.01f)
			{
				GetComponent<Rigidbody>().AddForce(Mathf.Pow(Mathf.Abs(delta), 1.5f) * 1.25f * m_forcePlayerOn, 0f, 0f);
			}
			else if (delta < -0.01f)
			{
				GetComponent<Rigidbody>().AddForce((0f - Mathf.Pow(Mathf.Abs(delta), 1.5f)) * 1.25f * m_forcePlayerOn, 0f, 0f);
			}
		}
		// The cloud takes the rider's facing, so after release it keeps drifting that way.
		m_dir = m_ctrlPlayer.m_dir;
		Transform hitTransform = null;
		TilePush push = TilePush.None;
		// Rays start at the player and reach 0.501; left is tested after right and wins when both
		// are held.
		if (m_ctrlPlayer.m_currRight > 0f)
		{
			Vector3 vector = new Vector3(1f, 0f, 0f);
			RaycastHit rightHit;
			if (Physics.Raycast(m_ctrlPlayer.transform.position, vector, out rightHit, 0.501f, 6291713))
			{
				hitTransform = rightHit.transform;
				push = TilePush.Right;
			}
		}
		if (m_ctrlPlayer.m_currLeft > 0f)
		{
			Vector3 vector2 = new Vector3(-1f, 0f, 0f);
			RaycastHit leftHit;
			if (Physics.Raycast(m_ctrlPlayer.transform.position, vector2, out leftHit, 0.501f, 6291713))
			{
				hitTransform = leftHit.transform;
				push = TilePush.Left;
			}
		}
		// Tiles are tried in order: explode when the player's super timer is non-negative and the
		// tile can die. Otherwise push when pushable, where a TryDig result falls through to
		// digging. Otherwise dig if the tile allows it.
		if (hitTransform != null)
		{
			GridTile gridTile = m_world.FindTile(hitTransform);
			if (gridTile != null)
			{
				bool tryDig = false;
				if (m_ctrlPlayer.m_isSuperTimer >= 0f && gridTile.CanDie())
				{
					gridTile.DoExplode();
					if ((bool)m_ctrlPlayer.m_visual && (bool)m_ctrlPlayer.m_visual.GetComponent<Animation>())
					{
						if (push == TilePush.None)
						{
							m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigDown");
						}
						else
						{
							m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigSide");
						}
					}
				}
				else if (push != TilePush.None && gridTile.CanPush())
				{
					TilePushResult tilePushResult = gridTile.DoPush(push, pushTileAbove: true);
					if (tilePushResult == TilePushResult.Move)
					{
						if ((bool)m_ctrlPlayer.m_visual && (bool)m_ctrlPlayer.m_visual.GetComponent<Animation>())
						{
							m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigSide");
						}
					}
					else if (tilePushResult == TilePushResult.TryDig)
					{
						tryDig = true;
					}
				}
				else if (gridTile.CanDig())
				{
					tryDig = true;
				}
				if (tryDig && gridTile.DoDig() && (bool)m_ctrlPlayer.m_visual && (bool)m_ctrlPlayer.m_visual.GetComponent<Animation>())
				{
					if (push == TilePush.None)
					{
						m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigDown");
					}
					else
					{
						m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigSide");
					}
				}
			}
		}
		if (moving)
		{
			// steadyDir needs near-full m_rot and unchanged facing this step. The lower ray
			// ignores colliders whose name contains "CubeIce" so ice never counts as a step.
			bool steadyDir = Mathf.Abs(m_ctrlPlayer.m_rot) > 0.95f && m_ctrlPlayer.m_dir == prevDir;
			Vector3 direction = new Vector3(m_ctrlPlayer.m_dir, 0f, 0f);
			RaycastHit upperHit;
			bool upperBlocked = Physics.Raycast(base.gameObject.transform.position + new Vector3(0f, 0.75f, 0f), direction, out upperHit, 0.501f, 6291457);
			RaycastHit lowerHit;
			bool lowerBlocked = Physics.Raycast(base.gameObject.transform.position - new Vector3(0f, 0f, 0f), direction, out lowerHit, 0.501f, 6356993);
			if (lowerBlocked && (bool)lowerHit.collider && lowerHit.collider.name.Contains("CubeIce"))
			{
				lowerBlocked = false;
			}
			// Free above but blocked below is a step: the player is thrown forward and up
			// ((dir*1000, 1500) by default) and the cloud pauses for 2 s.
			if (steadyDir && !upperBlocked && lowerBlocked)
			{
				m_stopMoveTimer = 2f;
				m_ctrlPlayer.ReleaseFromObject(new Vector3((float)m_ctrlPlayer.m_dir * m_forcePlayerOn * 10f, m_forcePlayerOn * 15f, 0f));
				CreateCloudLandFX();
				if ((bool)m_sndLeave)
				{
					SoundMan.Play(m_sndLeave, base.transform.position);
				}
				return;
			}
			// Blocked above but open below pops the player straight up. Both timers are set to 2 s
			// so the cloud does not catch them again at once.
			if (upperBlocked && !lowerBlocked)
			{
				m_ignoreTriggerTimer = 2f;
				m_stopMoveTimer = 2f;
				m_ctrlPlayer.ReleaseFromObject(new Vector3(0f, m_forcePlayerOn * 5f, 0f));
				CreateCloudLandFX();
				if ((bool)m_sndLeave)
				{
					SoundMan.Play(m_sndLeave, base.transform.position);
				}
				return;
			}
		}
		// Only the press edge counts (current > 0, previous 0). The non-forever disable leaves the
		// cloud enabled, and m_prevCloud keeps this player from landing back on it.
		if (m_ctrlPlayer.m_currDig > 0f && m_ctrlPlayer.m_prevDig == 0f)
		{
			m_ignoreTriggerTimer = 0.5f;
			m_stopMoveTimer = 2f;
			m_ctrlPlayer.m_prevCloud = true;
			m_ctrlPlayer.ReleaseFromObject(new Vector3(0f, m_forcePlayerOn * 5f, 0f));
			DisableCloud(forever: false);
		}
		else if (g_Globals.m_gadget == Gadget.Wings && m_ctrlPlayer.m_currAction > 0f && m_ctrlPlayer.m_prevAction == 0f)
		{
			m_ignoreTriggerTimer = 0.5f;
			m_stopMoveTimer = 2f;
			m_ctrlPlayer.m_prevCloud = true;
			m_ctrlPlayer.ReleaseFromObject(new Vector3(0f, m_forcePlayerOn * 5f, 0f));
			DisableCloud(forever: false);
		}
		else if (!m_ctrlPlayer.m_activateJump && !(m_ctrlPlayer.m_jumpTimer > 0f))
		{
			Vector3 velocity = GetComponent<Rigidbody>().velocity;
			if (Mathf.Abs(velocity.x) > m_maxVel)
			{
				Vector3 velocity2 = GetComponent<Rigidbody>().velocity;
				if (velocity2.x > 0f)
				{
					GetComponent<Rigidbody>().velocity = new Vector3(m_maxVel, GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
				}
				else
				{
					GetComponent<Rigidbody>().velocity = new Vector3(0f - m_maxVel, GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
				}
			}
		}
		else
		{
			// A jump gives the cloud a short 0.1 s ignore window, then runs the gadget-specific
			// jump and releases upward with 20x force (2000 by default).
			m_ignoreTriggerTimer = 0.1f;
			if (g_Globals.m_gadget == Gadget.None)
			{
				m_ctrlPlayer.DoNoneJump();
			}
			else if (g_Globals.m_gadget == Gadget.Hook)
			{
				m_ctrlPlayer.DoHookJump();
			}
			m_ctrlPlayer.ReleaseFromObject(new Vector3(0f, m_forcePlayerOn * 20f, 0f));
		}
	}
}
