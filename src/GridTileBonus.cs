/*
 * A GridTileEarth subclass that draws the world's bonus cube and tile prefabs without a rotated
 * visual. On explosion it shows an optional effect, plays the boulder break sound and removes
 * itself. NewBonus only bundles a prefab, a star count, a position and an orb flag.
 */
using UnityEngine;

public class GridTileBonus : GridTileEarth
{
	public GridTileBonus(GridWorld world, GridPos gridPos) : base(world, gridPos)
	{
	}

	public override Transform GetCubePrefab() { return m_world.m_cubeBonus; }
	public override Transform GetTilePrefab() { return m_world.m_tileBonus; }

	public override bool RotatedVisual()
	{
		return false;
	}

	public override void DoExplode()
	{
		if (m_world.m_fxTileBonus != null)
		{
			Transform fx = Object.Instantiate(m_world.m_fxTileBonus, m_gridPos.GridToVector3(), Quaternion.identity) as Transform;
			// The effect object is destroyed three seconds after it spawns.
			Object.Destroy(fx.gameObject, 3.0f);
		}
		
		SoundMan.Play(m_world.m_sound.m_breakBoulder, m_gridPos.GridToVector3());
		
		Destroy();
	}
}

public class NewBonus
{
	public Transform m_bonusPrefab;
	public int m_bonusStarNum;
	public Vector3 m_pos;
	public bool m_isOrb;
	
	public NewBonus(Transform bonusPrefab, int bonusStarNum, Vector3 pos, bool isOrb)
	{
		m_bonusPrefab = bonusPrefab;
		m_bonusStarNum = bonusStarNum;
		m_pos = pos;
		m_isOrb = isOrb;
	}
}
