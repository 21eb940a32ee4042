/*
 * Keeps this object at a fixed offset from a target, and reapplies the position at start, at every
 * physics step and in every frame.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour 
{
	public Transform m_follow;
	public Vector3 m_delta = Vector3.zero;

	
	void Start () 
	{
		// With no target set, the object stays where it is.
		if (m_follow != null)
		{
			this.transform.position = m_follow.transform.position + m_delta;
		}	
	}
	
	void FixedUpdate () 
	{
		if (m_follow != null)
		{
			this.transform.position = m_follow.transform.position + m_delta;
		}	
	}

	void Update () 
	{
		if (m_follow != null)
		{
			this.transform.position = m_follow.transform.position + m_delta;
		}	
	}
}
