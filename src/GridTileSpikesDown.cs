/*
 * A fixed tile that only supplies the world's downward-spike cube and tile prefabs.
 */
using UnityEngine;
public class GridTileSpikesDown : GridTile
{
	public GridTileSpikesDown(GridWorld world, GridPos gridPos) : base(world, gridPos)
	{
	}

	public override Transform GetCubePrefab() { return m_world.m_cubeSpikesDown; }
	public override Transform GetTilePrefab() { return m_world.m_tileSpikesDown; }
}
