// The endless run, scene 21: world 1's scene with GridWorldEndless on the camera, its day cycle (WorldEndlessRenderSettings)
// and the endless HUD (UIManagerEndless). The stretches are built at run time from the endless blocks (src/Resources/Endless).
using System.Linq;
using UnityEngine;

public static class EndlessScene
{
	// UIManagerEndless's screens, named as its code and UIManagerHUD's find them (fields: m_distanceLabel "DistanceLabel"...).
	const string HUD =
		"LoadingOverlay:UIPanel+UISprite+BoxCollider, -ConnectingOverlay, -Settings{ButtonSettings:UIButton}, Plumes, " +
		"-InGameButtons{" + WorldScenes.Buttons + "}, " +
		"-InGameHUD{CircleSmall_dock:UISprite, ScoreLabel:UILabel, GemsLabel:UILabel, KeysLabel:UILabel, LifePoints0{On:UISprite+TweenAlpha}, " +
		"  LifePoints1{On:UISprite+TweenAlpha}, LifePoints2{On:UISprite+TweenAlpha}, Keys0:UISprite, Keys1:UISprite, Keys2:UISprite, " +
		"  -DiveTimer{DiveSeconds:UILabel, DiveAmount:UISprite}, -SpecialTimer{SpecialSeconds:UILabel, SpecialAmount:UISprite}, " +
		"  -ComboPanel:UIPanel{ComboTransform{ComboLabel:UILabel}}, MonkeyKeysHUD, SuperParticle:ParticleSystem}, " +
		"-InGameHUD_EndlessMode{DistanceLabel:UILabel}, -InGameHUD_Stars, -InGameTitle:UILabel, " +
		"-InGamePause_EndlessMode{CheckboxSFX:UICheckbox, CheckboxMusic:UICheckbox, ButtonPauseEndlessResume:UIButton, ButtonPauseEndlessEnd:UIButton, " +
		"  ButtonRestart:UIButton, ButtonInGameLevelSelect:UIButton}, " +
		"-ScreenContinue_EndlessMode{ButtonContinue:UIButton{LabelPrize:UILabel}, ButtonContinueEndlessEnd:UIButton}, " +
		"-ScreenLevelCleared_EndlessMode{EndOfLevelScoreLabel:UILabel, -EndOfLevelShareNewHighScore{ButtonHighScoreShare:UIButton}, " +
		"  -EndOfLevelNewHighScoreLabel:UILabel, -EndOfLevelConnectToFB{ButtonFBConnect:UIButton}, -EndOfLevelPointsBonusLabel:UILabel, -EndOfLevelPointsCounter:UILabel, " +
		"  -EndOfLevelBonusLabel:UILabel, -EndOfLevelBonusCounter:UILabel, -EndOfLevelLifeBonusLabel:UILabel, -EnergyScore, -EndOfLevelXPCounter:UILabel, " +
		"  EndOfLevelRankingLines, RankingList:UIPanel{EndOfLevelRankingGrid:UIGrid}, EndOfLevelButtonNext{ButtonNext:UIButton}, " +
		"  ButtonTabInviteFriends:UIButton, UiReplayKitEnd{-Button}}, -ScreenLevelRankings, " +
		"-LivesBar{LifesPanel{LifesCounter:UILabel, LifeTimer:UILabel, LifeBarFull, LifeBarFill:UISprite, ButtonMapRefillLives}, LifesInfinitePanel, " +
		"  TokensPanel{TokensCounter:UILabel, ButtonMapPurchaseTokens:UIButton, LivesBarTokensParticle:ParticleSystem+ParticlesTimeScale}}, " +
		"-NotificationBarXP{ExpBarNotification{ExpBarSprite:UISprite+TweenAlpha, XpFeedback:UILabel+TweenAlpha, LevelUpParticles:ParticleSystem}}, " +
		Scenes.ManagerDialogs + ", " +
		"-AchievementBar{TextName:UILabel, TextDescription:UILabel, Index:UILabel, Sound:AudioSource}, " +
		// The ranking rows the end count instantiates (templates kept off).
		"-Unplaced{EndOfLevelRankingTabSelf:EndlessTab, EndOfLevelRankingTabFriend:EndlessTab}";

	public static void Register()
	{
		// A friend's record mark (placed over the level by GridWorldEndless.AddRecordTab) and a tall background piece.
		Engine.RegisterPrefab("Host/Endless/RecordTab", () => GamePrefabs.Obj("RecordTab", "UIPanel AnimRecordTab UIFBPortrait", "Portrait:UITexture"));
		Engine.RegisterPrefab("Host/Endless/Background", () =>
		{
			GameObject bg = GamePrefabs.Obj("EndlessBackground", "MeshRenderer");
			bg.transform.localScale = new Vector3(9f, 13f, 13f);
			return bg;
		});
		// The player walks through the suit power-ups (layer 18) to their centre, where they are taken.
		Physics.IgnoreLayerCollision(10, 18);
		Engine.RegisterScene(g_Globals.m_sceneEndless, Build);
	}

	static void Build()
	{
		WorldScenes.World(1, typeof(GridWorldEndless), () => WorldScenes.Hud(typeof(UIManagerEndless), HUD));
		GameObject cam = Camera.main.gameObject;
		GridWorldEndless grid = cam.GetComponent<GridWorldEndless>();
		grid.m_initialCutsceneState = CutsceneState.CE1_EndlessStart;
		grid.m_numberOfBlocks = 5;
		grid.m_endOfLevelBonus = new[] { GamePrefabs.Get("BonusChest").transform };
		grid.m_endlessBackgrounds = new[] { Engine.Prefab("Host/Endless/Background").transform };
		grid.m_recordTabPrefab = Engine.Prefab("Host/Endless/RecordTab").transform;
		grid.m_worldBackgroundSize = new Vector2(20f, 20f);
		grid.m_worldBackgroundPosition = new Vector3(0f, 0f, 10f);

		// The day cycle: four lights (morning, day, evening, night), each with its fog, ambient light and sky.
		Color[] light = { new Color(1f, 0.85f, 0.7f), Color.white, new Color(1f, 0.6f, 0.4f), new Color(0.3f, 0.35f, 0.6f) };
		cam.AddComponent<WorldEndlessRenderSettings>().m_renderSettings = light.Select((c, i) => new MyRenderSettings
		{
			m_sceneLights = new[] { Wiring.Child(null, "SceneLight" + i) },
			m_ambientLight = c,
			m_fog = new MyFog { m_active = true, m_color = c },
			m_backgroundTextures = new[] { new Texture2D { name = "EndlessSky" + i } },
		}).ToArray();
	}
}
