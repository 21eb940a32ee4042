/*
 * Animates a shine sprite with a slow spin, a pulsing scale, a circular drift around its start
 * position and a flashing alpha, each out of phase between instances.
 */
using UnityEngine;

public class ControlShine : MonoBehaviour {
	public float m_fxRadius = 0.1f;
	public float m_fxSpeed = 1f;
	public float m_fxScaleAmplitude = 0.1f;

	Vector3 m_originalScale;
	Vector3 m_originalPos;
	
	float m_timeRandAdd, m_timeRandMul;
	
	void Start () {
		// A random offset and a 0.8–1.2 rate keep instances out of phase with each other.
		m_timeRandAdd = Random.Range(0f,10000f);
		m_timeRandMul = Random.Range(0.8f, 1.2f);
		m_originalScale = transform.localScale;
		m_originalPos = transform.localPosition;
	}
	
	void Update () {
		float time = m_timeRandAdd + Time.time * m_timeRandMul * m_fxSpeed;
		
		transform.localRotation = Quaternion.AngleAxis(time * 360f * 0.05f, Vector3.forward);

		// With amplitude A the factor spans 1 − 1.5A to 1 + 0.5A; for A = 0.1 that is 0.85 to
		// 1.05.
		transform.localScale = m_originalScale * (1f - m_fxScaleAmplitude * 0.5f + m_fxScaleAmplitude * Mathf.Sin(time * Mathf.PI * 8f));
		
		transform.localPosition = m_originalPos + new Vector3(m_fxRadius * Mathf.Sin(time * Mathf.PI * 1f), m_fxRadius * Mathf.Cos(time * Mathf.PI * 1f), 0f);
		
		// Alpha is a cosine clamped at zero, so the shine is visible for half of each time unit.
		GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1f, 1f, 1f, Mathf.Max(0f, Mathf.Cos(time * Mathf.PI * 2f))));
	}
}
