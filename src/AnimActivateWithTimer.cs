using UnityEngine;

/// <summary>
/// Once enabled (the level's ending cutscene enables it), activates its objects after m_delay
/// seconds, then disables itself.
/// </summary>
public class AnimActivateWithTimer : MonoBehaviour
{
	public GameObject[] m_objects;
	public float m_delay = 1f;

	private float m_timer = -1f;

	void OnEnable()
	{
		m_timer = m_delay;
	}

	void Update()
	{
		m_timer -= Time.deltaTime;
		if (m_timer > 0f)
			return;

		foreach (GameObject go in m_objects)
		{
			if (go != null)
				go.SetActive(true);
		}
		enabled = false;
	}
}
