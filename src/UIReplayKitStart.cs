/*
 * Shows an on or off object for the saved ReplayKit setting. The first press, tracked by
 * PlayerPrefs key "rkft" (default 1), opens m_dialog instead of toggling. Later presses flip the
 * setting directly.
 */
using UnityEngine;

public class UIReplayKitStart : MonoBehaviour
{
	public GameObject m_dialog;
    public GameObject m_button;
    public GameObject m_stateOn;
    public GameObject m_stateOff;

    public void UpdateState()
    {
        NGUITools.SetActive(m_stateOn, g_SaveData.m_game.GetiOSReplayKit());
        NGUITools.SetActive(m_stateOff, !g_SaveData.m_game.GetiOSReplayKit());
    }

	// Use this for initialization
	void Start ()
	{
		// The button object stays hidden from start.
		NGUITools.SetActive(m_button, false);
        UpdateState();
    }
	
	void ButtonPress()
	{
        if (PlayerPrefs.GetInt("rkft", 1) == 1)
        {
            PlayerPrefs.SetInt("rkft", 0);
            NGUITools.SetActive(m_dialog, true);
        }
        else
        {
            g_SaveData.m_game.SetiOSReplayKit(!g_SaveData.m_game.GetiOSReplayKit());
            UpdateState();
        }
	}
}
