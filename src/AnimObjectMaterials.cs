/*
 * Scrolls main textures per entry. Each entry names one renderer, a UV speed and an optional
 * material-name filter, so only matching materials on that renderer move.
 */
using UnityEngine;

[System.Serializable]
public class AnimMaterial
{
	public Renderer m_object;
	public Vector2 m_scrollUV;
	public string m_filterMaterialName;
}

public class AnimObjectMaterials : MonoBehaviour 
{
	// Members ///////////////////////////////////////////////////////////////
	public AnimMaterial[] m_animMaterials;
	
	// Methods ///////////////////////////////////////////////////////////////
	// Update is called once per frame
	void Update() 
	{
		// One time sample serves every entry, keeping all offsets in step within a frame.
		float curTime = Time.time;

		foreach (AnimMaterial am in m_animMaterials)
		{
			if (am.m_object == null)
			{
				continue;
			}

			foreach (Material material in am.m_object.materials)
			{
				if (am.m_object != null)
				{
					// An empty filter matches every material; otherwise the material name must
					// contain the filter text.
					if (am.m_filterMaterialName.Length == 0 || material.name.Contains(am.m_filterMaterialName))
					{
						// Offset wraps into 0..1, e.g. speed 0.25 at time 6 gives 1.5 % 1 = 0.5.
						material.SetTextureOffset("_MainTex",
							new Vector2((curTime * am.m_scrollUV.x) % 1.0f,
						    (curTime * am.m_scrollUV.y) % 1.0f));
					}
				}
			}
		}
	}
}
