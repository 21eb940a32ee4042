using UnityEngine;

public class UITopFriend : MonoBehaviour
{
    /// <summary>Player name label</summary>
    public UILabel m_name;
    /// <summary>Player picture</summary>
    public UITexture m_portrait;
    /// <summary>Player place label</summary>
    public UILabel m_place;
    /// <summary>Player xp label</summary>
    public UILabel m_xp;
    /// <summary>Player level label</summary>
    public UILabel m_level;

    /// <summary>Widget that requested texture</summary>
    public UIWidget m_uiWidget;

    /// <summary>Loading effect shown while the player picture is missing</summary>
    public GameObject m_loadingFX;

    /// <summary>Holds player save data on ui</summary>
    [HideInInspector]
    public PlayerSaveData m_psd;

    /// <summary>Holds the UIPanel in wich it is attached</summary>
    private UIPanel m_uiPanel;

    /// <summary>Keep the UiElements updated</summary>
    void Update()
    {
        // The panel is looked up lazily, one frame after it is missing, because the card may be
        // parented later.
        if (m_uiPanel != null)
        {
            bool visible = m_uiPanel.IsVisible(m_uiWidget);

            if (visible && g_SaveData.m_curPlayer.GetFacebook().IsConnected())
            {
                // The picture is polled each frame while visible, so it appears once the download
                // finishes; until then the loading effect shows.
                m_portrait.mainTexture = m_psd == null ? null : m_psd.GetFacebook().GetPictureTex2D();        
                NGUITools.SetActive(m_portrait.gameObject, m_portrait.mainTexture != null);
                if (m_loadingFX != null)
                    NGUITools.SetActive(m_loadingFX, m_portrait.mainTexture == null);
            }
        }
        else
        {
            m_uiPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        }
    }

    /// <summary>Setting player ui elements</summary>
    /// <param name="psd">Holds the player save data</param>
    public void SetPlayerSaveData(PlayerSaveData psd, string place, string xp, string level)
    {
        m_psd = psd;
        // psd must not be null here, even though Update allows a null m_psd.
        m_name.text = m_psd.GetFacebook().GetName();        
        m_place.text = place;
        m_xp.text = xp;
        m_level.text = level;
    }
}
