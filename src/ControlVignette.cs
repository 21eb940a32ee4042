/*
 * Plays scale and alpha curve animations on a vignette renderer and hides it when no animation is
 * running.
 */
using UnityEngine;

[System.Serializable]
public class VignetteAnim
{
	public AnimationCurve m_scale;
	public AnimationCurve m_alpha;
	
	/// <summary>
	/// Needs at least one key in each curve; returns the later of the two last key times.
	/// </summary>
	public float GetMaxTime()
	{
		Keyframe maxKeyframe = m_scale[m_scale.length-1];
		return Mathf.Max(maxKeyframe.time, m_alpha[m_alpha.length-1].time);
	}
}

public class ControlVignette : ControlBase
{
	public VignetteAnim[] m_animations;
	public float m_animDuration = 3f;
	
	public GameObject m_vignetteFix;
	
	int m_animIndex = -1;
	float m_animTime;
	bool m_ending;
	
	public void PlayVignette(int index, bool ending)
	{
		m_animIndex = index;
		m_animTime = 0f;
		
		// Seams fix
		m_vignetteFix.GetComponent<Renderer>().enabled = false;
		
		m_ending = ending;
	}
	
	void LateUpdate(){
		float dt = Time.deltaTime;
		if(m_animIndex >= 0) {
			m_animTime += dt;
			// A non-ending animation stops after m_animDuration, while an ending one keeps
			// rendering past it.
			if(m_animTime > m_animDuration && !m_ending) {
				m_animIndex = -1;
			} else {
				GetComponent<Renderer>().enabled = true;
				{// Seams FIX
					// This checks the scale from the previous frame, since the new scale is set
					// below.
					if (m_ending && transform.localScale.x <= 1.6f && transform.localScale.y <= 1.6f) {
						m_vignetteFix.GetComponent<Renderer>().enabled = true;
					}
				}
				// Progress is mapped onto the curve's time span; for example, with duration 3 and
				// max time 1, at 1.5 seconds the curve is read at 0.5.
				transform.localScale = Vector3.one * m_animations[m_animIndex].m_scale.Evaluate(m_animTime / m_animDuration * m_animations[m_animIndex].GetMaxTime());
				GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, m_animations[m_animIndex].m_alpha.Evaluate(m_animTime / m_animDuration * m_animations[m_animIndex].GetMaxTime()));
			}
		}
		// Also hides the renderer before the first PlayVignette call, since the index starts at
		// −1.
		if (m_animIndex < 0) {
			GetComponent<Renderer>().enabled = false;
		}
	}
}
