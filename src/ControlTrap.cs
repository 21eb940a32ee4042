/*
 * Base for trap projectiles; it adds only a prefab field for a capture effect.
 */
using UnityEngine;

public class ControlTrap : ControlProjectile 
{
	public Transform m_trapCapturedFX;

	public ControlTrap () {

	}
}
