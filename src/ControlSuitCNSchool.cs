/*
 * Gives the player two attacks: a thrown bag normally and a dash when super. PrepareForAction
 * zeroes the action trigger and plays Action or ActionAlt to match. PerformAction spawns the
 * matching prefab under the world's entities root, launches it along the facing direction with the
 * player's velocity and sets a 0.25 action timer.
 */
using UnityEngine;

public class ControlSuitCNSchool : ControlSuit
{
	public Transform m_bagPrefab;
	public Transform m_dashPrefab;

	public override bool PrepareForAction(bool isSuper = false)
	{
		/// set action
		m_controlPlayer.m_actionTrigger = 0.0f;

		if (!isSuper && m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>())
			m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
		else
		if (isSuper && m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>())
			m_controlPlayer.m_visual.GetComponent<Animation>().Play("ActionAlt");

		return true;
	}
	
	/// func parameters: isSuper
	public override bool PerformAction(bool isSuper = false)
	{
		if (isSuper)
		{
			/// spawn dash
			Vector3 pos = transform.position;
			// The dash starts on a whole-number row.
			pos.y = Mathf.Round(pos.y);

			// The dash uses a fixed rotation rather than the prefab's own, flipped 180° about z
			// when facing left.
			Quaternion rot = Quaternion.Euler(0, -180, 90);
	        if (m_controlPlayer.m_dir == -1)
	            rot *= Quaternion.Euler(0, 0, 180);

			Transform dash = (Transform)GameObject.Instantiate(m_dashPrefab, pos, rot);
			dash.parent = m_world.m_entitiesRoot.transform;
	        
			// The owner is set directly as well as being passed to Launch.
			dash.GetComponent<ControlDash>().m_owner = m_controlPlayer;
			dash.GetComponent<ControlDash>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);

			m_controlPlayer.m_actionTimer = 0.25f;
			return true;
		}

		/// spawn bag
		Vector3 pos2 = transform.position;

		Quaternion rot2 = m_bagPrefab.transform.rotation;
		if (m_controlPlayer.m_dir == -1)
			rot2 *= Quaternion.Euler(0, 0, 180);

		Transform bag = (Transform)GameObject.Instantiate(m_bagPrefab, pos2, rot2);
		bag.parent = m_world.m_entitiesRoot.transform;

		/// collider with player
		Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), bag.GetComponent<Collider>(), true);

		/// let it fire
		bag.GetComponent<ControlBag>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);

		/// set action
		m_controlPlayer.m_actionTimer = 0.25f;
		return true;
	}
}
