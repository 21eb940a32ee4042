using UnityEngine;

/// <summary>
/// Row of the achievements list (pooled by InfiniteListPopulator). It shows an AchievementInfo:
/// name, description and the group of its state; an unread one shows the button that claims its XP.
/// </summary>
public class AchievementTab : InfiniteItemBase
{
	public const int XP_REWARD = 1000;

	public UILabel m_name;
	public UILabel m_desc;
	public Transform m_lockedGroup;		// shown while the achievement is locked
	public Transform m_unlockedGroup;	// shown once it is unlocked and claimed
	public Transform m_unreadGroup;		// the "get XP" button of a new achievement

	[HideInInspector]
	public AchievementInfo m_info;

	public override void SetData(object data)
	{
		m_info = data as AchievementInfo;
		bool hasInfo = (m_info != null);

		m_name.text = hasInfo ? m_info.m_name : string.Empty;
		m_desc.text = hasInfo ? m_info.m_desc : string.Empty;

		NGUITools.SetActive(m_lockedGroup.gameObject, hasInfo && m_info.m_state == AchievementTabState.Locked);
		NGUITools.SetActive(m_unlockedGroup.gameObject, hasInfo && m_info.m_state == AchievementTabState.Unlocked);
		NGUITools.SetActive(m_unreadGroup.gameObject, hasInfo && m_info.m_state == AchievementTabState.Unread);
	}

	/// <summary>
	/// Claims an unread achievement: it is marked read in the save and the tab shows it unlocked.
	/// Returns the XP it is worth, or 0 when there was nothing to claim.
	/// </summary>
	public int GetXP()
	{
		if (m_info == null || m_info.m_state != AchievementTabState.Unread)
			return 0;

		g_SaveData.m_curPlayer.GetAchievements().MarkAsRead((Achievement)m_info.m_number);
		m_info.m_state = AchievementTabState.Unlocked;
		SetData(m_info);
		return XP_REWARD;
	}
}
