/*
 * Fires an arrow in two steps. PrepareForAction zeroes the player's action trigger and plays the
 * Action clip when the visual has an Animation. PerformAction then spawns the normal or super
 * arrow at the player's position and launches it along the facing direction, passing the player's
 * current velocity.
 */
using UnityEngine;

public class ControlSuitArrow : ControlSuit
{
	public Transform m_arrowPrefab;
	public Transform m_arrowSuperPrefab;

	public override bool PrepareForAction(bool isSuper = false)
	{
		/// set action
		m_controlPlayer.m_actionTrigger = 0.0f;

		if (m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>())
			m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");

		return true;
	}

	/// func parameters: isSuper
	public override bool PerformAction(bool isSuper = false)
	{
		/// spawn arrow
        Vector3 pos = transform.position;
		Quaternion rot = m_arrowPrefab.transform.rotation;
		// Facing left turns the prefab's own rotation 180° about z, so the arrow points the other
		// way.
		if (m_controlPlayer.m_dir == -1)
			rot *= Quaternion.Euler(0, 0, 180);
        
		Transform tr;
		if (!isSuper)
			tr = (Transform)GameObject.Instantiate(m_arrowPrefab, pos, rot);
		else
			tr = (Transform)GameObject.Instantiate(m_arrowSuperPrefab, pos, rot);

		// Parented under the world's entities root rather than the player, so it moves
		// independently.
		tr.parent = m_world.m_entitiesRoot.transform;
        
		/// collider with player
		Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), tr.GetComponent<Collider>(), true);
        
        /// let it fire (check its direction for explosion direction)
        tr.GetComponent<ControlArrow>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);

		/// set action
		m_controlPlayer.m_actionTimer = 0.5f;

		return true;
	}
}
