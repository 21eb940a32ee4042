/*
 * Plain data holder for an achievement's number, name, description and tab state, each copied from
 * the constructor arguments.
 */
using UnityEngine;

public class AchievementInfo
{
	public int               m_number;
	public string            m_name;
	public string            m_desc;
	public AchievementTabState m_state;

	public AchievementInfo(int number, string name, string desc, AchievementTabState state)
	{
		m_number               = number;
		m_name                 = name;
		m_desc                 = desc;
		m_state                = state;
	}
}
