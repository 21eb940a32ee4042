/*
 * Keeps the selected challenge number and level number, and resolves them to an index into
 * g_AllLevels.m_challengeLevels by matching each level's m_worldNum and m_levelNum, then selects
 * it through SetSelChallengeLevelIndex. A ChallengeBase selection is stored beside them;
 * ResetSelInfo leaves it set.
 */
using UnityEngine;

public static class g_AllChallenges
{
	private static int m_selChallengeNum = -1;
	private static int m_selLevelNum = -1;

	private static ChallengeBase m_challengeBaseSel = null;
	public static ChallengeBase GetSelChallengeBase()
	{
		return m_challengeBaseSel;
	}
	public static void SetSelChallengeBase(ChallengeBase c)
	{
		m_challengeBaseSel = c;
	}

	public static int GetSelChallengeNum()
	{
		return m_selChallengeNum;
	}
	
	/// <summary>
	/// An unchanged number skips the search and returns true.
	/// </summary>
	public static bool SetSelChallengeNum(int challengeNum)
	{
		if (m_selChallengeNum != challengeNum)
		{
			m_selChallengeNum = challengeNum;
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
		m_selChallengeNum = -1;
		m_selLevelNum = -1;
	}

	/// <summary>
	/// Level numbers of 0 or less become 1. Every challenge slot below m_numChallengeLevels must be
	/// parsed. With no match the new numbers stay stored, the selected index is untouched and false
	/// is returned.
	/// </summary>
	private static bool UpdateSelectedLevel()
	{
		if (m_selLevelNum <= 0)
		{
			m_selLevelNum = 1;
		}
		for (int i = 0; i < g_AllLevels.m_numChallengeLevels; i++)
		{
			if (g_AllLevels.m_challengeLevels[i].m_levelNum == m_selLevelNum && g_AllLevels.m_challengeLevels[i].m_worldNum == m_selChallengeNum)
			{
				g_AllLevels.SetSelChallengeLevelIndex(i);
				Debug.Log("Selected Challenge Level " + m_selChallengeNum + "-" + m_selLevelNum);
				return true;
			}
		}
		Debug.Log("Error selecting Challenge Level " + m_selChallengeNum + "-" + m_selLevelNum);
		return false;
	}
}
