using UnityEngine;

/// <summary>
/// The counters behind the AskFor* prompts, kept in PlayerPrefs under "<prefix>_count" and
/// "<prefix>_done": a prompt is due once it has been offered showAfter times since the last
/// "later", until it is marked done.
/// </summary>
public class PromptSchedule
{
	private readonly string m_prefsCount;
	private readonly string m_prefsDone;
	private readonly int m_showAfter;

	public PromptSchedule(string prefix, int showAfter)
	{
		m_prefsCount = prefix + "_count";
		m_prefsDone = prefix + "_done";
		m_showAfter = showAfter;
	}

	// Counts one more chance; true when the prompt is due.
	public bool CountChance()
	{
		if (PlayerPrefs.GetInt(m_prefsDone, 0) != 0)
			return false;
		int count = PlayerPrefs.GetInt(m_prefsCount, 0) + 1;
		PlayerPrefs.SetInt(m_prefsCount, count);
		return count >= m_showAfter;
	}

	public void SetDone()
	{
		PlayerPrefs.SetInt(m_prefsDone, 1);
	}

	public void RestartCount()
	{
		PlayerPrefs.SetInt(m_prefsCount, 0);
	}

	public void RemindLater()
	{
		PlayerPrefs.SetInt(m_prefsDone, 0);
		RestartCount();
	}
}
