/*
 * Saves the player's ReplayKit choice, refreshes the start button's on/off display, then hides the
 * dialog.
 */
using UnityEngine;

public class UIReplayKitDialog : MonoBehaviour
{
    public UIReplayKitStart m_replayKitStart;

	void ButtonPressOk()
	{
        g_SaveData.m_game.SetiOSReplayKit(true);
        m_replayKitStart.UpdateState();

		NGUITools.SetActive(gameObject, false);
	}

	void ButtonPressCancel()
	{
        g_SaveData.m_game.SetiOSReplayKit(false);
        m_replayKitStart.UpdateState();

        NGUITools.SetActive(gameObject, false);
    }
}
