using UnityEngine;

/// <summary>
/// Tab of the challenges list: portrait, name and progress of one challenge, or what unlocks it.
/// Its buttons send their messages to the receiver given in SetupTab.
/// </summary>
public class ChallengesTab : MonoBehaviour
{
	public UILabel m_name;
	public UITexture m_portrait;
	public Transform m_lockedGroup;		// lock and unlock message, while the challenge is locked
	public UILabel m_lockedLabel;
	public UILabel m_tokensLabel;		// price of a challenge bought with tokens
	public Transform m_unlockedGroup;	// progress, once unlocked
	public UILabel m_starsLabel;
	public UILabel m_levelsLabel;
	public Transform m_newGroup;		// "new" badge of a just unlocked challenge
	public Transform m_finishedGroup;	// shown when all its levels are finished

	[HideInInspector]
	public ChallengeBase m_challengeBase;

	public void SetupTab(ChallengeBase challenge, GameObject receiver)
	{
		m_challengeBase = challenge;

		foreach (UIButtonMessage button in GetComponentsInChildren<UIButtonMessage>(true))
		{
			button.target = receiver;
		}

		m_name.text = challenge.GetLocalizedName();
		m_portrait.mainTexture = challenge.LoadPortrait();

		// As on the challenge map, "coming soon" challenges always count as locked.
		ChallengeState state = (challenge is ChallengeComingSoon) ? ChallengeState.Locked : challenge.GetSaveData().GetState();
		bool locked = (state == ChallengeState.Locked);
		bool forTokens = locked && challenge is ChallengeForTokens;

		NGUITools.SetActive(m_lockedGroup.gameObject, locked);
		NGUITools.SetActive(m_unlockedGroup.gameObject, !locked);
		NGUITools.SetActive(m_newGroup.gameObject, state == ChallengeState.UnlockedNew);
		NGUITools.SetActive(m_finishedGroup.gameObject, !locked && challenge.WasFinished());
		NGUITools.SetActive(m_tokensLabel.gameObject, forTokens);

		if (locked)
		{
			m_lockedLabel.text = challenge.GetLocalizedMsgToUnlock();
			if (forTokens)
			{
				m_tokensLabel.text = (challenge as ChallengeForTokens).m_tokensCost.ToString() + " \\token";
			}
		}
		else
		{
			// Eight levels of three stars each.
			int finished = 0;
			foreach (bool f in challenge.GetFinishedLevels())
			{
				if (f)
					finished++;
			}
			m_starsLabel.text = challenge.GetStarsCount() + "/" + (8 * 3);
			m_levelsLabel.text = finished + "/8";
		}
	}
}
