/*
 * Lantern trap effect that rocks and spins, and when applied hides the enemy's renderers and shows
 * the enemy's shock texture on its own silhouette instead.
 */
using UnityEngine;

public class ControlFloatingLantern : ControlTrapFX {
	public Renderer m_enemySilhouette;
	
	float m_uniqueness;
	
	void Start() {
		// Random phase offset of up to 10 seconds keeps lanterns out of step with each other.
		m_uniqueness = Random.Range(0f, 1f);
	}
	
	void Update() {
		float time = Time.time + m_uniqueness * 10f;
		
		transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(time * Mathf.PI * 2f) * 10f); // up and down roll
		m_visual.transform.localRotation = Quaternion.Euler(0f, time * 90f, 0f); // yaw rotation
	}
	
	public override void ApplyTrapFX(ControlEnemy enemy)
	{
		if(enemy.m_visual) {
			Renderer[] enemyRenderers = enemy.m_visual.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in enemyRenderers)
				r.enabled = false;
		}
		// The enemy's rotation is reset before the lantern is parented to it, so the lantern is
		// not tilted with it.
		enemy.transform.rotation = Quaternion.identity;
		this.transform.parent = enemy.transform;
		
		m_enemySilhouette.material.mainTexture = enemy.m_shockTextureFX;
	}
}
