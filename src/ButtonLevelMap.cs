using UnityEngine;

/// <summary>
/// Level button of the challenge map: the level number and, once the level is open, its three
/// stars (gold or normal as the level defines them, lit as the save has them). A locked button
/// takes no taps.
/// </summary>
public class ButtonLevelMap : MonoBehaviour
{
	public Transform m_locked;
	public UILabel m_lockedCounter;
	public Transform m_unlocked;
	public UILabel m_unlockedCounter;
	public UICheckbox[] m_stars;		// each with "Background" (off) and "On" sprites as children

	public void SetupButton(int num, LevelSaveData levelSave, LevelData levelData)
	{
		LevelState state = (levelSave != null && levelData != null) ? levelSave.GetState() : LevelState.Locked;
		bool open = (state != LevelState.Locked);

		Collider col = GetComponent<Collider>();
		if (col != null)
			col.enabled = open;

		NGUITools.SetActive(m_locked.gameObject, !open);
		NGUITools.SetActive(m_unlocked.gameObject, open);
		m_lockedCounter.text = num.ToString();
		m_unlockedCounter.text = num.ToString();

		if (!open)
			return;

		for (int i = 0; i < m_stars.Length; i++)
		{
			bool isGold = (levelData.GetStarAt(i) == StarType.Golden);
			m_stars[i].isChecked = levelSave.HasStar(i);
			SetSprite(m_stars[i].transform.Find("Background"), isGold ? "StarGold_off" : "Star_off");
			SetSprite(m_stars[i].transform.Find("On"), isGold ? "StarGold_on" : "Star_on");
			// Stars show once the level has been played.
			NGUITools.SetActive(m_stars[i].gameObject, state == LevelState.Unlocked);
		}
	}

	void SetSprite(Transform t, string spriteName)
	{
		UISprite sprite = (t != null) ? t.GetComponent<UISprite>() : null;
		if (sprite != null)
			sprite.spriteName = spriteName;
	}
}
