/*
 * A fixed tile that only supplies the world's upward-spike cube and tile prefabs.
 */
using UnityEngine;
public class GridTileSpikesUp : GridTile
{
	public GridTileSpikesUp(GridWorld world, GridPos gridPos) : base(world, gridPos)
	{
	}

	public override Transform GetCubePrefab() { return m_world.m_cubeSpikesUp; }
	public override Transform GetTilePrefab() { return m_world.m_tileSpikesUp; }
}
