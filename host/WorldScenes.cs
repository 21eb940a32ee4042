// The story world scenes 2-9 (worlds 1-8; challenges reuse them by skin world): the camera carrying the grid world,
// its water, sound and boss fight, the in-level HUD (UIManagerGame) and the cutscene props. The level itself is
// built at run time by GridWorld from the selected level and the prefabs of GamePrefabs.
using System;
using System.Linq;
using UnityEngine;

public static class WorldScenes
{
	// Boss arenas, in grid rows (world y = -row): where the boss appears, where the golden star is given, and the
	// positions of the World 8 boss's parts.
	static readonly (int init, int star, int[] parts)[] s_arenas =
	{
		(95, 88, null), (27, 22, null), (24, 22, null), (24, 22, null), (27, 22, null), (26, 24, null), (87, 84, null), (47, 94, new[] { 47, 75, 82, 92 }),
	};

	public static void Register()
	{
		GamePrefabs.Register();
		for (int w = 1; w <= g_Globals.m_maxWorlds; w++)
		{
			int world = w;
			Engine.RegisterScene(g_Globals.m_sceneGameBase + world - 1, () => World(world));
		}
	}

	// The scene of a world; the bonus stage (BonusScene) is world 1's with its own kind of grid world, the endless run
	// (EndlessScene) too, with its own HUD.
	internal static void World(int world, Type gridType = null, Func<Transform> hud = null)
	{
		Transform ui = hud != null ? hud() : Hud(typeof(UIManagerGame), GameHUD);
		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0f, 0f, -25f);
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();
		GridWorld grid = (GridWorld)Wiring.Add(cam, gridType ?? typeof(GridWorld));
		grid.m_worldNumber = world;
		grid.m_spikesFalls = world == 3;   // the scene setting that makes hanging spikes fall (GridTileSpikesDownFall)
		grid.m_userInterface = ui.gameObject;
		grid.m_gameHUD = ui.Find("Plumes").gameObject;

		// The cutscene props: the camera takes of the start and the ending, the ending's timed objects, the vignette.
		Transform props = Wiring.Tree(Wiring.Child(null, "Cutscene").transform,
			"CamTake1, CamTake2, EndingObj{-EndingArt}, Vignette:MeshRenderer{VignetteFix:MeshRenderer}, HQFX, Lightrays:ControlLightrays, Shine:MeshRenderer+ControlShine");
		grid.m_cutsceneCamTake1 = props.Find("CamTake1");
		grid.m_cutsceneCamTake1.position = new Vector3(0f, 1f, -25f);
		grid.m_cutsceneCamTake2 = props.Find("CamTake2");
		grid.m_cutsceneEndingObj = props.Find("EndingObj");
		AnimActivateWithTimer ending = grid.m_cutsceneEndingObj.gameObject.AddComponent<AnimActivateWithTimer>();
		ending.m_objects = new[] { props.Find("EndingObj/EndingArt").gameObject };
		ending.enabled = false;
		ControlVignette vignette = props.Find("Vignette").gameObject.AddComponent<ControlVignette>();
		vignette.m_vignetteFix = props.Find("Vignette/VignetteFix").gameObject;
		vignette.m_animations = Enumerable.Range(0, 5).Select(i => new VignetteAnim
			{ m_scale = AnimationCurve.Linear(0f, 3f, 1f, 1f), m_alpha = AnimationCurve.Linear(0f, 0f, 1f, 1f) }).ToArray();
		grid.m_cutsceneVignette = vignette;
		grid.m_onlyHQspecialFX = new[] { props.Find("HQFX") };
		GamePrefabs.WirePrefabs(grid, "m_cutsceneCamTake1", "m_cutsceneCamTake2", "m_cutsceneEndingObj", "m_onlyHQspecialFX", "m_userInterface", "m_gameHUD");
		if (world == 5) grid.m_enemies[1] = GamePrefabs.Get("EnemyMummy").transform; // the Sand Tombs' second enemy

		foreach (Type t in new[] { typeof(WaterSim), typeof(SoundMan), typeof(BossFightMan) })
			GamePrefabs.Wire(Wiring.Add(cam, t), cam.transform);

		// The boss is spawned from its prefab at the arena when the fight starts.
		var arena = s_arenas[world - 1];
		BossFightMan boss = cam.GetComponent<BossFightMan>();
		boss.m_bossPrefab = GamePrefabs.Get("BossW" + world).transform;
		boss.m_bossFocusDeltaPos = new Vector3(0f, 1f, 0f);
		Transform marks = Wiring.Child(null, "BossArena").transform;
		boss.m_bossInitPosition = Mark(marks, "BossInitPosition", arena.init);
		boss.m_giveStarPosition = Mark(marks, "GiveStarPosition", arena.star);
		boss.m_bossPartPosition = (arena.parts ?? new[] { arena.init, arena.init, arena.init, arena.init })
			.Select((row, i) => Mark(marks, "BossPartPosition" + i, row)).ToArray();
		boss.m_bossExtraGameObjects = new Transform[0];
		// World 6's boss sleeps in its arena from the start (its Start puts it to sleep): it is placed in the scene, inactive
		// until BossFightMan.Start wakes it on the boss level.
		if (world == 6)
		{
			boss.m_bossPrefab = UnityEngine.Object.Instantiate(boss.m_bossPrefab, boss.m_bossInitPosition.position, Quaternion.identity);
			boss.m_bossPrefab.gameObject.SetActive(false);
			boss.m_bossPrefabInScene = true;
		}
	}

	static Transform Mark(Transform parent, string name, int row)
	{
		Transform t = Wiring.Child(parent, name).transform;
		t.position = new Vector3(0f, -row, 0f);
		return t;
	}

	// ---- the in-level HUD ----

	// The HUD of the story, challenge and bonus levels (UIManagerGame), named as its code and UIManagerHUD's find them;
	// nodes named after a field (m_scoreLabel: "ScoreLabel") are wired to it.
	const string GameHUD =
		"LoadingOverlay:UIPanel+UISprite+BoxCollider, -ConnectingOverlay, -Settings{ButtonSettings:UIButton}, Plumes, " +
		"-InGameButtons{" + Buttons + "}, " +
		"-InGameHUD{CircleSmall_dock:UISprite, ScoreLabel:UILabel, GemsLabel:UILabel, KeysLabel:UILabel, LifePoints0{On:UISprite+TweenAlpha}, " +
		"  LifePoints1{On:UISprite+TweenAlpha}, LifePoints2{On:UISprite+TweenAlpha}, Keys0:UISprite, Keys1:UISprite, Keys2:UISprite, " +
		"  -DiveTimer{DiveSeconds:UILabel, DiveAmount:UISprite}, -SpecialTimer{SpecialSeconds:UILabel, SpecialAmount:UISprite}, " +
		"  -ComboPanel:UIPanel{ComboTransform{ComboLabel:UILabel}}, MonkeyKeysHUD, -BossHUD{BossName:UILabel}, SuperParticle:ParticleSystem}, " +
		"-InGameHUD_Stars, -InGameTitle:UILabel, " +
		"-TutorialBasicMove{Label:UILabel}, -TutorialBasicButtons{Label:UILabel}, -TutorialSuper{SuperTutorialDevice, SuperTutorialLabelTop:UILabel, " +
		"  SuperTutorialLabelBottom:UILabel, -SuperTutorialLabelRelease:UILabel, -SuperTutorialParticleLeft, -SuperTutorialParticleRight}, " +
		"-InGamePause{CheckboxSFX:UICheckbox, CheckboxMusic:UICheckbox, ButtonRestart:UIButton, ButtonInGameLevelSelect:UIButton}, " +
		"-ScreenContinue{ButtonContinue:UIButton{LabelPrize:UILabel}, ButtonForfeit:UIButton}, " +
		"-ScreenLevelCleared{EndOfLevelWorldName:UILabel, EndOfLevelLevelNum:UILabel, EndOfLevelScoreLabel:UILabel, -EndOfLevelShareNewHighScore, " +
		"  -EndOfLevelNewHighScoreLabel:UILabel, -EndOfLevelConnectToFB{ButtonFBConnect:UIButton}, -EndOfLevelLifeBonusLabel:UILabel, -EndOfLevelBonusLabel:UILabel, " +
		"  -EndOfLevelBonusCounter:UILabel, -EnergyScore, ButtonNext:UIButton, ButtonHighScoreShare:UIButton, UiReplayKitEnd{-Button}}, " +
		"-ScreenLevelRankings{RankingList:UIPanel+UIDraggablePanel{RankingGrid:UIGrid}, ButtonTabInviteFriends:UIButton, ButtonNext:UIButton}, " +
		"-LivesBar{LifesPanel{LifesCounter:UILabel, LifeTimer:UILabel, LifeBarFull, LifeBarFill:UISprite, ButtonMapRefillLives}, LifesInfinitePanel, " +
		"  TokensPanel{TokensCounter:UILabel, ButtonMapPurchaseTokens:UIButton, LivesBarTokensParticle:ParticleSystem+ParticlesTimeScale}}, " +
		"-NotificationBarXP{ExpBarNotification{ExpBarSprite:UISprite+TweenAlpha, XpFeedback:UILabel+TweenAlpha, LevelUpParticles:ParticleSystem}}, " +
		Scenes.ManagerDialogs + ", " +
		"-AchievementBar{TextName:UILabel, TextDescription:UILabel, Index:UILabel, Sound:AudioSource}";

	// The four touch buttons, each with its collider, placed along the bottom of the screen (UI units are pixels).
	internal const string Buttons = "ButtonLeft:UISprite+AnimatedAlpha{ButtonLeftCollider:BoxCollider}, ButtonRight:UISprite+AnimatedAlpha{ButtonRightCollider:BoxCollider}, " +
		"ButtonDig:UISprite+AnimatedAlpha{ButtonDigCollider:BoxCollider}, ButtonAction:UISprite+AnimatedAlpha{ButtonActionCollider:BoxCollider}";

	// An NGUI root away from the level (so the game's physics queries never meet the UI's colliders), on the UI layer,
	// with an orthographic camera of one unit a pixel; the manager sits on the camera object, its screens below it.
	public static Transform Hud(Type manager, string spec)
	{
		Transform root = Wiring.Child(null, "UI Root", typeof(UIRoot)).transform;
		GameObject camera = Wiring.Child(root, "Camera", typeof(Camera), typeof(UICamera));
		Camera c = camera.GetComponent<Camera>();
		c.orthographic = true;
		c.orthographicSize = Screen.height / 2f;
		c.nearClipPlane = -10f;
		c.farClipPlane = 10f;
		Transform ui = Wiring.Tree(camera.transform, spec);
		// The end screen's new-record label (the story's and the endless run's) carries its text.
		Wiring.Localize(Wiring.Find(ui, "EndOfLevelNewHighScoreLabel").parent, "EndOfLevelNewHighScoreLabel:EndOfLevel_NewHighScore");
		string[] buttons = { "Left", "Right", "Dig", "Action" };
		for (int i = 0; i < buttons.Length; i++)
		{
			Transform b = Wiring.Find(ui, "Button" + buttons[i]);
			if (b == null) continue;
			b.localPosition = new Vector3(-270f + 180f * i, 140f - Screen.height / 2f, 0f);
			b.GetComponentsInChildren<BoxCollider>(true)[0].size = new Vector3(160f, 160f, 1f);
		}
		UIManagerHUD hud = (UIManagerHUD)Wiring.Add(camera, manager);
		hud.m_tokensButton = Wiring.Find(ui, "ButtonMapPurchaseTokens");
		GamePrefabs.Wire(hud, ui);
		foreach (string box in new[] { "CheckboxSFX:CheckboxToggleSoundFX", "CheckboxMusic:CheckboxToggleMusic" })
		{
			UICheckbox check = Wiring.Find(ui, box.Split(':')[0])?.GetComponent<UICheckbox>();
			if (check == null) continue;
			check.eventReceiver = hud.gameObject;
			check.functionName = box.Split(':')[1];
		}
		Wiring.Buttons(hud, ui);
		foreach (Transform t in root.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = 5;
		// Moved once built: new children keep their world place (the origin), so the whole tree goes along now.
		root.position = new Vector3(1000f, 0f, 0f);
		return ui;
	}
}
