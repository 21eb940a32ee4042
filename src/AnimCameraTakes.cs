/*
 * Drives a camera from a list of timed takes. Each frame, after animation has updated, it reads
 * the playback time of the object's legacy Animation or its Animator. It then snaps the camera to
 * the pose and field of view of the take whose start time has passed.
 */
using UnityEngine;

public class AnimCameraTakes : MonoBehaviour 
{
	public Camera m_targetCamera;
	public CameraTake[] m_cameraTakes;

	Animator m_animator = null;
	
	// Use this for initialization
	void Start () 
	{
		m_animator = (Animator) GetComponent (typeof(Animator));
	}
	
	// Called once per frame, after all Update calls
	void LateUpdate () 
	{
		if (GetComponent ("Animation") == null
			&& m_animator == null) return;

		if (GetComponent ("Animation") != null)
		{
			foreach (AnimationState state in GetComponent<Animation>())
			{ 
				if (state.enabled == false) continue;
					
				float time = state.time;

				foreach (CameraTake take in m_cameraTakes) 
				{
					// Every passed take is applied in array order, so the last one wins: takes at
					// 1, 3 and 5 s at time 4 s leave the 3 s take on the camera.
					if (time > take.m_seconds) 
					{
						m_targetCamera.transform.position = take.m_pivot.position;
						// Only the legacy path turns the pivot 180° about Y.
						m_targetCamera.transform.rotation = take.m_pivot.rotation * Quaternion.Euler(0, 180, 0);
						m_targetCamera.fieldOfView = take.m_FOV * UIAppleFixer.GetCameraAnimMultiplierFOV ();
					}
				}
			}

		}else if (m_animator != null)
		{
			AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);

			// On looping states normalizedTime keeps growing past 1, so a 4 s clip at 1.5 gives 6
			// s.
			float time = info.length * info.normalizedTime;
			
			foreach (CameraTake take in m_cameraTakes) 
			{
				if (time > take.m_seconds) 
				{
					m_targetCamera.transform.position = take.m_pivot.position;
					m_targetCamera.transform.rotation = take.m_pivot.rotation;
					m_targetCamera.fieldOfView = take.m_FOV * UIAppleFixer.GetCameraAnimMultiplierFOV ();
				}
			}
		}
	}
}
