/*
 * Keeps the selected world and level numbers and resolves them to an index into
 * g_AllLevels.m_levels by matching m_worldNum and m_levelNum. A world number that has not changed
 * skips the search and returns true.
 */
using UnityEngine;

public static class g_AllWorlds
{
	private static int m_selWorldNum = -1;
	private static int m_selLevelNum = -1;

	public static int GetSelWorldNum()
	{
		return m_selWorldNum;
	}

	public static bool SetSelWorldNum(int worldNum)
	{
		if (m_selWorldNum != worldNum)
		{
			m_selWorldNum = worldNum;
			return UpdateSelectedLevel();
		}
		return true;
	}

	public static int GetSelLevelNum()
	{
		return m_selLevelNum;
	}
	
	public static bool SetSelLevelNum(int levelNum)
	{
		m_selLevelNum = levelNum;
		return UpdateSelectedLevel();
	}

	public static void ResetSelInfo()
	{
		m_selWorldNum = -1;
		m_selLevelNum = -1;
	}
	
	/// <summary>
	/// Level numbers of 0 or less become 1. The story levels must be parsed. With no match, false
	/// is returned and the previous index is kept.
	/// </summary>
	private static bool UpdateSelectedLevel()
	{
		if (m_selLevelNum <= 0)
		{
			m_selLevelNum = 1;
		}
		for (int i = 0; i < g_AllLevels.m_numLevels; i++)
		{
			if (g_AllLevels.m_levels[i].m_levelNum == m_selLevelNum && g_AllLevels.m_levels[i].m_worldNum == m_selWorldNum)
			{
				g_AllLevels.SetSelLevelIndex(i);
				Debug.Log("Selected Level " + m_selWorldNum + "-" + m_selLevelNum);
				return true;
			}
		}
		Debug.Log("Error selecting Level " + m_selWorldNum + "-" + m_selLevelNum);
		return false;
	}
}
