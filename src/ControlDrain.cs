/*
 * Each fixed step, a drain tile removes water from a point 0.4 above itself. It shows its "full"
 * visual while water was drained within the last 2.5 s and its "empty" visual otherwise. The tile
 * and both visuals are looked up lazily until found.
 */
using UnityEngine;

public class ControlDrain : ControlBase
{
	[HideInInspector]
	public GridTile m_tile;

	private Transform m_visualDrainFull;

	private Transform m_visualDrainEmpty;

	private float m_flowingTimer;

	private void FixedUpdate()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		if (m_tile == null)
		{
			m_tile = m_world.FindTile(base.transform);
		}
		if (m_visualDrainFull == null && m_tile != null && m_tile.m_cube != null)
		{
			m_visualDrainFull = FindTransform("Tile_DrainFull", m_tile.m_cube);
		}
		if (m_visualDrainEmpty == null && m_tile != null && m_tile.m_cube != null)
		{
			m_visualDrainEmpty = FindTransform("Tile_DrainEmpty", m_tile.m_cube);
		}
		// Any amount above 0.01 restarts the 2.5 s flowing window.
		if ((bool)m_world.m_waterSim && m_world.m_waterSim.DrainWater(base.transform.position + new Vector3(0f, 0.4f, 0f)) > 0.01f)
		{
			m_flowingTimer = 2.5f;
		}
		// The timer keeps decaying until both visuals are found, so the state is already correct
		// once they appear.
		if (m_visualDrainFull == null || m_visualDrainEmpty == null)
		{
			m_flowingTimer -= fixedDeltaTime;
			return;
		}
		// SetActive is only called when the state actually differs.
		if (m_flowingTimer <= 0f)
		{
			if (m_visualDrainFull.gameObject.activeSelf)
			{
				m_visualDrainFull.gameObject.SetActive(false);
			}
			if (!m_visualDrainEmpty.gameObject.activeSelf)
			{
				m_visualDrainEmpty.gameObject.SetActive(true);
			}
		}
		else
		{
			if (!m_visualDrainFull.gameObject.activeSelf)
			{
				m_visualDrainFull.gameObject.SetActive(true);
			}
			if (m_visualDrainEmpty.gameObject.activeSelf)
			{
				m_visualDrainEmpty.gameObject.SetActive(false);
			}
		}
		m_flowingTimer -= fixedDeltaTime;
	}
}
