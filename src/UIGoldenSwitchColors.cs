/*
 * On a switch, sets the widget color from the first pair and, if there is a UILabel, its effect
 * color from the second pair.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGoldenSwitchColors : UIGoldenSwitch
{
	public Color m_normal1 = Color.white;
	public Color m_golden1 = Color.yellow;
	public Color m_normal2 = Color.white;
	public Color m_golden2 = Color.yellow;

	public override void DoSwitch (bool isGolden)
	{
		UIWidget uiW = GetComponent<UIWidget>();
		if(uiW != null){
			uiW.color = (isGolden? m_golden1 : m_normal1);
		}

		UILabel uiL = GetComponent<UILabel>();
		if(uiL != null){
			uiL.effectColor = (isGolden? m_golden2 : m_normal2);
		}
	}

}
