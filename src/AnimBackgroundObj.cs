using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a background object of a level by the animations its level file gives it: slideh and
/// slidev swing it by amount units and scale pulses its size by amount (0.1 is 10%), at speed
/// swings a second; rotate turns it at speed degrees a second. A mirrored level negates the speeds.
/// </summary>
public class AnimBackgroundObj : MonoBehaviour
{
	public List<LevelObjAnim> m_anims = new List<LevelObjAnim>();

	private Vector3 m_startPos;
	private Vector3 m_startScale;
	private float m_time;

	void Start()
	{
		m_startPos = transform.localPosition;
		m_startScale = transform.localScale;
	}

	void Update()
	{
		m_time += Time.deltaTime;

		Vector3 pos = m_startPos;
		Vector3 scale = m_startScale;
		foreach (LevelObjAnim anim in m_anims)
		{
			float wave = Mathf.Sin(m_time * anim.m_speed * 2f * Mathf.PI);
			switch (anim.m_type)
			{
				case LevelObjAnim.Type.SlideH: pos.x += wave * anim.m_amount; break;
				case LevelObjAnim.Type.SlideV: pos.y += wave * anim.m_amount; break;
				case LevelObjAnim.Type.Scale: scale = new Vector3(scale.x * (1f + wave * anim.m_amount), scale.y * (1f + wave * anim.m_amount), scale.z); break;
				case LevelObjAnim.Type.Rotate: transform.Rotate(new Vector3(0f, 0f, anim.m_speed * Time.deltaTime)); break;
			}
		}
		transform.localPosition = pos;
		transform.localScale = scale;
	}
}
