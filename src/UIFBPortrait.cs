/*
 * Shows the Facebook picture of the save data in m_psd, only while its widget is visible in the
 * parent panel. Until the panel is found, each frame only searches for it.
 */
using UnityEngine;

public class UIFBPortrait : MonoBehaviour
{
	public UIWidget		m_uiWidget;
	public GameObject	m_loadingFX;

	[HideInInspector]
	public PlayerSaveData m_psd;

	private UIPanel		m_uiPanel;

	public UITextureAlphaMask m_fbPortrait;

	[HideInInspector]
	public bool			m_enable;

	private Texture defaultPortrait;
	private Texture defaultMask;

	private void Start()
	{
		if(defaultPortrait == null){
			defaultPortrait = m_fbPortrait.mainTexture;
		}
		if(defaultMask == null){
			defaultMask = m_fbPortrait.alphaTexture;
		}
	}

	private void Update()
	{
		if(m_uiPanel != null)
		{
			if(m_uiPanel.IsVisible(m_uiWidget))
			{
				// A null m_psd or missing picture keeps the current texture; the loading effect
				// shows only while there is no texture at all.
				Texture2D profilePicture = (m_psd == null)? null : m_psd.GetFacebook().GetPictureTex2D();
				if(profilePicture != null && profilePicture != m_fbPortrait.mainTexture){
					m_fbPortrait.mainTexture = profilePicture;
					m_fbPortrait.alphaTexture = defaultMask;
				}

				NGUITools.SetActive( m_fbPortrait.gameObject, m_fbPortrait.mainTexture != null );

				if(m_loadingFX != null){
					NGUITools.SetActive( m_loadingFX, (m_fbPortrait.mainTexture == null) );
				}
			}
		}
		else
		{
			m_uiPanel = NGUITools.FindInParents<UIPanel>(this.gameObject);
		}
	}
}
