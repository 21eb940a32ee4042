/*
 * A spike tile that stays put until the first occupied cell in its column past its own row is a
 * player-owned temporary tile. It then sets its fall timer and runs the movable update. It cannot
 * die and takes two hits, the first only cracking it. It kills on landing and destroys itself
 * there, and Respawn clears both the detection and the hits.
 */
using UnityEngine;
public class GridTileSpikesDownFall : GridTileMovable
{
	private bool m_detectedPlayer;
	private int m_hitCount;
	
	public GridTileSpikesDownFall(GridWorld world, GridPos gridPos) : base(world, gridPos)
	{
	}
	
	public override Transform GetCubePrefab() { return m_world.m_cubeSpikesDown; }
	public override Transform GetTilePrefab() { return m_world.m_tileSpikesDown; }
	
	public override bool CanDie()
	{
		return false;
	}

	public override bool KillOnLanding()
	{
		return true;
	}
	public override bool SelfDestroyOnLanding()
	{
		return true;
	}
	
	public override void DoExplode()
	{
		if (m_world.m_fxTileBoulder != null)
		{
			Transform fx = Object.Instantiate(m_world.m_fxTileSpikeDown, m_gridPos.GridToVector3(), Quaternion.identity) as Transform;
			Object.Destroy(fx.gameObject, 3.0f);
		}
		
		SoundMan.Play(m_world.m_sound.m_breakBoulder, m_gridPos.GridToVector3());
		
		Destroy();
	}
	
	public override bool DoHit()
	{
		if (m_hitCount == 0)
		{
			SoundMan.Play(m_world.m_sound.m_breakBoulder, m_gridPos.GridToVector3());
			
			if (m_cube != null)
				m_cube.BroadcastMessage("TileDamaged", SendMessageOptions.DontRequireReceiver);
			
			m_hitCount++;
			return true;
		}
		else
		{
			DoExplode();
			return false;
		}
	}
	
	public override void Respawn()
	{
		base.Respawn();
		m_detectedPlayer = false;
		m_hitCount = 0;
	}
	
	public override void Update()
	{
		if (m_detectedPlayer == false)
		{
			// The scan stops at the first non-null tile, so any tile in between shields the player
			// from detection.
			for (int i = m_gridPos.y + 1; i < m_world.m_gridH; i++)
			{
				GridTile tile = m_world.GetTile(new GridPos(m_gridPos.x, i));

				if (tile != null)
				{
					if (tile is GridTileTemp && ((tile as GridTileTemp).m_owner && (tile as GridTileTemp).m_owner is ControlPlayer))
					{
						m_fallTimer = m_fallWaitTime;
						// Detection latches: once it is set, the scan is skipped and base.Update
						// runs on every call until Respawn.
						m_detectedPlayer = true;
					}

					break;  // break cause the first non-null tile is the closest one
				}
			}
		}
		
		if (m_detectedPlayer)
		{
			base.Update();
		}
	}
}
