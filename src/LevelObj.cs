/*
 * A background object whose name may carry parenthesised parameters for flip, vertical flip,
 * additive, color, angle, and slide, scale or rotate animations. The constructor strips these from
 * the name and divides position and size by 32. GetCopy duplicates the object; for an inverted
 * level it toggles flip and reverses the speed of every animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LevelObj
{
	public string m_name;

	public Vector2 m_pos;
	public Vector2 m_size;
	public bool m_flip;
	public bool m_flipv;
	public float m_angle;
	public bool m_additive;
	public bool m_isInverted;
	public List<LevelObjAnim> m_anims = new List<LevelObjAnim>();
	
	public Color m_color = Color.white;

	public LevelObj()
	{
	}

	public LevelObj(string name, float x, float y, float w, float h)
	{
		m_name = name.ToLower();
		
		string[] pt = null;
		// ParseParams is called until it finds no more groups, so several parameters can follow
		// one name. An unknown parameter logs the original name, and parsing continues.
		while (g_Misc.ParseParams(ref m_name, "(", ")", ',', ref pt))
		{
			if (pt.Length == 1 && pt[0] == "flip")
			{
				m_flip = true;
			}
			else if (pt.Length == 1 && pt[0] == "flipv")
			{
				m_flipv = true;
			}
			else if (pt.Length == 1 && pt[0] == "add")
			{
				m_additive = true;
			}
			else if (pt.Length == 5 && pt[0] == "color")
			{
				// Color values are integers from 0 to 255 scaled to the range 0 to 1, so 255 gives
				// 1.0 and 51 gives 0.2.
				m_color.r = int.Parse(pt[1]) / 255.0f;
				m_color.g = int.Parse(pt[2]) / 255.0f;
				m_color.b = int.Parse(pt[3]) / 255.0f;
				m_color.a = int.Parse(pt[4]) / 255.0f;
			}
			else if (pt.Length == 3 && pt[0] == "slideh")
			{
				m_anims.Add(new LevelObjAnim(LevelObjAnim.Type.SlideH, float.Parse(pt[1]), float.Parse(pt[2])));
			}
			else if (pt.Length == 3 && pt[0] == "slidev")
			{
				m_anims.Add(new LevelObjAnim(LevelObjAnim.Type.SlideV, float.Parse(pt[1]), float.Parse(pt[2])));
			}
			else if (pt.Length == 3 && pt[0] == "scale")
			{
				m_anims.Add(new LevelObjAnim(LevelObjAnim.Type.Scale, float.Parse(pt[1]), float.Parse(pt[2])));
			}
			else if (pt.Length == 2 && pt[0] == "angle")
			{
				m_angle = float.Parse(pt[1]);
			}
			else if (pt.Length == 2 && pt[0] == "rotate")
			{
				// Rotate takes only a speed; its amount is fixed at 1.0.
				m_anims.Add(new LevelObjAnim(LevelObjAnim.Type.Rotate, float.Parse(pt[1]), 1.0f));
			}
			else
			{
				Debug.LogError("Error parsing background object: " + name);
			}
		}
			
		// Coordinates and size are divided by 32, so an x of 96 gives 3.0.
		m_pos.x = (x / 32.0f);
		m_pos.y = (y / 32.0f);
		m_size.x = (w / 32.0f);
		m_size.y = (h / 32.0f);
	}
	
	public LevelObj GetCopy(bool isInverted)
	{
		LevelObj newObj = new LevelObj();
		
		// general
		newObj.m_pos = this.m_pos;
		newObj.m_name = this.m_name;
		newObj.m_size = this.m_size;
		newObj.m_angle = this.m_angle;
		newObj.m_additive = this.m_additive;
		newObj.m_color = this.m_color;
		newObj.m_flipv = this.m_flipv;

		if (isInverted == false)
		{
			newObj.m_flip = this.m_flip;
			newObj.m_isInverted = this.m_isInverted;
			// The uninverted copy shares this object's animation list instance rather than getting
			// a new list.
			newObj.m_anims = this.m_anims;
		}
		else
		{
			newObj.m_flip = !this.m_flip;
			newObj.m_isInverted = isInverted;
			
			foreach (LevelObjAnim anim in m_anims)
			{
				newObj.m_anims.Add(anim.GetCopy(isInverted));
			}
		}
		
		return newObj;
	}
}
