/*
 * Runs the sticker-album screen as a state machine over AlbumState. EnterAlbumState first calls
 * LeaveAlbumState to hide the old state's panels, then shows and wires the new ones, and
 * UpdateAlbumState handles each frame's input and polling for the current state. The album has 14
 * pictures of 9 stickers each, numbered 1 to 126. UpdatePicture fills the page grid for the
 * selected picture, and UpdateUserStickersList rebuilds the scrolling strip that holds the pack
 * slot, the duplicates stack and the stickers not yet pasted. Button handlers change state or call
 * save data, billing and Facebook services, and flags such as the static m_updateImgs,
 * m_isBuyingPacks and the polled swap status bring their results into the next frame's update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIManagerAlbum : UIManager
{
	/// <summary>
	/// Current screen state. It starts as AlbumState.Null, which LeaveAlbumState has no case for,
	/// so the first EnterAlbumState call has nothing to tear down.
	/// </summary>
	private AlbumState m_state;
	private AlbumState m_lastState;

	/// <summary>
	/// Full-screen fader. Update raises its panel's alpha while m_isLoading is set and lowers it
	/// otherwise, and enables its collider only while loading.
	/// </summary>
	public GameObject m_loadingOverlay;
	/// <summary>
	/// ButtonAlbumLevelSelect sets this together with m_loadMainScene. The scene load then happens
	/// in Update once the overlay is fully opaque, and m_loadMainScene is cleared first so the load
	/// is issued only once.
	/// </summary>
	private bool m_isLoading;
	private bool m_loadMainScene;

	private const string m_imgsPath = "Stickers/";

	[HideInInspector]
	public AudioSource m_srcSongAlbumLoop;
	public AudioClip m_songAlbum;
	public AudioClip m_sndPutStickerOn;
	public AudioClip m_sndStickerPick;
	public AudioClip m_sndOpenStickerPack;
	public AudioClip m_sndPageComplete;
	public AudioClip m_sndFlick;
	public AudioClip m_sndNewSticker;

	/// <summary>
	/// Prefab cloned as child 0 of the strip. It shows either the open-pack button with a counter
	/// or the buy button.
	/// </summary>
	public Transform m_firstItemUserStickersList;
	/// <summary>
	/// Prefab cloned as child 1 of the strip, but only while the player has duplicate stickers.
	/// </summary>
	public Transform m_duplicatesUserStickersList;
	public Transform m_stickerPiecePrefab;
	public Transform m_pictureGridSticker;
	public Transform m_userStickersList;
	/// <summary>
	/// One sheet per picture, indexed by (stickerNumber-1)/9. For example, sticker 23 gives 22/9 =
	/// 2, so it uses m_stickerThumbs[2].
	/// </summary>
	public Texture2D[] m_stickerThumbs;
	public UILabel m_pictureIllustrationNameLabel;
	public UILabel m_albumShowPictureLabel;
	public UITexture m_albumShowPictureTexture;

	public Transform m_notificationsContainer;
	public Transform m_notificationsList;
	public Transform m_notificationsTab;
	public Transform m_notificationsTabInvitePrefab;
	public Transform m_notificationsTabEnderPrefab;
	public Transform m_notificationsTabEmptyPrefab;
	public Transform m_notificationsCounter;

	public Transform m_swapStickerTabPrefab;
	public Transform m_swapStickerTabEnderPrefab;
	public Transform m_swapStickerList;
	public UIPanel m_swapStickerPanel;
	public Transform m_swapStickerPanelDrag;
	public Transform m_swapStickerPiecePrefab;

	public string m_openPackScreenMsg;
	public Transform m_animOpenPack;
	public Transform m_animShowPack;

	public Transform m_albumPage;
	public Transform m_albumPageBorder;
	public Transform m_albumPageBG;

	public UILabel m_completedPageTutorialLabelTokens;

	public UIButton m_pageNextButton;
	public UIButton m_pagePrevButton;

	/// <summary>
	/// Set by UpdatePicture when all 9 cells of the page are pasted. It is read to award the page
	/// bonus and to decide whether tapping the page opens the full picture.
	/// </summary>
	private bool m_isPictureChanged;
	private bool m_isPictureComplete;
	/// <summary>
	/// ButtonAlbumNotification flips this to choose between ViewNotifications and ViewAlbum, and
	/// LeaveAlbumState clears it when notifications close.
	/// </summary>
	private bool m_isNotificationsOpen;
	/// <summary>
	/// Static so that the static PutStickerOn can raise it without an instance. The ViewAlbum
	/// update clears it and then refreshes the page and strip, plays the paste sound and awards XP.
	/// </summary>
	public static bool m_updateImgs;
	/// <summary>
	/// Facebook connection state captured in Start. If the session started disconnected and a
	/// connection becomes ready, Update loads scene 11.
	/// </summary>
	private bool m_wasConnectedtoFb;

	/// <summary>
	/// UV offset of each of the 9 cells inside a sheet, indexed by (stickerNumber-1)%9. Sticker 23
	/// gives 22%9 = 4, so it uses m_UVRects[4].
	/// </summary>
	public Vector2[] m_UVRects;

	/// <summary>
	/// Number of the sticker the player wants to get from a friend. It is set before entering
	/// TradeSticker, and FillSwapStickerList, the ShowSticker state and the centering done in
	/// LeaveAlbumState all read it.
	/// </summary>
	private int m_swapStickerSelNum;
	/// <summary>
	/// Spare copies counted by UpdateUserStickersList. Whether it is positive also tells whether
	/// strip child 1 is the duplicates stack, which GetUserStickerTransform depends on.
	/// </summary>
	private int m_totalDuplicateSitckers;

	/// <summary>
	/// Page-turn animation state. Cur is the picture on screen and Tgt the one wanted. Sta is -1
	/// while sliding out, 1 while sliding in and 0 when idle. Dir is +1 or -1, and Efx is the 0 to
	/// 1 progress of the current half.
	/// </summary>
	private int m_pageCurAnim;
	private int m_pageStaAnim;
	private float m_pageDirAnim;
	private float m_pageEfxAnim;
	private int m_pageTgtAnim;

	/// <summary>
	/// Static flag; the ViewAlbum update ignores flicks while it is set, so dragging a sticker does
	/// not also turn the page.
	/// </summary>
	public static bool m_isDraggingSticker;
	/// <summary>
	/// World-space Y band where a horizontal drag counts as a page flick; touches outside it are
	/// ignored.
	/// </summary>
	public float m_minY;
	public float m_maxY;

	public string m_albumShareLink;
	public string m_albumShareImgLink;

	/// <summary>
	/// Set by a successful pack purchase. BuyPack's update then returns to ViewAlbum, and entering
	/// ViewAlbum clears the flag and starts m_buyingPacksTimer.
	/// </summary>
	private bool m_isBuyingPacks;
	/// <summary>
	/// Snapshot of invited friends. The tutorial and notification updates rebuild the strip when
	/// the live count grows past it.
	/// </summary>
	private int m_invitedFriendsCount;
	/// <summary>
	/// Result of OpenStickerPack. Entering OpenPack uses it to choose between showing the pack and
	/// showing the error dialog.
	/// </summary>
	private bool m_stickerPackOpenStatus;
	/// <summary>
	/// Pack count at the last strip rebuild. UpdateAlbumState rebuilds the strip whenever the live
	/// count differs, for example after a store purchase.
	/// </summary>
	private int m_prevStickersToOpen;
	/// <summary>
	/// Queued by UpdateUserStickersList and consumed by the ViewAlbum update, so the tutorial opens
	/// only from the album view.
	/// </summary>
	private bool m_showExchangeForPackTutorial;
	private bool m_showDuplicatesTutorial;

	public string m_inviteFriendsMsg;
	public string m_inviteFriendsTitle;

	/// <summary>
	/// Selected picture, kept in the range 1 to 14 by ButtonAlbumPrev and ButtonAlbumNext.
	/// </summary>
	private int m_selPicture = 1;
	/// <summary>
	/// Seconds left before a share is retried after a connect request; a negative value means no
	/// share is pending. ButtonAlbumFBShare sets it to 0.5, and ViewPicture counts it down once
	/// connected.
	/// </summary>
	private float m_sharePictureOnConnect = -1f;
	/// <summary>
	/// Armed while waiting for a right swipe on the pack. It is cleared once a swipe is seen and
	/// re-armed when that touch ends or is cancelled.
	/// </summary>
	private bool m_detectSwipe = true;
	public bool m_detectFlick = true;
	/// <summary>
	/// Seconds until the lives bar is hidden after a purchase; a negative value means idle.
	/// </summary>
	private float m_buyingPacksTimer = -1f;
	/// <summary>
	/// Filled by OpenStickerPack through ref with the numbers of the stickers in the opened pack;
	/// ShowPack lays them out in that order.
	/// </summary>
	private List<int> m_stickerPackOpenNewStickers = new List<int>();
	/// <summary>
	/// True once the exchange tutorial has been shown. Start replaces this default with the
	/// PlayerPrefs value.
	/// </summary>
	private bool m_exchangeForPackTutorialFirstTime = true;
	private bool m_duplicatesTutorialFirstTime = true;

    public override void Start()
    {
        base.Start();

		// The album turns off game sync and multi-touch while it runs. ButtonAlbumLevelSelect
		// turns multi-touch back on before leaving.
		SyncGame.g_syncEnabled = false;
		Input.multiTouchEnabled = false;

		m_srcSongAlbumLoop = gameObject.AddComponent<AudioSource>();
		m_srcSongAlbumLoop.clip = m_songAlbum;
		m_srcSongAlbumLoop.loop = true;
		// A spatialBlend of 0 makes the loop play as a 2D sound, unaffected by position.
		m_srcSongAlbumLoop.spatialBlend = 0;

		// Music plays only when neither music nor sound is muted.
		if(!g_SaveData.m_game.IsMusicMute() && !g_SaveData.m_game.IsSoundMute())
		{
			m_srcSongAlbumLoop.Play();
		}

		// The overlay starts visible; because m_isLoading is false, Update fades it out at 2 alpha
		// per second.
		m_loadingOverlay.SetActive(true);
		// Passing true also points every page cell's button at this object. Only this first fill
		// needs it, since the cells persist across later refreshes.
		UpdatePicture(m_selPicture, true);
		UpdateUserStickersList();
		// Snapshot taken after the first rebuild so UpdateAlbumState does not rebuild the strip
		// again until the count actually changes.
		m_prevStickersToOpen = g_SaveData.m_curPlayer.GetStickerPacksToOpen();

        m_state = AlbumState.Null;
		m_invitedFriendsCount = g_SaveData.m_curPlayer.GetInvitedFriends();
		m_wasConnectedtoFb = g_FacebookSync.IsConnectedToFacebook();

		// Reports the number of completed pages to achievements each time the album opens.
		g_SaveData.m_curPlayer.GetAchievements().NewByCompletePictures(g_SaveData.m_curPlayer.GetCompletePagesCount());
		
		// A nonzero PlayerPrefs value means the tutorial was already shown in an earlier session,
		// so UpdateUserStickersList will not queue it again.
		m_exchangeForPackTutorialFirstTime = PlayerPrefs.GetInt("PlayerGotMoreThanTenDuplicatesFirstTime", 0) != 0;
		m_duplicatesTutorialFirstTime = PlayerPrefs.GetInt("PlayerGotDuplicateFirstTime", 0) != 0;

        EnterAlbumState(AlbumState.ViewAlbum);
    }

    private void OnDestroy()
    {
    }

	/// <summary>
	/// Rebuilds the strip. Child 0 is the pack slot, child 1 is the duplicates stack when there are
	/// duplicates, and after that comes one piece per owned but unpasted sticker, in the order
	/// GetStickersInfo returns them.
	/// </summary>
	public void UpdateUserStickersList()
	{
		foreach (Transform child in m_userStickersList)
			Destroy(child.gameObject);

		// With packs waiting, the slot shows the open button and an "xN" counter; otherwise it
		// shows the buy button.
		bool hasStickerSocket = g_SaveData.m_curPlayer.GetStickerPacksToOpen() > 0;

		Transform firstTransform = NGUITools.AddChild (m_userStickersList.gameObject, m_firstItemUserStickersList.gameObject).transform;
		firstTransform.name = "000_FirstItem";
		firstTransform.localScale = m_firstItemUserStickersList.localScale;
		firstTransform.localPosition = m_firstItemUserStickersList.localPosition;

		Transform packTransform = FindTransform("Pack", firstTransform);
		Transform emptyPackTransform = FindTransform("EmptyPack", firstTransform);

		NGUITools.SetActive(packTransform.gameObject, hasStickerSocket);
		NGUITools.SetActive(emptyPackTransform.gameObject, !hasStickerSocket);

		// Both buttons are routed to this object even though only one is active, so toggling them
		// later needs no rewiring.
		FindTransform("ButtonOpen", packTransform).GetComponent<UIButtonMessage>().target = this.gameObject;
		FindTransform("ButtonBuy", emptyPackTransform).GetComponent<UIButtonMessage>().target = this.gameObject;

		if(hasStickerSocket)
			FindTransform("Counter", firstTransform).GetComponent<UILabel>().text = "x"+g_SaveData.m_curPlayer.GetStickerPacksToOpen();


		// With no sticker info at all, only the pack slot is built and the grid is not
		// repositioned.
		StickerInfo[] allStikers = g_SaveData.m_curPlayer.GetStickersInfo ();
		if(allStikers.Length > 0)
		{
			m_totalDuplicateSitckers = 0;

			Transform duplicatesTransform = NGUITools.AddChild (m_userStickersList.gameObject, m_duplicatesUserStickersList.gameObject).transform;
			duplicatesTransform.name = "00_Duplicates";
			duplicatesTransform.localScale = m_duplicatesUserStickersList.localScale;
			duplicatesTransform.localPosition = m_duplicatesUserStickersList.localPosition;

			StickerInfo firstDuplicateSticker = null;
			foreach (StickerInfo info in allStikers)
			{
				// Every copy of a pasted sticker is spare, while an unpasted sticker keeps one
				// copy back for pasting. For example, unpasted with 3 copies adds 2, pasted with 2
				// copies adds 2, and unpasted with 1 copy adds 0.
				m_totalDuplicateSitckers += info.m_isOn ? info.m_countOff : Mathf.Max(0,info.m_countOff-1);

				// The first sticker that makes the running total positive becomes the face image
				// of the duplicates stack.
				if(firstDuplicateSticker == null && m_totalDuplicateSitckers > 0 )
					firstDuplicateSticker = info;
			}

			foreach (StickerInfo info in allStikers)
			{
				// Only stickers that are owned but not pasted get their own piece. Pasted stickers
				// appear only through the duplicates count.
				if(!info.m_isOn && info.m_countOff > 0)
				{
					Transform userStickerTransform = NGUITools.AddChild(m_userStickersList.gameObject, m_stickerPiecePrefab.gameObject).transform;
					StickerPiece userSticker = userStickerTransform.GetComponent<StickerPiece>();
					// The zero-padded name gives each piece a three-digit prefix after the "000_"
					// and "00_" entries, for example "023_Sticker".
					userStickerTransform.name = info.m_num.ToString("D3") + "_Sticker";
					userStickerTransform.localScale = m_stickerPiecePrefab.localScale;
					userStickerTransform.localPosition = new Vector3(userStickerTransform.localPosition.x, userStickerTransform.localPosition.y, userStickerTransform.localPosition.z - 10);
					
					userSticker.m_stickerNumberLabel.text = info.m_num.ToString("D2");
					// The thumbnail sheet and UV cell come from the sticker number. For sticker
					// 23, that is sheet 2 and cell 4.
					userSticker.m_stickerPicture.mainTexture = m_stickerThumbs[(info.m_num-1)/9];
					userSticker.m_stickerNumber = info.m_num;
					userSticker.UpdateUV(m_UVRects[(info.m_num-1)%9].x, m_UVRects[(info.m_num-1)%9].y);
					NGUITools.SetActive(userSticker.m_pasteGlyph.gameObject, !info.m_isOn);
					userSticker.m_button.GetComponent<UIButtonMessage>().target = this.gameObject;
				}
			}

			// With no duplicates the stack is destroyed again; GetUserStickerTransform then starts
			// its search at index 1 instead of 2.
			if(m_totalDuplicateSitckers == 0)
				Destroy(duplicatesTransform.gameObject);
			else
			{
				AlbumStackSticker stackEffect = duplicatesTransform.GetComponent<AlbumStackSticker>();
				stackEffect.m_firstDuplicateNumber = firstDuplicateSticker.m_num;
				stackEffect.m_button.GetComponent<UIButtonMessage>().target = this.gameObject;
				stackEffect.m_counter.text = "x" + m_totalDuplicateSitckers.ToString();
				// The back layer of the stack is shown only when there is more than one duplicate.
				NGUITools.SetActive(stackEffect.m_stackTexture.gameObject, m_totalDuplicateSitckers > 1);
				stackEffect.m_faceStickerTexture.mainTexture = m_stickerThumbs[(firstDuplicateSticker.m_num-1)/9];
				stackEffect.m_faceStickerTexture.uvRect = new Rect(m_UVRects[(firstDuplicateSticker.m_num-1)%9].x, m_UVRects[(firstDuplicateSticker.m_num-1)%9].y, stackEffect.m_faceStickerTexture.uvRect.width, stackEffect.m_faceStickerTexture.uvRect.height);

                // The duplicates tutorial is queued once, the first time the total is exactly 1.
                // The PlayerPrefs flag keeps it from coming back in later sessions.
                if (!m_duplicatesTutorialFirstTime && m_totalDuplicateSitckers == 1)
                {
                    m_showDuplicatesTutorial = true;
                    m_duplicatesTutorialFirstTime = true;
                    PlayerPrefs.SetInt("PlayerGotDuplicateFirstTime", 1);
                }
                // The exchange tutorial is queued once, the first time the player has 10 or more
                // duplicates.
                if (!m_exchangeForPackTutorialFirstTime && m_totalDuplicateSitckers >= 10)
                {
                    m_showExchangeForPackTutorial = true;
                    m_exchangeForPackTutorialFirstTime = true;
                    PlayerPrefs.SetInt("PlayerGotMoreThanTenDuplicatesFirstTime", 1);
                }
			}

			m_userStickersList.GetComponent<UIGrid>().repositionNow = true;
        }
	}

	/// <summary>
	/// Fills the 9 cells of the page grid for picture pictureNum and records whether all of them
	/// are pasted. The loop assumes the grid has exactly 9 children.
	/// </summary>
	public void UpdatePicture(int pictureNum, bool targetButton = false)
	{
		// Every cell gets the same page texture, loaded from Resources. Picture 3, for example,
		// loads "Stickers/Sticker03".
		string fileName = "Stickers/Sticker" + pictureNum.ToString("D2");
		Texture2D pictureTexture = Resources.Load(fileName, typeof(Texture2D)) as Texture2D;

		int countOn = 0;
		for (int i = 0; i < m_pictureGridSticker.childCount; i++)
		{
			Transform pictureTransform = m_pictureGridSticker.GetChild(i);
			StickerPicture picture = pictureTransform.GetComponent<StickerPicture>();

            if (targetButton)
                picture.m_button.GetComponent<UIButtonMessage>().target = this.gameObject;

            // Cell i of picture p holds sticker (p-1)*9+i+1. On picture 2, cell 0 is sticker 10
            // and cell 8 is sticker 18.
            int stickerNumber = ((pictureNum - 1) * 9) + i + 1;
			
			picture.m_stickerTexture.mainTexture = pictureTexture;
			picture.m_stickerNumberLabel.text = stickerNumber.ToString("D2");
			picture.m_stickerNumber = stickerNumber;

			// Pasted cells show their sticker panel and count toward completion.
			if(g_SaveData.m_curPlayer.IsStickerOn(stickerNumber))
			{
				countOn++;
				NGUITools.SetActive(picture.m_stickerPanel.gameObject, true);
			}
            else
            {
				NGUITools.SetActive(picture.m_stickerPanel.gameObject.gameObject, false);			
			
				// An unpasted sticker the player owns shows the paste prompt.
				if(g_SaveData.m_curPlayer.GetStickerCount(stickerNumber, true) > 0)
				{
					NGUITools.SetActive(picture.m_stickerNumberLabel.gameObject, true);
					NGUITools.SetActive(picture.m_swapGlyph.gameObject, false);
					NGUITools.SetActive(picture.m_swapLabel.gameObject, false);
					NGUITools.SetActive(picture.m_pasteGlyph.gameObject, true);
					NGUITools.SetActive(picture.m_pasteLabel.gameObject, true);
				}
				else
                {
                    List<PlayerSaveData> playersWithSwap = g_SaveData.m_curPlayer.GetFriendsSwapSticker(stickerNumber);
					// The swap prompt needs a friend who can swap, and both the saved profile and
					// the live session must report a Facebook connection. ButtonAlbumStickerScreen
					// checks this glyph to decide whether a tap starts a trade.
					if(playersWithSwap.Count > 0 && g_SaveData.m_curPlayer.GetFacebook().IsConnected() && g_FacebookSync.IsConnectedToFacebook())
					{
						NGUITools.SetActive(picture.m_stickerNumberLabel.gameObject, false);
						NGUITools.SetActive(picture.m_swapGlyph.gameObject, true);
						NGUITools.SetActive(picture.m_swapLabel.gameObject, true);
						NGUITools.SetActive(picture.m_pasteGlyph.gameObject, false);
						NGUITools.SetActive(picture.m_pasteLabel.gameObject, false);
					}
					else
					{
						// Without a copy or a swap partner, the cell shows only its number.
						NGUITools.SetActive(picture.m_stickerNumberLabel.gameObject, true);
						NGUITools.SetActive(picture.m_swapGlyph.gameObject, false);
						NGUITools.SetActive(picture.m_swapLabel.gameObject, false);
						NGUITools.SetActive(picture.m_pasteGlyph.gameObject, false);
						NGUITools.SetActive(picture.m_pasteLabel.gameObject, false);
					}
				}
			}
		}

		// Nine pasted cells complete the page and reveal its caption, whose key is built from
		// m_selPicture, such as "Album_Picture_3_Text".
		if(countOn == 9)
		{
			m_isPictureComplete = true;
			NGUITools.SetActive(m_pictureIllustrationNameLabel.gameObject, true);
			m_pictureIllustrationNameLabel.text = Localization.Localize("Album_Picture_" + m_selPicture + "_Text");
		}
		else
		{
			m_isPictureComplete = false;
			NGUITools.SetActive(m_pictureIllustrationNameLabel.gameObject, false);
		}
	}

    /// <summary>
    /// Rebuilds the notifications list from the player's sticker swaps. It then always appends an
    /// invite-friends tab and an ender that the grid positions last.
    /// </summary>
    public void FillNotificationsList()
	{
		foreach (Transform child in m_notificationsList)
			Destroy(child.gameObject);

		List<StickerSwap> notifications = g_SaveData.m_curPlayer.GetStickerSwapList();
		Transform background = FindTransform("AlbumNotifications", this.transform);
		if (notifications.Count > 0)
		{
			NGUITools.SetActive(m_notificationsList.transform.parent.gameObject, true);

			foreach (StickerSwap notification in notifications)
			{
				PlayerSaveData friendPlayer = g_SaveData.GetPlayerDataByFbId(notification.GetFriendFbId());
				{
					// Every swap is marked read as it is listed, including those whose friend is
					// not found. The unread counter in Update therefore drops to zero after the
					// list is opened.
					notification.SetRead();
				}

				// Swaps whose friend has no stored player data are skipped and get no tab.
				if (friendPlayer != null)
				{
					Transform notificationTabTransform = NGUITools.AddChild(m_notificationsList.gameObject, m_notificationsTab.gameObject).transform;
					notificationTabTransform.name = "NotificationTab";
					notificationTabTransform.localScale = m_notificationsTab.localScale;
					notificationTabTransform.localPosition = new Vector3(notificationTabTransform.localPosition.x, notificationTabTransform.localPosition.y, -1.0f);

					UILabel label = FindTransform("Text", notificationTabTransform).GetComponent<UILabel>();
					// The localized message receives the friend's name, the friend's sticker and
					// the player's sticker, with both numbers shown as two digits.
					label.text = string.Format(Localization.Localize("Album_Notifications_Msg"), friendPlayer.GetFacebook().GetName(), notification.GetFriendStickerNum().ToString("D2"), notification.GetMyStickerNum().ToString("D2"));

					{
						// The tab's portrait component is given the friend's player data and
						// enabled.
						notificationTabTransform.GetComponent<UIFBPortrait>().m_enable = true;
						notificationTabTransform.GetComponent<UIFBPortrait>().m_psd = friendPlayer;
					}
				}
			}
		}
		else
		{
			// When there are no swaps, a placeholder tab is shown instead.
			Transform notificationTabTransform = NGUITools.AddChild(m_notificationsList.gameObject, m_notificationsTabEmptyPrefab.gameObject).transform;
			notificationTabTransform.name = "z_empty";
			notificationTabTransform.localScale = m_notificationsTabEmptyPrefab.localScale;
			notificationTabTransform.localPosition = new Vector3(notificationTabTransform.localPosition.x, notificationTabTransform.localPosition.y, notificationTabTransform.localPosition.z - 10);
		}

	
		{
			Transform notificationTabTransform = NGUITools.AddChild(m_notificationsList.gameObject, m_notificationsTabInvitePrefab.gameObject).transform;
			notificationTabTransform.name = "zz_InviteFriends";
			FindTransform("ButtonInviteFriend", notificationTabTransform).GetComponent<UIButtonMessage>().target = this.gameObject;
			notificationTabTransform.localScale = m_notificationsTabInvitePrefab.localScale;
			notificationTabTransform.localPosition = new Vector3(notificationTabTransform.localPosition.x, notificationTabTransform.localPosition.y, notificationTabTransform.localPosition.z - 10);
			// The sticker offer on the invite tab is shown only while the player has invited fewer
			// than 10 friends.
			NGUITools.SetActive(FindTransform("StickerOffer", notificationTabTransform).gameObject, g_SaveData.m_curPlayer.GetInvitedFriends() < 10 );


			Transform emptyListTransform = NGUITools.AddChild(m_notificationsList.gameObject, m_notificationsTabEnderPrefab.gameObject).transform;
			emptyListTransform.name = "zzzz_ender";
			emptyListTransform.localScale = m_notificationsTabEnderPrefab.localScale;
			emptyListTransform.localPosition = new Vector3(emptyListTransform.localPosition.x, emptyListTransform.localPosition.y, emptyListTransform.localPosition.z - 10);

			// The ender is repositioned before the grid is told to lay out its children.
			emptyListTransform.GetComponent<RepositionEnder>().repositionEnder();

			m_notificationsList.GetComponent<UIGrid>().repositionNow = true;
		}
	}

	/// <summary>
	/// Lists every friend who can swap the wanted sticker m_swapStickerSelNum. Each entry is a tab
	/// showing the friend's sticker next to the sticker the player would give.
	/// </summary>
	public void FillSwapStickerList()
	{
		foreach (Transform child in m_swapStickerList)
			Destroy(child.gameObject);

		// The clip range is widened by platform-specific offsets while trading. LeaveAlbumState
		// puts its y back to -115 and resets the scroll.
		m_swapStickerPanel.clipRange = new Vector4(0, -115 + UIAppleFixer.GetAlbumSwapScaleOffset()[0], m_swapStickerPanel.clipRange.z, 1820f + UIAppleFixer.GetAlbumSwapScaleOffset()[1]);

			List<PlayerSaveData> allPlayersWithSticker = g_SaveData.m_curPlayer.GetFriendsSwapSticker(m_swapStickerSelNum);
		foreach(PlayerSaveData swappingPlayer in allPlayersWithSticker)
		{
			Transform swapTabTransform = NGUITools.AddChild(m_swapStickerList.gameObject, m_swapStickerTabPrefab.gameObject).transform;
			SwapTab swapTab = swapTabTransform.GetComponent<SwapTab>();

			swapTabTransform.name = "SwapTab";
			swapTabTransform.localScale = m_swapStickerTabPrefab.localScale;
			swapTabTransform.localPosition = new Vector3(swapTabTransform.localPosition.x, swapTabTransform.localPosition.y, swapTabTransform.localPosition.z - 10);

			// The friend's id is stored on the tab for ButtonAlbumSwapTab, which sends the swap
			// request.
			swapTabTransform.GetComponent<SwapTab>().m_friendId = swappingPlayer.GetFacebook().GetId();

			swapTabTransform.Find("Button").GetComponent<UIButtonMessage>().target = this.gameObject;


			// Slot 0 shows the sticker the player would receive. Slot 1 shows the sticker
			// GetMyStickerNumForSwap picks from the player's stock to give that friend.
			for (int i = 0; i < 2; i++)
			{
				Transform portraitObject = swapTab.m_grid.transform.GetChild(i);
				StickerPiece stickerPiece = portraitObject.GetComponent<StickerPiece>();

				int stickerToSwap = i == 0 ? m_swapStickerSelNum : g_SaveData.m_curPlayer.GetMyStickerNumForSwap(swappingPlayer);

				if(i == 0)
					swapTab.m_friendStickerNum = stickerToSwap;
				else
					swapTab.m_myStickerNum = stickerToSwap;


				// The counter reflects the player's own copies of each sticker and is hidden
				// unless there are more than one.
				int count = g_SaveData.m_curPlayer.GetStickerCount(stickerToSwap, true);
				stickerPiece.m_stickerNumberLabel.text = stickerToSwap.ToString("D2");
				stickerPiece.m_stickerCounter.text = "x" + count;
				stickerPiece.m_stickerPicture.mainTexture = m_stickerThumbs[(stickerToSwap - 1) / 9];
				stickerPiece.m_stickerNumber = m_swapStickerSelNum;
				stickerPiece.UpdateUV(m_UVRects[(stickerToSwap - 1) % 9].x, m_UVRects[(stickerToSwap - 1) % 9].y);
				// Slot 0 shows the friend's portrait and slot 1 the player's.
				portraitObject.GetComponent<UIFBPortrait>().m_psd = (i == 0 ? swappingPlayer : g_SaveData.m_curPlayer);
				portraitObject.GetComponent<UIFBPortrait>().m_enable = true;

				NGUITools.SetActive(stickerPiece.m_stickerCounter.gameObject, count > 1);
				NGUITools.SetActive(stickerPiece.m_stickerCounterBG.gameObject, count > 1);
				// Only the sticker to be received carries the paste glyph.
				NGUITools.SetActive(stickerPiece.m_pasteGlyph.gameObject, i == 0);
			}
		}

		{
			Transform emptyListTransform = NGUITools.AddChild(m_swapStickerList.gameObject, m_swapStickerTabEnderPrefab.gameObject).transform;
			emptyListTransform.name = "zzzz_ender";
			emptyListTransform.localScale = m_swapStickerTabEnderPrefab.localScale;
			emptyListTransform.localPosition = new Vector3(emptyListTransform.localPosition.x, emptyListTransform.localPosition.y, emptyListTransform.localPosition.z - 10);
			
			emptyListTransform.GetComponent<RepositionEnder>().repositionEnder();
		}
	}
    
	/// <summary>
	/// Maps a sticker number to a column and row of a 3x3 grid using stickerNum % 9. For example, 5
	/// gives x = 2 and y = 1, and 10 gives x = 1 and y = 0.
	/// </summary>
	public void StickerNumToCoord(int stickerNum, out int x, out int y)
	{
		int stickerPictureNum = (stickerNum % 9);
		x = stickerPictureNum % 3;
		y = stickerPictureNum / 3;
	}

	/// <summary>
	/// Static so a page cell can call it without a reference to this screen. Only when save data
	/// accepts the paste does it play the particles, reveal the cell and raise m_updateImgs for the
	/// next ViewAlbum update.
	/// </summary>
	public static void PutStickerOn(StickerPicture sp)
	{
		if(g_SaveData.m_curPlayer.PutStickerOn(sp.m_stickerNumber))
		{
			// The particle renderer is enabled before playing so the burst is visible.
			sp.m_particles.GetComponent<Renderer>().enabled = true;
			sp.m_particles.Play();

			NGUITools.SetActive(sp.m_stickerPanel.gameObject, true);

			m_updateImgs = true;
		}
	}

	/// <summary>
	/// Binary search over the strip's sticker pieces, which relies on them being in ascending
	/// sticker-number order. For example, with pieces 3, 7 and 12 at indices 2 to 4, a search for
	/// 12 checks index 3 (7), moves up to index 4 and finds it there.
	/// </summary>
	private Transform GetUserStickerTransform(int stickerNum)
	{
		// The search skips the pack slot, and the duplicates stack too when it exists.
		int indexBegin = (m_totalDuplicateSitckers > 0) ? 2 : 1;
		int indexEnd = m_userStickersList.childCount-1;

		while (indexBegin <= indexEnd)
		{
			int indexHalf = (indexBegin + indexEnd) / 2;
			StickerPiece piece = m_userStickersList.GetChild(indexHalf).GetComponent<StickerPiece>();

			if (stickerNum == piece.m_stickerNumber)
				return piece.transform;
			else if (stickerNum < piece.m_stickerNumber)
				indexEnd = indexHalf-1;
			else if (stickerNum > piece.m_stickerNumber)
				indexBegin = indexHalf+1;
		}

		// Returns null when the sticker has no piece, such as when it is already pasted or not
		// owned.
		return null;
	}

    void Update()
    {
		// A Facebook connection that becomes ready after the album opened disconnected reloads the
		// scene at build index 11 and skips the rest of this frame.
		if(g_FacebookSync.IsConnectedToFacebook() && !m_wasConnectedtoFb && g_FacebookSync.IsConnectionReady())
		{
			Application.LoadLevel(11);
			return;
		}

		UpdateAlbumState(Time.deltaTime);

        // Life regeneration keeps ticking while the album is open.
        g_SaveData.m_game.UpdateLifeRegen(GameSaveData.UpdateLifeRegenContext.MainMenu);

		// The unread badge is recounted every frame from the swap list and hidden at zero.
		int unreadMsgs = 0;
		List<StickerSwap> notifications = g_SaveData.m_curPlayer.GetStickerSwapList();
		foreach (StickerSwap notification in notifications)
		{
			if(!notification.WasRead())
				unreadMsgs++;
		}

		if(unreadMsgs > 0)
		{
			FindTransform("NotificationCounter", m_notificationsCounter).GetComponent<UILabel>().text = unreadMsgs.ToString();			
			NGUITools.SetActive(m_notificationsCounter.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(m_notificationsCounter.gameObject, false);
		}

		if (m_isLoading)
		{
			Collider collider = m_loadingOverlay.GetComponentInChildren<Collider>();
			collider.enabled = true;

			UIPanel panel = m_loadingOverlay.GetComponentInChildren<UIPanel>();
			// The overlay alpha rises by 2 per second, so from 0 it reaches 1 after about half a
			// second. At that point the main scene loads once, if one was requested.
			if(panel.alpha < 1)
			{
				panel.alpha += Time.deltaTime * 2;
				if(panel.alpha >= 1)
				{
					panel.alpha = 1;

					if(m_loadMainScene)
					{
						m_loadMainScene = false;

						Application.LoadLevel(1);
					}
					
				}
			}
		}
		else
		{
			Collider collider = m_loadingOverlay.GetComponentInChildren<Collider>();
			collider.enabled = false;

			UIPanel panel = m_loadingOverlay.GetComponentInChildren<UIPanel>();
			// When not loading, the overlay fades out at the same rate and is clamped at 0.
			if(panel.alpha > 0)
			{
				panel.alpha -= Time.deltaTime * 2;
				if(panel.alpha < 0)
				{
					panel.alpha = 0;
				}
			}
		}
    }

	//===============================================================================
	// INNER STATES
    //===============================================================================

    private void EnterAlbumState(AlbumState newState)
    {
        // Re-entering the current state is ignored, so its panels are not reset.
        if (m_state == newState)
            return;
        AlbumState oldState = m_state;
    
        // LeaveAlbumState reads m_state, so it must run before m_state is replaced.
        LeaveAlbumState(m_state);

        m_state = newState;
		if(GoogleAnalyticsV4.instance)
		{
			// Each state is logged as a screen named "Album_" plus the state name, such as
			// "Album_ViewAlbum".
			GoogleAnalyticsV4.instance.LogScreen("Album_"+m_state.ToString());
		}

        switch (m_state)
        {
            case AlbumState.ViewAlbum:
			{
				SetVisibility("Album", true);
                Transform transform = FindTransform("Album", this.transform);
                UIManager.SetEnabledButtons(transform, true);
				
				NGUITools.SetActive(FindTransform("ButtonNotification", FindTransform("AlbumTopBar", this.transform)).gameObject, true);
				NGUITools.SetActive(m_notificationsCounter.gameObject, false);

				// The page animation is reset to the selected picture so no slide plays on entry.
				m_pageCurAnim = m_selPicture;
				m_pageStaAnim = 0;
				m_pageDirAnim = 0.0f;
				m_pageEfxAnim = 0.0f;

				m_pageTgtAnim = m_pageCurAnim;

				// The main-menu balloon flag sends the player straight into FirstTutorial. That
				// nested call leaves ViewAlbum, and execution then returns here for the purchase
				// check.
				if (UIManagerMain.m_showAlbumBalloon)
					EnterAlbumState(AlbumState.FirstTutorial);

				// On arriving from a successful purchase, the flag is cleared and the lives bar
				// stays up for 1 second; the ViewAlbum update hides it once the timer goes
				// negative.
				if (m_isBuyingPacks)
				{
					m_isBuyingPacks = false;
					m_buyingPacksTimer = 1.0f;
				}
			}
			break;


			case AlbumState.DuplicatesTutorial:
			{
				SetVisibility("Album, AlbumTutorialDuplicates", true);
				Transform transform = FindTransform("AlbumTutorialDuplicates", this.transform);
				UIManager.SetEnabledButtons(transform, true);				
			}
			break;

			case AlbumState.ExchangeDuplicates:
			{
				SetVisibility("Album, AlbumTutorialSwapPack", true);
				Transform transform = FindTransform("AlbumTutorialSwapPack", this.transform);
				UIManager.SetEnabledButtons(transform, true);				
			}
			break;

			case AlbumState.CompletePageTutorial:
			{
				SetVisibility("Album, AlbumTutorialCompletePage", true);
				Transform transform = FindTransform("AlbumTutorialCompletePage", this.transform);
				UIManager.SetEnabledButtons(transform, true);				

				// Shows the 10 tokens that the ViewAlbum update awards for a completed page.
				m_completedPageTutorialLabelTokens.text = 10.ToString() + "\\token";				
			}
			break;

			case AlbumState.FirstTutorial:
			{
				SetVisibility("Album, AlbumTutorial", true);
                Transform transform = FindTransform("Album", this.transform);
                UIManager.SetEnabledButtons(transform, true);

				// Child 0 of the strip is the pack slot. It is moved forward to z -600 and its
				// scale tween pulses, and LeaveAlbumState puts it back to -10 and stops the tween.
				Transform stickerTransform = m_userStickersList.GetChild(0);

				stickerTransform.localPosition = new Vector3(stickerTransform.localPosition.x, stickerTransform.localPosition.y, -600);

				TweenScale packScale = FindTransform("Pack", stickerTransform).GetComponent<TweenScale>();
				packScale.enabled = true;
				packScale.BroadcastMessage("Reset");
				packScale.BroadcastMessage("Play", true);
							
			}
			break;

			case AlbumState.ViewNotifications:
			{
				SetVisibility("Album, AlbumNotifications", true);
				Transform transform = FindTransform("AlbumNotifications", this.transform);
				UIManager.SetEnabledButtons(transform, true);
				m_notificationsContainer.localPosition = new Vector3(m_notificationsContainer.localPosition.x, UIAppleFixer.GetAlbumNotificationsOffset(), m_notificationsContainer.localPosition.z);

				// The list is filled only when the saved profile is connected to Facebook;
				// otherwise the connect panel is shown. The update fills it later if a connection
				// arrives.
				if (g_SaveData.m_curPlayer.GetFacebook().IsConnected())
				{
					NGUITools.SetActive(FindTransform("FBConnected", this.transform).gameObject, true);
					NGUITools.SetActive(FindTransform("FBUnconnected", this.transform).gameObject, false);
					FillNotificationsList();
				}
				else
				{
					NGUITools.SetActive(FindTransform("FBConnected", this.transform).gameObject, false);
					NGUITools.SetActive(FindTransform("FBUnconnected", this.transform).gameObject, true);
				}
			}
			break;


			case AlbumState.ViewPicture:
			{
				SetVisibility("Album, AlbumShowPicture", true);
				Transform transform = FindTransform("AlbumShowPicture", this.transform);
				UIManager.SetEnabledButtons(transform, true);

				// Grid cell 0 supplies the page texture, which every cell shares.
				Transform grid = m_pictureGridSticker.GetChild(0);
				StickerPicture picture = grid.GetComponent<StickerPicture>();

				m_albumShowPictureTexture.mainTexture = picture.m_stickerTexture.mainTexture;
				// The caption is copied before the page label is hidden. LeaveAlbumState shows the
				// label again.
				m_albumShowPictureLabel.text = m_pictureIllustrationNameLabel.text;

				NGUITools.SetActive(FindTransform("ButtonFBShare", transform).gameObject, true);
                NGUITools.SetActive(m_pictureIllustrationNameLabel.gameObject, false);

				SoundMan.PlayClipAtPoint(m_sndPageComplete, Vector3.zero, 1.0f, 0);
			}
			break;

			case AlbumState.SwipePack:
			{
				SetVisibility("Album, AlbumPackSwipe, AlbumPackOpen", true);
				Transform transform = FindTransform("AlbumPackSwipe", this.transform);
				UIManager.SetEnabledButtons(transform, true);
				
				string title = string.Empty;
				// The plural title receives the number of packs waiting.
				if(g_SaveData.m_curPlayer.GetStickerPacksToOpen() > 1)
					title = string.Format(Localization.Localize("Album_PackSwipe_Title_Plural"), g_SaveData.m_curPlayer.GetStickerPacksToOpen());
				else
					title = Localization.Localize("Album_PackSwipe_Title");

                // The close button is hidden during the first-time balloon flow so the player has
                // to open the pack.
                if (UIManagerMain.m_showAlbumBalloon)
                {
                    NGUITools.SetActive(FindTransform("ButtonClose", transform).gameObject, false);
                 
                }
                else
                {
                    NGUITools.SetActive(FindTransform("ButtonClose", transform).gameObject, true);
                }
                FindTransform("LabelTitle", transform).GetComponent<UILabel>().text = title;


				// Rewind, Play, Sample and Stop pose each animation at its first frame without
				// running it, so the pack starts closed for the swipe.
				m_animOpenPack.GetComponent<Animation>().Rewind();
				m_animOpenPack.GetComponent<Animation>().Play();
				m_animOpenPack.GetComponent<Animation>().Sample();
				m_animOpenPack.GetComponent<Animation>().Stop();

				m_animShowPack.GetComponent<Animation>().Rewind();
				m_animShowPack.GetComponent<Animation>().Play();
				m_animShowPack.GetComponent<Animation>().Sample();
				m_animShowPack.GetComponent<Animation>().Stop();
			}
			break;

            case AlbumState.OpenPack:
			{
				SetVisibility("Album, AlbumPackOpen", true);
				Transform transform = FindTransform("AlbumPackOpen", this.transform);
				UIManager.SetEnabledButtons(transform, true);

				m_animOpenPack.GetComponent<Animation>().Play("Open");

				// On success, FlyAway is queued and ShowPack is entered at once through a nested
				// call. On failure, the error dialog appears, and ButtonAlbumCloseDialogError
				// returns to ViewAlbum.
				if(m_stickerPackOpenStatus)
				{
					m_animOpenPack.GetComponent<Animation>().Play("FlyAway");
					EnterAlbumState(AlbumState.ShowPack); 
				}
				else
				{
					UIManager.SetEnabledButtons(FindTransform("AlbumDialogError", this.transform), true);
					SetVisibility("AlbumDialogError", true);
				}
            }
			break;

			case AlbumState.ShowPack:
			{
				SetVisibility("Album, AlbumPackOpen, AlbumPackShow", true);
				Transform transform = FindTransform("AlbumPackShow", this.transform);
				UIManager.SetEnabledButtons(transform, true);
            
				bool hasNewSticker = false;
				// Each opened sticker fills one slot, named "Sticker_0" plus its position, so the
				// first slot is "Sticker_01".
				for(int i = 0; i < m_stickerPackOpenNewStickers.Count; ++i)
				{
					Transform itemTransform = FindTransform("Sticker_0" + (i+1), transform).GetChild(0); 
					StickerPiece item = itemTransform.GetComponent<StickerPiece>();
				
					int stickerNumber = m_stickerPackOpenNewStickers[i];
					int stickerCount = g_SaveData.m_curPlayer.GetStickerCount(stickerNumber, true);
				
					item.m_stickerNumberLabel.text = stickerNumber.ToString();
					item.m_stickerCounter.text = "x" + stickerCount;
					item.m_stickerPicture.mainTexture = m_stickerThumbs[(stickerNumber-1) / 9];
					item.UpdateUV(m_UVRects[(stickerNumber-1)%9].x, m_UVRects[(stickerNumber-1)%9].y);

					// Unpasted stickers show the paste glyph. The new-sticker sound plays when
					// such a sticker's count with the false argument is exactly 1.
					bool isDuplicate = !g_SaveData.m_curPlayer.IsStickerOn(stickerNumber);
					NGUITools.SetActive(item.m_pasteGlyph.gameObject, isDuplicate);
					if(isDuplicate && g_SaveData.m_curPlayer.GetStickerCount(stickerNumber, false) == 1)
					{
						hasNewSticker = true;
					}

					NGUITools.SetActive(item.m_stickerCounter.gameObject, stickerCount > 1);
					NGUITools.SetActive(item.m_stickerCounterBG.gameObject, stickerCount > 1);
                }

			   if(hasNewSticker)
                   SoundMan.PlayClipAtPoint(m_sndNewSticker, Vector3.zero, 1.0f, 0);
                
                // Opening a pack ends the first-time balloon flow.
                if(UIManagerMain.m_showAlbumBalloon)
                    UIManagerMain.m_showAlbumBalloon = false;

				// The page and strip are refreshed so the new stickers appear in the album behind
				// the pack display.
				UpdatePicture(m_selPicture);
				UpdateUserStickersList();

				m_animShowPack.GetComponent<Animation>().Play("AnimShowPack");
            }
			break;
        
            case AlbumState.BuyPack:
			{
				SetVisibility("Album, AlbumPopupBuy", true);
				Transform transform = FindTransform("AlbumPopupBuy", this.transform);

				SetVisibleLivesBar(true, true, -1);
				
				// Price labels for ButtonPurchase0 to ButtonPurchase3. They use the same
				// m_stickerTokens indices 0 to 3 as the ButtonAlbumPurchasePack04 to 32 handlers.
				for(int i = 0; i <= 3; ++i)				
				{
					Transform button = FindTransform("ButtonPurchase" + i, transform);
					Transform label = FindTransform("TextPrice", button);
					label.GetComponent<UILabel>().text = Billing.g_Tokens[g_Globals.m_stickerTokens[i]] + "\\token";
				}
				
				UIManager.SetEnabledButtons(transform, true);				
			}
			break;

			case AlbumState.TradeSticker:
			{
				SetVisibility("Album, AlbumSwap", true);
				Transform transform = FindTransform("AlbumSwap", this.transform);
				UIManager.SetEnabledButtons(transform, true);
				Transform topBarTransform = FindTransform("AlbumTopBar", this.transform);

				// The swap list is rebuilt on every entry because friends' stock may have changed.
				FillSwapStickerList();
			}
			break;

			case AlbumState.ShowSticker:
			{
				SetVisibility("Album, AlbumSwapShow", true);
				Transform transform = FindTransform("AlbumSwapShow", this.transform);
				UIManager.SetEnabledButtons(transform, true);

				Transform itemTransform = FindTransform("Sticker_01", transform).GetChild(0);
				StickerPiece item = itemTransform.GetComponent<StickerPiece>();
					
				// Shows the sticker just received from the swap, with a counter only if the player
				// now has more than one.
				int stickerCount = g_SaveData.m_curPlayer.GetStickerCount(m_swapStickerSelNum, true);
					
				NGUITools.SetActive(item.m_stickerCounter.gameObject, stickerCount > 1);
				NGUITools.SetActive(item.m_stickerCounterBG.gameObject, stickerCount > 1);

				item.m_stickerNumberLabel.text = m_swapStickerSelNum.ToString();
				item.m_stickerCounter.text = "x" + stickerCount;
				item.m_stickerPicture.mainTexture = m_stickerThumbs[(m_swapStickerSelNum - 1) / 9];
				item.UpdateUV(m_UVRects[(m_swapStickerSelNum - 1) % 9].x, m_UVRects[(m_swapStickerSelNum - 1) % 9].y);

				NGUITools.SetActive(item.m_pasteGlyph.gameObject, !g_SaveData.m_curPlayer.IsStickerOn(m_swapStickerSelNum));

				// The page and strip are refreshed so the received sticker appears.
				UpdatePicture(m_selPicture);
				UpdateUserStickersList();
			}
			break;
        }
    }

    /// <summary>
    /// Hides what EnterAlbumState showed for the current m_state and undoes its state-specific
    /// changes. It switches on m_state, not on its argument.
    /// </summary>
    private void LeaveAlbumState(AlbumState nextState)
    {
		AlbumState oldState = m_state;

        switch (oldState)
        {
            case AlbumState.ViewAlbum:
			{
				SetVisibility("Album", false);
                Transform transform = FindTransform("Album", this.transform);
                UIManager.SetEnabledButtons(transform, false);
			}
			break;

			case AlbumState.DuplicatesTutorial:
			{
				SetVisibility("Album, AlbumTutorialDuplicates", false);
				Transform transform = FindTransform("AlbumTutorialDuplicates", this.transform);
				UIManager.SetEnabledButtons(transform, false);				
			}
			break;

			case AlbumState.ExchangeDuplicates:
			{
				SetVisibility("Album, AlbumTutorialSwapPack", false);
				Transform transform = FindTransform("AlbumTutorialSwapPack", this.transform);
				UIManager.SetEnabledButtons(transform, false);				
			}
			break;

			case AlbumState.CompletePageTutorial:
			{
				SetVisibility("Album, AlbumTutorialCompletePage", false);
				Transform transform = FindTransform("AlbumTutorialCompletePage", this.transform);
				UIManager.SetEnabledButtons(transform, false);			
			}
			break;

			case AlbumState.FirstTutorial:
			{
				SetVisibility("Album, AlbumTutorial", false);
                Transform transform = FindTransform("Album", this.transform);
                UIManager.SetEnabledButtons(transform, false);

				Transform stickerTransform = m_userStickersList.GetChild(0);

				// Returns the pack slot to its normal depth and resets and stops the pulse started
				// in FirstTutorial.
				stickerTransform.localPosition = new Vector3(stickerTransform.localPosition.x, stickerTransform.localPosition.y, -10);

				TweenScale packScale = FindTransform("Pack", stickerTransform).GetComponent<TweenScale>();
				packScale.BroadcastMessage("Reset");
				packScale.enabled = false;			
			}
			break;


			case AlbumState.ViewNotifications:
			{
				SetVisibility("Album, AlbumNotifications", false);
				Transform transform = FindTransform("AlbumNotifications", this.transform);
				UIManager.SetEnabledButtons(transform, false);

				m_isNotificationsOpen = false;
			}
			break;

			case AlbumState.ViewPicture:
			{
				SetVisibility("Album, AlbumShowPicture", false);
				Transform transform = FindTransform("AlbumShowPicture", this.transform);
                UIManager.SetEnabledButtons(transform, false);

                // Shows the page label again after ViewPicture hid it.
                NGUITools.SetActive(m_pictureIllustrationNameLabel.gameObject, true);
			}
			break;
		
			case AlbumState.SwipePack:
			{
				SetVisibility("Album, AlbumPackSwipe, AlbumPackOpen", false);
				Transform transform = FindTransform("AlbumPackSwipe", this.transform);
				UIManager.SetEnabledButtons(transform, false);
			}
			break;

			case AlbumState.OpenPack:
			{
				SetVisibility("Album, AlbumPackOpen", false);
				Transform transform = FindTransform("AlbumPackOpen", this.transform);
				UIManager.SetEnabledButtons(transform, false);
			}
			break;

			case AlbumState.ShowPack:
			{
				SetVisibility("Album, AlbumPackOpen, AlbumPackShow", false);
				Transform transform = FindTransform("AlbumPackShow", this.transform);
				UIManager.SetEnabledButtons(transform, false);
			}
			break;

			case AlbumState.BuyPack:
			{
				SetVisibility("Album, AlbumPopupBuy", false);
				Transform transform = FindTransform("AlbumPopupBuy", this.transform);

				// When leaving because a purchase succeeded, the lives bar stays visible; the
				// ViewAlbum timer hides it later.
				if(!m_isBuyingPacks)
					SetVisibleLivesBar(false, true, -1.0f);
					
				UIManager.SetEnabledButtons(transform, false);				
			}
			break;

			case AlbumState.TradeSticker:
			{
				SetVisibility("Album, AlbumSwap", false);
				Transform transform = FindTransform("AlbumSwap", this.transform);
				UIManager.SetEnabledButtons(transform, false);
				
				Transform topBarTransform = FindTransform("AlbumTopBar", this.transform);

				// Resets the swap list's scroll position and clip so the next trade starts at the
				// top.
				m_swapStickerPanelDrag.localPosition = new Vector3(m_swapStickerPanelDrag.transform.localPosition.x, 0, m_swapStickerPanelDrag.transform.localPosition.z);
				Vector4 clip = m_swapStickerPanelDrag.GetComponent<UIPanel>().clipRange;
				clip = new Vector4(0, -115, clip.z, clip.w);
				m_swapStickerPanelDrag.GetComponent<UIPanel>().clipRange = clip;
			}
			break;

			case AlbumState.ShowSticker:
			{
				SetVisibility("Album, AlbumSwapShow", false);
				Transform transform = FindTransform("AlbumSwapShow", this.transform);
				UIManager.SetEnabledButtons(transform, false);

				Transform swapTabTransform = null;
				// After a swap, the strip is centered on the received sticker if it has a piece
				// there.
				if((swapTabTransform = GetUserStickerTransform(m_swapStickerSelNum)) != null)
				{
					m_userStickersList.GetComponent<UICenterOnChild>().CenterOn(swapTabTransform);
				}
			}
			break;
		}
    }

    /// <summary>
    /// Per-frame logic for the current state. On Windows, Escape acts as a back button in most
    /// states.
    /// </summary>
    private void UpdateAlbumState(float dt)
    {
		// Nothing runs while the store screen is open.
		if(UIStoreScreen.GetStoreState())
			return;


		// A change in packs to open, from the store, a trade or a pack being opened, rebuilds the
		// strip so the slot counter stays correct.
		if( m_prevStickersToOpen != g_SaveData.m_curPlayer.GetStickerPacksToOpen() )
		{
			m_prevStickersToOpen = g_SaveData.m_curPlayer.GetStickerPacksToOpen();
			UpdateUserStickersList();
		}

        switch (m_state)
        {
            case AlbumState.ViewAlbum:
		    {				
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						ButtonAlbumLevelSelect();
						return;
					}
				}

				// Counts down the lives-bar display started after a purchase and hides the bar
				// once.
				if(m_buyingPacksTimer >= 0)
				{
					m_buyingPacksTimer -= dt;
					if(m_buyingPacksTimer < 0)
					{
						SetVisibleLivesBar(false, true, -1);
					}
				}

				// A sticker was pasted since the last frame, so the screen refreshes. The rebuild
				// comes before the completion check because UpdatePicture sets
				// m_isPictureComplete.
				if(m_updateImgs)
                {
					m_updateImgs = false;

                    SoundMan.PlayClipAtPoint(m_sndPutStickerOn, Vector3.zero, 1.0f, 0);
                    
					UpdateUserStickersList();
					UpdatePicture(m_selPicture);

					// A completed page gives 10000 XP and 10 free tokens, shows the lives bar for
					// 2 seconds and opens the full picture.
					if (m_isPictureComplete)
                    {
						m_expBarNotification.GiveXP(10000, m_isExpBarNotificationVisible);

						g_SaveData.m_curPlayer.AddTokensFree(10);
						
						SetVisibleLivesBar(true, false, 2.0f);					

						EnterAlbumState(AlbumState.ViewPicture);
					}
					else
					{
						m_expBarNotification.GiveXP(1000, m_isExpBarNotificationVisible);

						// Counts pasted stickers across all 126, stopping at 2. Exactly one means
						// this was the player's first paste, which opens the page tutorial.
						int countOn = 0;
						for (int i = 1; i <= 126; i++)
						{
							if(g_SaveData.m_curPlayer.IsStickerOn(i))
							{
								countOn++;
								if(countOn > 1)
									break;
							}
						}
						

						if(countOn == 1)
						{
							EnterAlbumState(AlbumState.CompletePageTutorial);
						}
					}
				}            


				// Page flicks are detected from raw touches, but only while no sticker is being
				// dragged.
				if(!m_isDraggingSticker && !UIStoreScreen.GetStoreState())
				{
					Touch[] touches = Input.touches;
					foreach( Touch touch in touches )
					{
						if(m_detectFlick)
						{
							if(touch.phase == TouchPhase.Moved)
							{
								Vector3 touchPoint = UICamera.currentCamera.ScreenToWorldPoint(touch.position);
								// Only horizontal moves inside the m_minY to m_maxY band count as
								// flicks.
								if(touchPoint.y < m_maxY && touchPoint.y > m_minY)
								{
									// A drag right of more than 10 pixels goes to the previous
									// page and a drag left goes to the next. The sound plays only
									// if the page actually changed.
									if(touch.deltaPosition.x > 10)
									{
										if(ButtonAlbumPrev())
											SoundMan.Play(m_sndFlick, transform.position);
										// Detection is disabled until the touch ends, so one drag
										// turns at most one page.
										m_detectFlick = false;
										GetComponent<UICamera>().ignoreTouchFrames = 2;
									}
									else if(touch.deltaPosition.x < -10)
									{
										if(ButtonAlbumNext())
											SoundMan.Play(m_sndFlick, transform.position);
										m_detectFlick = false;
										GetComponent<UICamera>().ignoreTouchFrames = 2;
									}
								}
							}
						}
						else
						{
							// When the touch ends or is cancelled, detection is re-armed and both
							// page buttons are released.
							if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
							{
								m_detectFlick = true;
								m_pageNextButton.OnPress(false);
								m_pagePrevButton.OnPress(false);
							}
							else
							{
								GetComponent<UICamera>().ignoreTouchFrames = 2;
							}
						}
					}
				}


				// The target is refreshed every frame, so a page change during a slide is picked
				// up at the next half.
				m_pageTgtAnim = m_selPicture;

				if(m_pageStaAnim != 0)
				{
					// Each half of the slide advances at 6 per second, so it lasts about a sixth
					// of a second.
					m_pageEfxAnim += dt*6;
					if(m_pageEfxAnim >= 1)
					{
						m_pageEfxAnim = 0;

						// At the end of the slide-out, the page content switches to the target and
						// the slide-in begins; at the end of the slide-in, the animation goes
						// idle.
						if(m_pageStaAnim < 0)
						{
							m_pageStaAnim = 1;
							m_pageCurAnim = m_pageTgtAnim;
							UpdatePicture(m_pageCurAnim);
						}
						else
						{
							m_pageStaAnim = 0;
						}
					}
				}
				else if(m_pageCurAnim != m_pageTgtAnim)
				{
					// When idle and the target differs, the slide-out starts. Dir is +1 when
					// moving to a higher picture.
					m_pageStaAnim = -1;
					m_pageDirAnim = m_pageCurAnim < m_pageTgtAnim ? 1 : -1;
				}

				// X offset: -Dir*Efx²*1.5 while sliding out and Dir*(1-Efx²)*1.5 while sliding in.
				// Going forward, Efx 0.5 on the way out gives -0.375, and the slide-in starts at
				// 1.5.
				m_albumPage.transform.position = new Vector3(

						m_pageDirAnim * (m_pageStaAnim < 0 ? -m_pageEfxAnim*m_pageEfxAnim*1.5f : (m_pageStaAnim > 0 ? (1.0f - m_pageEfxAnim*m_pageEfxAnim)*1.5f : 0)),

						m_albumPage.transform.position.y,
						m_albumPage.transform.position.z);

				
				m_albumPageBorder.transform.position = new Vector3(
						
						m_pageDirAnim * (m_pageStaAnim < 0 ? -m_pageEfxAnim*m_pageEfxAnim*1.5f : (m_pageStaAnim > 0 ? (1.0f - m_pageEfxAnim*m_pageEfxAnim)*1.5f : 0)),

						m_albumPageBorder.transform.position.y,
						m_albumPageBorder.transform.position.z);

				
				m_albumPageBG.transform.position = new Vector3(

						m_pageDirAnim * (m_pageStaAnim < 0 ? -m_pageEfxAnim*m_pageEfxAnim*1.5f : (m_pageStaAnim > 0 ? (1.0f - m_pageEfxAnim*m_pageEfxAnim)*1.5f : 0)),

						m_albumPageBG.transform.position.y,
						m_albumPageBG.transform.position.z);

				
				// Next is shown below picture 14 and Prev above picture 1, the same bounds the
				// button handlers enforce.
				NGUITools.SetActive(m_pageNextButton.gameObject, m_selPicture < 14);
				NGUITools.SetActive(m_pagePrevButton.gameObject, m_selPicture > 1);

                // Queued tutorials open from here. If both are queued, ExchangeDuplicates is
                // entered first and DuplicatesTutorial then replaces it in the same frame.
                if (m_showExchangeForPackTutorial)
                {
                    m_showExchangeForPackTutorial = false;
                    EnterAlbumState(AlbumState.ExchangeDuplicates);
                }

                if (m_showDuplicatesTutorial)
                {
                    m_showDuplicatesTutorial = false;
                    EnterAlbumState(AlbumState.DuplicatesTutorial);
                }
			}
			break;

			case AlbumState.DuplicatesTutorial:
			{
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						ButtonAlbumDuplicateTutorialClose();
						return;
					}
				}

				// Once a Facebook connection becomes ready, the connect and invite buttons switch
				// and the notifications list is filled.
				if(g_SaveData.m_curPlayer.GetFacebook().IsConnected() && m_needConnectFBRankings && g_FacebookSync.IsConnectionReady())
				{
					m_needConnectFBRankings = false;

					NGUITools.SetActive(FindTransform("ButtonFBConnect", this.transform).gameObject, true);
					NGUITools.SetActive(FindTransform("ButtonFBInvite", this.transform).gameObject, false);
					FillNotificationsList();
				}

				if (g_SaveData.m_curPlayer.GetFacebook().IsConnected())
				{
					// New invites rebuild the strip.
					if(m_invitedFriendsCount < g_SaveData.m_curPlayer.GetInvitedFriends())
					{
						m_invitedFriendsCount = g_SaveData.m_curPlayer.GetInvitedFriends();
						UpdateUserStickersList();
					}						
				}
				else
				{
					NGUITools.SetActive(FindTransform("ButtonFBConnect", this.transform).gameObject, false);
					NGUITools.SetActive(FindTransform("ButtonFBInvite", this.transform).gameObject, true);
				}
			}
			break;

			case AlbumState.ExchangeDuplicates:
			{
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						ButtonAlbumSwapTutorialClose();
						return;
					}
				}
			}
			break;

			case AlbumState.CompletePageTutorial:
			{
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						ButtonAlbumCompletePageTutorialClose();
						return;
					}
				}
			}
			break;

			case AlbumState.ViewNotifications:
			{
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
							ButtonAlbumNotification();
						return;
					}
				}

				// The connected panel and list appear as soon as a Facebook connection becomes
				// ready while notifications are open.
				if(g_SaveData.m_curPlayer.GetFacebook().IsConnected() && m_needConnectFBRankings && g_FacebookSync.IsConnectionReady())
				{
					m_needConnectFBRankings = false;

					NGUITools.SetActive(FindTransform("FBConnected", this.transform).gameObject, true);
					NGUITools.SetActive(FindTransform("FBUnconnected", this.transform).gameObject, false);
					FillNotificationsList();
				}

				if(g_SaveData.m_curPlayer.GetFacebook().IsConnected() && m_invitedFriendsCount < g_SaveData.m_curPlayer.GetInvitedFriends())
				{
					m_invitedFriendsCount = g_SaveData.m_curPlayer.GetInvitedFriends();
					UpdateUserStickersList();
				}
			}
			break;


			case AlbumState.ViewPicture:
            {
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						EnterAlbumState(AlbumState.ViewAlbum);
						return;
					}
				}

				// A share queued by ButtonAlbumFBShare waits until the connection is established
				// and no connect attempt is running, then counts down 0.5 seconds before retrying
				// the share once.
				if(g_SaveData.m_curPlayer.GetFacebook().IsConnected() && g_FacebookSync.IsConnectedToFacebook() && !g_FacebookSync.IsTryingToConnect() && m_sharePictureOnConnect >= 0)
				{
					m_sharePictureOnConnect -= Time.deltaTime;
					if(m_sharePictureOnConnect < 0)
					{
						ButtonAlbumFBShare();
					}
				}
            }
            break;

			case AlbumState.SwipePack:
			{
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						EnterAlbumState(AlbumState.ViewAlbum);
						return;
					}
				}

				// The foreach has no braces, so its body is the whole if/else below. A right swipe
				// of more than 10 pixels arms the opening, and releasing the touch opens the pack.
				Touch[] touches = Input.touches;
				foreach( Touch touch in touches )

				if(m_detectSwipe)
				{
					if(touch.phase == TouchPhase.Moved)
					{
						if(touch.deltaPosition.x > 10)
						{
							m_detectSwipe = false;
							GetComponent<UICamera>().ignoreTouchFrames = 2;
						}
					}
				}
				else
				{
					if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
					{
						m_detectSwipe = true;
						if(touch.phase == TouchPhase.Ended)
						{
							// Opening happens only on Ended, not on Canceled. The result and the
							// new sticker numbers are stored before OpenPack reads them.
							m_stickerPackOpenStatus = g_SaveData.m_curPlayer.OpenStickerPack(ref m_stickerPackOpenNewStickers);
							SoundMan.PlayClipAtPoint(m_sndOpenStickerPack, Vector3.zero, 1.0f, 0);

							EnterAlbumState(AlbumState.OpenPack);
						}
					}
					else
					{
						GetComponent<UICamera>().ignoreTouchFrames = 2;
					}
				}
			}
			break;

            case AlbumState.OpenPack:
			{
				
			}
			break;

			case AlbumState.ShowPack:
			{
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						EnterAlbumState(AlbumState.ViewAlbum);
						return;
					}
				}
			}
			break;

			case AlbumState.BuyPack:
			{
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						EnterAlbumState(AlbumState.ViewAlbum);
						return;
					}
				}

				// A successful purchase made in this popup rebuilds the strip and returns to the
				// album.
				if(m_isBuyingPacks)
				{
					UpdateUserStickersList();
					EnterAlbumState(AlbumState.ViewAlbum);
				}
			}
			break;

			case AlbumState.TradeSticker:
			{
				if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						EnterAlbumState(AlbumState.ViewAlbum);
						return;
					}
				}

				// Polls the result of the swap request sent by ButtonAlbumSwapTab and resets it to
				// Null once handled, so each result is acted on only once.
				if(SyncGame.g_stickerSwapStatus == SyncGame.StickerSwapStatus.Ok)
				{
					SyncGame.g_stickerSwapStatus = SyncGame.StickerSwapStatus.Null;
					EnterAlbumState(AlbumState.ShowSticker);
				}
				else if(SyncGame.g_stickerSwapStatus == SyncGame.StickerSwapStatus.Error)
				{
					UIManager.SetEnabledButtons(FindTransform("AlbumDialogError", this.transform), true);
					SetVisibility("AlbumDialogError", true);
					SyncGame.g_stickerSwapStatus = SyncGame.StickerSwapStatus.Null;
				}
			}
			break;
        }
    }
    
    /// <summary>
    /// Returns whether the page changed, so flick sounds play only when a page actually turns.
    /// </summary>
    private bool ButtonAlbumPrev()
    {
		if(m_selPicture > 1)
		{
			m_selPicture--;
			return true;
		}
		return false;
	}

    private bool ButtonAlbumNext()
    {
		if(m_selPicture < 14)
		{
			m_selPicture++;
			return true;
		}
		return false;
    }

	/// <summary>
	/// Opens the pack-swipe view. Any open notifications are closed first, and the strip is
	/// centered on the slot except during the balloon flow.
	/// </summary>
	private void ButtonAlbumStickerPack(GameObject sender)
	{
		if(m_isNotificationsOpen)
		{
			ButtonAlbumNotification();
		}

		if(!UIManagerMain.m_showAlbumBalloon)
			m_userStickersList.GetComponent<UICenterOnChild>().CenterOn(sender.transform.parent.parent);
		EnterAlbumState(AlbumState.SwipePack);
    }

	/// <summary>
	/// Tapping the duplicates stack starts a trade for the first unowned sticker (count with false
	/// is 0) that a friend can swap, but only when Facebook is connected.
	/// </summary>
	private void ButtonAlbumStackSwap(GameObject sender)
	{
		m_userStickersList.GetComponent<UICenterOnChild>().CenterOn(sender.transform.parent);

		AlbumStackSticker stackEffect = NGUITools.FindInParents<AlbumStackSticker>(sender);
				
		if(g_SaveData.m_curPlayer.GetFacebook().IsConnected() && g_FacebookSync.IsConnectedToFacebook())
		{
			for (int i = 1; i <= 126; i++)
			{
				if(g_SaveData.m_curPlayer.GetStickerCount(i, false) == 0)
				{
					List<PlayerSaveData> playersWithSwap = g_SaveData.m_curPlayer.GetFriendsSwapSticker(i);
					if(playersWithSwap.Count > 0)
					{
						SoundMan.PlayClipAtPoint(m_sndStickerPick, Vector3.zero, 1.0f, 0);

						m_swapStickerSelNum = i;
						EnterAlbumState(AlbumState.TradeSticker);
						return;
					}						
				}
			}

			// Without a trade available, 10 or more duplicates leads to the exchange tutorial and
			// fewer leads to the duplicates tutorial.
			if(m_totalDuplicateSitckers >= 10)
			{
				EnterAlbumState(AlbumState.ExchangeDuplicates);
			}
			else
			{
				EnterAlbumState(AlbumState.DuplicatesTutorial);
			}
		}
		else
		{
			if(m_totalDuplicateSitckers >= 10)
			{
				EnterAlbumState(AlbumState.ExchangeDuplicates);
			}
			else
			{
				EnterAlbumState(AlbumState.DuplicatesTutorial);
			}
		}
    }

	private void ButtonAlbumGetMore(GameObject sender)
	{
		// The pack count is recorded before the store opens so a purchase there triggers the strip
		// rebuild.
		m_prevStickersToOpen = g_SaveData.m_curPlayer.GetStickerPacksToOpen();
		UIStoreScreen.OpenStore(StoreTab.Stickers, null);
	}

	private void ButtonAlbumStickerOpened(GameObject sender)
    {
		// The page holding the tapped sticker is (number-1)/9+1; for example, sticker 23 is on
		// page 3. The ViewAlbum animation then slides to it.
		int newPictureNum = (NGUITools.FindInParents<StickerPiece>(sender).m_stickerNumber-1)/9 + 1;
		if (m_selPicture != newPictureNum)
        {
			m_selPicture = newPictureNum;
			m_isPictureChanged = true;
        }

		m_userStickersList.GetComponent<UICenterOnChild>().CenterOn(sender.transform.parent.parent);
    }

	private void ButtonAlbumNotification()
	{
		// Toggles notifications open or closed, so the same button closes them.
		m_isNotificationsOpen = !m_isNotificationsOpen;
		if(m_isNotificationsOpen)
		{
			EnterAlbumState(AlbumState.ViewNotifications);
		}
		else
		{
			EnterAlbumState(AlbumState.ViewAlbum);			
		}
	}

    private void ButtonAlbumLevelSelect()
    {
		// While trading, this goes back to the album instead of leaving the screen.
		if(m_state == AlbumState.TradeSticker)
		{
			EnterAlbumState(AlbumState.ViewAlbum);
		}
		else
		{
			// The main scene opens on the challenge map or the normal map to match the current
			// game mode. The actual load waits for the overlay fade in Update.
			UIManagerMain.m_startState = (g_AllLevels.GetGameMode() == GameMode.Challenge) ? GameState.ChallengesMap : GameState.Map;
			
			Input.multiTouchEnabled = true;
			m_isLoading = true;
			m_loadMainScene = true;
		}
    }
    
    private void ButtonAlbumStickerScreen(GameObject sender)
    {
        // On a completed page, tapping opens the full picture.
        if (m_isPictureComplete)
            EnterAlbumState(AlbumState.ViewPicture);
        else
        {
			StickerPicture picture = NGUITools.FindInParents<StickerPicture>(sender);
			// A cell showing the swap glyph starts a trade for that sticker.
			if(picture.m_swapGlyph.gameObject.activeSelf)
			{
				SoundMan.PlayClipAtPoint(m_sndStickerPick, Vector3.zero, 1.0f, 0);

				m_swapStickerSelNum = picture.m_stickerNumber;
				EnterAlbumState(AlbumState.TradeSticker);
			}
			else if(m_userStickersList.childCount > 1)
			{
				Transform swapTabTransform = null;
				if((swapTabTransform = GetUserStickerTransform(picture.m_stickerNumber)) != null)
				{
					if(m_userStickersList.GetComponent<UICenterOnChild>().centeredObject != swapTabTransform)
						SoundMan.PlayClipAtPoint(m_sndFlick, Vector3.zero, 1.0f, 0);
					m_userStickersList.GetComponent<UICenterOnChild>().CenterOn(swapTabTransform);
				}
			}
        }
    }
    
	private void ButtonClosePopupBuyCoins(GameObject sender)
    {
        EnterAlbumState(AlbumState.ViewAlbum);
    }

	/// <summary>
	/// Exchanges tokens for pack tier 0. If the exchange fails, the token purchase flow opens
	/// instead. The other three handlers differ only in the tier index.
	/// </summary>
	private void ButtonAlbumPurchasePack04(GameObject sender)
	{
        if (g_BillingData.ExchangeItem(g_Globals.m_stickerTokens[0], false))
        {
			m_isBuyingPacks = true;
        }
		else
		{
			ButtonMapPurchaseTokens();
		}
    }

	private void ButtonAlbumPurchasePack08(GameObject sender)
	{
        if (g_BillingData.ExchangeItem(g_Globals.m_stickerTokens[1], false))
        {
			m_isBuyingPacks = true;
        }
		else
		{
			ButtonMapPurchaseTokens();
		}
    }

	private void ButtonAlbumPurchasePack16(GameObject sender)
	{
        if (g_BillingData.ExchangeItem(g_Globals.m_stickerTokens[2], false))
        {
			m_isBuyingPacks = true;
        }
		else
		{
			ButtonMapPurchaseTokens();
		}
    }

	private void ButtonAlbumPurchasePack32(GameObject sender)
	{
        if (g_BillingData.ExchangeItem(g_Globals.m_stickerTokens[3], false))
        {
			m_isBuyingPacks = true;
        }
		else
		{
			ButtonMapPurchaseTokens();
		}
    }

	/// <summary>
	/// Only logs the tab's name; tapping a notification tab does nothing else.
	/// </summary>
	private void ButtonAlbumNotificationTab(GameObject sender)
	{
		Console.Log(sender.name + " pressed;");
	}

	/// <summary>
	/// Checks the network first and shows a connection error instead of starting a Facebook login
	/// that cannot succeed.
	/// </summary>
	private void ButtonAlbumFBConnect()
	{
		if (!SyncGame.TestConnectivity("http://m.facebook.com/login.php"))
		{
			ShowDialogError(Localization.Localize("Error_Connection_Title"), Localization.Localize("Error_Connection_Text"));
		}
		else
		{
			g_FacebookSync.ConnectToFB();
			if(GoogleAnalyticsV4.instance)
			{
				GoogleAnalyticsV4.instance.LogEvent("FB", "Album", "Connect", 1);
			}
		}
    }

	private void ButtonAlbumTabInviteFriends()
	{
		// Inviting needs both the saved profile and the live session connected; otherwise it
		// starts a connection first.
		if(!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
		{
			ButtonAlbumFBConnect();
		}
		else
		{
			g_FacebookSync.InviteFriend(Localization.Localize("InviteFriendsDialog_Title"), Localization.Localize("InviteFriendsDialog_Message"));
			if(GoogleAnalyticsV4.instance)
			{
				GoogleAnalyticsV4.instance.LogEvent("FB", "Album", "Invite_Friends", 1);
			}
		}
	}
	
	private void ButtonCloseAlbumShowPicture(GameObject sender)
	{
		ButtonShowPictureClose();
	}

	private void ButtonAlbumFBShare()
	{
		if(!g_SaveData.m_curPlayer.GetFacebook().IsConnected() || !g_FacebookSync.IsConnectedToFacebook())
		{
			// Not connected yet, so a retry is queued for half a second after the connection is
			// ready. The ViewPicture update performs it.
			m_sharePictureOnConnect = 0.5f;
	    	ButtonAlbumFBConnect();
		}
		else
		{
			// The shared image link ends with the two-digit picture number, and the description
			// uses the picture's localized caption.
			g_FacebookSync.Share("Starlit Adventures", m_albumShareLink, Localization.Localize("Album_Title"), Localization.Localize("Album_Picture_"+m_selPicture+"_Text"), m_albumShareImgLink + m_selPicture.ToString("D2"));
			if(GoogleAnalyticsV4.instance)
			{
				GoogleAnalyticsV4.instance.LogEvent("FB", "Album", "Share_Page_"+m_selPicture.ToString("D2"), 1);
			}
		}
	}

    private void ButtonShowPictureClose()
    {
        EnterAlbumState(AlbumState.ViewAlbum);
    }

	private void ButtonAlbumPackOpenLater(GameObject sender)
	{
        // During the balloon flow, postponing the pack returns to the tutorial rather than the
        // plain album.
        if(UIManagerMain.m_showAlbumBalloon)
        {
            EnterAlbumState(AlbumState.FirstTutorial);
        }
        else
		    EnterAlbumState(AlbumState.ViewAlbum);
	}

	private void ButtonAlbumCloseDialogError()
	{
		UIManager.SetEnabledButtons(FindTransform("AlbumDialogError", this.transform), false);
		SetVisibility("AlbumDialogError", false);


        // Closing the error ends the balloon flow; both branches return to ViewAlbum.
        if (UIManagerMain.m_showAlbumBalloon)
        {
            UIManagerMain.m_showAlbumBalloon = false;
			EnterAlbumState(AlbumState.ViewAlbum);
        }
        else
            EnterAlbumState(AlbumState.ViewAlbum);
	}

	private void ButtonAlbumPackShowOk(GameObject sender)
	{
		EnterAlbumState(AlbumState.ViewAlbum);
	}

	private void ButtonAlbumSwapReturn(GameObject sender)
	{
		EnterAlbumState(AlbumState.ViewAlbum);
	}

	private void ButtonAlbumSwapTab(GameObject sender)
	{
		SwapTab swapTab = NGUITools.FindInParents<SwapTab> (sender);
		// Sends the swap request; the result arrives through SyncGame.g_stickerSwapStatus, which
		// the TradeSticker update polls.
		SyncGame.RequestFriendSwapStricker(swapTab.m_friendId, swapTab.m_myStickerNum, swapTab.m_friendStickerNum);
	}

	private void ButtonAlbumDuplicateTutorialClose()
	{
		EnterAlbumState(AlbumState.ViewAlbum);
	}

	private void ButtonAlbumDuplicateTutorialFBConnect()
	{
		ButtonAlbumFBConnect();
	}

	private void ButtonAlbumDuplicateTutorialFBInvite()
	{
		ButtonAlbumTabInviteFriends();
	}

	private void ButtonAlbumSwapTutorialClose()
	{
		EnterAlbumState(AlbumState.ViewAlbum);
	}

	private void ButtonAlbumSwapTutorialSwap()
	{
		// Trades duplicates for a pack. Any change in packs to open is picked up through
		// m_prevStickersToOpen in UpdateAlbumState.
		if (!g_SaveData.m_curPlayer.TradeStickersForPack())
			Console.Log("TradeStickersForPack error!");
		else
		{
			SoundMan.Play (m_sndNewSticker, Vector3.zero);
			EnterAlbumState (AlbumState.ViewAlbum);
		}
	}

	private void ButtonAlbumCompletePageTutorialClose()
	{
		EnterAlbumState(AlbumState.ViewAlbum);
	}

	private void ButtonAlbumCompleteTutorialOk()
	{
		ButtonAlbumCompletePageTutorialClose();
	}
}
