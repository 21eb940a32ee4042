/*
 * On a switch, swaps the UISprite's sprite name and always sets the transform scale, 100 per axis
 * by default, even with no sprite.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIGoldenSwitchSprite : UIGoldenSwitch
{
	public string m_nameNormal  = string.Empty;
	public string m_nameGolden   = string.Empty;
	public Vector3 m_scaleNormal = Vector3.one*100;
	public Vector3 m_scaleGolden = Vector3.one*100;

	public override void DoSwitch (bool isGolden)
	{
		UISprite uiS = GetComponent<UISprite>();

		if(uiS != null){
			uiS.spriteName = (isGolden? m_nameGolden : m_nameNormal);
		}

		transform.localScale = (isGolden? m_scaleGolden : m_scaleNormal);
	}
}
