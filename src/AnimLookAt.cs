/*
 * Each frame after animation, aims this transform at the target, then applies m_adjustAngles as a
 * local-space rotation offset.
 */
using UnityEngine;

public class AnimLookAt : MonoBehaviour
{
	// Members ///////////////////////////////////////////////////////////////
	public Transform m_lookAt;
	public Vector3 m_adjustAngles;
	
	// Methods ///////////////////////////////////////////////////////////////
	void LateUpdate() 
	{
		transform.LookAt(m_lookAt.transform.position);
		transform.rotation = transform.rotation * Quaternion.Euler(m_adjustAngles);
	}
}
