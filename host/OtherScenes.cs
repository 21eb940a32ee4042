// The host's scenes 10 (tutorials), 11 (sticker album) and 12-19 (story cutscenes), as the game's scene files would hold them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class OtherScenes
{
	public static void Register()
	{
		Engine.RegisterScene(g_Globals.m_sceneTutorials, Tutorials);
		Engine.RegisterScene(g_Globals.m_sceneAlbum, Album);
		for (int world = 1; world <= g_Globals.m_maxWorlds; world++)
		{
			int w = world;
			Engine.RegisterScene(g_Globals.m_cutsceneBase + w - 1, () => Cutscene(w));
		}
		AlbumPrefabs();
	}

	// ---- shared ----

	// The camera Camera.main users find (ControlBase takes SoundMan from it), and the NGUI root whose camera carries the
	// scene's UI manager (the album reads its UICamera); the overlays and bars every UIManager looks up by name.
	static Transform UIRoot()
	{
		GameObject cam = Wiring.Child(null, "Main Camera", typeof(Camera), typeof(AudioListener));
		cam.tag = "MainCamera";
		Wiring.Fill((SoundMan)Wiring.Need(cam, typeof(SoundMan)));
		Transform ui = Wiring.Child(Wiring.Child(null, "UI Root", typeof(global::UIRoot)).transform, "Camera", typeof(Camera), typeof(UICamera)).transform;
		Camera c = ui.GetComponent<Camera>();
		c.orthographic = true;
		c.orthographicSize = 1f;
		return ui;
	}

	const string ManagerUI = "LoadingOverlay:UIPanel+UISprite+BoxCollider, -ConnectingOverlay, " +
		"-LivesBar{m_lifesPanel{m_lifesCounter:UILabel, m_lifeTimer:UILabel, m_lifeBarFull, m_lifeBarFill:UISprite, ButtonMapRefillLives}, -m_lifesInfinitePanel, " +
		"  m_tokensPanel{m_tokensCounter:UILabel, Label+, ButtonMapPurchaseTokens:UIButton, m_livesBarTokensParticle:ParticleSystem+ParticlesTimeScale}}, " +
		"-NotificationBarXP{m_expBarNotification{m_expBarSprite:UISprite+TweenAlpha, m_xpFeedback:UILabel+TweenAlpha, m_levelUpParticles:ParticleSystem}}, " +
		Scenes.ManagerDialogs + ", " +
		"-AchievementBar{TextName:UILabel, TextDescription:UILabel, Index:UILabel, Sound:AudioSource}, ";

	// Adds manager T to the UI camera below its screens (spec), wires its fields and its buttons: `buttons` are
	// "node:Handler" (a name, or a path below ui) for nodes named otherwise.
	static T Manager<T>(Transform ui, string spec, string[] buttons, Action<T> setup, params (string, int)[] lengths) where T : UIManager
	{
		Wiring.Tree(ui, ManagerUI + spec);
		T m = ui.gameObject.AddComponent<T>();
		m.m_tokensButton = Wiring.Find(ui, "ButtonMapPurchaseTokens");
		setup(m);
		Wiring.Fill(m, lengths.Append(("m_dialogRefillLivesTimers", 0)).ToArray());
		foreach (string b in buttons)
			Message((ui.Find(b.Split(':')[0]) ?? Wiring.Find(ui, b.Split(':')[0])).gameObject, m, b.Split(':')[1]);
		Wiring.Buttons(m, ui);
		return m;
	}

	static void Message(GameObject button, Component target, string function)
	{
		UIButtonMessage m = (UIButtonMessage)Wiring.Need(button, typeof(UIButtonMessage));
		m.target = target != null ? target.gameObject : null;
		m.functionName = function;
	}

	// ---- 10: tutorials ----

	// One page per TutorialState, each with its OK button (a label in Anchor_B) and its texts, "label:Key" for UILocalize;
	// the star and sticker pages' labels are the manager's fields.
	static readonly (string page, string labels)[] TutorialPages = {
		("TutorialHoldDevice", "Text:Tutorial_HoldDevice"),
		("TutorialStar", "m_tutorialStarTitleLabel:Tutorial_Star_Title, m_tutorialStarMsg1Label:Tutorial_Star_Msg1, m_tutorialStarMsg2Label:Tutorial_Star_Msg2"),
		("TutorialSpecialStar", "m_tutorialSpecialStarTitleLabel:Tutorial_SpecialStar_Title, m_tutorialSpecialStarMsg1Label:Tutorial_SpecialStar_Msg1, " +
			"m_tutorialSpecialStarMsg2Label:Tutorial_SpecialStar_Msg2"),
		("TutorialSticker", "m_tutorialStickerTitleLabel:Tutorial_Sticker_Title, m_tutorialStickerMsg1Label:Tutorial_Sticker_Msg1"),
		("TutorialSuitPower", "Text:Tutorial_SuitPower") };

	static void Tutorials()
	{
		Transform ui = UIRoot();
		string pages = string.Join(", ", TutorialPages.Select(p => "-" + p.page + "{" + string.Concat(p.labels.Split(", ").Select(l => l.Split(':')[0] + ":UILabel, ")) +
			"Anchor_B{ButtonOk:UIButton{Label:UILabel}}}"));
		Manager<UIManagerTutorials>(ui, "_AppleFixer{" + pages + "}", TutorialPages.Select(p => "_AppleFixer/" + p.page + "/Anchor_B/ButtonOk:ButtonTutorialsOk").ToArray(),
			m => m.m_loadingOverlay = Wiring.Find(ui, "LoadingOverlay").gameObject);
		foreach (var p in TutorialPages)
			Wiring.Localize(ui.Find("_AppleFixer/" + p.page), p.labels.Split(", ").Append("Anchor_B/ButtonOk/Label:Tutorials_Ok").ToArray());
	}

	// ---- 11: sticker album ----

	// A sticker (strip tile, pack slot, swap offer): its button two levels down, as the strip handler centres on the
	// button's grandparent.
	static GameObject Piece(Transform parent, string name, params Type[] more)
	{
		GameObject go = Wiring.Tree(Wiring.Child(parent, name).transform, "Frame{m_stickerPicture:UITexture, m_stickerNumberLabel:UILabel, " +
			"-m_stickerCounterBG:UISprite, -m_stickerCounter:UILabel, m_pasteGlyph, m_button:UIButton}").gameObject;
		Message(Wiring.Find(go.transform, "m_button").gameObject, null, "ButtonAlbumStickerOpened");
		foreach (Type t in more.Prepend(typeof(StickerPiece))) Wiring.Need(go, t);
		return go;
	}

	// A list item built from a spec, with its component and its buttons "path:Handler" (the album sets their target when
	// it fills a list).
	static GameObject Item(string name, Type component, string spec, params string[] buttons)
	{
		GameObject go = Wiring.Tree(Wiring.Child(null, name).transform, spec).gameObject;
		foreach (string b in buttons) Message(go.transform.Find(b.Split(':')[0]).gameObject, null, b.Split(':')[1]);
		if (component != null) Wiring.Need(go, component);
		return go;
	}

	static readonly (string path, Func<GameObject> build)[] AlbumItems = {
		("FirstItem", () => Item("FirstItem", null, "Pack:TweenScale{ButtonOpen:UIButton, Counter:UILabel}, EmptyPack{ButtonBuy:UIButton}",
			"Pack/ButtonOpen:ButtonAlbumStickerPack", "EmptyPack/ButtonBuy:ButtonAlbumGetMore")),
		("Duplicates", () => Item("Duplicates", typeof(AlbumStackSticker), "m_faceStickerTexture:UITexture, m_stackTexture:UITexture, m_counter:UILabel, " +
			"m_button:UIButton", "m_button:ButtonAlbumStackSwap")),
		("StickerPiece", () => Piece(null, "StickerPiece")),
		("NotificationTab", () => Item("NotificationTab", typeof(UIFBPortrait), "Text:UILabel")),
		("NotificationInvite", () => Item("NotificationInvite", null, "ButtonInviteFriend:UIButton, StickerOffer", "ButtonInviteFriend:ButtonAlbumTabInviteFriends")),
		("NotificationEmpty", () => Item("NotificationEmpty", null, "Text:UILabel")),
		("ListEnder", () => Item("ListEnder", typeof(RepositionEnder), "")),
		("SwapTab", () =>
		{
			GameObject go = Item("SwapTab", typeof(SwapTab), "m_grid:UIGrid, Button:UIButton", "Button:ButtonAlbumSwapTab");
			foreach (string slot in new[] { "Friend", "Mine" }) Piece(go.transform.Find("m_grid"), slot, typeof(UIFBPortrait));
			return go;
		}) };

	static void AlbumPrefabs()
	{
		foreach (var item in AlbumItems) Engine.RegisterPrefab("Host/Album/" + item.path, item.build);
	}

	static Transform AlbumPrefab(string path) => Engine.Prefab("Host/Album/" + path).transform;

	// The album's screens, named as UIManagerAlbum finds them (SetVisibility, FindTransform); fields named after a node
	// are wired to it.
	const string AlbumUI =
		"-Album{AlbumTopBar{ButtonNotification:UIButton, -m_notificationsCounter{NotificationCounter:UILabel}, ButtonAlbumLevelSelect:UIButton}, " +
		"  m_albumPageBG, m_albumPageBorder, m_albumPage{m_pictureGridSticker:UIGrid, m_pictureIllustrationNameLabel:UILabel}, " +
		"  ButtonAlbumPrev:UIButton, ButtonAlbumNext:UIButton, StickersPanel:UIPanel{m_userStickersList:UIGrid+UICenterOnChild}}, " +
		"-AlbumTutorial{Text:UILabel}, " +
		"-AlbumTutorialDuplicates{ButtonFBConnect:UIButton, ButtonFBInvite:UIButton, ButtonAlbumDuplicateTutorialClose:UIButton}, " +
		"-AlbumTutorialSwapPack{ButtonAlbumSwapTutorialSwap:UIButton, ButtonAlbumSwapTutorialClose:UIButton}, " +
		"-AlbumTutorialCompletePage{m_completedPageTutorialLabelTokens:UILabel, ButtonAlbumCompleteTutorialOk:UIButton, ButtonAlbumCompletePageTutorialClose:UIButton}, " +
		"-AlbumNotifications{m_notificationsContainer{-FBConnected{NotificationsPanel:UIPanel+UIDraggablePanel{m_notificationsList:UIGrid}}, " +
		"  -FBUnconnected{ButtonAlbumFBConnect:UIButton}, ButtonCloseNotifications:UIButton}}, " +
		"-AlbumShowPicture{m_albumShowPictureTexture:UITexture, m_albumShowPictureLabel:UILabel, ButtonFBShare:UIButton, ButtonCloseAlbumShowPicture:UIButton}, " +
		"-AlbumPackSwipe{LabelTitle:UILabel, ButtonClose:UIButton}, " +
		"-AlbumPackOpen{m_animOpenPack:Animation}, " +
		"-AlbumPackShow{m_animShowPack:Animation, Sticker_01, Sticker_02, ButtonAlbumPackShowOk:UIButton}, " +
		"-AlbumPopupBuy{ButtonPurchase0:UIButton{TextPrice:UILabel}, ButtonPurchase1:UIButton{TextPrice:UILabel}, ButtonPurchase2:UIButton{TextPrice:UILabel}, " +
		"  ButtonPurchase3:UIButton{TextPrice:UILabel}, ButtonClosePopupBuyCoins:UIButton}, " +
		"-AlbumSwap{m_swapStickerPanelDrag:UIPanel+UIDraggablePanel{m_swapStickerList:UIGrid}, ButtonAlbumSwapReturn:UIButton}, " +
		"-AlbumSwapShow{Sticker_01, ButtonSwapShowOk:UIButton}, " +
		"-AlbumDialogError{LabelTitle:UILabel, ButtonAlbumCloseDialogError:UIButton}";

	// Buttons whose node is named otherwise than their handler.
	static readonly string[] AlbumButtons = {
		"ButtonNotification:ButtonAlbumNotification", "ButtonCloseNotifications:ButtonAlbumNotification", "ButtonFBConnect:ButtonAlbumDuplicateTutorialFBConnect",
		"ButtonFBInvite:ButtonAlbumDuplicateTutorialFBInvite", "ButtonFBShare:ButtonAlbumFBShare", "ButtonClose:ButtonAlbumPackOpenLater",
		"ButtonPurchase0:ButtonAlbumPurchasePack04", "ButtonPurchase1:ButtonAlbumPurchasePack08", "ButtonPurchase2:ButtonAlbumPurchasePack16",
		"ButtonPurchase3:ButtonAlbumPurchasePack32", "ButtonSwapShowOk:ButtonAlbumSwapReturn" };

	static void Album()
	{
		Transform ui = UIRoot();
		Wiring.Tree(ui, AlbumUI);
		// The page's nine cells; the strip slots of the pack and swap screens.
		Transform grid = Wiring.Find(ui, "m_pictureGridSticker");
		for (int i = 0; i < 9; i++)
		{
			GameObject cell = Wiring.Tree(Wiring.Child(grid, "Cell" + i).transform, "-m_stickerPanel{m_stickerTexture:UITexture}, m_stickerNumberLabel:UILabel, " +
				"-m_swapLabel:UILabel, -m_pasteLabel:UILabel, -m_swapGlyph, -m_pasteGlyph, m_particles:ParticleSystem+Renderer, m_button:UIButton").gameObject;
			Message(Wiring.Find(cell.transform, "m_button").gameObject, null, "ButtonAlbumStickerScreen");
			Wiring.Need(cell, typeof(StickerPicture));
		}
		foreach (Transform slot in ui.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("Sticker_0")).ToList())
			Piece(slot, "StickerPiece");
		Animation open = Wiring.Find(ui, "m_animOpenPack").GetComponent<Animation>(), show = Wiring.Find(ui, "m_animShowPack").GetComponent<Animation>();
		open.SetClipLength("Open", 1f);
		open.SetClipLength("FlyAway", 0.5f);
		show.SetClipLength("AnimShowPack", 1f);

		// The list items and the fields not named after a node; Manager wires the rest.
		Manager<UIManagerAlbum>(ui, "", AlbumButtons, album =>
		{
			album.m_firstItemUserStickersList = AlbumPrefab("FirstItem");
			album.m_duplicatesUserStickersList = AlbumPrefab("Duplicates");
			album.m_stickerPiecePrefab = album.m_swapStickerPiecePrefab = AlbumPrefab("StickerPiece");
			album.m_notificationsTab = AlbumPrefab("NotificationTab");
			album.m_notificationsTabInvitePrefab = AlbumPrefab("NotificationInvite");
			album.m_notificationsTabEmptyPrefab = AlbumPrefab("NotificationEmpty");
			album.m_notificationsTabEnderPrefab = album.m_swapStickerTabEnderPrefab = AlbumPrefab("ListEnder");
			album.m_swapStickerTabPrefab = AlbumPrefab("SwapTab");
			album.m_swapStickerPanel = Wiring.Find(ui, "m_swapStickerPanelDrag").GetComponent<UIPanel>();
			album.m_loadingOverlay = Wiring.Find(ui, "LoadingOverlay").gameObject;
			album.m_albumShareLink = "http://www.game-site.example/";
			album.m_albumShareImgLink = "http://www.game-site.example/share/album"; // + the picture's number
			album.m_pageNextButton = Wiring.Find(ui, "ButtonAlbumNext").GetComponent<UIButton>();
			album.m_pagePrevButton = Wiring.Find(ui, "ButtonAlbumPrev").GetComponent<UIButton>();
			// The thumbnail sheet of a picture is 3x3 cells, cell 0 top left; flicks count within the page's band.
			album.m_UVRects = Enumerable.Range(0, 9).Select(i => new Vector2(i % 3 / 3f, (2 - i / 3) / 3f)).ToArray();
			album.m_minY = -0.6f;
			album.m_maxY = 0.6f;
		}, ("m_stickerThumbs", 14));
	}

	// ---- 12-19: story cutscenes ----

	// The story of a world's ending: the manager's timer ends it (or an ended touch, when the skip is enabled); the
	// shots play through an AnimSequencer on the story's Animation.
	static void Cutscene(int world)
	{
		Transform ui = UIRoot();
		UIManagerCutscene m = ui.gameObject.AddComponent<UIManagerCutscene>();
		m.m_cutsceneName = "World " + world;
		m.m_totalTime = 12f;
		GameObject story = Wiring.Child(null, "Story", typeof(Animation), typeof(AnimSequencer));
		Animation anim = story.GetComponent<Animation>();
		story.GetComponent<AnimSequencer>().m_animSequences = Enumerable.Range(0, 3).Select(i =>
		{
			var clip = new AnimationClip { name = "Shot" + (i + 1), length = 4f };
			anim.SetClipLength(clip.name, clip.length);
			return new AnimSequence { m_seconds = i * 4f, m_clip = clip };
		}).ToArray();
	}
}
