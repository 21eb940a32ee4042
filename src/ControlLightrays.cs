/*
 * Oscillates this transform's z rotation, x/y scale and x position around the pose captured in
 * Start. Each of the three runs on its own sine wave with its own amplitude, speed and time
 * offset.
 */
using UnityEngine;

public class ControlLightrays : MonoBehaviour {
	public float m_rotAngle = 1f;
	public float m_rotTimeMul = 1f, m_rotTimeAdd;
	public float m_scaleAmount = 1f;
	public float m_scaleTimeMul = 1f, m_scaleTimeAdd;
	public float m_posAmount = 1f;
	public float m_posTimeMul = 1f, m_posTimeAdd;
	
	Vector3 m_originalPos;
	Vector3 m_originalScale;
	Quaternion m_originalRot;
	
	void Start () {
		m_originalRot = transform.localRotation;
		m_originalScale = transform.localScale;
		m_originalPos = transform.localPosition;
	}
	
	void Update () {
		float rotTime = (Time.time + m_rotTimeAdd) * m_rotTimeMul;
		// Sin(t·π) has a period of 2, so with m_rotTimeMul at 1 the rays swing ±m_rotAngle degrees
		// once every two seconds.
		transform.localRotation = m_originalRot * Quaternion.Euler(0f, 0f, m_rotAngle * Mathf.Sin(rotTime * Mathf.PI));
		
		float scaleTime = (Time.time + m_scaleTimeAdd) * m_scaleTimeMul;
		float scaleAmt = m_scaleAmount * Mathf.Sin(scaleTime * Mathf.PI);
		// z scale stays fixed; for example, m_scaleAmount 0.1 varies x and y between 0.9 and 1.1
		// times the original.
		transform.localScale = new Vector3(m_originalScale.x * (1 + scaleAmt), m_originalScale.y * (1 + scaleAmt), m_originalScale.z);
		
		float posTime = (Time.time + m_posTimeAdd)  * m_posTimeMul;
		float posAmt = m_posAmount * Mathf.Sin(posTime * Mathf.PI);
		transform.localPosition = new Vector3(m_originalPos.x + posAmt, m_originalPos.y, m_originalPos.z);
	}
}
