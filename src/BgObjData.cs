/*
 * Pairs a GameObject with a Color, both passed to the constructor.
 */
using UnityEngine;

public class BgObjData
{
	public GameObject m_gameObject;
	public Color m_color;

	public BgObjData(GameObject g, Color c)
	{
		m_gameObject = g;
		m_color = c;
	}
}
