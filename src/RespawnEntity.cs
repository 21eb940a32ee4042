using UnityEngine;

/// <summary>
/// Remembers what to respawn and where; m_currInstance points at the live copy so a second one is
/// not created.
/// </summary>
public class RespawnEntity
{
	public Transform m_currInstance; // singleton to avoid duplication
	public Transform m_prefab;		 // resource to instantiate
	public Vector3 m_initPos;		// initial position
	
	public RespawnEntity(Transform currInstance, Transform prefab, Vector3 initPos)
	{
		m_currInstance = currInstance;
		m_prefab = prefab;
		m_initPos = initPos;
	}
}
