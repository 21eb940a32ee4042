/*
 * Ice sitting in water schedules its own explosion after a random 0–3 s delay. This happens once
 * its cell has no water or water rises above it. A tile smash or hook hit explodes it at once.
 */
using UnityEngine;

public class ControlFrozenWater : ControlBase
{
	private float m_timerToExplode = -1f;

	[HideInInspector]
	public GridTile m_tile;

	private void FixedUpdate()
	{
		// A negative timer means no explosion is scheduled yet.
		if (m_timerToExplode < 0f)
		{
			if (m_tile == null)
			{
				m_tile = m_world.FindTile(base.transform);
			}
			if (m_tile != null && (bool)m_world.m_waterSim && (!m_world.m_waterSim.TestWaterAtPosition(base.transform.position) || m_world.m_waterSim.TestWaterAtPosition(base.transform.position + new Vector3(0f, 1f, 0f))))
			{
				m_timerToExplode = UnityEngine.Random.Range(0f, 3f);
			}
		}
		else
		{
			m_timerToExplode -= Time.fixedDeltaTime;
			if (m_timerToExplode < 0f)
			{
				m_tile.DoExplode();
				base.enabled = false;
			}
		}
	}

	/// <summary>
	/// Returns 1 only when it handled the death by exploding its tile.
	/// </summary>
	public override int Die(DieMode mode, object caller)
	{
		if ((mode == DieMode.SmashTile || mode == DieMode.Hook) && m_tile != null)
		{
			m_tile.DoExplode();
			return 1;
		}
		return 0;
	}
}
