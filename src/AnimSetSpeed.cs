/*
 * Forces every legacy animation state on the object to m_animSpeed at start and again each frame,
 * so field changes apply live.
 */
using UnityEngine;

public class AnimSetSpeed : MonoBehaviour 
{
	// Members ///////////////////////////////////////////////////////////////
	public float m_animSpeed = 1.0f;
	
	// Methods ///////////////////////////////////////////////////////////////
	void UpdateAnimSpeed() 
	{
		if (GetComponent<Animation>())
		{
			foreach (AnimationState animState in GetComponent<Animation>())
			{
				animState.speed = m_animSpeed;
			}
		}
	}
	
	// Use this for initialization
	void Start() 
	{
		UpdateAnimSpeed();
	}

	void Update() 
	{
		UpdateAnimSpeed();
	}
}
