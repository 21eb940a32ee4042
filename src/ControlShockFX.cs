/*
 * Shows a shock effect by flickering the parent's renderers against a skeleton renderer, and
 * restores the parent's renderers when destroyed.
 */
using UnityEngine;

public class ControlShockFX : MonoBehaviour {
	public Renderer m_skeletonRenderer;
	public float m_effectSpeed = 18f;
	
	Renderer[] m_parentRenderers;
	float m_myTime;
	
	void Update() {
		// Cycles through modes 0, 1 and 2, each lasting 1/18 second at speed 18: 0 shows the
		// parent, 1 a white skeleton, 2 a black one.
		int mode = (int)(m_myTime * m_effectSpeed) % 3;
		
		if (m_parentRenderers == null) {
			// The parent's renderers are looked up on the first frame and cached.
			m_parentRenderers = transform.parent.GetComponentsInChildren<Renderer>();
		}
		
		if(m_parentRenderers != null) {
			foreach(Renderer r in m_parentRenderers)
				r.enabled = (mode == 0);
		}
		
		if(m_skeletonRenderer != null) {
			m_skeletonRenderer.enabled = (mode != 0);
			m_skeletonRenderer.material.SetColor("_Color", (mode == 1 ? Color.white : Color.black));
		}
		
		m_myTime += Time.deltaTime;
	}
	
	void OnDestroy() {
		if (m_parentRenderers == null) return;
		// Re-enables the parent's renderers so the parent is not left hidden.
		foreach(Renderer r in m_parentRenderers)
			r.enabled = true;
	}
}
