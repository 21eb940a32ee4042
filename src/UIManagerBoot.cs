/*
 * Runs the boot screen: it picks a splash suit, starts the level data load and an async load of
 * scene 1 with activation held back, and then lets that scene activate. Update runs a small state
 * machine: Null moves to LoadMainMenu, whose first frame starts both loads, and ActivateScene
 * releases the held scene. Activation waits until levels are loaded, the async load is nearly done
 * and the fade-in has ended. Start stores the suit's localization keys, and LateUpdate shows the
 * localized labels two frames later.
 */
using UnityEngine;
using System.Collections;
using System;

public class UIManagerBoot : MonoBehaviour
{
	private BootState m_bootState;

	private AsyncOperation m_asyncOp;
	public GameObject m_loadingIcon;
	public UIPanel m_fadeIn;
	public UILabel m_versionMessage;
	
	private bool m_startCoroutineLoadMainMenu;
	
	private bool m_firstUpdate = true;

	private BootState m_nextBootState;

	public UITexture m_splashTexture;
	public UISprite m_splashTextureBG;
	public UISprite m_splashTextureFG;
	public UISprite m_splashTextureFGBottom;

	public UILabel m_splashMessage;
	public UILabel m_splashDesc;
	private string m_locSuitName;
	private string m_locSuitDesc;
	private int m_locCounter = 2;
	
	void Start()
	{
		g_Bootstrap.InitQualitySettings();
		
		// Background loading.
		Application.backgroundLoadingPriority = ThreadPriority.High;
		
		SyncGame.g_syncEnabled = true;
		
		m_versionMessage.text = "V." + g_Bootstrap.VERSION_MAJOR + "." + g_Bootstrap.VERSION_MINOR;

		// choose the suit to show
		int len = Enum.GetNames(typeof(Gadget)).Length;
		// The stored index is keyed by version, so each version keeps its own rotation. The modulo
		// and the negative fix keep it in 0..len-1: with len 5, a stored -1 gives -1 % 5 = -1,
		// then 4.
		int nextSuit = PlayerPrefs.GetInt("si_" + g_Bootstrap.VERSION_MAJOR + "." + g_Bootstrap.VERSION_MINOR, len-1);	
		nextSuit = nextSuit%len;
		if (nextSuit < 0) nextSuit = nextSuit + len;
		// Steps forward past suits flagged soon or blocked, wrapping from len-1 back to 0.
		while((SuitsAssets.m_suitSoon[nextSuit])||(SuitsAssets.m_suitBlocked[nextSuit])) {
			nextSuit++;
			if (nextSuit >= len) nextSuit = 0;
		}

		m_splashTexture.mainTexture = SuitsAssets.GetSuitBanner((Gadget)nextSuit);
		m_splashTextureBG.color = SuitsAssets.GetSuitColorFG((Gadget)nextSuit);
		m_splashTextureFG.color = SuitsAssets.GetSuitColorBG((Gadget)nextSuit);
		m_splashTextureFGBottom.color = SuitsAssets.GetSuitColorBG((Gadget)nextSuit);
		
		//hide the messages till Localization comes online
		m_splashMessage.enabled = false;
		m_splashDesc.enabled = false;
		
		m_locSuitName = "Suits_Name_" + (Gadget)nextSuit;
		m_locSuitDesc = "Suits_Subtitle_" + (Gadget)nextSuit;
		//store the index of the next version to show the Suit offscreen in the banner
		PlayerPrefs.SetInt("si_" + g_Bootstrap.VERSION_MAJOR + "." + g_Bootstrap.VERSION_MINOR, (nextSuit+1) % len);

		//debug state
		if(!AMenu.off_ctr) {
			m_versionMessage.gameObject.SetActive(false);
			m_splashMessage.gameObject.SetActive(false);
			m_splashDesc.gameObject.SetActive(false);
			GameObject.Find("Anchor_logo").SetActive(false);
		}

		AMenu.debugRaycast = true;
	}

	IEnumerator LoadMainMenu()
	{
		m_asyncOp = Application.LoadLevelAsync(1);

		if (m_asyncOp != null)
		{
			// With activation held, Unity stops the load's progress at 0.9, which is why Update
			// tests for 0.89 rather than 1.
			m_asyncOp.allowSceneActivation = false;
			yield return m_asyncOp;
		}
		else
		{
			yield return null;
		}
	}

	void EnterBootState( BootState newBootState )
	{
		m_bootState = newBootState;

		switch (m_bootState)
		{
			case BootState.Null:
				break;

			case BootState.LoadMainMenu:
				m_startCoroutineLoadMainMenu = true;
				break;

			case BootState.ActivateScene:
				NGUITools.SetActive( m_loadingIcon, false );
				m_asyncOp.allowSceneActivation = true;

				break;
		}
	}

	void LateUpdate() {
		Localization.instance.currentLanguage = g_SaveData.m_game.GetLanguageName();
		
		//localize the Sits title and Subtitle
		if(m_locCounter > 0) {
			m_locCounter--;
			
			if(m_locCounter == 0) {
				m_splashMessage.enabled = true;
				m_splashDesc.enabled = true;

				m_splashMessage.text = Localization.Localize(m_locSuitName);
				m_splashDesc.text = Localization.Localize(m_locSuitDesc);
			}
		}	
	}

	void Update ()
	{
		float deltaTime = Time.deltaTime;

		if ( m_fadeIn.alpha > 0.0f )
		{
			// Alpha falls by one per second, so a fade starting at 1 clears in about a second and
			// then unblocks activation.
			m_fadeIn.alpha = Mathf.Max( 0.0f, m_fadeIn.alpha - deltaTime * 1.0f );
		}
		
		if ( m_nextBootState != BootState.Null )
		{
			BootState nextBootState = m_nextBootState;
			// Clearing the queued state before entering it means it is applied only once.
			m_nextBootState = BootState.Null;
			EnterBootState( nextBootState );
		}

		switch (m_bootState)
		{
			case BootState.Null:
				EnterBootState(BootState.LoadMainMenu);
				break;

			case BootState.LoadMainMenu:
				if (m_startCoroutineLoadMainMenu)
				{
					m_startCoroutineLoadMainMenu = false;
					g_AllLevels.LoadLevels(true, false);
					StartCoroutine(LoadMainMenu());
				}

				// All four conditions must hold together: level data loaded, the async load
				// started and nearly done, and the fade finished.
				if (g_AllLevels.m_allLevelsLoaded && m_asyncOp != null && m_asyncOp.progress >= 0.89f && m_fadeIn.alpha <= 0.0f)
				{
					EnterBootState(BootState.ActivateScene);
				}
				break;

			case BootState.ActivateScene:

				break;
		}
	}


}
