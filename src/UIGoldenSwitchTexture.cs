/*
 * On a switch, sets the widget's main texture to the golden or normal texture.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGoldenSwitchTexture : UIGoldenSwitch
{
	public Texture2D m_normal;
	public Texture2D m_golden;

	public override void DoSwitch (bool isGolden)
	{
		UIWidget uiW = GetComponent<UIWidget>();
		
		if(uiW != null){
			uiW.mainTexture = (isGolden? m_golden : m_normal);
		}
	}
}
