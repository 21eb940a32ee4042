/*
 * Base class for trap effects; subclasses override the empty ApplyTrapFX hook.
 */
using UnityEngine;

public class ControlTrapFX : MonoBehaviour
{
	public Transform m_visual;
	
	public virtual void ApplyTrapFX(ControlEnemy enemy)
	{
	}
}
