/*
 * Each frame after animation, aims at the world's player, or at the main camera when there is no
 * player instance. The aim point is pulled toward negative z, then a local rotation offset is
 * applied.
 */
using UnityEngine;

public class AnimLookAtPlayer : ControlBase
{
	// Members ///////////////////////////////////////////////////////////////
	public Vector3 m_adjustAngles;
	public float m_adjustDistance = 4.0f;
	
	// Methods ///////////////////////////////////////////////////////////////
	void LateUpdate() 
	{
		Vector3 lookAt = Camera.main.transform.position;
		if (m_world.m_playerInstance != null)
		{
			lookAt = m_world.m_playerInstance.transform.position;
		}
		// Example: a player at z 10 with the default 4 gives an aim point at z 6.
		lookAt.z -= m_adjustDistance;
		transform.LookAt(lookAt);
		transform.rotation = transform.rotation * Quaternion.Euler(m_adjustAngles);
	}
}
