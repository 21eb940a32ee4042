using UnityEngine;

/// <summary>
/// Names the suit of a suit card and gives its localised texts.
/// </summary>
public class SuitInfo : MonoBehaviour
{
	public Gadget m_gadget;

	public string GetLocalizedName()
	{
		return SuitsAssets.GetSuitName(m_gadget);
	}

	/// <summary>
	/// The numbered description lines of the suit, from 1.
	/// </summary>
	public string GetLocalizedDesc(int line)
	{
		return Localization.Localize("Suits_Desc_" + m_gadget + "_" + line);
	}

	public string GetLocalizedTag()
	{
		return Localization.Localize("Suits_Tag_" + SuitsAssets.m_suitTags[(int)m_gadget]);
	}
}
