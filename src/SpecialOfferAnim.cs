/*
 * Pairs a panel with an alpha curve whose last key time GetMaxTime reports.
 */
using UnityEngine;
using Prime31;

[System.Serializable]
public class SpecialOfferAnim
{
	public UIPanel m_panel;
	public AnimationCurve m_alpha;

	public float GetMaxTime()
	{
		return m_alpha[m_alpha.length - 1].time;
	}
}
