/*
 * A movable crystal tile that takes two hits: the first only cracks it, and the second explodes
 * it. When it explodes and its cube exists, it awards m_givePoints as points through the world. It
 * kills what it lands on and breaks itself on landing, and Respawn clears the crack.
 */
using UnityEngine;
public class GridTileCrystal : GridTileMovable
{
	/// <summary>
	/// Hits taken since the last respawn; only 0 and 1 are reached, because the second hit explodes
	/// the tile instead of counting.
	/// </summary>
	private int m_hitCount;
	public int m_givePoints = 50;

	public GridTileCrystal(GridWorld world, GridPos gridPos) : base(world, gridPos)
	{
	}

	public override Transform GetCubePrefab() { return m_world.m_cubeCrystal; }
	public override Transform GetTilePrefab() { return m_world.m_tileCrystal; }

	public override void DoExplode()
	{
		if (m_world.m_fxTileCrystal != null)
		{
			Transform fx = Object.Instantiate(m_world.m_fxTileCrystal, m_gridPos.GridToVector3(), Quaternion.identity) as Transform;
			Object.Destroy(fx.gameObject, 3.0f);
		}

		SoundMan.Play(m_world.m_sound.m_breakCrystal, m_gridPos.GridToVector3());

		if (m_givePoints > 0 && m_cube != null)
			m_world.GiveRewards(PlumeType.Points, m_givePoints, m_cube.transform, 1, string.Empty);
		
		Destroy();
	}

	public override bool DoHit()
	{
		if (m_hitCount == 0)
		{
			SoundMan.Play(m_world.m_sound.m_tileCrack, m_gridPos.GridToVector3());
			
			if (m_cube != null)
				m_cube.BroadcastMessage("TileDamaged", SendMessageOptions.DontRequireReceiver);

			m_hitCount++;
			// True reports that the tile survived the hit; the second call returns false after
			// exploding.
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
		m_hitCount = 0;
	}
	
	public override bool KillOnLanding()
	{
		return true;
	}
	public override bool SelfDestroyOnLanding()
	{
		return true;
	}
}
