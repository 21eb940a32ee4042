/*
 * Base component for a player's suit. Init copies the world and sound references from the owning
 * player, and subclasses override PrepareForAction and PerformAction, which here do nothing and
 * return false. The shared electric helpers cast rays along the player's facing direction and
 * damage the first stone or enemy struck. Each enemy killed starts DoElectricityCircle, which
 * recurses outward from every new victim. A static shock counter is stamped on struck objects, and
 * objects already carrying the current value are skipped, so one shock does not process the same
 * target repeatedly.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControlSuit : MonoBehaviour
{
	protected GridWorld m_world;
	protected SoundMan m_sound;
	protected ControlPlayer m_controlPlayer;
	protected int m_actionCount;
	/// <summary>
	/// Placeholder tile that the bomb suit reserves between PrepareForAction and PerformAction;
	/// while it is non-null the bomb suit refuses to prepare again.
	/// </summary>
	protected GridTileTemp m_bombTempTile;
	/// <summary>
	/// Set during a floating-bomb prepare: true places the bomb in the player's own cell, false
	/// places it one cell ahead.
	/// </summary>
	protected bool m_bombDropOverPlayer;
	/// <summary>
	/// Floating bombs pending; the bomb suit increments it when arranging one, refuses another
	/// while it is above zero, and decrements it when an armed floating drop is aborted.
	/// </summary>
	[HideInInspector]
	public int m_floatingBombs;

	/// <summary>
	/// When false, the shot's ray mask also includes 1024 and players are checked. The wrap pass
	/// clears it before recursing, so the second shot cannot wrap again.
	/// </summary>
	protected bool m_electricWrap = true;
	/// <summary>
	/// Static, so every suit instance compares against the same value when deciding whether a
	/// target was already shocked.
	/// </summary>
	protected static int m_globalShockCounter;

	/// <summary>
	/// Must run before any action or electric helper, because they all dereference the player,
	/// world and sound references set here.
	/// </summary>
	public void Init(ControlPlayer controlPlayer)
	{
		m_controlPlayer = controlPlayer;
		m_world = controlPlayer.m_world;
		m_sound = controlPlayer.m_sound;
	}


	/// <summary>
	/// Destroys a pending bomb placeholder and drops the reference.
	/// </summary>
	void OnDestroy()
	{
		if (m_bombTempTile != null)
		{
			m_bombTempTile.Destroy();
			m_bombTempTile = null;
		}
	}

	public virtual void CancelAction()
	{
	}

	/// <summary>
	/// The default returns false; each subclass here returns true when it accepts the action.
	/// </summary>
	public virtual bool PrepareForAction(bool isSuper = false)
	{
		return false;
	}

	public virtual bool PerformAction(bool isSuper = false)
	{
		return false;
	}


	/// <summary>
	/// With doRaycast, the target point is pulled in to the first hit along the segment, so the
	/// bolt stops at an obstacle. Each call in these suits passes false, so the given target point
	/// is used.
	/// </summary>
	protected void CreateElectricBolt(Collider srcCollider, Vector3 srcPos, Collider tgtCollider, Vector3 tgtPos, bool doRaycast)
	{
        if (doRaycast)
		{
			Vector3 diff = tgtPos - srcPos;
			RaycastHit hit;
			// The max distance is the segment length, so only hits between source and target
			// count.
			if (Physics.Raycast(srcPos, diff, out hit, diff.magnitude, 6291457))
			{
				tgtPos = hit.point;
			}
        }

        /// we create two planes
        for (int i = 0; i < 2; i++) {
            // The planes spawn at the suit's own position; AnimPlaneRay receives the real end
            // points and colliders.
            GameObject go = (GameObject) GameObject.Instantiate (m_controlPlayer.m_prefabPlaneShock.gameObject, transform.position, Quaternion.identity);
            AnimPlaneRay anim = go.GetComponent<AnimPlaneRay> ();
            go.GetComponent<Renderer> ().material = m_controlPlayer.m_matLightning;
			anim.m_srcCollider = srcCollider;
            anim.m_srcPos = srcPos;
			anim.m_tgtCollider = tgtCollider;
			anim.m_tgtPos = tgtPos;
            // The two planes start half a cycle apart and run at opposite speeds (-0.2 and 0.25),
            // so they don't animate in step.
            anim.m_frame = 0.5f*i;
            anim.m_speed = (i > 0)? 0.25f : -0.2f;
            anim.ConfigurePlane ();
        }
	}

	/// <summary>
	/// Returns the kills the shot caused, including chained kills from DoElectricityCircle and from
	/// the wrap pass. Stones are only pushed or hit once here, while each enemy that dies spreads
	/// the shock further.
	/// </summary>
	protected int DoElectricityShoot(Collider col, Vector3 startPos)
	{
		int killedCount = 0;
		int effectsCreated = 0;

		int hitCount = 0;
		Vector3 hitPoint = Vector3.zero;
		// Each pass casts from startPos along x with sign m_dir for up to 10 units. hitCount sums
		// the hits over all passes, and hitPoint is kept only from the middle pass (i == 0).
		for (int i = -1; i <= 1; i++)
		{
			int mask = 14713601;					// HIGHT WALLS NOT ALLOWED!! (otherwise the electric hits happen and no wrap would be possible through walls)

			if (!m_electricWrap)
                mask = mask | 1024;	// disable ignore layers

			RaycastHit hit;
			if (Physics.Raycast(startPos, new Vector3(m_controlPlayer.m_dir, 0, 0), out hit, 10, mask))
			{
				hitCount++;
				if (i == 0)
					hitPoint = hit.point;

				/// hit stone
				ControlStone stone = hit.collider.GetComponent<ControlStone>();
				if (stone != null)
				{
					// Stones already stamped with the current counter are skipped, so later passes
					// do not hit them again.
					if (stone.m_shockCounter != m_globalShockCounter)
					{
						/// push it around (only crates!)
						if (stone.m_tile != null && stone.m_tile.CanPush() && stone.m_tile is GridTileCrate && m_controlPlayer.m_onGround)
							stone.m_tile.DoPush(m_controlPlayer.m_dir == 1 ? TilePush.Right : TilePush.Left, true);

						/// hit it (only if we can die!)

						if (stone.m_tile != null && stone.m_tile.CanDie() && stone.m_shockCounter != m_globalShockCounter)
						{
							// The stamp is set before DoHit, so a nested shock within the same
							// counter ignores this stone.
							stone.m_shockCounter = m_globalShockCounter;
                            
							Console.Log("Electric bold found: " + stone.name);
							// A single DoHit; it counts as a kill only when it returns true.
							if (stone.m_tile.DoHit())
								++killedCount;

							CreateElectricBolt(col, startPos, stone.GetComponent<Collider>(), stone.GetComponent<Collider>().bounds.center, false);
							++effectsCreated;
						}
					}
				}
				else
				{
					bool handled = false;
					// Players are checked only once wrapping is off. An electric-suited player
					// gets m_doSuperElectricTimer instead of the enemy handling below.
					if (!m_electricWrap)
					{
						// is player: no wrap allowed
						ControlPlayer player = hit.collider.gameObject.GetComponent<ControlPlayer>();
						if (player)
						{
							if (player.m_controlSuit is ControlSuitElectric)
							{
								player.m_doSuperElectricTimer = 0.25f;	// does hurt the player but charge his suit (magnetic field induction)
								handled = true;
							}
						}
					}

					if (!handled)
					{
						ControlBase enemy = hit.collider.gameObject.GetComponent<ControlBase>();
						if (enemy != null && enemy.m_shockCounter != m_globalShockCounter)
						{
							enemy.m_shockCounter = m_globalShockCounter;

							Console.Log("Electric bold found: " + enemy.name);
							// Die returning more than zero means the enemy actually died. Only
							// then are a bolt drawn, a kill counted and the chain started.
							if (enemy.Die(DieMode.Shock, this) > 0)
							{
								CreateElectricBolt(col, startPos, enemy.GetComponent<Collider>(), enemy.GetComponent<Collider>().bounds.center, false);
								++effectsCreated;
								++killedCount;

								// The chain starts from the killed enemy's collider with
								// half-extents 4 on x and 3 on y, so kills cascade outward from
								// it.
								killedCount += DoElectricityCircle(enemy.GetComponent<Collider>(), 4, 3);	// default values
							}
						}
					}
				}
			}
		}

		/// fix hit point
		if (hitCount == 0)
		{
			// With no hit at all, the bolt ends at x = 4 * m_dir with startPos's y and z; for
			// example, facing left gives x = -4.
			hitPoint = startPos;
			hitPoint.x = 4 * m_controlPlayer.m_dir;

			if (m_electricWrap)
			{
				// The flag is cleared before recursing, so the second shot, fired from x = -4 *
				// m_dir in the same direction with no source collider, cannot wrap again.
				m_electricWrap = false;

				/// cast for the other side
				killedCount += DoElectricityShoot(null, new Vector3(-4 * m_controlPlayer.m_dir, startPos.y, startPos.z));
			}
		}

		/// create fx
		if (effectsCreated == 0)
		{
			// A free-standing bolt to hitPoint is drawn only when no target received its own bolt.
			CreateElectricBolt(col, startPos, null, hitPoint, false);
		}

		return killedCount;
	}

	/// <summary>
	/// Collects colliders whose centres lie within radiusX on x, radiusY on y and 1 on z of
	/// shockPos's centre. The candidates come from a sphere of radius sqrt(radiusX² + radiusY²),
	/// which encloses that box; 4 and 3 give a radius of 5. Targets are handled nearest first, and
	/// any with something in the way are skipped. Each kill recurses from the victim with the same
	/// box, and the method returns the total kills.
	/// </summary>
	protected int DoElectricityCircle(Collider shockPos, float radiusX, float radiusY, bool hitStone = false)
	{
		int killedCount = 0;

		List<Collider> allCol = new List<Collider>();
		Collider[] cols;
		if (hitStone)
		{
			int mask = 14713601;
			// The layer mask applies only when stones may be hit; otherwise the sphere queries
			// every layer.
			cols = Physics.OverlapSphere(shockPos.bounds.center, Mathf.Sqrt(radiusX*radiusX + radiusY*radiusY), mask);
		}
		else
		{
			cols = Physics.OverlapSphere(shockPos.bounds.center, Mathf.Sqrt(radiusX*radiusX + radiusY*radiusY));
		}

		for (int i = 0; i < cols.Length; i++)
		{
			Collider col = cols[i];

			// The sphere also covers the box corners and beyond, so this test trims the results to
			// the rectangle.
			if (Mathf.Abs(col.bounds.center.x - shockPos.bounds.center.x) <= radiusX &&
				Mathf.Abs(col.bounds.center.y - shockPos.bounds.center.y) <= radiusY && Mathf.Abs(col.bounds.center.z - shockPos.bounds.center.z) <= 1)
					allCol.Add(col);
		}

		/// sort it
		allCol.Sort(delegate(Collider c1, Collider c2)
		{
			float d1 = Vector3.Distance(c1.bounds.center, shockPos.bounds.center);
			float d2 = Vector3.Distance(c2.bounds.center, shockPos.bounds.center);
			if (d1 < d2)
			{
				return -1;
			}
			else if (d1 > d2)
			{
				return 1;
			}
			else 
			{
				return 0;
			}
		});

		/// hit it
		foreach (Collider col in allCol)
		{
			ControlBase controlBase = col.gameObject.GetComponent<ControlBase>();
			if (controlBase != null && controlBase.m_shockCounter != m_globalShockCounter)
			{
				/// skip
				if (controlBase is ControlPlayer || (controlBase is ControlStone && !hitStone) || !controlBase.GetComponent<Collider>())
					continue;

				// These boss types receive Die before the line-of-sight test, so a blocked view
				// does not spare them.
				if (controlBase is ControlBossW8WeakPoint || controlBase is ControlBossW1)
				{
					controlBase.Die(DieMode.Shock, this);
				}
				
				/// check if it can see the smasher alive (no killed corners)
				RaycastHit hit;
				// Any hit on mask 6291457 between the two centres counts as blocked, and the
				// target is skipped via continue. The only thing that can still happen in this
				// branch is a stone being struck when hitStone is set and the ray hit that stone
				// itself.
				if (Physics.Raycast(shockPos.bounds.center, (controlBase.GetComponent<Collider>().bounds.center - shockPos.bounds.center), out hit, 
					  (controlBase.GetComponent<Collider>().bounds.center - shockPos.bounds.center).magnitude, 6291457))
				{
					/// stone?
					if (hitStone && controlBase is ControlStone && hit.collider == controlBase.GetComponent<Collider>())
					{
						ControlStone stone = (ControlStone)controlBase;
						if (stone != null && stone.m_shockCounter != m_globalShockCounter)
						{
							/// hit it
							if (stone.m_tile != null && stone.m_tile.CanDie() && stone.m_shockCounter != m_globalShockCounter)
							{
								stone.m_shockCounter = m_globalShockCounter;
								
								/// rest takes multi lives
								while (stone.m_tile.DoHit())
									++killedCount;

								// This bolt starts at the suit itself, not at shockPos.
								CreateElectricBolt(GetComponent<Collider>(), transform.position, stone.GetComponent<Collider>(), stone.GetComponent<Collider>().bounds.center, false);
							}
						}
					}
					/// no more line of sight
					/// -> blocked
					continue;
				}
				
				/// attack
				controlBase.m_shockCounter = m_globalShockCounter;
				int died = controlBase.Die(DieMode.Shock, this);
				if (died > 0)
				{
					CreateElectricBolt(shockPos, shockPos.bounds.center, controlBase.GetComponent<Collider>(), controlBase.GetComponent<Collider>().bounds.center, false);

					// The recursion uses the default hitStone false, so chained shocks never hit
					// stones. Stamping each victim keeps the recursion from revisiting them.
					died += DoElectricityCircle(controlBase.GetComponent<Collider>(), radiusX, radiusY);
				}
				killedCount += died;
			}
		}

		return killedCount;
	}
}
