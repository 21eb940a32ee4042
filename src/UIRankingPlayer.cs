/*
 * Displays one ranking row: name, place, score, optional suit icon and the player's portrait.
 * SetPlayerSaveData fills the labels. Update first finds the parent UIPanel. After that, while the
 * row's widget is visible, it refreshes the portrait from the player's Facebook picture each
 * frame. A loading effect shows while no picture is available.
 */
using UnityEngine;

public class UIRankingPlayer : MonoBehaviour
{
    public UILabel m_name;
    public UITexture m_portrait;
    public UILabel m_place;
    public UILabel m_score;    
    public UITexture m_suit;    
    public UIWidget m_uiWidget;
    public GameObject m_loadingFX;

    [HideInInspector]
    public PlayerSaveData m_psd;

    UIPanel m_uiPanel;

    Texture m_defaultPicture;    
    #region init
    // Use this for initialization
    void Start()
    {
        m_defaultPicture = m_portrait.mainTexture;        
    }
    #endregion

    #region visibility
    // Update is called once per frame
    void Update ()
    {
        // The panel lookup is lazy, so portrait updates begin on the frame after it is found.
        if (m_uiPanel != null)
        {
            bool isVisible = m_uiPanel.IsVisible(m_uiWidget);
            if(isVisible)
            {
                // With no player data the portrait is cleared, so the loading effect shows
                // instead.
                if(m_psd != null)
                {
                    m_portrait.mainTexture = m_psd.GetFacebook().GetPictureTex2D();
                }
                else
                {
                    m_portrait.mainTexture = null;
                }

                NGUITools.SetActive(m_portrait.gameObject, m_portrait.mainTexture != null);

                // The loading effect is optional and is skipped when not assigned.
                if(m_loadingFX != null)
                {
                    NGUITools.SetActive(m_loadingFX, m_portrait.mainTexture == null);
                }
            }
        }
        else
        {
            m_uiPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        }
	}
    #endregion
    public void SetPlayerSaveData(PlayerSaveData psd,string place,string score ,Texture2D suit = null)
    {
        m_defaultPicture = m_portrait.mainTexture;
        m_psd = psd;

        // psd must be non-null, because its Facebook data is read at once.
        m_name.text = m_psd.GetFacebook().GetName();
        m_place.text = place;
        m_score.text = score;

        // A null suit hides the suit widget rather than leaving an old texture shown.
        if (suit != null)
        {
            m_suit.mainTexture = suit;            
            NGUITools.SetActive(m_suit.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(m_suit.gameObject, false);
        }        
    }

    
}
