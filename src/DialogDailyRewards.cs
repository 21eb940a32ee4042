using UnityEngine;

/// <summary>
/// Daily reward dialog: today's prize (its icon and amount) and the day reached in the streak of
/// DailyRewardsInfo.m_totalDays days.
/// </summary>
public class DialogDailyRewards : MonoBehaviour
{
	public UILabel m_amountLabel;
	public UILabel m_dayLabel;
	public Transform m_tokensIcon;
	public Transform m_packsIcon;
	public Transform m_livesIcon;
	public Transform[] m_dayMarks;		// one a day; the days up to today are marked

	/// <summary>
	/// day is the 0-based prize index of the streak.
	/// </summary>
	public void Configure(DailyRewardType type, int amount, int day)
	{
		NGUITools.SetActive(m_tokensIcon.gameObject, type == DailyRewardType.Tokens);
		NGUITools.SetActive(m_packsIcon.gameObject, type == DailyRewardType.Packs);
		NGUITools.SetActive(m_livesIcon.gameObject, type == DailyRewardType.Lives);

		m_amountLabel.text = (type == DailyRewardType.Tokens) ? amount + " \\token" : "x" + amount;
		m_dayLabel.text = string.Format(Localization.Localize("DailyReward_Day"), day + 1);

		for (int i = 0; i < m_dayMarks.Length; i++)
		{
			NGUITools.SetActive(m_dayMarks[i].gameObject, i <= day);
		}
	}
}
