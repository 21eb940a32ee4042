/*
 * A background layer read from an XML node: its name, an optional z depth carried in that name,
 * and a LevelObj for each object child. GetCopy deep-copies the layer and passes the inversion
 * flag on to every object.
 */
using UnityEngine;

public class LevelBG
{
	public string m_name;
	public LevelObj[] m_objs;
	public float m_z = 1.0f;

	public LevelBG()
	{
	}

	public LevelBG(XMLNode xmlNode)
	{
		var name = xmlNode.GetValue("@name");
		m_name = name;
		
		string[] pt = null;
		// When ParseParams finds a parameter in the name, it must be exactly z plus one value.
		// Anything else logs an error and leaves m_z at 1.0.
		if (g_Misc.ParseParams(ref m_name, "(", ")", '=', ref pt))
		{
			if (pt.Length == 2 && pt[0] == "z")
			{
				m_z = float.Parse(pt[1]);
			}
			else
			{
				Debug.LogError("Error parsing background: " + name);
			}
		}
		
		var xmlObjs = xmlNode.GetNodeList("object");
		
		if (xmlObjs != null && xmlObjs.Count > 0)
		{
			m_objs = new LevelObj[xmlObjs.Count];
			
			for (int j = 0; j < xmlObjs.Count; j++)
			{
				XMLNode xmlObj = (XMLNode)xmlObjs[j];
				m_objs[j] = new LevelObj(xmlObj.GetValue("@name"),
				                         float.Parse(xmlObj.GetValue("@x")),
				                         float.Parse(xmlObj.GetValue("@y")),
				                         float.Parse(xmlObj.GetValue("@width")),
				                         float.Parse(xmlObj.GetValue("@height")));
			}
		}
		else
		{
			// With no object children, m_objs is null rather than an empty array, so readers must
			// check for null.
			m_objs = null;
		}
	}
	
	public LevelBG GetCopy(bool isInverted = false)
	{
		LevelBG newLevelBG = new LevelBG();
		
		newLevelBG.m_name = this.m_name;
		newLevelBG.m_z = this.m_z;
		
		if (this.m_objs != null)
		{
			newLevelBG.m_objs = new LevelObj[this.m_objs.Length];
			
			for (int i = 0; i < this.m_objs.Length; i++)
			{
				newLevelBG.m_objs[i] = this.m_objs[i].GetCopy(isInverted);
			}
		}
		
		return newLevelBG;
	}
}
