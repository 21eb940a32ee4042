/*
 * Gives the object a physics knock-back and then removes it. Start disables any collider, adds a
 * Rigidbody if there is none and frees it, pushes it up, and sends it flying with a spin in the
 * two forward modes. It then schedules the object for destruction.
 */
using UnityEngine;

public class AnimDeath : MonoBehaviour 
{
	// Members ///////////////////////////////////////////////////////////////
	public AnimDeathMode m_mode;
	public float m_timeToDestroy = 4.0f;
	
	// Methods ///////////////////////////////////////////////////////////////
	void Start() 
	{
		if (GetComponent<Collider>())
		{
			GetComponent<Collider>().enabled = false;
		}

		if (GetComponent<Rigidbody>() == null)
		{
			gameObject.AddComponent<Rigidbody>();
		}

		// Constraints of 0 clear every freeze flag, so the body can move and rotate on all axes.
		GetComponent<Rigidbody>().constraints = 0;
		GetComponent<Rigidbody>().angularDrag = 1.0f;
		GetComponent<Rigidbody>().drag = 8.0f;
		GetComponent<Rigidbody>().useGravity = true;
		GetComponent<Rigidbody>().isKinematic = false;
		if (m_mode == AnimDeathMode.FallForward || m_mode == AnimDeathMode.FallForwardInverse)
		{
			// The forward modes add a -2000 z push on top of the upward 1000; the torque below
			// picks the spin direction.
			GetComponent<Rigidbody>().AddForce(new Vector3(0, 1000, -2000));
		}
		else
		{
			GetComponent<Rigidbody>().AddForce(new Vector3(0, 1000, 0));
		}

		if (m_mode == AnimDeathMode.FallForward)
		{
			GetComponent<Rigidbody>().AddRelativeTorque(new Vector3(-100, 0, 0));
		}
		else if (m_mode == AnimDeathMode.FallForwardInverse)
		{
			GetComponent<Rigidbody>().AddRelativeTorque(new Vector3(100, 0, 0));
		}

		// A zero or negative delay leaves the object in place after it falls.
		if (m_timeToDestroy > 0)
		{
			Destroy(gameObject, m_timeToDestroy);
		}
	}
}
