/*
 * Keeps its button hidden: Start and ShowOption both deactivate it, and ShowOption(false) also
 * clears m_tryToShowOption.
 */
using UnityEngine;

public class UIReplayKitEnd : MonoBehaviour
{
    public GameObject m_button;

	// Use this for initialization
    bool m_tryToShowOption;
    void Start()
    {
        NGUITools.SetActive(m_button, false);
    }
    public void ShowOption(bool show)
    {
        NGUITools.SetActive(m_button, false);
        if (show)
        {           
        }
        else
        {
            m_tryToShowOption = false;
        }

    }
    void Update()
    {
        if (m_tryToShowOption)
        {            
        }
    }
    void ButtonPress()
    {
    }
}
