using UnityEngine;

/// <summary>
/// Row of an endless mode ranking: place, name, distance and the player's Facebook portrait (through
/// the UIFBPortrait on the same object). m_selfTab highlights the current player's row.
/// </summary>
public class EndlessTab : MonoBehaviour
{
	public UILabel m_place;
	public UILabel m_name;
	public UILabel m_distance;
	public Transform m_selfTab;

	[HideInInspector]
	public PlayerSaveData m_psd;

	/// <summary>
	/// A null psd (a player not connected to Facebook) shows the offline name and no portrait.
	/// </summary>
	public void SetPlayerSaveData(PlayerSaveData psd, string place, string distance)
	{
		m_psd = psd;

		m_place.text = place;
		m_name.text = (psd == null) ? Localization.Localize("XPBar_WelcomeBack_Offline") : psd.GetFacebook().GetName();
		m_distance.text = distance;

		UIFBPortrait portrait = GetComponent<UIFBPortrait>();
		if (portrait != null)
		{
			portrait.m_psd = psd;
			portrait.m_enable = (psd != null);
		}
	}
}
