/*
 * Runs a single, persistent store overlay. Static OpenStore and CloseStore only set request flags,
 * and the instance's Update acts on them on the next frame, opening or closing the store and
 * choosing a tab. While the store is open, the game is paused by saving and zeroing
 * Time.timeScale. The store keeps a stack of visited tabs that the close button walks back
 * through. Each LateUpdate shows the panel for the current tab and refreshes the token counter and
 * lives display. Purchase and exchange buttons call g_BillingData, sending success to a fading
 * purchase-complete dialog and failure to an error dialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIStoreScreen : IgnoreTimeScale
{
	#region Serialized members and type definitions

	/// <summary>
	/// Optional: every use checks it first. SetStoreState, SetStoreTab and
	/// ShowPurchaseCompleteDialog scale it to 1.1, and Update eases it back to one.
	/// </summary>
	public Camera      m_storeCamera;
	public GameObject  m_uiRoot;
	/// <summary>
	/// Shown by LateUpdate whenever g_BillingData reports that it is awaiting a response, and
	/// hidden otherwise.
	/// </summary>
	public GameObject  m_purchasingOverlay;

	public Transform   m_livesPanel;
	public Transform   m_livesInfinitePanel;
	public UILabel     m_livesCounter;
	public UISprite    m_livesBar;
	public UILabel     m_livesTimer;
	public UILabel     m_livesFull;



	/// <summary>
	/// Set by ShowPurchaseCompleteDialog and cleared by ButtonStoreCompletedDone. It drives the
	/// dialog fade in Update, sends the back key to ButtonStoreCompletedDone, and stops a second
	/// completed dialog from opening.
	/// </summary>
	private bool m_isPurchaseCompleteDialogOpen;
	public UIWidget    m_completedDialogTitlePurchase;
	public UIWidget    m_completedDialogTitleGift;
	public UIWidget    m_completedDialogTitleXperiaPromo;
	public UIPanel     m_completedDialogPanel;
	public UIPanel     m_completedDialogGridPanel;
	public Transform   m_completedDialogGrid;
	public UIPanel     m_completedDialogBG;
	public Transform   m_completedDialogParticles;
	public Transform   m_completedDialogGiftBG;
	public UILabel     m_completedDialogGiftLabel;
	public UITexture   m_completedPurchaseTexture;
	public UILabel     m_completedPurchaseItemName;



	public GameObject  m_promoCodeDialog;
	public UILabel     m_promoCodeItemName;

	public AudioClip   m_sndCompletedDialog;
	public ParticleSystem m_particlesCompletedDialog;

	public GameObject m_purchaseErrorDlg;

	/// <summary>
	/// Shared widget references for the store screens and dialogs. LateUpdate toggles each subclass
	/// instance's m_base so that only the screen for the current tab is active.
	/// </summary>
	public class ScreenGetBase
	{
		public GameObject   m_base;
		public UIGrid       m_grid;
		public UIPanel      m_panel;
		public UILabel      m_title;
		public UIButton     m_buttonClose;
		public UIWidget     m_shade;
	}

	[System.Serializable]
	public class ScreenGetStickers : ScreenGetBase
	{
		public UIStoreItemStickers[] m_items;
	}
	public ScreenGetStickers m_screenGetStickers;

	[System.Serializable]
	public class ScreenGetTokens : ScreenGetBase
	{
		public UIStoreItemTokens[] m_items;
	}
	public ScreenGetTokens m_screenGetTokens;

	[System.Serializable]
	public class ScreenGetLives : ScreenGetBase
	{
		public UILabel m_livesCount;
		public UILabel m_nextLabel;
		public UIStoreItemHealth[] m_items;
	}
	public ScreenGetLives m_screenGetLives;



	[System.Serializable]
	public class ScreenSuitDetails
	{
		public GameObject   m_base;
		
		public UILabel      m_title;
		public UITexture    m_pictureTexture;
		public Transform    m_pictureSetGolden;
		public Transform    m_pictureSetSpecial;
		public UISprite     m_pictureSpecialFG;
		public UISprite     m_pictureSpecialBG;
		public UILabel      m_medalLabel;
		public Transform    m_descriptionSet;
		public UISprite     m_firstBullet;
		public UISprite     m_secondBullet;
		public UILabel      m_firstDescription;
		public UILabel      m_secondDescription;
		public GameObject   m_buttonSetPlay;
		public GameObject   m_buttonSetSelect;
		public GameObject   m_buttonSetMoneyOnly;
		public GameObject   m_buttonSetTokensOnly;
		public GameObject   m_buttonSetTokensAndMoney;
		public GameObject   m_buttonSetGift;

		public UIButton     m_buttonPlay;
		public UIButton     m_buttonSelect;
		public UILabel      m_buttonSelectLabel;
		public UIButton     m_buttonExchange;
		public UILabel      m_buttonExchangePrice;
		public UIButton     m_buttonExchangeTutorial;
		public UILabel      m_buttonExchangeTutorialPrice;
		public UIButton     m_buttonPurchaseSmall;
		public UILabel      m_buttonPurchaseSmallPrice;
		public UIButton     m_buttonPurchaseLarge;
		public UILabel      m_buttonPurchaseLargePrice;
		public UIButton     m_buttonClose;
		public UIGoldenSwitchSource m_goldenSwitch;
		public UIWidget     m_shade;

		public Transform    m_moveableParts;
		public UIWidget     m_resizeableBorder;
		public UIWidget     m_resizeableBackground;
		public UILabel      m_freePlayOffer;
	}
	public ScreenSuitDetails m_screenSuitDetails;

	[System.Serializable]
	public class DialogSpecialOffer : ScreenGetBase
	{
		public Transform m_purchaseButtonPanel;
		public UIButton m_purchaseButton;
		public UILabel  m_fromPriceLabel;
		public UILabel m_xperiaPromo;
		public UILabel  m_price;
		public UILabel  m_discount;
		public UILabel  m_tokens;
		public UILabel  m_stickers;
		public SpecialOfferAnim[] m_anims;
		/// <summary>
		/// Accumulated in LateUpdate only while the SpecialOffer tab is showing. It is never reset
		/// in this class, so the animation carries on from where it stopped when the tab reopens.
		/// </summary>
		[HideInInspector] public float m_animTime;
		public float m_animSpeed = 1.0f;
	}
	public DialogSpecialOffer m_dialogSpecialOffer;
	
	[System.Serializable]
	public class DialogOneTimeOffer : ScreenGetBase
	{
		public Transform m_purchaseButtonPanel;
		public UIButton m_purchaseButton;
		public UILabel  m_suitName;
		public UITexture m_suitTexture;
		public UILabel  m_fromPriceLabel;
		public UILabel  m_price;
		public UILabel  m_tokens;
	}
	public DialogOneTimeOffer m_dialogOneTimeOffer;

	[System.Serializable]
	public class SpecialOfferBanner
	{
		public GameObject m_base;
		public Transform m_panel;
		public UILabel m_fromPriceLabel;
		public UILabel m_priceLabel;
		public UILabel m_tokensLabel;
		public UILabel m_stickersLabel;
		public UILabel m_infoLabel;
		public Transform m_purchaseButtonPanel;
		public UILabel m_xperiaPromo;
	}
	public SpecialOfferBanner m_bannerSpecialOffer;

	[System.Serializable]
	public class DialogXperiaPromo
	{
		public GameObject m_base;
	}
	public DialogXperiaPromo m_dialogXperiaPromo;

	public GameObject   m_screenDialogConfirmation;
	public UILabel      m_screenDialogConfirmMessage;
	public GameObject   m_screenDialogInfo;
	public UILabel      m_screenDialogInfoMessage;

	public GameObject   m_tokensLivesBar;
	public UILabel      m_tokensCounterLabel;
	public UIButton     m_tokensAddButton;
	public Transform    m_tokensParticles;

	#endregion
	#region Maintenance

	/// <summary>
	/// Added to the real balance wherever the store displays tokens. SetupSuitDetailsDialog sets it
	/// to the suit's token cost during tutorial stage 2. It is zeroed when the store opens, after a
	/// successful exchange, and by LateUpdate whenever the tab is not SuitDetails.
	/// </summary>
	private static int  m_fakeExtraTokens = 0; // ugly hack to allow showing the extra needed amount
	/// <summary>
	/// Index into g_Globals.m_oneTimeIAP and m_oneTimeSuit. It stays at -1 until
	/// MustShowOneTimeOffer picks a suit, and ButtonOneTimeOfferPurchase does nothing while it is
	/// out of range.
	/// </summary>
	private static int  m_oneTimeOfferIndex = -1;

	/// <summary>
	/// Sends methodName to every active root GameObject and its children. DontRequireReceiver keeps
	/// objects that lack the method from raising errors, and the truthiness check skips destroyed
	/// objects.
	/// </summary>
	private void ExternalBroadcastMessage(string methodName)
	{
		var topLevelObjects =
			(GameObject[])FindObjectsOfType(typeof(GameObject));
		foreach (GameObject gameObject in topLevelObjects)
		{
			if (gameObject && gameObject.transform.parent == null)
				gameObject.gameObject.BroadcastMessage(
					methodName, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// These static flags let callers without an instance reference ask for open or close. Update
	/// consumes them on the next frame, so the store state never changes inside the calling frame.
	/// </summary>
	private static bool m_openStoreAux;
	private static StoreTab m_openStoreTabAux;
	private static bool m_closeStoreAux;
	/// <summary>
	/// Only records the request; the tab is applied later in Update. A null cb leaves the previous
	/// callback in place until CloseStore clears it. The banner call is made for the Tokens and
	/// OutOfLives tabs only when AMenu.off_ctr is false.
	/// </summary>
	public static void OpenStore(StoreTab tab, UIStoreScreenCallback cb = null)
	{
		if(!AMenu.off_ctr)
		{
			if(tab == StoreTab.Tokens || tab == StoreTab.OutOfLives){
				AMenu.mInstance.showBanner(1, 1);
			}
		}
		m_openStoreAux = true;
		m_openStoreTabAux = tab;
		if (cb != null) {
			m_callback = cb;
		}
	}

	/// <summary>
	/// Clearing m_callback here means a purchase that completes after closing is not reported to
	/// any callback. hideBanner runs at once, before Update has processed the close.
	/// </summary>
	public static void CloseStore()
	{
		m_closeStoreAux = true;
		m_callback = null;
		AMenu.mInstance.hideBanner();
	}

	/// <summary>
	/// True while the store is open; only SetStoreState changes it.
	/// </summary>
	private static bool m_storeState;
	public static bool GetStoreState()
	{
		return m_storeState;
	}

	/// <summary>
	/// Tabs visited since the store opened, in first-visit order. SetStoreTab appends a tab only if
	/// it is absent, so revisiting an earlier tab does not move it to the top. Example: opening
	/// Tokens and then SuitDetails gives [Tokens, SuitDetails]; closing pops SuitDetails and
	/// returns to Tokens, and closing again empties the stack and closes the store.
	/// </summary>
	private List<StoreTab> m_storeTabStack = new List<StoreTab>();
	private bool IsPromoCode(StoreTab st)
	{
		return st == StoreTab.PromoCodeSpecialSuits ||
			   st == StoreTab.PromoCodeDragon ||
			   st == StoreTab.PromoCodeUnicorn ||
			   st == StoreTab.PromoCodeDino ||
			   st == StoreTab.PromoCodeTokens ||
			   st == StoreTab.PromoCodeGoldenHeart;
	}
	
	/// <summary>
	/// Keeps the first instance alive across scene loads and destroys any later copy immediately,
	/// before it can overwrite m_instance.
	/// </summary>
	private void Awake()
	{
		if (m_instance)
		{
			DestroyImmediate(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		m_instance = this;
	}

	/// <summary>
	/// Starts with the UI root hidden and the completed dialog fully transparent. The suit-details
	/// background and border heights are captured only while the statics still hold -1, so
	/// ResizeSuitDetailsDialog always scales from the original sizes rather than from an already
	/// shrunk one.
	/// </summary>
	private void Start()
	{
		NGUITools.SetActive(m_uiRoot, false);
		m_completedDialogPanel.alpha = 0.0f;
		m_completedDialogBG.alpha    = 0.0f;

		if (m_resizeableBorderHeight < 0.0f)
		{
			Vector3 borderScale = m_screenSuitDetails.m_resizeableBorder.transform.localScale;
			m_resizeableBorderHeight = borderScale.y;
		}

		if (m_resizeableBackgroundHeight < 0.0f)
		{
			m_resizeableBackgroundHeight = m_screenSuitDetails.m_resizeableBackground.transform.localScale.y;
		}
	}

	public static UIStoreScreen m_instance = null;

	private static UIStoreScreenCallback m_callback = null;

	/// <summary>
	/// Order matters here: an open request is applied before a close request, so a frame carrying
	/// both ends with the store closed. The camera zoom, banner slide, UI root visibility and
	/// completed-dialog fade all follow.
	/// </summary>
	void Update()
	{
		// Back key handling.
		if (!m_openStoreAux &&
		    (Application.platform == RuntimePlatform.Android ||
		     Application.platform == RuntimePlatform.WindowsEditor))
		{
			// Escape is ignored on a frame with a pending open request. Otherwise it closes the
			// completed dialog if that dialog is open, or steps back one tab. The return skips the
			// rest of this frame's update.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if(m_isPurchaseCompleteDialogOpen)
				{
					ButtonStoreCompletedDone();
				}
				else
				{
					ButtonScreenClose();
				}

				return;
			}
		}

		// When the store is already open, only a different tab calls SetStoreTab, so repeating the
		// current tab neither replays the zoom nor touches the stack.
		if (m_openStoreAux) 
		{
			m_openStoreAux = false;
			if (!m_storeState)
			{
				SetStoreState(true);
				SetStoreTab(m_openStoreTabAux);
			}
			else
			{
				if(m_openStoreTabAux != m_storeTab)
				{
					SetStoreTab(m_openStoreTabAux);
				}
			}
		}

		// m_storeTab is reset to Null even if the store was already closed, so LateUpdate hides
		// every tab panel.
		if (m_closeStoreAux)
		{
			m_closeStoreAux = false;
			m_storeTab = StoreTab.Null;
			if (m_storeState)
			{
				SetStoreState(false);
			}
		}
		
		// While the store is open Time.timeScale is 0, so Time.deltaTime would stay at zero.
		// Animations therefore use the delta from UpdateRealTimeDelta, and LateUpdate reads
		// realTimeDelta.
		float deltaTime = UpdateRealTimeDelta();
		if(m_storeState)
		{
			if (m_storeCamera)
				m_storeCamera.transform.localScale = g_Misc.InterpolVector3(
					m_storeCamera.transform.localScale, Vector3.one,
					4.0f, deltaTime, 0.0001f); // zoom out effect

			if(m_showBannerSpecialOffer)
			{
				m_bannerSpecialOffer.m_panel.localPosition = g_Misc.InterpolVector3(
					m_bannerSpecialOffer.m_panel.localPosition, Vector3.zero,
					4.0f, deltaTime, 0.0001f); 
			}
		}

		// Applied every frame, so m_uiRoot follows m_storeState even if something else toggles it.
		NGUITools.SetActive(m_uiRoot, m_storeState);

		float totalAlpha = 0.0f;
		if(m_completedDialogPanel != null)
		{	
			// Fades toward 1 at rate 16 while open and toward 0 at rate 8 after closing, so the
			// dialog appears faster than it disappears. The background and grid panel copy the
			// same alpha.
			m_completedDialogPanel.alpha =
				g_Misc.InterpolReal(m_completedDialogPanel.alpha,
				                    (m_isPurchaseCompleteDialogOpen ? 1.0f : 0.0f),
				                    (m_isPurchaseCompleteDialogOpen ? 16.0f : 8.0f),
				                    deltaTime);

			m_completedDialogBG.alpha   = m_completedDialogPanel.alpha;
			m_completedDialogGridPanel.alpha = m_completedDialogPanel.alpha;
			totalAlpha = Mathf.Max(totalAlpha,
			                       m_completedDialogPanel.alpha);
			NGUITools.SetActive(m_completedDialogPanel.gameObject,
			                    totalAlpha > 0.01f);
			NGUITools.SetActive(m_completedDialogParticles.gameObject,
			                    m_isPurchaseCompleteDialogOpen);

			// Once the alpha is below 0.01 the dialog is inactive, and the clones placed in the
			// grid by ShowPurchaseCompleteDialog are destroyed. The next dialog therefore starts
			// with an empty grid.
			if(totalAlpha < 0.01f && m_completedDialogGrid.transform.childCount > 0)
			{
				foreach(Transform childTransform in m_completedDialogGrid.transform)
				{
					NGUITools.Destroy(childTransform.gameObject);
				}
			}

			// Update particles
			if (m_isPurchaseCompleteDialogOpen)
			{
				// Stepped by hand with the real-time delta, since scaled time stands still while
				// the store holds timeScale at 0.
				m_completedDialogParticles.GetComponent<ParticleSystem>().Simulate(
					deltaTime, true, false);
			}
		}
	}

	/// <summary>
	/// Shows the panel for the current tab. While the store is open, it also runs the special-offer
	/// fades, the purchasing overlay, the token counter and the lives display.
	/// </summary>
	private void LateUpdate()
	{
		float deltaTime = realTimeDelta;
		// On a normal frame every panel is set exactly: active only when the store is open and
		// m_storeTab matches. SuitDetails and SuitDetailsOffer share one panel, and all promo-code
		// tabs share m_promoCodeDialog.
		if(m_storeTabSwitchCount == 0)
		{
			NGUITools.SetActive(m_tokensLivesBar,
			                    m_storeState && m_storeTab != StoreTab.Null);
			NGUITools.SetActive(m_screenGetTokens.m_base,
			                    m_storeState && m_storeTab == StoreTab.Tokens);
			NGUITools.SetActive(m_screenGetStickers.m_base,
			                    m_storeState && m_storeTab == StoreTab.Stickers);
			NGUITools.SetActive(m_screenGetLives.m_base,
			                    m_storeState && m_storeTab == StoreTab.OutOfLives);
			NGUITools.SetActive(m_screenSuitDetails.m_base,
			                    m_storeState && m_storeTab == StoreTab.SuitDetails ||
			                    m_storeState && m_storeTab == StoreTab.SuitDetailsOffer);
			NGUITools.SetActive(m_dialogSpecialOffer.m_base,
			                    m_storeState && m_storeTab == StoreTab.SpecialOffer);
			NGUITools.SetActive(m_dialogOneTimeOffer.m_base,
			                    m_storeState && m_storeTab == StoreTab.OneTimeOffer);
			NGUITools.SetActive(m_dialogXperiaPromo.m_base,
			                    m_storeState && m_storeTab == StoreTab.XperiaPromo);
			NGUITools.SetActive(m_bannerSpecialOffer.m_base,
			                    m_storeState && m_showBannerSpecialOffer);
			NGUITools.SetActive(m_promoCodeDialog,
			                    m_storeState && IsPromoCode(m_storeTab));
		}
		else
		{
			// On the frame after SetStoreTab switched tabs, only the new tab's panel is switched
			// on and nothing is switched off. Clearing the counter lets the next LateUpdate hide
			// the old panel. The tokens bar and banner keep their previous state for this frame.
			m_storeTabSwitchCount = 0;
			if(m_storeState && m_storeTab == StoreTab.Tokens)
			{
				NGUITools.SetActive(m_screenGetTokens.m_base, true);
			}
			if(m_storeState && m_storeTab == StoreTab.Stickers)
			{
				NGUITools.SetActive(m_screenGetStickers.m_base, true);
			}
			if(m_storeState && m_storeTab == StoreTab.OutOfLives)
			{
				NGUITools.SetActive(m_screenGetLives.m_base, true);
			}
			if(m_storeState && m_storeTab == StoreTab.SuitDetails ||
			   m_storeState && m_storeTab == StoreTab.SuitDetailsOffer)
			{
				NGUITools.SetActive(m_screenSuitDetails.m_base, true);
			}
			if(m_storeState && m_storeTab == StoreTab.SpecialOffer)
			{
				NGUITools.SetActive(m_dialogSpecialOffer.m_base, true);
			}
			if(m_storeState && m_storeTab == StoreTab.OneTimeOffer)
			{
				NGUITools.SetActive(m_dialogOneTimeOffer.m_base, true);
			}
			if(m_storeState && m_storeTab == StoreTab.XperiaPromo)
			{
				NGUITools.SetActive(m_dialogXperiaPromo.m_base, true);
			}
			if(m_storeState && IsPromoCode(m_storeTab))
			{
				NGUITools.SetActive(m_promoCodeDialog, true);
			}
		}

		// The padded tokens only belong to suit details, so leaving that tab drops them from the
		// counter.
		if (m_storeTab != StoreTab.SuitDetails) {
			m_fakeExtraTokens = 0;
		}

		if (m_storeState == false)
		{
			// Store is closed
			return;
		}
		
		if(m_storeTab == StoreTab.SpecialOffer)
		{
			// m_animTime counts cycles: multiplying by each anim's GetMaxTime and taking the
			// remainder loops the curve. Example: m_animTime 1.25 with a max time of 2 evaluates
			// at 2.5 % 2 = 0.5, a quarter of the way through the curve.
			m_dialogSpecialOffer.m_animTime += deltaTime * m_dialogSpecialOffer.m_animSpeed;
			foreach(var anim in m_dialogSpecialOffer.m_anims)
			{
				anim.m_panel.alpha = anim.m_alpha.Evaluate((m_dialogSpecialOffer.m_animTime * anim.GetMaxTime()) % anim.GetMaxTime());
			}
		}

		// Show buy overlay.
		NGUITools.SetActive(
			m_purchasingOverlay,
			g_BillingData.IsAwaitingResponse()
		);

		// The shown number eases toward the balance plus m_fakeExtraTokens at rate 50. The
		// particle burst plays once at the start of each rise and is rearmed only after the
		// counter has caught up, so a falling balance never plays it.
		int playerTokens = g_SaveData.m_curPlayer.GetTokens() + m_fakeExtraTokens;
		if((int)m_tokensCounterValue != playerTokens)
		{
			if (m_playTokensParticle && (int)m_tokensCounterValue < playerTokens)
			{
				m_playTokensParticle = false;
				m_tokensParticles.GetComponent<ParticlesTimeScale>().Play();
			}

			m_tokensCounterValue = g_Misc.InterpolPoints(
				m_tokensCounterValue, playerTokens,
				50.0f, deltaTime, 1.0f);
		}
		else if (m_playTokensParticle == false)
		{
			m_playTokensParticle = true;
		}
		m_tokensCounterLabel.text = (int)m_tokensCounterValue + @"\token";

		if (g_SaveData.m_game.HasInfiniteLives())
		{
			// show infinite life info
			NGUITools.SetActive(m_livesPanel.gameObject, false);
			NGUITools.SetActive(m_livesInfinitePanel.gameObject, true);
		}
		else
		{
			// no infinite lives are available, show normal info
			NGUITools.SetActive(m_livesPanel.gameObject, true);
			NGUITools.SetActive(m_livesInfinitePanel.gameObject, false);
			
			// Exact equality is used, so any count other than the maximum shows the timer instead
			// of the full label.
			bool maxLives = (g_SaveData.m_game.GetLives() == g_SaveData.m_game.GetMaxLives());

			// Setup lives count
			m_livesCounter.text = g_SaveData.m_game.GetLives().ToString();
			NGUITools.SetActive(m_livesTimer.gameObject, !maxLives);
			NGUITools.SetActive(m_livesFull.gameObject, maxLives);

			// Setup next life count
			if (maxLives == false)
			{
				int nxtMin;
				int nxtSec;
				// If GetNextLifeTime returns false, the label keeps its previous text. Values are
				// zero-padded to two digits, so 5 minutes 7 seconds reads 05:07.
				if (g_SaveData.m_game.GetNextLifeTime(out nxtMin, out nxtSec))
				{
					m_livesTimer.text = string.Format("{0:D2}:{1:D2}", nxtMin, nxtSec);
				}

				// The out-of-lives screen reuses the same minutes and seconds in its localized
				// refill message.
				if (m_storeTab == StoreTab.OutOfLives)
				{
					m_screenGetLives.m_livesCount.text = 0 + "";
    
					m_screenGetLives.m_nextLabel.text = string.Format(
							Localization.Localize("RefillLives_Text"),
							nxtMin, nxtSec);
				}
			}

			// calculate values when adding new lifes.
			float totalSecondsToLive = Mathf.Min(
				g_SaveData.m_game.GetNextLifeTotalSeconds(),
				g_SaveData.m_game.GetLifeRegenSeconds());

			// Clamping the wait to one regen period keeps the fill between 0 and 1. Example: with
			// a 600 s regen and 150 s left, the fill is 1 - 150/600 = 0.75; a wait longer than 600
			// s shows an empty bar.
			float filled = (1f - (totalSecondsToLive / g_SaveData.m_game.GetLifeRegenSeconds()));
			m_livesBar.fillAmount = filled;
		}
	}

	/// <summary>
	/// Does nothing when the state is unchanged, so a second open cannot overwrite the saved time
	/// scale with 0. Opening saves Time.timeScale and SoundMan.IsGamePaused before forcing 0 and
	/// true; closing restores both saved values.
	/// </summary>
	void SetStoreState(bool state)
	{
		if(m_storeState != state)
		{
			if(!m_storeState)
			{
				if (m_storeCamera)
					m_storeCamera.transform.localScale = Vector3.one * 1.1f; // zoom in at start.

				// Starts the banner off screen; Update slides it back to the origin only while the
				// banner is shown.
				m_bannerSpecialOffer.m_panel.localPosition = new Vector3(0.0f, -1000.0f, 0.0f); // move offer away from screen at start.

				if (m_sndEnter != null) {
					SoundMan.PlayClipAtPoint(m_sndEnter, Vector3.zero, 1.0f, 0.0f);
				}

				m_prevTimeScale = Time.timeScale;
				m_prevIsGamePaused = SoundMan.IsGamePaused;
				Time.timeScale = 0.0f;
				SoundMan.IsGamePaused = true;

				m_fakeExtraTokens = 0;
				// A fresh visit starts with an empty tab stack, and the counter snaps to the real
				// balance instead of animating from a stale value.
				m_storeTabStack.Clear();

				m_tokensCounterValue = g_SaveData.m_curPlayer.GetTokens();
			}
			else
			{
				Time.timeScale = m_prevTimeScale;
				SoundMan.IsGamePaused = m_prevIsGamePaused;

				if (m_sndLeave != null) {
					SoundMan.PlayClipAtPoint(m_sndLeave, Vector3.zero, 1.0f, 0.0f);
				}

				m_tokensCounterValue = g_SaveData.m_curPlayer.GetTokens() + m_fakeExtraTokens;
			}

			m_storeState = state;
		}
	}

	// This should also update if we have free suits.
	public static bool CanShowSpecialOffer()
	{
		// UpdateShowBannerSpecialOffer combines its result with this value, so while it returns
		// false the special-offer banner is switched off after every refresh.
		return false;
	}

	private bool m_showBannerSpecialOffer = true;
	/// <summary>
	/// Recomputed by SetStoreTab and ShowPurchaseCompleteDialog. The banner is excluded on the
	/// special-offer and promo tabs, on suit details for tagged suits, and on SuitDetails when a
	/// non-Endless exclusive level blocks purchase.
	/// </summary>
	private void UpdateShowBannerSpecialOffer()
	{
		m_showBannerSpecialOffer = m_storeTab != StoreTab.SpecialOffer && m_storeTab != StoreTab.XperiaPromo && !IsPromoCode(m_storeTab);

		m_showBannerSpecialOffer = m_showBannerSpecialOffer && CanShowSpecialOffer();
		if (m_showBannerSpecialOffer)
		{
			if(m_storeTab == StoreTab.SuitDetails || m_storeTab == StoreTab.SuitDetailsOffer)
			{
				if(SuitsAssets.m_suitTags[(int)UIManager.m_selSuitInfo.m_gadget] != SuitTag.None)
				{
					m_showBannerSpecialOffer = false;
				}
			}
		}

		if (m_showBannerSpecialOffer && m_storeTab == StoreTab.SuitDetails)
		{
			bool cannotPurchase = g_AllLevels.GetGameMode() != GameMode.Endless && g_AllLevels.GetSelLevel().IsExclusiveLevel();
			if (cannotPurchase)
			{
				m_showBannerSpecialOffer = false;
			}
		}
	}

	/// <summary>
	/// The one-time suit offer applies only in Story mode, outside world 1, inside a boss fight,
	/// and on exactly the second boss-fight continue in a row. When those checks pass, it picks the
	/// next suit the player lacks and advances a saved cursor, so that suit is not offered again
	/// while the cursor stands.
	/// </summary>
	public static bool MustShowOneTimeOffer(int continuesInARow, int bossFightContinuesInARow, bool inBossFight)
	{
		if (g_AllLevels.GetGameMode() != GameMode.Story)
		{
			return false;
		}
		else
		{
			LevelData lvl = g_AllLevels.GetSelLevel();
			if (lvl == null)
			{
				return false;
			}
			else
			{
				if (lvl.m_worldNum == 1)
				{
					// no suits offers for first world (tutorial)
					return false;
				}

				if (!inBossFight)
				{
					return false;
				}

				if (bossFightContinuesInARow != 2)
				{
					return false;
				}
			}
		}

		// Start from first suit IAP
		m_oneTimeOfferIndex = PlayerPrefs.GetInt("otoi", 0); // one time offer index "otoi"
		// Scans forward from the saved cursor to the first locked suit. Example: with the cursor
		// at 0, suits 0 and 1 owned and suit 2 locked, the scan stops at 2 and saves 3. The loop
		// is bounded by m_oneTimeIAP.Length, so m_oneTimeSuit must be at least that long.
		while (m_oneTimeOfferIndex < g_Globals.m_oneTimeIAP.Length)
		{
			if (g_SaveData.m_game.GetSuitState(g_Globals.m_oneTimeSuit[m_oneTimeOfferIndex]) == SuitState.Locked)
			{
				// Player does not have this suit.
				break;
			}

			// Check next IAP.
			m_oneTimeOfferIndex++;
		}

		if (m_oneTimeOfferIndex < g_Globals.m_oneTimeIAP.Length)
		{
			// Saving the index plus one skips the chosen suit on later checks, even if it is never
			// bought.
			PlayerPrefs.SetInt("otoi", (m_oneTimeOfferIndex + 1)); // one time offer index "otoi"
			return true;
		}

		// Player has all the suits
		return false;
	}

	/// <summary>
	/// Plays the completion sound and resets the celebration particles. Every child particle
	/// system, including inactive ones, is stopped and cleared before each ParticlesTimeScale child
	/// is told to play, so repeated calls do not pile onto running particles.
	/// </summary>
	private void DoCompletePurchaseEffect()
	{
		if (m_sndCompletedDialog != null) {
			SoundMan.PlayClipAtPoint(m_sndCompletedDialog, Vector3.zero, 1.0f, 0.0f);
		}

		if (m_particlesCompletedDialog != null) {
			ParticleSystem[] particles = m_particlesCompletedDialog.transform.GetComponentsInChildren<ParticleSystem>(true);
			foreach (var p in particles) {
				p.Stop();
				p.Clear();
			}
			
			ParticlesTimeScale[] particlesScale = m_particlesCompletedDialog.transform.GetComponentsInChildren<ParticlesTimeScale>(true);
			foreach (var p in particlesScale) {
				p.Play();
			}
		}
	}

	/// <summary>
	/// Fills the special-offer dialog from the main promo product: its store price and discount,
	/// plus fixed token and sticker counts. One extra label is always hidden here.
	/// </summary>
	void SetupSpecialOfferInfo()
	{
		NGUITools.SetActive(m_dialogSpecialOffer.m_xperiaPromo.gameObject, false);
		
		if (m_dialogSpecialOffer.m_fromPriceLabel) {
			m_dialogSpecialOffer.m_fromPriceLabel.text = GetSpecialOfferFromPrice();
		}
		
		m_dialogSpecialOffer.m_price.text = g_BillingData.GetPurchaseItemPrice(g_Globals.m_promoIAP[g_Globals.GetMainPromoIndex()]);
		m_dialogSpecialOffer.m_discount.text = g_BillingData.GetPurchaseItemDiscount(g_Globals.m_promoIAP[g_Globals.GetMainPromoIndex()]);
		m_dialogSpecialOffer.m_tokens.text = @"\token " + 120;
		m_dialogSpecialOffer.m_stickers.text = "" + 10;
	}

	/// <summary>
	/// Ignored while the store is closed. Each call re-zooms the camera and records the tab in the
	/// stack. Only an actual change fills in the tab's content and sets m_storeTabSwitchCount for
	/// LateUpdate's one-frame handover. The banner is refreshed on every call, even without a
	/// change.
	/// </summary>
	void SetStoreTab(StoreTab tab)
	{
		if (m_storeState == false)
		{
			return;
		}

		if (m_storeCamera)
			m_storeCamera.transform.localScale = Vector3.one * 1.1f; // zoom in on tab switching
		
		if (m_storeTabStack.Contains(tab) == false)
			m_storeTabStack.Add(tab);

		if (m_storeTab != tab)
		{
			m_storeTab = tab;
			m_storeTabSwitchCount = 1;
			
			if(m_storeTab == StoreTab.SuitDetails)
			{
				SetupSuitDetailsDialog(UIManager.m_selSuitInfo);
			}
			else if(m_storeTab == StoreTab.SuitDetailsOffer)
			{
				SetupSuitDetailsDialog(UIManager.m_selSuitInfo, true);
			}
			else if(m_storeTab == StoreTab.SpecialOffer)
			{
				SetupSpecialOfferInfo();
			}
			else if(m_storeTab == StoreTab.OneTimeOffer)
			{
				// Clamping lifts the initial -1 to 0 when this tab opens before
				// MustShowOneTimeOffer has chosen a suit.
				m_oneTimeOfferIndex = Mathf.Clamp(m_oneTimeOfferIndex, 0, g_Globals.m_oneTimeIAP.Length);
    
				if (m_dialogOneTimeOffer.m_fromPriceLabel) {
					m_dialogOneTimeOffer.m_fromPriceLabel.text = GetOneTimeOfferFromPrice(m_oneTimeOfferIndex);
				}
				
				m_dialogOneTimeOffer.m_price.text = g_BillingData.GetPurchaseItemPrice(g_Globals.m_oneTimeIAP[m_oneTimeOfferIndex]);
				m_dialogOneTimeOffer.m_tokens.text = @"\token " + 400;
				m_dialogOneTimeOffer.m_suitName.text = SuitsAssets.GetSuitName(g_Globals.m_oneTimeSuit[m_oneTimeOfferIndex]);
				m_dialogOneTimeOffer.m_suitTexture.mainTexture = SuitsAssets.GetSuitBanner(g_Globals.m_oneTimeSuit[m_oneTimeOfferIndex]);
			}
			else if(m_storeTab == StoreTab.PromoCodeSpecialSuits)
			{
				// Promo-code tabs set their item name and play the completion sound and particles
				// as soon as they open.
				m_promoCodeItemName.text = Localization.Localize("Suits_Tutorial_Special_Title");
				DoCompletePurchaseEffect();
			}
			else if(m_storeTab == StoreTab.PromoCodeDragon)
			{
				m_promoCodeItemName.text = Localization.Localize("Suits_Name_Dragon");
				DoCompletePurchaseEffect();
			}
			else if(m_storeTab == StoreTab.PromoCodeUnicorn)
			{
				m_promoCodeItemName.text = Localization.Localize("Suits_Name_Unicorn");
				DoCompletePurchaseEffect();
			}
			else if(m_storeTab == StoreTab.PromoCodeDino)
			{
				m_promoCodeItemName.text = Localization.Localize("Suits_Name_Dino");
				DoCompletePurchaseEffect();
			}
			else if(m_storeTab == StoreTab.PromoCodeTokens)
			{
                m_promoCodeItemName.text = string.Format(Localization.Localize("RedEnvelope_Msg"), 2500); // number of tokens in red envelope
				DoCompletePurchaseEffect();
			}
			else if(m_storeTab == StoreTab.PromoCodeGoldenHeart)
			{
				m_promoCodeItemName.text = Localization.Localize("Special_Pack_Offer_2_Name");
				DoCompletePurchaseEffect();
			}
		}

		// Update banner special offer.
		UpdateShowBannerSpecialOffer();
		// The banner repeats the special-offer content, so SetupSpecialOfferInfo is called again
		// unless the current tab has already filled it.
		if (m_showBannerSpecialOffer)
		{
			if(m_storeTab != StoreTab.SpecialOffer)
			{
				SetupSpecialOfferInfo();
			}

			if (m_bannerSpecialOffer.m_fromPriceLabel != null) {
				m_bannerSpecialOffer.m_fromPriceLabel.text = GetSpecialOfferFromPrice();
			}
			NGUITools.SetActive(m_bannerSpecialOffer.m_xperiaPromo.gameObject, false);
			m_bannerSpecialOffer.m_priceLabel.text = g_BillingData.GetPurchaseItemPrice(g_Globals.m_promoIAP[g_Globals.GetMainPromoIndex()]);

			m_bannerSpecialOffer.m_tokensLabel.text = @"" + 120;
	    	m_bannerSpecialOffer.m_stickersLabel.text  = @"" + 10;
			m_bannerSpecialOffer.m_infoLabel.text = Localization.Localize("Special_Pack_Offer_1_Name").Replace("\n", " ")
				+ "\n+ " + Localization.Localize("Special_Pack_Offer_2_Description") + " + " + Localization.Localize("Store_TabTitle_Tokens") + " + " + Localization.Localize("Store_TabTitle_Stickers");
		}
	}

	/// <summary>
	/// Builds the comparison "from" price. It sums the store prices of every Gadget whose tag is
	/// None, then adds the first token product and the first health product, and puts the promo
	/// product's currency symbol in front. Example: two untagged suits at 1.99 plus two packs at
	/// 0.99 give 5.96. The loop indexes m_suitTags and m_suitIAP with every Gadget value, so both
	/// arrays must cover the whole enum.
	/// </summary>
	private string GetSpecialOfferFromPrice()
	{
		float sumSuitsPrices = 0.0f;
		foreach(Gadget g in System.Enum.GetValues(typeof(Gadget)))
		{
			if(SuitsAssets.m_suitTags[(int)g] == SuitTag.None)
			{
				sumSuitsPrices += g_BillingData.CurrencyToFloat(g_BillingData.GetPurchaseItemPrice(SuitsAssets.m_suitIAP[(int)g]));
			}
		}

		sumSuitsPrices += g_BillingData.CurrencyToFloat(g_BillingData.GetPurchaseItemPrice(g_Globals.m_tokenIAP[0]));
		sumSuitsPrices += g_BillingData.CurrencyToFloat(g_BillingData.GetPurchaseItemPrice(g_Globals.m_healthIAP[0]));
		return g_BillingData.GetCurrencySymbol(g_BillingData.GetPurchaseItemPrice(g_Globals.m_promoIAP[g_Globals.GetMainPromoIndex()])) + g_BillingData.CurrencyToString(sumSuitsPrices);
	}

	/// <summary>
	/// Same approach for the one-time offer: the suit's own price plus the second token product,
	/// prefixed with the currency symbol of the one-time product at index.
	/// </summary>
	private string GetOneTimeOfferFromPrice(int index)
	{
		float sumSuitsPrices = g_BillingData.CurrencyToFloat(g_BillingData.GetPurchaseItemPrice(SuitsAssets.m_suitIAP[(int)g_Globals.m_oneTimeSuit[index]]));
		
		sumSuitsPrices +=  g_BillingData.CurrencyToFloat(g_BillingData.GetPurchaseItemPrice(g_Globals.m_tokenIAP[1]));
		return g_BillingData.GetCurrencySymbol(g_BillingData.GetPurchaseItemPrice(g_Globals.m_oneTimeIAP[index])) + g_BillingData.CurrencyToString(sumSuitsPrices);
	}

	/// <summary>
	/// Only one dialog can be open at a time. One of three titles is shown: the promo title wins,
	/// then gift, then purchase. A copy of purchasedItem goes into the grid, the dialog is marked
	/// open, the banner is refreshed, and true is reported to the store callback.
	/// </summary>
	public void ShowPurchaseCompleteDialog(Transform purchasedItem, Texture2D characterTexture = null, string itemName = "", bool isGiftTitle = false, bool xperiaPromo = false)
	{
		if(m_isPurchaseCompleteDialogOpen)
		{
			// Hack to avoid multiple dialogs that might occur depending of current and next callback states.
			return;
		}
		NGUITools.SetActive(m_completedDialogTitlePurchase.gameObject, !isGiftTitle && !xperiaPromo);
		NGUITools.SetActive(m_completedDialogTitleGift.gameObject, isGiftTitle && !xperiaPromo);
		NGUITools.SetActive(m_completedDialogTitleXperiaPromo.gameObject, xperiaPromo);

		// The prize flag is set before the 100 free tokens are added, so the bonus is given once
		// per player. The gift label text is set only in that case, and its background is hidden
		// otherwise.
		bool isFirstPurchase = !g_SaveData.m_curPlayer.GetPrizeTaken(PlayerPrize.FirstPurchase);
		if(isFirstPurchase)
		{
			g_SaveData.m_curPlayer.SetPrizeTaken(PlayerPrize.FirstPurchase);
			g_SaveData.m_curPlayer.AddTokensFree(100);
			m_completedDialogGiftLabel.text = string.Format(Localization.Localize("GiftForFirstPurchase"), 100);
		}

		NGUITools.SetActive(m_completedDialogGiftBG.gameObject, isFirstPurchase);

		if (m_storeCamera)
			m_storeCamera.transform.localScale = Vector3.one * 1.1f; // zoom in on tab switching

		if (characterTexture != null)
		{
			m_completedPurchaseTexture.mainTexture = characterTexture;
		}
		else
		{
			m_completedPurchaseTexture.mainTexture = SuitsAssets.GetSuitBanner(Gadget.None); //set as no suit image
		}
		m_completedPurchaseItemName.text = itemName;

		DoCompletePurchaseEffect();

		// New purchased item display
		if (purchasedItem != null)
		{
			// The item is cloned rather than moved, so the source stays on its own screen. The
			// clone takes the grid's layer, is scaled to 90%, and has its child Button collider
			// disabled so it cannot be tapped.
			purchasedItem = (Transform)GameObject.Instantiate(purchasedItem);
			purchasedItem.parent = m_completedDialogGrid.gameObject.transform;
			purchasedItem.localPosition = Vector3.zero;
			purchasedItem.localRotation = Quaternion.identity;
			purchasedItem.gameObject.layer = m_completedDialogGrid.gameObject.layer;
			purchasedItem.localScale = new Vector3(0.9f, 0.9f, 1.0f);

			// Force small panel to backgorund scale
			Transform back = g_Misc.FindTransform("Background", purchasedItem);
			if (back != null) {
				back.localScale = Vector3.one;
			}
			
			// Disable button
			Transform button = g_Misc.FindTransform("Button", purchasedItem);
			if (button != null)
			{
				button.GetComponent<Collider>().enabled = false;
			}
			
			// Reposition all
			m_completedDialogGrid.transform.GetComponent<UIGrid>().repositionNow = true;
		}

		m_isPurchaseCompleteDialogOpen = true;
		UpdateShowBannerSpecialOffer();
		if (m_callback != null) {
			m_callback(true);
		}
	}

	/// <summary>
	/// Does nothing when result is true. Otherwise a connectivity test against a fixed URL chooses
	/// between billing-error and connection-error texts. Those texts fill the LabelTitle and
	/// LabelText labels inside m_purchaseErrorDlg, the dialog opens, and false goes to the store
	/// callback.
	/// </summary>
	public void ShowPurchaseErrorDialog(bool result = false)
	{
		if(!result)
		{
			string alertTxt = string.Empty;
			string errMsg = string.Empty;

			if(SyncGame.TestConnectivity("http://m.facebook.com/login.php"))
			{
				alertTxt = Localization.Localize("Error_Billing_Title");
				errMsg = Localization.Localize("Error_Billing_Text");
			}
			else
			{
				alertTxt = Localization.Localize("Error_Connection_Title");
				errMsg = Localization.Localize("Error_Connection_Text");
			}

			g_Misc.FindTransform("LabelTitle", m_purchaseErrorDlg.transform).GetComponent<UILabel>().text = alertTxt;	
			g_Misc.FindTransform("LabelText", m_purchaseErrorDlg.transform).GetComponent<UILabel>().text = errMsg;	
			NGUITools.SetActive(m_purchaseErrorDlg, true);

			if (m_callback != null) {
				m_callback(false);
			}
		}
	}

	/// <summary>
	/// Fills the suit details panel for suitInfo; offerStyle uses the shorter layout and never
	/// blocks purchase on exclusive levels. Owned or blocked suits show Play outside Endless or
	/// Select in Endless, plus Close. Other suits show purchase sets chosen by tag, tutorial stage
	/// and AMenu.off_ctr.
	/// </summary>
	private void SetupSuitDetailsDialog(SuitInfo suitInfo, bool offerStyle = false)
	{
		ResizeSuitDetailsDialog(!offerStyle);

		// GetSelLevel is reached only outside offer style and outside Endless mode, because &&
		// stops at the first false operand.
		bool cannotPurchase = !offerStyle && g_AllLevels.GetGameMode() != GameMode.Endless && g_AllLevels.GetSelLevel().IsExclusiveLevel();

		// A suit counts as owned if it was purchased or if the player's own type is not locked.
		bool playerHasIt = g_SaveData.m_game.GetSuitState(suitInfo.m_gadget) != SuitState.Locked ||
						   g_SaveData.m_curPlayer.GetSuitType(suitInfo.m_gadget) != SuitType.Locked;

		SuitTag tag = SuitsAssets.m_suitTags[(int)suitInfo.m_gadget];

		m_screenSuitDetails.m_goldenSwitch.m_goldenSwitch = (tag == SuitTag.Golden) ? true : false;

		NGUITools.SetActive(m_screenSuitDetails.m_pictureSetGolden.gameObject, tag == SuitTag.Golden);
		NGUITools.SetActive(m_screenSuitDetails.m_pictureSetSpecial.gameObject, tag == SuitTag.Special);

		m_screenSuitDetails.m_title.text = suitInfo.GetLocalizedName();
		m_screenSuitDetails.m_medalLabel.text = ((tag == SuitTag.Golden) ? @"\sg " : @"\ss ") +
			suitInfo.GetLocalizedTag();

		if(tag == SuitTag.None)
		{
			m_screenSuitDetails.m_pictureSpecialFG.color = SuitsAssets.GetSuitColorFG(suitInfo.m_gadget);
			m_screenSuitDetails.m_pictureSpecialBG.color = SuitsAssets.GetSuitColorBG(suitInfo.m_gadget);
		}
		m_screenSuitDetails.m_pictureTexture.uvRect = SuitsAssets.GetSuitDetailUV(suitInfo.m_gadget);
		m_screenSuitDetails.m_pictureTexture.mainTexture = SuitsAssets.GetSuitBanner(suitInfo.m_gadget);

		m_screenSuitDetails.m_firstDescription.text = suitInfo.GetLocalizedDesc(1);
		m_screenSuitDetails.m_secondDescription.text = suitInfo.GetLocalizedDesc(2);

		// A suit that cannot be bought on an exclusive level counts as accessible, so the player
		// gets Play instead of purchase buttons.
		bool hasAccessToIt = playerHasIt || cannotPurchase;
		if (hasAccessToIt)
		{
			// play button
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetPlay.gameObject, g_AllLevels.GetGameMode() != GameMode.Endless);
			
			// normal select / deselect button
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetSelect.gameObject, g_AllLevels.GetGameMode() == GameMode.Endless);
			
			// all other buttons are allways hidden
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetTokensAndMoney, false);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetMoneyOnly, false);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetTokensOnly, false);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetGift, false);
			
			// Close button is always visible in this mode
			NGUITools.SetActive(m_screenSuitDetails.m_buttonClose.gameObject, true);
			
			// Set Select
			if (g_AllLevels.GetGameMode() == GameMode.Endless)
			{
				m_screenSuitDetails.m_buttonSelectLabel.text = Localization.Localize("HelpSuit_Button_" + (g_SaveData.m_game.IsSuitSelected(suitInfo.m_gadget) ? "Deselect" : "Select"));
			}
		}
		else
		{
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetPlay.gameObject, false);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetSelect.gameObject, false);
			
			bool showGift = false;
			// The second pair of calls overrides the first pair for the same objects. Final
			// states: tokens-and-money for untagged suits and money-only for golden suits, both
			// only outside tutorial stage 2, and tokens-only during stage 2. Since showGift is
			// false, the gift set stays hidden and Close stays visible.
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetTokensAndMoney, !showGift && tag == SuitTag.Special);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetMoneyOnly, !showGift && tag == SuitTag.Golden);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetTokensAndMoney, !showGift && tag == SuitTag.None && UIManagerMain.m_storySuitTutorial != StorySuitTutorial.Stage_2);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetMoneyOnly, !showGift && tag == SuitTag.Golden && UIManagerMain.m_storySuitTutorial != StorySuitTutorial.Stage_2);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetTokensOnly, !showGift && UIManagerMain.m_storySuitTutorial == StorySuitTutorial.Stage_2);
			NGUITools.SetActive(m_screenSuitDetails.m_buttonSetGift, showGift);
			
			NGUITools.SetActive(m_screenSuitDetails.m_buttonClose.gameObject, !showGift);

			// When AMenu.off_ctr is false, the tokens-only set is the only purchase set left
			// visible.
			if (!AMenu.off_ctr)
			{
				NGUITools.SetActive(m_screenSuitDetails.m_buttonSetTokensAndMoney, false);
				NGUITools.SetActive(m_screenSuitDetails.m_buttonSetMoneyOnly, false);
				NGUITools.SetActive(m_screenSuitDetails.m_buttonSetTokensOnly, true);
			}

			// Only untagged suits read a token cost from Billing.g_Tokens under "unlock_" plus the
			// product id; golden and special suits use 0. ButtonSuitDetailUnlockTokens builds the
			// same key.
			int exchangeRate = (tag == SuitTag.None) ? Billing.g_Tokens["unlock_" + SuitsAssets.m_suitIAP[(int)suitInfo.m_gadget]] : (int) 0;
			string itemPrice = g_BillingData.GetPurchaseItemPrice(SuitsAssets.m_suitIAP[(int)suitInfo.m_gadget]);

			// During tutorial stage 2 the counter is padded by exactly the suit's cost, so the
			// displayed balance looks sufficient. LateUpdate drops the padding once the tab is
			// left.
			m_fakeExtraTokens = (UIManagerMain.m_storySuitTutorial == StorySuitTutorial.Stage_2) ? exchangeRate : 0;
			
			m_screenSuitDetails.m_buttonExchangePrice.text = exchangeRate + @"\token";
			m_screenSuitDetails.m_buttonExchangeTutorialPrice.text = exchangeRate + @"\token";
			m_screenSuitDetails.m_buttonPurchaseLargePrice.text = itemPrice;
			m_screenSuitDetails.m_buttonPurchaseSmallPrice.text = itemPrice;
		}	
	}

	/// <summary>
	/// The offer layout shrinks the background and border by 300 from the heights captured in
	/// Start, moves the movable parts to y 450 instead of 768, and shows the free-play text instead
	/// of the descriptions. Example: a captured height of 900 becomes 600. Because each call starts
	/// from the captured heights, alternating calls never shrink the panel further.
	/// </summary>
	private void ResizeSuitDetailsDialog(bool normalSize)
	{
		float resizeableBackgroundHeight = !normalSize ? m_resizeableBackgroundHeight - 300.0f : m_resizeableBackgroundHeight;
		float resizeableBorderHeight = !normalSize ? m_resizeableBorderHeight - 300.0f : m_resizeableBorderHeight;
		float moveableSetOffset = !normalSize ? 450.0f : 768.0f;

		NGUITools.SetActive(m_screenSuitDetails.m_freePlayOffer.gameObject, !normalSize);
		NGUITools.SetActive(m_screenSuitDetails.m_descriptionSet.gameObject, normalSize);

		m_screenSuitDetails.m_moveableParts.localPosition = new Vector3(0.0f, moveableSetOffset, 0.0f);
		
		m_screenSuitDetails.m_resizeableBackground.transform.localScale = new Vector3(
			m_screenSuitDetails.m_resizeableBackground.transform.localScale.x,
			resizeableBackgroundHeight,
			m_screenSuitDetails.m_resizeableBackground.transform.localScale.z);

		m_screenSuitDetails.m_resizeableBorder.transform.localScale = new Vector3(
			m_screenSuitDetails.m_resizeableBorder.transform.localScale.x,
			resizeableBorderHeight,
			m_screenSuitDetails.m_resizeableBorder.transform.localScale.z);	

		if (normalSize == false)
		{
			m_screenSuitDetails.m_freePlayOffer.text = string.Format(Localization.Localize("Freepass_Offer_Title1"), UIManager.m_selSuitInfo.GetLocalizedName()) + 
				"\n" + Localization.Localize("Freepass_Offer_Title2"); 
			
			// The free-play text is still built, but the label is hidden again when AMenu.off_ctr
			// is false.
			if (!AMenu.off_ctr)
			{
				NGUITools.SetActive(m_screenSuitDetails.m_freePlayOffer.gameObject, false);
			}
		}
	}

	/// <summary>
	/// Negative means Start has not captured the heights yet. Because they are static, the first
	/// capture is kept.
	/// </summary>
	private static float m_resizeableBorderHeight = -1.0f;
	private static float m_resizeableBackgroundHeight = -1.0f;
	/// <summary>
	/// Fractional value eased by LateUpdate; the label shows its integer part.
	/// </summary>
	private float m_tokensCounterValue = 0.0f;

	/// <summary>
	/// Armed when the counter matches the balance and cleared when a rise begins, which limits the
	/// particle burst to one per rise.
	/// </summary>
	private bool m_playTokensParticle = true;

	#endregion

	#region Commands

	private bool m_prevIsGamePaused;
	private float m_prevTimeScale;
	/// <summary>
	/// Set to 1 by SetStoreTab on an actual tab change and cleared by the following LateUpdate.
	/// </summary>
	private int m_storeTabSwitchCount = 0;
	StoreTab m_storeTab;

	public AudioClip m_sndEnter;
	public AudioClip m_sndLeave;

	#region Tabs

	void ButtonStoreTabSuits()
	{
		SetStoreTab(StoreTab.SuitDetails);
	}

	void ButtonStoreTabHealth()
	{
		SetStoreTab(StoreTab.OutOfLives);
	}

	void ButtonStoreTabTokens()
	{
		SetStoreTab(StoreTab.Tokens);
	}

	void ButtonStoreTabStickers()
	{
		SetStoreTab(StoreTab.Stickers);
	}

	/// <summary>
	/// Closes through SetStoreState directly, so m_storeTab, the callback and the banner are left
	/// as they are, unlike with CloseStore.
	/// </summary>
	void ButtonStoreBack()
	{
		SetStoreState(false);
	}

	/// <summary>
	/// Closes the completed dialog and decides where to go next. Suit offers, stickers and promo
	/// codes close the store; Tokens, OutOfLives, SpecialOffer and OneTimeOffer step back one tab.
	/// SuitDetails stays open and is refilled, so the purchase buttons give way to Play or Select.
	/// </summary>
	void ButtonStoreCompletedDone()
	{
		m_isPurchaseCompleteDialogOpen = false;

		if(m_storeTab == StoreTab.SuitDetailsOffer ||
		   m_storeTab == StoreTab.Stickers ||
		   IsPromoCode(m_storeTab))
		{
			CloseStore();
		}
		else if(m_storeTab == StoreTab.Tokens ||
				m_storeTab == StoreTab.OutOfLives)
		{
			ButtonScreenClose();
		}
		else if(m_storeTab == StoreTab.SpecialOffer)
		{
			ButtonScreenClose();
			if(m_storeTab == StoreTab.OutOfLives)
			{
				ButtonScreenClose();
			}
		}
		else if(m_storeTab == StoreTab.OneTimeOffer)
		{
			ButtonScreenClose();
		}
		else if(m_storeTab == StoreTab.SuitDetails)
		{
			SetupSuitDetailsDialog(UIManager.m_selSuitInfo);
		}
	}

	void ButtonDialogError()
	{
		NGUITools.SetActive(m_purchaseErrorDlg, false);
	}

	/// <summary>
	/// Pops the top of the tab stack and reopens the new top, or closes the store when the stack is
	/// empty. Leaving OutOfLives lets the save data update life regeneration, and leaving the Null
	/// tab hides the shared info and confirmation dialogs. Reopening goes through SetStoreTab,
	/// which rebuilds the content only if the tab differs.
	/// </summary>
	public void ButtonScreenClose()
	{
		if (m_storeTabStack.Count > 0)
		{
			StoreTab currentStoreTab = m_storeTabStack[m_storeTabStack.Count - 1];
			if (currentStoreTab == StoreTab.OutOfLives)
			{
                g_SaveData.m_game.UpdateLifeRegen(GameSaveData.UpdateLifeRegenContext.OutOfLivesExit);
			}
			else if (currentStoreTab == StoreTab.Null) {
				NGUITools.SetActive(m_screenDialogInfo, false);
				NGUITools.SetActive(m_screenDialogConfirmation, false);
			}


			m_storeTabStack.RemoveAt(m_storeTabStack.Count - 1);
		}
		if (m_storeTabStack.Count > 0)
		{
			SetStoreTab(m_storeTabStack[m_storeTabStack.Count - 1]);
		}
		else
		{
			CloseStore();
		}
	}

	/// <summary>
	/// Asks for confirmation before the one-time offer is dismissed: yes buys the offer, and no
	/// steps back as the close button would.
	/// </summary>
	public void ButtonOneTimeClose()
	{
		OpenConfirmationDialog((ok) => {
			if (ok) { ButtonOneTimeOfferPurchase(); }
			else { ButtonScreenClose(); }
		}, Localization.Localize("OneTimeOffer_ConfirmMsg"));
	}

	#endregion

	#region Tokens

	/// <summary>
	/// Toggles the tokens tab: it queues the tab through OpenStore, or steps back when the tab is
	/// already shown.
	/// </summary>
	void ButtonStorePurchaseTokens()
	{
		if(m_storeTab != StoreTab.Tokens)
		{
			OpenStore(StoreTab.Tokens);
		}
		else
		{
			ButtonScreenClose();
		}
	}
	
	#endregion

	#region Suit

	/// <summary>
	/// With no lives left, the out-of-lives tab is opened instead. Otherwise every root object
	/// receives ButtonSuitPlay and the store closes.
	/// </summary>
	void ButtonSuitDetailPlay()
	{
		if (g_SaveData.m_game.GetLives() < 1)
		{
			OpenStore(StoreTab.OutOfLives);
		}
		else
		{
			ExternalBroadcastMessage("ButtonSuitPlay");
			CloseStore();
		}
	}

	/// <summary>
	/// Buys the selected suit with money. On success, the details are refilled before the completed
	/// dialog opens, with the suit title transform as the item shown. The success lambda returns
	/// true to g_BillingData.
	/// </summary>
	void ButtonSuitDetailUnlockMoney()
	{
		g_BillingData.PurchaseItem(
			SuitsAssets.m_suitIAP[(int)UIManager.m_selSuitInfo.m_gadget],
			(productId, isDuplicate, receipt, transactionId) =>
			{
				SetupSuitDetailsDialog(UIManager.m_selSuitInfo);
				ShowPurchaseCompleteDialog(
					m_screenSuitDetails.m_title.transform,
					SuitsAssets.GetSuitBanner(UIManager.m_selSuitInfo.m_gadget),
					UIManager.m_selSuitInfo.GetLocalizedName()
				);
				return true;
			},
			(errorCode) => {
				ShowPurchaseErrorDialog(false);
			}
		);
	}

	void ButtonSuitDetailUnlockGift()
	{
		ButtonSuitDetailUnlockTokens();
	}

	/// <summary>
	/// Exchanges tokens for the selected suit. The Arrow suit during tutorial stage 2 skips the
	/// balance check and passes true to ExchangeItem. A failed exchange also sends the player to
	/// the tokens tab.
	/// </summary>
	void ButtonSuitDetailUnlockTokens()
	{
		bool showGift = false;
		bool xperiaPromo = false;
		bool showEntrySpecialTutorialDialog = UIManager.m_selSuitInfo.m_gadget == Gadget.Arrow &&
			UIManagerMain.m_storySuitTutorial == StorySuitTutorial.Stage_2;
		
		string item = "unlock_" + SuitsAssets.m_suitIAP[(int)UIManager.m_selSuitInfo.m_gadget];

		// The check uses the real balance without m_fakeExtraTokens. Example: a 300-token suit
		// with a balance of 250 opens the tokens tab, even while the padded counter shows 550.
		if (showEntrySpecialTutorialDialog == false && Billing.g_Tokens[item] > g_SaveData.m_curPlayer.GetTokens())
		{
			OpenStore(StoreTab.Tokens);
		}
		else
		{
			if(g_BillingData.ExchangeItem(
				item,
				showEntrySpecialTutorialDialog))
			{
				m_fakeExtraTokens = 0;

				SetupSuitDetailsDialog(UIManager.m_selSuitInfo);
				ShowPurchaseCompleteDialog(
					m_screenSuitDetails.m_title.transform,
					SuitsAssets.GetSuitBanner(UIManager.m_selSuitInfo.m_gadget),
					UIManager.m_selSuitInfo.GetLocalizedName(),
					showGift, xperiaPromo);
			}
			else
			{
				OpenStore(StoreTab.Tokens);
			}
		}
	}

	void ButtonSuitDetailSelect()
	{
		ExternalBroadcastMessage("ButtonSuitScreenSelect");
		CloseStore();
	}

	#endregion

	#region Omniscient confirmation dialog

	/// <summary>
	/// If the store is closed, it is queued to open on the Null tab, which shows no tab panel; the
	/// opening happens on the next Update. An empty message falls back to the localized default,
	/// and a new call replaces any earlier callback.
	/// </summary>
	public void OpenConfirmationDialog(ConfirmationDialogCallback cb, string customMsg = "")
	{
		if (!m_storeState){
			OpenStore(StoreTab.Null);
		}

		m_confirmationCallback = cb;
		if (customMsg.Length > 0) {
			m_screenDialogConfirmMessage.text = customMsg;
		} else {
			m_screenDialogConfirmMessage.text = Localization.Localize("Confirm_Popup_Title");
		}
		NGUITools.SetActive(m_screenDialogConfirmation, true);
	}

	private ConfirmationDialogCallback m_confirmationCallback;

	void ButtonDialogConfirmYes()
	{
		if(m_confirmationCallback != null)
		{
			m_confirmationCallback(true);
		}
        NGUITools.SetActive(m_screenDialogConfirmation, false);
	}
	
	/// <summary>
	/// The callback runs before the dialog hides. If the store was opened only for the dialog (Null
	/// tab), it closes afterwards; ButtonDialogConfirmYes does not close it.
	/// </summary>
	void ButtonDialogConfirmNo()
	{
		if(m_confirmationCallback != null)
		{
			m_confirmationCallback(false);
		}
		NGUITools.SetActive(m_screenDialogConfirmation, false);
		
		if(m_storeTab == StoreTab.Null)
		{
			CloseStore();
		}
	}

	#endregion

	#region Omniscient info dialog

	/// <summary>
	/// Follows the confirmation dialog's pattern with a callback that takes no result. Pressing OK
	/// closes the store when it was opened only for this dialog.
	/// </summary>
	public void OpenInfoDialog(InfoDialogCallback cb, string msg)
	{
		if (!m_storeState){
			OpenStore(StoreTab.Null);
		}
		
		m_infoCallback = cb;
		m_screenDialogInfoMessage.text = msg;
		NGUITools.SetActive(m_screenDialogInfo, true);
	}
	
	private InfoDialogCallback m_infoCallback;
	
	void ButtonDialogInfoOk()
	{
		if(m_infoCallback != null)
		{
			m_infoCallback();
		}
		NGUITools.SetActive(m_screenDialogInfo, false);
		
		if(m_storeTab == StoreTab.Null)
		{
			CloseStore();
		}
	}


	#endregion

	#region Special offers

	/// <summary>
	/// The banner and the dialog button buy the same main promo product and show the same completed
	/// dialog, with the dialog's purchase button panel as the item.
	/// </summary>
	void ButtonSpecialOfferBanner()
	{
		g_BillingData.PurchaseItem(
			g_Globals.m_promoIAP[g_Globals.GetMainPromoIndex()],
			(productId, isDuplicate, receipt, transactionId) =>
			{
				m_instance.ShowPurchaseCompleteDialog(m_dialogSpecialOffer.m_purchaseButtonPanel);
				return true;
			},
			(errorCode) => {
				m_instance.ShowPurchaseErrorDialog(false);
			}
		);
	}

	void ButtonSpecialOfferPurchase()
	{
		g_BillingData.PurchaseItem(
			g_Globals.m_promoIAP[g_Globals.GetMainPromoIndex()],
			(productId, isDuplicate, receipt, transactionId) =>
			{
				m_instance.ShowPurchaseCompleteDialog(m_dialogSpecialOffer.m_purchaseButtonPanel);
				return true;
			},
			(errorCode) => {
				m_instance.ShowPurchaseErrorDialog(false);
			}
		);
	}

	/// <summary>
	/// Does nothing unless a valid one-time offer index has been chosen. On success, the one-time
	/// offer button panel is shown in the completed dialog.
	/// </summary>
	void ButtonOneTimeOfferPurchase()
	{
		if (m_oneTimeOfferIndex >= 0 && m_oneTimeOfferIndex < g_Globals.m_oneTimeIAP.Length)
		{
			g_BillingData.PurchaseItem(
				g_Globals.m_oneTimeIAP[m_oneTimeOfferIndex],
				(productId, isDuplicate, receipt, transactionId) =>
				{
					m_instance.ShowPurchaseCompleteDialog(m_dialogOneTimeOffer.m_purchaseButtonPanel);
					return true;
				},
				(errorCode) => {
					m_instance.ShowPurchaseErrorDialog(false);
				}
			);
		}
	}

	/// <summary>
	/// OpenStore only queues the SpecialOffer tab, so the completed dialog opens first and the tab
	/// follows on the next Update. The dialog's Title label is then replaced with the gift text.
	/// </summary>
	public void PromoCodeGiveSpecialOffer()
	{
		OpenStore(StoreTab.SpecialOffer);
		m_instance.ShowPurchaseCompleteDialog(m_dialogSpecialOffer.m_purchaseButtonPanel);
		Transform title = g_Misc.FindTransform("Title", m_completedDialogPanel.transform);
		if (title != null) {
			title.GetComponent<UILabel>().text = Localization.Localize("Store_Message_Gift");
		}
	}

	public void ButtonXperiaPromoOk()
	{
		CloseStore();
	}
	
	#endregion

	#endregion Commands
}
