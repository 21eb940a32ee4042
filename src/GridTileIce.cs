/*
 * Ice blocks that break on any hit or dig and crush controls when they land. Landed searches
 * colliders around the cell under the tile and kills each control in reach, except stones that
 * carry ice. If the summed Die results are positive, the tile is set falling again. A player whose
 * m_isSuperTimer is not negative breaks the ice instead, when CanDie allows it. GridTileIcePlayer
 * changes only the prefabs, the effect and the sound.
 */
using UnityEngine;

public class GridTileIce : GridTileMovable
{
	public bool m_isSuperIce;

	public GridTileIce(GridWorld world, GridPos gridPos, bool isSuperIce = false) : base(world, gridPos)
	{
		m_isSuperIce = isSuperIce;
	}

	public override Transform GetCubePrefab() { return m_world.m_cubeIce; }
	public override Transform GetTilePrefab() { return m_world.m_tileIce; }

	public override void DoExplode()
	{
		if (m_world.m_fxTileIce != null)
		{
			Transform fx = Object.Instantiate(m_world.m_fxTileIce, m_gridPos.GridToVector3(), Quaternion.identity) as Transform;
			Object.Destroy(fx.gameObject, 3.0f);
		}

		SoundMan.Play(m_world.m_sound.m_breakIce, m_gridPos.GridToVector3());

		Destroy();
	}

	public override void Landed()
	{
		if (KillOnLanding())
		{
			int bulletCount = 0;

			Vector3 pos = m_gridPos.GridToVector3() + new Vector3(0, -1, 0);
			float fallRadius = 0.45f;
			
			// 8 is only the search radius; the real reach test follows. A control counts when it
			// is within 0.45 plus its m_damageHitRadius of the point, so a radius of 0.3 gives
			// 0.75.
			foreach (Collider hit in Physics.OverlapSphere(pos, 8.0f))
			{
				ControlBase control = hit.gameObject.GetComponent<ControlBase>();
				
				if (control != null && Vector3.Distance(pos, control.transform.position) <= fallRadius + control.m_damageHitRadius)
				{
					if (CanDie() && !SelfDestroyOnLanding() && control is ControlPlayer && (control as ControlPlayer).m_isSuperTimer >= 0)
					{
						DoExplode();
						// The loop stops here, so controls not yet visited are not killed.
						break;
					}

					bool doNotDie = control is ControlStone && (control as ControlStone).m_tile is GridTileIce;

					if (!doNotDie)
					{
						bulletCount += control.Die(DieMode.SmashTile, this);
					}
				}
			}
			
			if (bulletCount > 0)
			{
				m_move = TileMove.Fall;
				
				SoundMan.Play(m_world.m_sound.m_landStone, m_gridPos.GridToVector3());
			}
		}
		
		if (SelfDestroyOnLanding())
		{
			DoExplode();
		}
		
		// This only raises the high-frequency camera shake to at least 0.5; it never lowers a
		// stronger shake.
		m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
	}

	public override bool DoHit()
	{
		DoExplode();
		return false;
	}

	public override bool KillOnLanding()
	{
		return true;
	}
	public override bool SelfDestroyOnLanding()
	{
		return false;
	}


	public override bool CanDig()
	{
		return true;   // it returns true even if it is dead
	}
	public override bool DoDig()
	{
		// Only a live tile breaks, so digging a dead one reports false to tell callers nothing was
		// dug.
		if (m_alive)
		{
			DoExplode();
			return true;
		}
		else
		{
			return false;  // it was dead already before we hit it
		}
	}


	public override bool BlockWater()
	{
		return false;
	}
}

public class GridTileIcePlayer : GridTileIce
{
	public GridTileIcePlayer(GridWorld world, GridPos gridPos, bool isSuperIce = false) : base(world, gridPos, isSuperIce)
	{
	}

	public override Transform GetCubePrefab() { return m_world.m_cubeIcePlayer; }
	public override Transform GetTilePrefab() { return m_world.m_tileIcePlayer; }

	public override void DoExplode()
	{
		if (m_world.m_fxTileIce != null)
		{
			Transform fx = Object.Instantiate(m_world.m_fxTileIcePlayer, m_gridPos.GridToVector3(), Quaternion.identity) as Transform;
			Object.Destroy(fx.gameObject, 3.0f);
		}
		
		SoundMan.Play(m_world.m_sound.m_breakIcePlayer, m_gridPos.GridToVector3());
		
		Destroy();
	}
}
