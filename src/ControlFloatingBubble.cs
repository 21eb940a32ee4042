/*
 * Bubble trap effect that wobbles and spins, and when applied to an enemy plays its death
 * animation and encloses its shrunken visual.
 */
using UnityEngine;

public class ControlFloatingBubble : ControlTrapFX
{
	float m_uniqueness;
	
	void Start() {
		// Random phase offset of up to 10 seconds keeps bubbles from pulsing in sync.
		m_uniqueness = Random.Range(0f, 1f);
	}
	
	void Update() {
		float time = Time.time + m_uniqueness * 10f;
		// Each axis swings between 0.8 and 1.0 at its own rate, with periods of 1, 2/3 and 0.8
		// seconds.
		transform.localScale = new Vector3(0.9f + 0.1f * Mathf.Sin(time * Mathf.PI * 2f), 0.9f + 0.1f * Mathf.Sin(time * Mathf.PI * 3f), 0.9f + 0.1f * Mathf.Sin(time * Mathf.PI * 2.5f));
		transform.localRotation = Quaternion.Euler(time * 180f, time * 33f, time * -4f);
	}
	
	public override void ApplyTrapFX(ControlEnemy enemy)
	{
		enemy.PlayDieAnimation();
		if(enemy.m_visual) {
			enemy.m_visual.localScale = 0.75f * enemy.m_visual.localScale;
			enemy.m_visual.localPosition = 0.75f * enemy.m_visual.localPosition;
			// The visual moves under the bubble, and the bubble itself is parented to the enemy.
			enemy.m_visual.parent = transform;
		}
		this.transform.parent = enemy.transform;
	}
}
