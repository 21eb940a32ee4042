/*
 * Scrolls the main texture of each renderer by the speed at the same index; entries beyond the
 * shorter array are ignored.
 */
using UnityEngine;

public class AnimMaterials : MonoBehaviour 
{
	// Members ///////////////////////////////////////////////////////////////
	public Renderer[] m_objects;
	public Vector2[] m_scrollUV;
	
	// Methods ///////////////////////////////////////////////////////////////
	// Update is called once per frame
	void Update() 
	{
		for (int idx = 0; idx < Mathf.Min(m_objects.Length, m_scrollUV.Length); idx++)
		{
			if (m_objects[idx] == null)
			{
				continue;
			}

			// Time times speed wrapped by % 1: speed 0.3 at time 5 gives 1.5 % 1 = 0.5.
			m_objects[idx].material.SetTextureOffset(
				"_MainTex", 
				new Vector2(	(Time.time * m_scrollUV[idx].x) % 1.0f,
					(Time.time * m_scrollUV[idx].y) % 1.0f )
			);
		}
	}
}
