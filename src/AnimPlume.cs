/*
 * Shows a floating text popup for a reward. Config sets the text, the colour by type, the world
 * anchor and two cameras. Each frame the popup rises from the anchor, fades, and is destroyed when
 * m_anim reaches 1. Its position is mapped through the source camera's viewport into the target
 * camera's world space. Config has to run before the first Update, since UpdatePos uses both
 * cameras.
 */
using UnityEngine;

public class AnimPlume : MonoBehaviour
{
	// Members /////////////////////////////////////////////////////////////
	public UIPanel m_panel;
	public UILabel m_label;

	public Color m_colorPoints;
	public Color m_colorGems;
	public Color m_colorStamps;
	public Color m_colorKey;
	public Color m_colorChest;
	public Color m_colorMonkey;
	public Color m_colorFruit;

	private float m_anim;
	private Vector3 m_anchor;
	private Camera m_camSrc;
	private Camera m_camTgt;

	private float m_dist = 1.1f;
	private float m_speed = 1.0f;


	// Methods /////////////////////////////////////////////////////////////
	private void UpdatePos()
	{
		// Rise is m_dist times m_anim^0.2, which is quick at first then slow: at m_anim 0.5 it is
		// about 0.87 of m_dist.
		transform.position = m_camTgt.ViewportToWorldPoint(
			m_camSrc.WorldToViewportPoint(m_anchor + new Vector3(0, m_dist * Mathf.Pow(m_anim, 0.2f), 0)) );
		// Depth is flattened to 0 in the target space.
		transform.position = new Vector3(transform.position.x, transform.position.y, 0);
	}


	public void Config(PlumeType type, int value, int mult, string msg, Vector3 worldPos, Camera camSrc, Camera camTgt)
	{
		// With a message the popup rises higher (1.5) and lasts longer: speed 0.75 gives about
		// 1.33 s instead of 1 s.
		if (msg == string.Empty)
		{
			m_dist = 1.1f;
			m_speed = 1.0f;
			m_label.text = string.Empty;
		}
		else
		{
			m_dist = 1.5f;
			m_speed = 0.75f;
			m_label.text = msg + "\n";
		}

		if (value > 0)
		{
			// Example: mult 3 prefixes "+3x", mult 1 or less just "+", before the formatted value;
			// a value of 0 or less adds no number.
			m_label.text += (mult > 1 ? ("+" + mult.ToString() + "x") : "+") +  g_Misc.PointsToString(value);
		}
		
		// A type with no case keeps the label's current colour.
		switch (type)
		{
		case PlumeType.Points:
			m_label.color = m_colorPoints;
		    break;

		case PlumeType.Gems:
			m_label.color = m_colorGems;
		    break;


		case PlumeType.Stamps:
			m_label.color = m_colorStamps;
		    break;
			
		case PlumeType.Key:
			m_label.color = m_colorKey;
		    break;
			
		case PlumeType.Chest:
			m_label.color = m_colorChest;
		    break;
			
		case PlumeType.Monkey:
			m_label.color = m_colorMonkey;
			break;
			
		case PlumeType.Fruit:
			m_label.color = m_colorFruit;
		    break;
		}



		m_anchor = worldPos;
		m_camSrc = camSrc;
		m_camTgt = camTgt;

		UpdatePos();
	}


	void Update()
	{
		// Alpha falls linearly with m_anim, from 1 to 0.
		m_panel.alpha = 1.0f - m_anim;

		UpdatePos();

		m_anim += Time.deltaTime * m_speed;
		if (m_anim >= 1) 
		{
			m_anim = 1;
			Destroy(gameObject);
			return;
		}
	}
}
