/*
 * Builds a level from the selected level data and runs it. The scenery layer fills a GridTile
 * array indexed [y, x], the other layers spawn pickups, enemies, platforms, cover meshes and
 * backdrops, and static counters hold the run's score and totals. Start loads and builds the
 * level, starts the water simulation and enters the opening cutscene. Each FixedUpdate advances
 * the cutscene state machine, moves the camera, spawns queued bonuses, updates tiles and then
 * destroys dead ones. Room separators gathered during the build set the camera's height and zoom
 * offsets and also drive the optimizer that deactivates objects outside the visible rooms.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class GridWorld : MonoBehaviour
{
	public const int DefaultLayers = 6291457;

	//-------------------------------

	[HideInInspector]
	public GridTile[,] m_grid;
	/// <summary>
	/// m_grid is indexed [y, x] and holds null for empty cells. Its size comes from the scenery
	/// layer: GetLength(0) rows and GetLength(1) columns, set in CreateCurrentLevel. The accessors
	/// below bounds-check against m_gridW and m_gridH before indexing.
	/// </summary>
	[HideInInspector]
	public int m_gridW;
	[HideInInspector]
	public int m_gridH;

	/// <summary>
	/// Both managers live on the main camera and are fetched in Start. Music changes across this
	/// class are requested through m_sound.m_songType rather than by playing songs directly.
	/// </summary>
	[HideInInspector]
	public SoundMan m_sound;
	[HideInInspector]
	public BossFightMan m_bossFight;
	
	//-------------------------------
	
	public GameMode m_testGameMode;
	public int m_testLevel = 0;
	public int m_worldNumber = 1;
	public Gadget m_testSuit;
	
	//-------------------------------
	
	public float m_bgRepHeight = 13;
	/// <summary>
	/// Each repeated backdrop copy sits m_bgRepHeight below the previous one. Boss levels use their
	/// own copy count.
	/// </summary>
	public int m_bgRepCount = 7;
	public int m_bgRepCountBoss = 8;
	
	//-------------------------------
	
	public bool m_spikesFalls = false;
	/// <summary>
	/// Quad prefab that is instantiated once for each background object whose name matches a
	/// texture in m_backgrounds. The quad is then given the chosen material and texture.
	/// </summary>
	public Transform m_prefabQuadBG;
	public Transform m_bgTop;
	public Transform m_bgBot;
	public Transform m_bgBotFlags;
	public Transform m_bgBotCave;
	public Transform m_bgBotDoor;
	public Transform m_bgRep;
	/// <summary>
	/// When true, a second copy of m_bgBot is placed 4 units lower and 0.5 further back, rotated
	/// 180 degrees about z.
	/// </summary>
	public bool m_bgBotAux = false;

	Transform m_bgTopInstance;
	Transform m_bgBotDoorInstance;
	
	public Transform m_cubeStatic;
	public Transform m_tileStatic;
	public Transform[] m_floorCover;
	public Transform[] m_roofCover;
	public Transform m_cubeStone;
	public Transform m_tileStone;
	public Transform m_cubeEarth;
	public Transform m_tileEarth;
	public Transform m_cubeBoulder;
	public Transform m_tileBoulder;
	public Transform m_cubeCrate;
	public Transform m_tileCrate;
	public Transform m_cubeSponge;
	public Transform m_tileSponge;
	public Transform m_cubeCrystal;
	public Transform m_tileCrystal;
	public Transform m_cubeIce;
	public Transform m_tileIce;
	public Transform m_cubeIcePlayer;
	public Transform m_tileIcePlayer;
	public Transform m_cubeFrozenWater;
	public Transform m_tileFrozenWater;
	public Transform m_cubeSpikesUp;
	public Transform m_tileSpikesUp;
	public Transform m_cubeSpikesDown;
	public Transform m_tileSpikesDown;
	public Transform m_cubeDrain;
	public Transform m_tileDrain;
	public Transform m_tileDrainLava;
	public Transform m_cubeTeleport;
	public Transform[] m_tileTeleport;
	public Transform m_cubeDrum;
	public Transform m_tileDrum;
	public Transform m_cubeBonus;
	public Transform m_tileBonus;
	public Transform m_cubeTemp;
	public Transform m_visualBomb;
	public Transform m_explosionFX;
	public Transform m_bubblesFX;
	public Transform m_landFX;
	public Transform m_landBigFX;
	public Transform m_shockFX;
	public Transform[] m_enemies;
	public Transform m_cloudPlatform;
	public Transform m_simplePlatform;
	public Transform m_trapSaw;
	public Transform m_pipeL;
	public Transform m_pipeR;
	public Transform m_bonusStar;
	public Transform m_bonusStarGolden;
	public Transform[] m_bonusGems;
	public Transform m_bonusStamps;
	public Transform m_bonusFlower;
	public Transform m_bonusChest;
	public Transform m_bonusKey;
	public Transform m_bonusToken;
	public Transform[] m_bonusMonkeys;
	public Transform[] m_bonusFruits;
	public Transform m_checkpoint;
	public Transform m_fxTileDig;
	public Transform m_fxTileCrystal;
	public Transform m_fxTileBoulder;
	public Transform m_fxTileSpikeDown;
	public Transform m_fxTileStone;
	public Transform m_fxTileIce;
	public Transform m_fxTileIcePlayer;
	public Transform m_fxTileFrozenWater;
	public Transform m_fxTileBonus;
	public Transform m_plumeFX;
	public Transform m_spawnPlayerFX;
	
	/// <summary>
	/// Effects in this list are switched off at the Low quality level and switched on at any other
	/// level each time a level is built.
	/// </summary>
	public Transform[] m_onlyHQspecialFX;
	
	public Texture2D[] m_backgrounds;
	public Material m_backgroundMaterial;
	public Material m_foregroundMaterial;
	public Material m_backgroundMaterialAdd;
	public Material m_foregroundMaterialAdd;
	
	[HideInInspector]
	public bool m_isPlayerDie = false;
	
	/// <summary>
	/// Holds BgObjData only for background objects with z &gt; 0. Update eases each one toward its
	/// stored color, or toward a quarter of that color during a boss fight.
	/// </summary>
	protected ArrayList m_bgObj = new ArrayList();
	
	/// <summary>
	/// Tiles flagged FLAG_BOSS during the build. Entering the C4_FocusBoss cutscene calls Respawn
	/// on each of them.
	/// </summary>
	[HideInInspector]
	System.Collections.ArrayList m_bossTiles = new System.Collections.ArrayList();
	/// <summary>
	/// Every checkpoint found in the entity scan overwrites this value, so it ends up holding the
	/// last checkpoint in row-major order.
	/// </summary>
	Vector3 m_bossFightPlayerStartPos = Vector3.zero;
	
	//------------------------------
	
	public float m_camDistZ = 0;
	public float m_camDistY = 1.5f;
	public float m_camAngleX = 3;
	/// <summary>
	/// Camera follow speed outside cutscenes. Inside a cutscene UpdateCamera uses
	/// m_cutsceneCamSpeed instead, which each cutscene state sets when entered.
	/// </summary>
	const float m_camSpeed = 4f;
	GameObject m_camTarget;
	Vector3 m_camTargetDelta = Vector3.zero;
	Vector3 m_camPos = new Vector3(0, 0, -25);
	Quaternion m_camRot = Quaternion.identity;
	/// <summary>
	/// While m_camZoomTimer is above zero the camera is in fast mode: it looks straight at its
	/// focus point and narrows the field of view from 30 to 20. Cutscene states rewrite it to 0.01
	/// on each fixed step to hold fast mode, and UpdateCamera counts it down to zero.
	/// </summary>
	[HideInInspector]
	public float m_camZoomTimer = 1;
	/// <summary>
	/// Stays true until the first UpdateCamera call. That call snaps position, rotation and field
	/// of view instead of easing them, and it zeroes any rumble.
	/// </summary>
	protected bool m_firstCamUpdate = true;
	float m_camRumbleTimerLF;
	float m_camRumbleTimerHF;
	/// <summary>
	/// Strengths of the low- and high-frequency shake. UpdateCamera caps them at 2 and decays them
	/// by 1 and 2 per second respectively.
	/// </summary>
	[HideInInspector]
	public float m_camRumbleAmountLF;
	[HideInInspector]
	public float m_camRumbleAmountHF;
	/// <summary>
	/// When set, the camera eases toward this transform's pose instead of following its focus. Once
	/// it is cleared, m_camTakeTransition blends from the held pose back to the follow pose over
	/// about one second.
	/// </summary>
	[HideInInspector]
	public Transform m_camTake;
	float m_camTakeTransition;
	public GameObject m_userInterface;
	public GameObject m_gameHUD;
	public GUISkin m_guiSkin;
	[HideInInspector]
	public int m_comboMultiplier = 0;
	[HideInInspector]
	public string m_comboMsg;
	
	//------------------------------
	
	[HideInInspector]
			protected Transform m_playerSuit;
	/// <summary>
	/// Current player. SpawnPlayer destroys the previous instance before creating a new one, so
	/// this field references at most one player at a time.
	/// </summary>
	[HideInInspector]
			public ControlPlayer m_playerInstance;
	[HideInInspector]
	public Vector3 m_lastPlayerPos;
	[HideInInspector]
	public DieMode m_lastPlayerDeathMode;
	/// <summary>
	/// The checkpoint the player touched last. It is kept out of the optimizer so it stays active,
	/// and SpawnPlayer asks it to play its spawn.
	/// </summary>
	ControlCheckpoint m_lastCheckpoint;
	[HideInInspector]
	public List<ControlCloud> m_cloudInstances = new List<ControlCloud>();
	[HideInInspector]
	public List<ControlPlat> m_platInstances = new List<ControlPlat>();
	[HideInInspector]
	public List<ControlTeleport> m_teleInstances = new List<ControlTeleport>();
	[HideInInspector]
	public Vector3 m_lastPlayerDeathPos = Vector3.zero;
	/// <summary>
	/// Restart countdown in seconds. While it is positive, Update decrements it; on reaching zero
	/// it either ends the game (no lives left) or respawns the player. Values in (0, 1] also stop
	/// the camera from following the player. Zero or less means no countdown is running.
	/// </summary>
	[HideInInspector]
	public float m_restartPlayer = -1;
	[HideInInspector]
	public bool m_teleportsEnabled = true;
	
	//------------------------------
	
	[HideInInspector]
	public WaterSim m_waterSim;
	/// <summary>
	/// StartBossFight, WinBossFight and CancelBossFight never leave both m_inBossFight and
	/// m_bossFightWon true. Nothing in this class clears m_bossFightWon once a fight is won.
	/// </summary>
	[HideInInspector]
	public bool m_inBossFight = false;
	[HideInInspector]
	public bool m_continuedBossFight = false;
	[HideInInspector]
	public bool m_bossFightWon = false;
	[HideInInspector]
	public bool m_waterFlowSound = false;
	public bool m_isBossLevel = false;
	[HideInInspector]
	public bool m_endOfLevelActivated = false;
	/// <summary>
	/// Set when the endless end cutscene loops back to its start cutscene. Later starts then skip
	/// the music restart and the spawn sound.
	/// </summary>
	protected bool m_restarted = false;
	/// <summary>
	/// Position and delay for the golden star that Update spawns after a boss win. WinBossFight
	/// arms the timer at 3 seconds.
	/// </summary>
	Vector3 m_giveStarPos = Vector3.zero;
	float m_giveStarTimer = 0;
	
	//------------------------------
	
	[HideInInspector]
	public GameObject m_levelRoot;
	[HideInInspector]
	public GameObject m_backgroundRoot;
	[HideInInspector]
	public GameObject m_sceneryRoot;
	[HideInInspector]
	public GameObject m_entitiesRoot;
	[HideInInspector]
	public GameObject m_surroundingsRoot;
	[HideInInspector]
	public GameObject m_liquidsRoot;
	
	/// <summary>
	/// GameOver and EndOfLevel each check both flags. Only the first of the two to run notifies the
	/// user interface, until the flags are reset.
	/// </summary>
	[HideInInspector]
	public bool m_gameOver = false;
	[HideInInspector]
	public bool m_endOfLevel = false;
	
	/// <summary>
	/// Incremented on every SetLastCheckpoint call, including repeated touches of the same
	/// checkpoint.
	/// </summary>
	public int m_checkpointCounter;
	
	/// <summary>
	/// Queue of NewBonus records. FixedUpdate instantiates every queued entry and then empties the
	/// list.
	/// </summary>
	public ArrayList m_newBonuses = new ArrayList();
	
	[HideInInspector]
	public bool m_bonusLifeActive = true;
	
	//--------------------------------
	
	public int m_initialPlayerGridX = 2;
	/// <summary>
	/// Grid cell where the first player spawns when the level is built with createPlayer. The
	/// default row -4 lies outside rows 0 to m_gridH - 1.
	/// </summary>
	public int m_initialPlayerGridY = -4;
	public CutsceneState m_initialCutsceneState = CutsceneState.C1_Stay;
	
	// Persistent game data

	public static int m_starsTaken = 0;
	/// <summary>
	/// These static fields outlive any single GridWorld. ResetGameCounters resets all of them;
	/// Start, CreateCurrentLevel and ReloadLevel reset some. m_starsTaken, above, is a bit mask:
	/// bit n is set once star n has been taken.
	/// </summary>
	public static bool m_isStampCollectedInGame = false;
	public static int m_keysCounter = 0;

	/// <summary>
	/// Returns an int array with one zero slot per Gadget value, indexed by casting the enum to
	/// int. Its length follows the enum's member count.
	/// </summary>
	static int[] CreateEmptyArrayForSuits()
	{
		int count = Enum.GetValues(typeof(Gadget)).Length;
		int[] array = new int[count];
		for (int i = 0; i < count; i++)
		{
			array[i] = 0;
		}

		return array;
	}

	/// <summary>
	/// Same as the suit array but sized by MatchColor. GiveFruit and FeedMonkey index it by color.
	/// </summary>
	static int[] CreateEmptyArrayForMatchColors()
	{
		int count = Enum.GetValues(typeof(MatchColor)).Length;
		int[] array = new int[count];
		for (int i = 0; i < count; i++)
		{
			array[i] = 0;
		}
		
		return array;
	}
	
	public static int[] m_fruitsCounter = CreateEmptyArrayForMatchColors();
	public static int m_openedChestsCounter = 0;
	public static int m_killedEnemies = 0;
	public static int m_pointsCounter = 0;
	public static int m_distanceCounter = 0;
	/// <summary>
	/// Distance credited to each suit, indexed by (int)Gadget. Update adds each frame's distance
	/// gain to the slot of the current gadget.
	/// </summary>
	public static int[] m_distanceCounterPerSuit = CreateEmptyArrayForSuits();
	/// <summary>
	/// Added to the player's absolute height before it is compared with m_distanceCounter, so a
	/// nonzero offset shifts the whole distance scale.
	/// </summary>
	public static int m_distanceOffset = 0;
	public static int m_gemsTaken = 0;
	public static int m_gemsCounter = 0;
	public static int m_gemsTotal = 0;
	public static int m_gemsTotalPoints = 0;
	public static int m_enemiesTotalPoints = 0;
	public static int m_levelTotalPoints = 0;
	public static int m_tokensCounter = 0;
	
	// Dependent
	public static int m_starsTotal = 0;
	/// <summary>
	/// CreateCurrentLevel zeroes m_starsTotal, but it only counts up the other totals here while
	/// scanning. Only ResetGameCounters sets those others back to zero.
	/// </summary>
	public static int m_keysTotal = 0;
	public static int m_chestsTotal = 0;
	
	public static int m_monkeysTotal = 0;
	public static int m_fruitsTotal = 0;
	public static int m_checkpointsTotal = 0;
	public static int m_stampsTotal = 0;
	
	/// <summary>
	/// Remaining lives. When the restart countdown runs out with this at 0, Update calls GameOver
	/// instead of respawning.
	/// </summary>
	public static int m_lifeCur = 0;
	
	/// <summary>
	/// Starts a fresh run. Every counter and total goes back to zero, the two arrays are replaced
	/// by new zeroed arrays, and lives start from the save data's initial heart count.
	/// </summary>
	public static void ResetGameCounters()
	{
		m_starsTaken = 0;
		m_isStampCollectedInGame = false;
		m_keysCounter = 0;

		m_fruitsCounter = CreateEmptyArrayForMatchColors();
		m_openedChestsCounter = 0;
		m_killedEnemies = 0;
		m_pointsCounter = 0;
		m_distanceCounter = 0;
		m_distanceCounterPerSuit = CreateEmptyArrayForSuits();
		m_distanceOffset = 0;
		m_gemsTaken = 0;
		m_gemsCounter = 0;
		m_gemsTotal = 0;
		m_gemsTotalPoints = 0;
		m_tokensCounter = 0;
		
		m_enemiesTotalPoints = 0;
		m_levelTotalPoints = 0;
		
		m_starsTotal = 0;
		m_keysTotal = 0;
		m_chestsTotal = 0;
		m_monkeysTotal = 0;
		m_fruitsTotal = 0;
		m_checkpointsTotal = 0;
		m_stampsTotal = 0;
		
		m_lifeCur = g_SaveData.m_game.GetInitialHearts();
		m_matchTime = 0;
	}
	
	/// <summary>
	/// Seconds of active play. Update adds to it only while a live player exists, no cutscene is
	/// running and the level end has not been triggered.
	/// </summary>
	public static float m_matchTime = 0;
	
	//---------------------------------	

	protected void OptimizerClear()
	{
		// Empties both the tracked objects and the room separators. Until a level is built again,
		// OptimizerUpdate returns at once because m_optPos is empty.
		m_optObj.Clear();
		m_optPos.Clear();
	}
	
	/// <summary>
	/// m_optObj holds the objects whose active state follows what the camera can see. m_optPos
	/// holds RoomSeparator entries in scan order, from a sentinel at row -100 to one at row
	/// m_gridH.
	/// </summary>
	ArrayList m_optObj = new ArrayList();
	ArrayList m_optPos = new ArrayList();
	
	/// <summary>
	/// Duplicates are not filtered. An object added twice needs two OptimizerDel calls before it is
	/// gone.
	/// </summary>
	public void OptimizerAdd(GameObject obj)
	{
		m_optObj.Add(obj);
	}
	
	public void OptimizerDel(GameObject obj)
	{
		// Removes the first entry equal to obj. The break right after Remove matters: continuing a
		// foreach over an ArrayList that has just changed would throw.
		foreach (GameObject optObj in m_optObj)
		{
			if (optObj == obj)
			{
				m_optObj.Remove(optObj);
				break;
			}
		}
	}
	
	void OptimizerUpdate()
	{
		// Keeps active only the objects lying between the rooms the camera can see. For each pair
		// of neighbouring separators, the pair's room counts as visible when the first separator
		// projects at or above the viewport bottom and the second at or below its top, with 0.001
		// tolerance. changeIndexMax keeps the smallest such i and changeIndexMin the largest i +
		// 1, so a and b are the world heights that bound the visible span.
		if (m_optPos.Count == 0) {
			return;
		}

		float lastRoomYPos = Camera.main.transform.position.y;
		int changeIndexMax = m_optPos.Count - 1;
		int changeIndexMin = 0;
		for (int i = 0; i < m_optPos.Count - 1; i++) {

			RoomSeparator roomCur = (RoomSeparator)m_optPos[i];
			RoomSeparator roomNext = (RoomSeparator)m_optPos[i + 1];

			Vector3 v1 = Camera.main.WorldToViewportPoint(new Vector3(0.0f, roomCur.m_worldPos.y, 0.0f));
			Vector3 v2 = Camera.main.WorldToViewportPoint(new Vector3(0.0f, roomNext.m_worldPos.y, 0.0f));

			// Example: with separators 0 to 3, where only pairs 1-2 and 2-3 are visible,
			// changeIndexMax becomes 1 and changeIndexMin becomes 3. The kept band then runs from
			// separator 3's height (a) to separator 1's height (b). If no pair is visible, the
			// defaults take a from separator 0 and b from the last separator.
			if ((v1.y >= -0.001 && v2.y <= 1.001)) {
				changeIndexMax = Mathf.Min(changeIndexMax, i);
				changeIndexMin = Mathf.Max(changeIndexMin, i + 1);
			}
		}

		float a, b;
		a = ((RoomSeparator)m_optPos[changeIndexMin]).m_worldPos.y;
		b = ((RoomSeparator)m_optPos[changeIndexMax]).m_worldPos.y;
 
		// Objects outside [a, b] are deactivated, and non-kinematic bodies are stopped and made
		// kinematic first. On reactivation, any kinematic body is made dynamic again, whether or
		// not this method made it kinematic.
		foreach (GameObject obj in m_optObj) {
			if (obj.transform.position.y < a || obj.transform.position.y  > b)
			{
				if (obj.activeSelf == true) {
					if (obj.GetComponent<Rigidbody>() && !obj.GetComponent<Rigidbody>().isKinematic) {
						obj.GetComponent<Rigidbody>().velocity = Vector3.zero;
						obj.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
						obj.GetComponent<Rigidbody>().isKinematic = true;
					}
					obj.SetActive(false);
				}
			}
			else
			{
				if (obj.activeSelf == false)
				{
					obj.SetActive(true);
					if (obj.GetComponent<Rigidbody>() && obj.GetComponent<Rigidbody>().isKinematic) {
						obj.GetComponent<Rigidbody>().isKinematic = false;
					}
				}
			}
		}
	}
	
	//-------------------------------

	public void OpenChest(GameObject chest)
	{
		// Opening a chest costs one key and counts toward m_openedChestsCounter. The bonus stage
		// compares that counter with m_chestsTotal to detect completion.
		m_keysCounter--;
		m_openedChestsCounter++;
		
		// Random.Range with int arguments excludes the upper bound, so a chest yields 10 to 19
		// gems. Each gem's points and count are added to the level totals when it spawns. Each gem
		// is launched by an upward force of 10 to 100, rotated up to 60 degrees to either side.
		int num = UnityEngine.Random.Range(10, 20);
		for (int i = 0; i < num; i++) {
			Transform gem = m_bonusGems[UnityEngine.Random.Range(0, m_bonusGems.Length)];
			m_gemsTotalPoints += gem.GetComponent<ControlBonusGem>().m_givePoints;
			Transform gemInstance;
			gemInstance = (Transform)Instantiate(gem, chest.transform.position, Quaternion.identity);
			gemInstance.gameObject.layer = 20;
			gemInstance.GetComponent<Rigidbody>().AddForce(Quaternion.Euler(0, 0, UnityEngine.Random.Range(-60f, 60f)) * new Vector3(0, UnityEngine.Random.Range(10f, 100f), 0));
			gemInstance.GetComponent<ControlBonusGem>().m_discovered = false;
			
			// Each gem is registered with the optimizer, so it is deactivated along with
			// everything else when its room leaves the view.
			OptimizerAdd(gemInstance.gameObject);
			
			m_gemsTotal += 1;
		}

		Transform instancePlume = NGUITools.AddChild(m_gameHUD, m_plumeFX.gameObject).transform;
		instancePlume.transform.localScale = m_plumeFX.transform.localScale;
		instancePlume.GetComponent<AnimPlume>().Config(PlumeType.Chest, 0, 1, Localization.Localize("Plume_Chest"), chest.transform.position, Camera.main, m_userInterface.GetComponent<Camera>());
	}

	public static int FruitsCounter(MatchColor color)
	{
		// Number of fruits held for a color, looked up by casting the enum to int.
		return m_fruitsCounter[(int)color];
	}

	public void GiveFruit(MatchColor color, Transform origin)
	{
		m_fruitsCounter[(int)color]++;
		Transform instancePlume = NGUITools.AddChild(m_gameHUD, m_plumeFX.gameObject).transform;
		instancePlume.transform.localScale = m_plumeFX.transform.localScale;
		instancePlume.GetComponent<AnimPlume>().Config(PlumeType.Fruit, 0, 1, Localization.Localize("Plume_Fruit"), origin.position, Camera.main, m_userInterface.GetComponent<Camera>());
	}

	public void FeedMonkey(MatchColor color, GameObject monkey)
	{
		// Spends one fruit of the given color and always spawns exactly 5 gems. The gems count
		// into the totals the same way chest gems do.
		m_fruitsCounter[(int)color]--;
		
		int num = 5;
		for (int i = 0; i < num; i++) {
			Transform gem = m_bonusGems[UnityEngine.Random.Range(0, m_bonusGems.Length)];
			m_gemsTotalPoints += gem.GetComponent<ControlBonusGem>().m_givePoints;
			Transform gemInstance;
			gemInstance = (Transform)Instantiate(gem, monkey.transform.position, Quaternion.identity);
			gemInstance.gameObject.layer = 20;
			gemInstance.GetComponent<Rigidbody>().AddForce(Quaternion.Euler(0, 0, UnityEngine.Random.Range(-60f, 60f)) * new Vector3(0, UnityEngine.Random.Range(10f, 100f), 0));
			gemInstance.GetComponent<ControlBonusGem>().m_discovered = false;
			
			OptimizerAdd(gemInstance.gameObject);
			
			m_gemsTotal += 1;
		}

		Transform instancePlume = NGUITools.AddChild(m_gameHUD, m_plumeFX.gameObject).transform;
		instancePlume.transform.localScale = m_plumeFX.transform.localScale;
		instancePlume.GetComponent<AnimPlume>().Config(PlumeType.Monkey, 0, 1, Localization.Localize("Plume_Monkey"), monkey.transform.position, Camera.main, m_userInterface.GetComponent<Camera>());
	}

	public void GiveRewards(PlumeType type, int amount, Transform origin, int mult, string msg)
	{		
		// Points path: the four English combo tags are swapped for localized text. Every tag
		// except the plain combo also unlocks its achievement once. Each check runs on msg as
		// already replaced by earlier checks, so at most one tag matches.
		if(type == PlumeType.Points)
		{
			if(msg == "SMASH!")
			{
				msg = Localization.Localize("Combo_Smash");
				
				if (!g_SaveData.m_curPlayer.GetAchievements().IsUnlocked(Achievement.COMBO_SMASH))
				{
					g_SaveData.m_curPlayer.GetAchievements().New(Achievement.COMBO_SMASH);
				}
			}
			
			if(msg == "SQUEEZE!")
			{
				msg = Localization.Localize("Combo_Squeeze");
				
				if (!g_SaveData.m_curPlayer.GetAchievements().IsUnlocked(Achievement.COMBO_SQUEEZE))
				{
					g_SaveData.m_curPlayer.GetAchievements().New(Achievement.COMBO_SQUEEZE);
				}
			}
			
			if(msg == "TELEFRAG!")
			{
				msg = Localization.Localize("Combo_Telefrag");
			
				if (!g_SaveData.m_curPlayer.GetAchievements().IsUnlocked(Achievement.COMBO_TELEFRAG))
				{
					g_SaveData.m_curPlayer.GetAchievements().New(Achievement.COMBO_TELEFRAG);
				}
			}
			
			if(msg == "COMBO!")
			{
				msg = Localization.Localize("Combo_Normal");
			}
			
			// Example: amount 50, mult 3, msg "SMASH!" sets m_comboMsg to the localized smash text
			// plus the multiplier string formatted with "3". It then clears msg, so the plume
			// shows no text, and adds 150 to m_pointsCounter. With mult 1 the text stays on the
			// plume.
			if(mult > 1 && msg != string.Empty)
			{
				m_comboMsg = msg+" "+ String.Format(Localization.Localize("Combo_Multiplier"),  mult.ToString());
				msg = string.Empty;
			}
			
			// Combo multiplier achievements are tracked separately for Story and Endless; other
			// modes record none.
			if(g_AllLevels.GetGameMode() == GameMode.Story)
			{
				g_SaveData.m_curPlayer.GetAchievements().NewByComboMultiplier(mult);
				
			}else if(g_AllLevels.GetGameMode() == GameMode.Endless){
				
				g_SaveData.m_curPlayer.GetAchievements().NewByEndlessComboMultiplier(mult);

			}
			
			
			m_pointsCounter += amount * mult;			
		}
		else if(type == PlumeType.Gems)
		{
			// m_gemsTaken counts pickups, while m_gemsCounter sums their value times the
			// multiplier.
			m_gemsTaken++;
			m_gemsCounter += amount * mult;
		}
		else if (type == PlumeType.Token)
		{
			// In the bonus stage, tokens go straight to the player's saved free tokens. The stage
			// ends in victory once no tokens remain and every chest counted in the level has been
			// opened.
			if (g_AllLevels.GetGameMode() == GameMode.BonusStage)
			{
				g_SaveData.m_curPlayer.AddTokensFree(amount * mult);

				// Check for end of bonus stage
				if (ControlBonusToken.m_totalTokens == 0 && m_chestsTotal == m_openedChestsCounter)
				{
					EnterCutsceneState(CutsceneState.C3_Victory);
				}
			}
			else
			{
				m_tokensCounter += amount * mult;
			}
		}
		
		// Every reward type, including types not handled above, still shows a plume carrying
		// amount * mult and the final msg.
		Transform instancePlume;
		instancePlume = NGUITools.AddChild(m_gameHUD, m_plumeFX.gameObject).transform;
		instancePlume.transform.localScale = m_plumeFX.transform.localScale;
		instancePlume.GetComponent<AnimPlume>().Config(type, amount * mult, 1, msg, origin.position, Camera.main, m_userInterface.GetComponent<Camera>());
	}
	
	public void GiveStamps(Transform origin)
	{
		// Only flags the stamp as collected for this attempt. Start and ReloadLevel clear the flag
		// again.
		m_isStampCollectedInGame = true;
		
		Transform instancePlume;
		instancePlume = NGUITools.AddChild(m_gameHUD, m_plumeFX.gameObject).transform;
		instancePlume.transform.localScale = m_plumeFX.transform.localScale;
		instancePlume.GetComponent<AnimPlume>().Config(PlumeType.Stamps, 0, 1, Localization.Localize("Plume_Stickers"), origin.position, Camera.main, m_userInterface.GetComponent<Camera>());
	}
	
	public void GiveKey(Transform origin)
	{
		// Keys accumulate here and are spent by OpenChest.
		m_keysCounter++;
		Transform instancePlume;
		instancePlume = NGUITools.AddChild(m_gameHUD, m_plumeFX.gameObject).transform;
		instancePlume.transform.localScale = m_plumeFX.transform.localScale;
		instancePlume.GetComponent<AnimPlume>().Config(PlumeType.Key, 0, 1, Localization.Localize("Plume_Key"), origin.position, Camera.main, m_userInterface.GetComponent<Camera>());
	}
	
	public virtual bool EndOfLevelActivated()
	{
		// Returns true only on the first call; later calls do nothing and return false, so callers
		// can run one-time end logic on a true result. When an activation sound exists, the music
		// is stopped as well.
		if (m_endOfLevelActivated) return false;
		
		m_endOfLevelActivated = true;

		if (m_sound.m_endOfLevelActivate != null)
		{
			SoundMan.Play(m_sound.m_endOfLevelActivate, transform.position);
			m_sound.m_songType = SongType.None;
		}
		
		return true;
	}
	
	public void RemoveAllEntities<T>(bool bloomFx, GameObject parent) where T : Component
	{
		// Destroys every T under parent, optionally with a 5-second spawn effect placed one unit
		// lower on z. It also drops the respawn entries whose prefab carries a T, so those
		// entities are not recreated on the next spawn. Destroy takes effect at the end of the
		// frame, so the objects still exist for the rest of this frame.
		if (parent == null) return;
		
		T[] objectsInScene = parent.GetComponentsInChildren<T>();
		
		foreach(T obj in objectsInScene)
		{
			if (bloomFx && m_spawnPlayerFX != null)
			{
				Transform FXInstance = (Transform)Instantiate(m_spawnPlayerFX, obj.transform.position + new Vector3(0,0,-1), Quaternion.identity);
				Destroy(FXInstance.gameObject, 5.0f);
			}
			Destroy((obj as Component).gameObject);
		}

		for (int i = m_respawnListEntities.Count - 1; i >= 0; --i)
		{
			// To check if it is T type we look at the GameObject's components
			GameObject prefab = m_respawnListEntities[i].m_prefab.gameObject;
			if (prefab.GetComponent<T>() != null)
			{
				// We just remove the entry from the list. The object itself will be removed when requested a respawn
				m_respawnListEntities.RemoveAt(i);
			}
		}
	}
	
	//-------------------- BOSS FIGHT ---------------------
	
	public bool StartBossFight()
	{
		// Refuses while a fight is running or after one has been won. Otherwise it initialises the
		// boss manager, requests boss music and starts the intro from C4_WaitPlayer.
		if (m_inBossFight || m_bossFightWon) return false;
		
		m_bossFight.InitBossFight();
		
		m_inBossFight = true;
		m_bossFightWon = false;
		
		m_sound.m_songType = SongType.Boss;
		
		EnterCutsceneState(CutsceneState.C4_WaitPlayer);
		
		return true;
	}
	
	public bool ContinueBossFight()
	{
		// Resumes a running fight only when no cutscene is active. m_continuedBossFight makes the
		// later cutscene states skip hiding and showing the HUD.
		if ((m_inBossFight == true) && (m_cutsceneState == CutsceneState.None))
		{
			m_continuedBossFight = true;
			m_bossFight.ContinueBossFight();
			EnterCutsceneState(CutsceneState.C4_WaitPlayer);
			return true;
		}
		return false;
	}
	
	public void CancelBossFight()
	{
		// Not a boss level or not in a boss fight
		if (!m_inBossFight) return;

		// SpawnPlayer calls this on every spawn, so dying during a fight ends the fight. It
		// returns early when no fight is running, which leaves a won fight's flags untouched.
		m_bossFight.FinishBossFight();

		m_continuedBossFight = false;
		m_inBossFight = false;
		m_bossFightWon = false;
		
		m_sound.m_songType = SongType.Level;
	}
	
	public void WinBossFight(Vector3 starPos)
	{
		// Runs once per win. In Story mode it can unlock the no-damage achievement, which depends
		// on m_isPlayerDie staying false, and the all-bosses achievement when the selected world
		// number is 8. The golden star appears only after the 3-second timer that Update counts
		// down.
		if (m_bossFightWon) return;
		
		if(g_AllLevels.GetGameMode() == GameMode.Story)
		{
			if (!m_isPlayerDie && !g_SaveData.m_curPlayer.GetAchievements().IsUnlocked(Achievement.KILL_BOSS_NO_DAMAGE))
			{
				g_SaveData.m_curPlayer.GetAchievements().New(Achievement.KILL_BOSS_NO_DAMAGE);
			}
			
			if(g_AllWorlds.GetSelWorldNum() == 8 && !g_SaveData.m_curPlayer.GetAchievements().IsUnlocked(Achievement.KILL_BOSS_ALL))
			{
				g_SaveData.m_curPlayer.GetAchievements().New(Achievement.KILL_BOSS_ALL);
			}
		}
		
		m_inBossFight = false;
		m_bossFightWon = true;
		
		m_giveStarPos = starPos;
		m_giveStarTimer = 3.0f;
		
		m_sound.m_songType = SongType.None;
	}
	
	//------------------ BOSS FIGHT END --------------------
	
	public virtual void AddStar(int num)
	{
		// Example: num 2 sets bit 4, so taking stars 0 and 2 gives m_starsTaken = 5. On a boss
		// level after the win, in Story or Challenge, the player's action is cancelled if the
		// player is alive, and the victory cutscene starts.
		m_starsTaken |= (1 << num);
		
		if(m_isBossLevel)
		{
			if(m_bossFightWon)
			{
				if(g_AllLevels.GetGameMode() == GameMode.Story || g_AllLevels.GetGameMode() == GameMode.Challenge)
				{
					if (m_playerInstance && !m_playerInstance.m_isDead)
					{
						m_playerInstance.m_controlSuit.CancelAction();
					}
					
					EnterCutsceneState(CutsceneState.C3_Victory);
				}
			}
		}
	}

	public void AddToRespawnListEntities(Transform currInstance, Transform prefab, Vector3 initPos)
	{
		// Entries are keyed by prefab and initial position. On a match, the entry is kept, the
		// instance it held is destroyed and the new instance is stored; this is how SpawnPlayer
		// replaces every respawned entity without growing the list. With no match, a new entry is
		// added.
		foreach (RespawnEntity a in m_respawnListEntities)
		{
			if (a.m_prefab == prefab && a.m_initPos == initPos)
			{
				Transform old = a.m_currInstance;
				
				if (old != null)
				{
					Destroy(old.gameObject);
				}
				
				a.m_currInstance = currInstance;
				return;
			}
		}
		
		m_respawnListEntities.Add(new RespawnEntity(currInstance, prefab, initPos));
	}

	public void UnrefInstanceFromRespawnListEntities(Transform currInstance)
	{
		// Clears the link on the first entry that holds currInstance. The next respawn then
		// creates a fresh copy without destroying this object.
		foreach (RespawnEntity a in m_respawnListEntities)
		{
			if (a.m_currInstance == currInstance)
			{
				a.m_currInstance = null;
				return;
			}
		}
	}

	/// <summary>
	/// Persistent spawn points for entities. ClearLevel empties the list, and RemoveAllEntities
	/// prunes it by component type.
	/// </summary>
	protected List<RespawnEntity> m_respawnListEntities = new List<RespawnEntity>();
	
	//------------------------------
	
	protected List<GridTile> m_respawnListTiles = new List<GridTile>();
	
	public void AddToRespawnListTiles(GridTile tile)
	{
		// Tiles queued here are respawned by the next SpawnPlayer, which then clears the list.
		m_respawnListTiles.Add(tile);
	}
	
	//-------------------------------
	
	public bool TestTilePos(GridPos gPos)
	{
		// True when gPos lies inside the grid: 0 <= x < m_gridW and 0 <= y < m_gridH.
		if (gPos.x >= 0 && gPos.x < m_gridW && gPos.y >= 0 && gPos.y < m_gridH) {
			return true;
		}
		
		return false;
	}
	
	public bool SetTile(GridTile tile, GridPos gPos, SetTileFX setTileFX = SetTileFX.None)
	{
		// Outside the grid nothing changes and false is returned. Inside, the cell is replaced
		// first, then the water simulation is told: losing a water-blocking tile calls CreateAir,
		// gaining one calls RemoveAir. A reported change spawns a 3-second splash and sets
		// m_waterFlowSound. A null tile clears the cell; a non-null tile gets its position and
		// builds its solid.
		if (gPos.x >= 0 && gPos.x < m_gridW
		    && gPos.y >= 0 && gPos.y < m_gridH) {
			
			// Check water level
			GridTile oldTile = m_grid[gPos.y, gPos.x];
			m_grid[gPos.y, gPos.x] = tile;
			
			bool changedWater = false;
			
			if (m_waterSim != null) {
				if (oldTile != null && oldTile.BlockWater() && ((tile == null) || (tile.BlockWater() == false))) {
					// Remove tile, so we need to update the water level
					if (m_waterSim.CreateAir(gPos.x, gPos.y, setTileFX)) {
						m_waterFlowSound = true;
						changedWater = true;
					}
				}
				else if (((oldTile == null) || (oldTile.BlockWater() == false)) && tile != null && tile.BlockWater()) {
					// Freezing Water from Ice tile - actually water in the sim is not frozen, just there is not
					// water anymore in the tile.
					if (m_waterSim.RemoveAir(gPos.x, gPos.y, setTileFX)) {
						changedWater = true;
						m_waterFlowSound = true;
					}
				}
			}
			
			if (changedWater) {
				Transform splash = m_waterSim.GetWaterSplashTransform(gPos.GridToVector3());
				
				if (splash) {
					Transform instance = (Transform)Instantiate(splash, gPos.GridToVector3(), Quaternion.identity);
					Destroy(instance.gameObject, 3.0f);
				}
			}
			
			// Create tile
			if (tile != null)
			{
				tile.m_gridPos = gPos;
				tile.CreateSolid();
			}
			
			return true;
		}
		
		return false;
	}
	
	//-------------------------------
	
	public void SetTileBonus(GridPos gPos, Transform bonusPrefab)
	{
		// Attaches a bonus prefab to an existing tile. Empty cells and positions outside the grid
		// are ignored.
		if (gPos.x >= 0 && gPos.x < m_gridW
		    && gPos.y >= 0 && gPos.y < m_gridH
		    && m_grid[gPos.y, gPos.x] != null) {
			m_grid[gPos.y, gPos.x].m_bonusPrefab = bonusPrefab;
		}
	}

	//--

	public void SetTileBonus(GridPos gPos, Transform bonusPrefab, int bonusStarNum)
	{
		// Same as the overload above, but also stores the star number the bonus carries.
		if (gPos.x >= 0 && gPos.x < m_gridW
		    && gPos.y >= 0 && gPos.y < m_gridH
		    && m_grid[gPos.y, gPos.x] != null) {
			m_grid[gPos.y, gPos.x].m_bonusPrefab = bonusPrefab;
			m_grid[gPos.y, gPos.x].m_bonusStarNum = bonusStarNum;
		}
	}
	
	public void FreezeTileBonus(GridPos gPos, Transform bonusPrefab) {
		// Shows a frozen copy of a bonus inside a tile. The copy loses its collider and rigidbody
		// at once through DestroyImmediate, loses its behaviours, particle systems and animations
		// at frame end, and is parented to the tile's m_tile at local zero. Callers in
		// CreateCurrentLevel call SetTileBonus first, so the tile also carries the prefab itself.
		GridTile tile = GetTile(gPos);
		
		if (tile != null) {
			Transform bonusInstance = (Transform)Instantiate(bonusPrefab, gPos.GridToVector3(), Quaternion.identity);
			
			if (bonusInstance.GetComponent<Collider>() != null) {
				DestroyImmediate(bonusInstance.GetComponent<Collider>());
			}
			
			if (bonusInstance.GetComponent<Rigidbody>() != null) {
				DestroyImmediate(bonusInstance.GetComponent<Rigidbody>());
			}
			
			{
				MonoBehaviour[] behaviours = bonusInstance.GetComponentsInChildren<MonoBehaviour>(true);
				foreach (var b in behaviours) {
					Destroy(b);
				}
			}
			
			{		
				ParticleSystem[] particles = bonusInstance.GetComponentsInChildren<ParticleSystem>(true);
				foreach (var p in particles) {
					Destroy(p);
				}
			}
			
			{
				Animation[] anims = bonusInstance.GetComponentsInChildren<Animation>(true);
				foreach (var a in anims) {
					Destroy(a);
				}
				
				bonusInstance.parent = tile.m_tile;
				bonusInstance.localPosition = Vector3.zero;
			}
		}
	}
	
	//-------------------------------
	
	GridTile m_staticTile = new GridTile(null, new GridPos(0, 0));

	/// <summary>
	/// Reads outside the grid differ by column: a column strictly between 0 and m_gridW - 1 returns
	/// null, and anything else returns the shared m_staticTile. Example with width 9: (4, -1) gives
	/// null, while (0, -1), (8, 120) and (-1, 5) all give m_staticTile, which was built with a null
	/// world at position (0, 0).
	/// </summary>
	public GridTile GetTile(GridPos gPos)
	{
		if (gPos.x >= 0 && gPos.x < m_gridW
		    && gPos.y >= 0 && gPos.y < m_gridH) {
			return m_grid[gPos.y, gPos.x];
		}
		else if (gPos.x > 0 && gPos.x < (m_gridW - 1)) {
			return null;
		}
		else {
			return m_staticTile;
		}
	}

	/// <summary>
	/// Plain bounds-checked read. It returns null for any position outside the grid and never
	/// returns the shared side tile.
	/// </summary>
	public GridTile GetTileNoStaticTile(GridPos gPos)
	{
		if (gPos.x >= 0 && gPos.x < m_gridW && gPos.y >= 0 && gPos.y < m_gridH) {
			return m_grid[gPos.y, gPos.x];
		}
		else {
			return null;
		}
	}
	
	//-------------------------------
	
	public int GetTileIndex(GridPos gPos)
	{
		// Reads the authored scenery index from the level data rather than the live grid, so it
		// reports the original layout even after tiles are destroyed. Outside the grid it returns
		// 0, the value the builder treats as an empty cell.
		if (gPos.x >= 0 && gPos.x < m_gridW && gPos.y >= 0 && gPos.y < m_gridH) {
			LevelData level = g_AllLevels.GetSelLevel();
			LevelLayer scenery = level.GetSceneryLayer();
			
			return scenery.m_tiles[gPos.y, gPos.x];
		}
		else {
			return 0;
		}
	}
	
	//-------------------------------
	
	public GridTile FindTile(Transform solid)
	{
		// Linear scan of every cell for the tile whose m_cube is the given transform. The cost
		// grows with m_gridW * m_gridH, and null is returned when nothing matches.
		for (int y = 0; y < m_gridH; y++) {
			for (int x = 0; x < m_gridW; x++) {
				if (m_grid[y, x] != null && m_grid[y, x].m_cube == solid) {
					return m_grid[y, x];
				}
			}
		}
		
		return null;
	}
	
	//-------------------------------
	
	public virtual void Start()
	{
		// Order matters here: managers first, then level data, level selection and build, then
		// water, then stars by mode, then flags, then the initial cutscene, and last a camera
		// snap.
		m_sound = Camera.main.GetComponent<SoundMan>();
		
		m_sound.m_songType = SongType.None;
		
		m_bossFight = Camera.main.GetComponent<BossFightMan>();
		
		g_AllLevels.LoadLevels(false, false);
		
		SelectCurrentLevel();
		CreateCurrentLevel(true);
		
		m_waterSim = gameObject.GetComponent<WaterSim>();
		
		// StartWater receives the built world, so it runs after CreateCurrentLevel. If it fails,
		// the field is cleared and the rest of the class treats the level as having no water.
		if (m_waterSim && !m_waterSim.StartWater(this)) {
			m_waterSim = null;
		}
		
		if (m_waterSim && m_cubeFrozenWater) {
			// Create frost on the water
			LevelData level = g_AllLevels.GetSelLevel();
			LevelLayer scenery = level.GetSceneryLayer();
			
			// Frost marks the water surface. A cell gets a frozen-water tile when it is at least
			// 99% full while the cell at y - 1 is empty scenery holding no water. Starting at y =
			// 1 keeps y - 1 inside the grid.
			for (int y = 1; y < m_gridH; y++) {
				for (int x = 0; x < m_gridW; x++) {
					if (scenery.m_tiles[y - 1, x] == 0
					    && m_waterSim.GetWaterAmount(x, y - 1) == 0.0
					    && m_waterSim.GetWaterAmount(x, y) > 0.99) {
						GridPos gridPos = new GridPos(x, y);
						GridTile tile = new GridTileFrozenWater(this, gridPos);
						SetTile(tile, gridPos, SetTileFX.None);
						
						if (tile.m_cube != null) {
							OptimizerAdd(tile.m_cube.gameObject);
						}
					}
				}
			}
		}
		
		//-----------------------------------
		
		m_isStampCollectedInGame = false;
		
		GameMode gameMode = g_AllLevels.GetGameMode();
		
		switch (gameMode)
		{
			case GameMode.Story:
			{
				// Story and Challenge preload the saved star mask, so stars already earned count
				// as taken. The bonus stage keeps whatever the static mask already held.
				m_starsTaken = g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex()).GetStars();
			} break;

			case GameMode.Challenge:
			{
				m_starsTaken = g_SaveData.m_curPlayer.GetChallengeLevel(g_AllLevels.GetSelChallengeLevelIndex()).GetStars();
			} break;

			case GameMode.Endless:
			{
				// A run starts at 0 m: a restart's reset comes before the old scene's last frame counts its hero again.
				m_starsTaken = 0;
				m_distanceCounter = 0;
				m_distanceCounterPerSuit = CreateEmptyArrayForSuits();
			} break;
		}
		
		//-----------------------------------
		
		m_gameOver = false;
		m_endOfLevel = false;
		
		m_bonusLifeActive = true;

		// With the default C1_Stay, entering the cutscene sets the first camera take, so the
		// UpdateCamera(0) snap lands straight on that take.
		EnterCutsceneState(m_initialCutsceneState);

		UpdateCamera(0);
	}
	
	//---------------------------------	

	bool IsTileWithRoof(int index) {
		// Scenery indices that count as roof for the cover pass: earth and SPIKES_TOP.
		return (index == (int)IndexScenery.EARTH ||
		        index == (int)IndexScenery.SPIKES_TOP) ? true : false;
	}
	
	bool IsTileWithFloor(int index) {
		// Earth always counts as floor. Hanging spikes count only when they do not fall.
		return (index == (int)IndexScenery.EARTH ||
		        (index == (int)IndexScenery.SPIKES_BOTTOM_HANGING && !m_spikesFalls)) ? true : false;
	}
	
	//-----
	
	bool IsTileWithRoof(int indexScenery, int indexEntities) {
		// The two-index forms add one rule: a cell marked PILLAR_FIRST in the entity layer never
		// counts as roof or floor.
		return (indexScenery == (int)IndexScenery.EARTH ||
		        indexScenery == (int)IndexScenery.SPIKES_TOP) && (indexEntities != (int)IndexEntities.PILLAR_FIRST) ? true : false;
	}
	
	bool IsTileWithFloor(int indexScenery, int indexEntities) {
		return (indexScenery == (int)IndexScenery.EARTH ||
		        (indexScenery == (int)IndexScenery.SPIKES_BOTTOM_HANGING && !m_spikesFalls)) && (indexEntities != (int)IndexEntities.PILLAR_FIRST) ? true : false;
	}
	
	//-------- CUTSCENES --------
	[HideInInspector]
	public CutsceneState m_cutsceneState = CutsceneState.None;
	/// <summary>
	/// m_cutsceneTimer counts down from the value each state sets on entry and drives the timed
	/// transitions. m_cutsceneCurTime counts up from zero from the moment the state was entered.
	/// </summary>
	[HideInInspector]
	public float m_cutsceneTimer = 0;
	[HideInInspector]
	public float m_cutsceneCurTime = 0;
	
	public Transform m_cutsceneCamTake1;
	public Transform m_cutsceneCamTake2;
	public Transform m_cutsceneEndingObj;
	public ControlVignette m_cutsceneVignette;
	
	/// <summary>
	/// Duration of the boss focus shot in the boss intro.
	/// </summary>
	public float m_cutsceneFocusBossTime = 2.0f;
	
	float m_cutsceneCamSpeed = 2.0f;
	
	//---------------------------
	
	protected virtual void SelectCurrentLevel()
	{
		// Loads the player prefab from Resources at "Suits/Player" followed by the current
		// gadget's enum name.
		Console.Log("GridWorld: SelectCurrentLevel");
		
		SuitType suitType = g_SaveData.m_curPlayer.GetSuitType(g_Globals.m_gadget);
		
		m_playerSuit = ((GameObject)Resources.Load("Suits/Player" + g_Globals.m_gadget.ToString())).transform;

	}
	
	/// <summary>
	/// Builds everything under a fresh "Level" root in this order: backgrounds, scenery grid,
	/// teleport links, side pipes, floor and roof covers, the player if requested, entities and
	/// room separators, and finally the surrounding backdrops. Gem, star and boss state are reset
	/// first. The other totals counted below keep accumulating across rebuilds until
	/// ResetGameCounters.
	/// </summary>
	protected virtual void CreateCurrentLevel(bool createPlayer)
	{
		// Level of Detail for SFX
		if(QualitySettings.GetQualityLevel() == (int)GraphicsQuality.Low)
		{
			// Low quality hides the listed effects and any other level turns them back on, so a
			// quality change takes effect at the next build.
			foreach (Transform fx in m_onlyHQspecialFX)
			{
				fx.gameObject.SetActive(false);
			}
		}
		else
		{
			foreach (Transform fx in m_onlyHQspecialFX)
			{
				fx.gameObject.SetActive(true);
			}
		}

		
		// -----

		m_gemsTotal = 0;
		m_gemsTotalPoints = 0;
		m_starsTotal = 0;
		m_isBossLevel = false;

		m_cloudInstances.Clear();
		m_platInstances.Clear();
		m_teleInstances.Clear();
		m_bossTiles.Clear();

		// -----
		
		LevelData level = g_AllLevels.GetSelLevel();
		
		// Without level data the method returns before any root or grid is created.
		if (level == null)
		{
			Console.LogError("LEVEL DATA IS MISSING!");
			return;
		}

		// Everything built here is grouped under these roots, so ClearLevel can remove the whole
		// level with one Destroy on m_levelRoot.
		m_levelRoot = new GameObject("Level");
		m_backgroundRoot = new GameObject("Background");
		m_backgroundRoot.transform.parent = m_levelRoot.transform;
		m_sceneryRoot = new GameObject("Scenery");
		m_sceneryRoot.transform.parent = m_levelRoot.transform;
		m_entitiesRoot = new GameObject("Entities");
		m_entitiesRoot.transform.parent = m_levelRoot.transform;
		m_surroundingsRoot = new GameObject("Surroundings");
		m_surroundingsRoot.transform.parent = m_levelRoot.transform;
		m_liquidsRoot = new GameObject("Liquids");
		m_liquidsRoot.transform.parent = m_levelRoot.transform;
		
		m_bgObj.Clear();
		
		//-----------------
		
		foreach (LevelBG bg in level.m_BGs)
		{
			foreach (LevelObj obj in bg.m_objs)
			{
				// Texture names are matched without regard to case, and each matching texture
				// produces its own quad.
				foreach (var bgTex in m_backgrounds)
				{
					if (bgTex.name.ToLower() == obj.m_name.ToLower())
					{
						// Converts editor layout to world space: x is the object's centre minus
						// 4.5, and y is negated and shifted by half a unit. Example: position (0,
						// 0) with size (9, 2) gives (0, -0.5) at depth m_z. A negative scale
						// mirrors the quad when a flip flag is set.
						Vector3 pos = new Vector3(obj.m_pos.x + obj.m_size.x * 0.5f - 4.5f, -obj.m_pos.y - obj.m_size.y * 0.5f + 0.5f, bg.m_z);
						GameObject bgInstance = (GameObject)Instantiate(m_prefabQuadBG.gameObject, pos, Quaternion.identity);
						bgInstance.name = bg.m_name + "_" + obj.m_name;
						
						bgInstance.transform.localRotation = Quaternion.Euler(0, 0, obj.m_angle);
						bgInstance.transform.localScale = new Vector3(obj.m_size.x * (!obj.m_flip ? 1.0f : -1.0f), obj.m_size.y * (!obj.m_flipv ? 1.0f : -1.0f), 1.0f);
						
						// Layers with positive z use the background materials and all others the
						// foreground materials, each with an additive variant. Only positive-z
						// objects join m_bgObj for tinting.
						if (!obj.m_additive)
						{
							bgInstance.GetComponent<Renderer>().material = (bg.m_z > 0) ? m_backgroundMaterial : m_foregroundMaterial;
						}
						else
						{
							bgInstance.GetComponent<Renderer>().material = (bg.m_z > 0) ? m_backgroundMaterialAdd : m_foregroundMaterialAdd;
						}
						
						if (bg.m_z > 0)
						{
							m_bgObj.Add(new BgObjData(bgInstance, obj.m_color));
						}
						
						bgInstance.GetComponent<Renderer>().material.mainTexture = bgTex;
						bgInstance.GetComponent<Renderer>().material.SetColor("_Color", obj.m_color);
						bgInstance.transform.parent = m_backgroundRoot.transform;
						
						if (obj.m_anims.Count > 0)
						{
							AnimBackgroundObj animHandler = bgInstance.AddComponent<AnimBackgroundObj>();
							animHandler.m_anims = obj.m_anims;
						}
					}
				}
			}
		}
		
		//----------------
		
		LevelLayer scnLayer = level.GetSceneryLayer();
		LevelLayer rspLayer = level.GetRespawnLayer();
		LevelLayer iaaLayer = level.GetIALayer();
		LevelLayer entLayer = level.GetEntitiesLayer();
		LevelLayer liqLayer = level.GetLiquidLayer();
		// Columns come from GetLength(1) and rows from GetLength(0). The other layers are indexed
		// with the same [y, x] bounds.
		m_gridW = scnLayer.m_tiles.GetLength(1);
		m_gridH = scnLayer.m_tiles.GetLength(0);
		m_grid = new GridTile[m_gridH, m_gridW];
		
		// Drum state carries over the row-major scan. After a DRUM_BEGIN marker, every drain is
		// built as inside a drum until a DRUM_END marker appears, even across rows.
		bool insideDrum = false;
		
		for (int y = 0; y < m_gridH; y++) {
			for (int x = 0; x < m_gridW; x++) {
				bool okToCreateSolid = true;
				GridTile newTile = null;
				GridPos gPos = new GridPos(x, y);
				
				if (liqLayer.m_tiles[y, x] == (int)IndexLiquid.DRUM_BEGIN)
				{
					insideDrum = true;
				}
				else if (liqLayer.m_tiles[y, x] == (int)IndexLiquid.DRUM_END)
				{
					insideDrum = false;
				}
				
				// Each scenery index picks a tile class. Clouds, simple platforms and saws become
				// free objects instead and leave newTile null, so no grid cell is filled for them.
				if (scnLayer.m_tiles[y, x] == (int)IndexScenery.EARTH)
				{
					newTile = new GridTile(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.STONE)
				{
					newTile = new GridTileStone(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.EARTH2)
				{
					newTile = new GridTileEarth(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.BOULDER)
				{
					newTile = new GridTileBoulder(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.CRATE)
				{
					newTile = new GridTileCrate(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.SPONGE)
				{
					newTile = new GridTileSponge(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.CRYSTAL)
				{
					newTile = new GridTileCrystal(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.SPIKES_TOP)
				{
					newTile = new GridTileSpikesUp(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.SPIKES_BOTTOM_HANGING)
				{
					if (!m_spikesFalls)
					{
						newTile = new GridTileSpikesDown(this, gPos);
					}
					else
					{
						newTile = new GridTileSpikesDownFall(this, gPos);
					}
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.CLOUD)
				{
					GameObject cloudInstance = ((Transform)Instantiate(m_cloudPlatform, gPos.GridToVector3(), Quaternion.identity)).gameObject;
					ControlCloud ctrCloud = cloudInstance.GetComponent<ControlCloud>();
					m_cloudInstances.Add(ctrCloud);

					// Cloud direction comes from the IA layer: 0 fixed, 1 right, -1 left, and null
					// when there is no marker.
					int? direction = null;
					if (iaaLayer.m_tiles[y, x] == (int)IndexIA.CLOUD_FIXED)
					{
						direction = 0;
					}
					else if (iaaLayer.m_tiles[y, x] == (int)IndexIA.CLOUD_RIGHT)
					{
						direction = 1;
					}
					else if (iaaLayer.m_tiles[y, x] == (int)IndexIA.CLOUD_LEFT)
					{
						direction = -1;
					}

					ctrCloud.InitCloud(direction);
					cloudInstance.transform.parent = m_sceneryRoot.transform;
					OptimizerAdd(cloudInstance);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.PLATFORM_SIMPLE)
				{
					GameObject platInstance = ((Transform)Instantiate(m_simplePlatform, gPos.GridToVector3(), Quaternion.identity)).gameObject;
					ControlPlat ctrPlatform = platInstance.GetComponent<ControlPlat>();
					m_platInstances.Add(ctrPlatform);
					
					platInstance.transform.parent = m_sceneryRoot.transform;
					OptimizerAdd(platInstance);
				}
				else if (scnLayer.m_tiles[y, x] >= (int)IndexScenery.TELEPORT_BLUE && scnLayer.m_tiles[y, x] < ((int)IndexScenery.TELEPORT_BLUE + 4))
				{
					// Teleport colors occupy four consecutive indices starting at TELEPORT_BLUE,
					// and the color is the offset: TELEPORT_BLUE + 2 gives color 2. The second
					// constructor also passes the cell's IA layer value.
					if (scnLayer.m_tiles[y, x] <= 0)
					{
						newTile = new GridTileTeleport(this, gPos, (TeleportColor)(scnLayer.m_tiles[y, x] - (int)IndexScenery.TELEPORT_BLUE));
					}
					else
					{
						newTile = new GridTileTeleport(this, gPos, (TeleportColor)(scnLayer.m_tiles[y, x] - (int)IndexScenery.TELEPORT_BLUE), iaaLayer.m_tiles[y, x]);
					}
				}
				else if (scnLayer.m_tiles[y, x] >= (int)IndexScenery.TRAP_SAW_WALL_LEFT && scnLayer.m_tiles[y, x] <= (int)IndexScenery.TRAP_SAW_WALL_DOWN)
				{
					// Saw indices run LEFT, RIGHT, UP, DOWN, and the side is the offset from LEFT.
					// Each side shifts the spawn half a cell: left shifts down, right toward -x,
					// up shifts up, down toward +x. The IA layer can pick counter-clockwise;
					// otherwise the saw turns clockwise.
					Vector3 ipos = gPos.GridToVector3();
					
					switch (scnLayer.m_tiles[y, x])
					{
						case (int)IndexScenery.TRAP_SAW_WALL_LEFT: {
							ipos += new Vector3(0, -0.5f, 0);
						} break;
						
						case (int)IndexScenery.TRAP_SAW_WALL_RIGHT: {
							ipos += new Vector3(-0.5f, 0, 0);
						} break;
						
						case (int)IndexScenery.TRAP_SAW_WALL_UP: {
							ipos += new Vector3(0, 0.5f, 0);
						} break;
						
						case (int)IndexScenery.TRAP_SAW_WALL_DOWN: {
							ipos += new Vector3(0.5f, 0, 0);
						} break;
					}
					
					GameObject sawInstance = ((Transform)Instantiate(m_trapSaw, ipos, Quaternion.identity)).gameObject;
					ControlTrapSaw sawCtrl = sawInstance.GetComponent<ControlTrapSaw>();
					sawCtrl.InitSaw((iaaLayer.m_tiles[y, x] == (int)IndexIA.TRAP_SAW_WALL_COUNTER_CLOCKWISE) ? TrapRot.CounterClockWise : TrapRot.ClockWise, (TrapSide)(scnLayer.m_tiles[y, x] - (int)IndexScenery.TRAP_SAW_WALL_LEFT));

					sawInstance.transform.parent = m_sceneryRoot.transform;
					OptimizerAdd(sawInstance);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.DRAIN)
				{
					newTile = new GridTileDrain(this, gPos, insideDrum);
					// Drains stay out of the optimizer, so they remain active wherever the camera
					// is.
					okToCreateSolid = false;
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.DRUM)
				{
					newTile = new GridTileDrum(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.BONUS)
				{
					newTile = new GridTileBonus(this, gPos);
				}
				else if (scnLayer.m_tiles[y, x] == (int)IndexScenery.ICE)
				{
					newTile = new GridTileIce(this, gPos, false);
				}
				
				if (newTile != null)
				{
					// Flags come from the other layers at the same cell. A boss marker also makes
					// this a boss level, which changes the backdrop count and skips the ending
					// scenery later in the build.
					if (entLayer.m_tiles[y, x] == (int)IndexEntities.PILLAR_FIRST)
					{
						newTile.m_flags |= GridTile.FLAG_PILLAR;
					}

					if (rspLayer != null && rspLayer.m_tiles[y, x] == (int)IndexRespawn.TILE)
                    {
                        newTile.m_flags |= GridTile.FLAG_RESPAWN;
                    }

					if (entLayer != null && entLayer.m_tiles[y, x] == (int)IndexEntities.BOSS_FOREMAN)
						{
							newTile.m_flags |= GridTile.FLAG_BOSS;
							m_isBossLevel = true;
							m_bossTiles.Add(newTile);
						}
					
					// SetTile assigns m_gridPos and builds the solid, so m_cube exists only after
					// this call.
					SetTile(newTile, gPos, SetTileFX.None);
					
					if (newTile.m_cube != null)
					{
						newTile.m_cube.parent = m_sceneryRoot.transform;
					}
					
					if (okToCreateSolid && newTile.m_cube != null)
					{
						OptimizerAdd(newTile.m_cube.gameObject);
					}
				}
			}
		}
		
		// Links are made after the whole grid is built, so a teleport can pair with one created
		// later in the scan.
		foreach (ControlTeleport tele in m_teleInstances)
		{
			tele.LinkTeleports();
		}

		LevelLayer scenery = level.GetSceneryLayer();
		
		for (int y = 0; y < m_gridH; y++) {
			// Rows whose first and last scenery cells are both empty get a pipe piece at each
			// side.
			if (scenery.m_tiles[y, 0] == (int)IndexScenery.EMPTY && scenery.m_tiles[y, m_gridW - 1] == (int)IndexScenery.EMPTY) {
				GameObject plInstance = ((Transform)Instantiate(m_pipeL, (new GridPos(0, y)).GridToVector3(), Quaternion.identity)).gameObject;
				plInstance.transform.parent = m_sceneryRoot.transform;

				OptimizerAdd(plInstance);

				GameObject prInstance = ((Transform)Instantiate(m_pipeR, (new GridPos(m_gridW - 1, y)).GridToVector3(), Quaternion.identity)).gameObject;
				prInstance.transform.parent = m_sceneryRoot.transform;
				
				OptimizerAdd(prInstance);
			}
		}

		LevelLayer l = level.GetSceneryLayer();
		entLayer     = level.GetEntitiesLayer();

		// Floor cover: a floor cell with neither floor nor roof above it starts a run. The inner
		// loop counts the cells that continue the run, and one prefab covers it, chosen by run
		// length and capped at the last array entry. Example: earth at x = 3, 4, 5 with open air
		// above gives numCoverTiles 2 and uses m_floorCover[2] if it exists; x then jumps to 5, so
		// scanning resumes at 6.
		for (int y = 1; y < m_gridH - 1; y++) {
			for (int x = 1; x < m_gridW - 1; x++) {
				if ( IsTileWithFloor (l.m_tiles[y, x], entLayer.m_tiles[y, x]) &&
				    !IsTileWithFloor (l.m_tiles[y - 1, x], entLayer.m_tiles[y - 1, x]) &&
				    !IsTileWithRoof  (l.m_tiles[y - 1, x], entLayer.m_tiles[y - 1, x])) {
					GridPos gPos = new GridPos(x, y);
					int numCoverTiles = 0;

					for (int i = x + 1; i < m_gridW; i++) {
						if (!IsTileWithFloor (l.m_tiles[y    , i], entLayer.m_tiles[y    , i]) ||
						     IsTileWithFloor (l.m_tiles[y - 1, i], entLayer.m_tiles[y - 1, i]) ||
						     IsTileWithRoof  (l.m_tiles[y - 1, i], entLayer.m_tiles[y - 1, i])) {
							break;
						}
						else {
							numCoverTiles++;
						}
					}
					
					GameObject fluffyInstance = ((Transform)Instantiate(m_floorCover[Mathf.Min(m_floorCover.Length - 1, numCoverTiles)], gPos.GridToVector3(), Quaternion.Euler(270, 180, 0))).gameObject;
					fluffyInstance.name = "Floor_" + x.ToString("D3") + "_" + y.ToString("D3");
					fluffyInstance.isStatic = true;
					fluffyInstance.transform.parent = m_sceneryRoot.transform;

					OptimizerAdd(fluffyInstance);

					x += numCoverTiles;
				}
			}
		}

		// Roof cover mirrors the floor pass but checks the row below instead of the row above.
		// Rows run from 0 to m_gridH - 2 so y + 1 stays inside the grid.
		for (int y = 0; y < m_gridH - 1; y++) {
			for (int x = 1; x < m_gridW - 1; x++) {
				if ( IsTileWithRoof (l.m_tiles[y, x], entLayer.m_tiles[y, x]) &&
				    !IsTileWithRoof (l.m_tiles[y + 1, x], entLayer.m_tiles[y + 1, x]) &&
				    !IsTileWithFloor(l.m_tiles[y + 1, x], entLayer.m_tiles[y + 1, x])) {
					GridPos gPos = new GridPos(x, y);
					int numCoverTiles = 0;

					for (int i = x + 1; i < m_gridW; i++) {
						if (!IsTileWithRoof (l.m_tiles[y    , i], entLayer.m_tiles[y    , i]) ||
						     IsTileWithRoof (l.m_tiles[y + 1, i], entLayer.m_tiles[y + 1, i]) ||
						     IsTileWithFloor(l.m_tiles[y + 1, i], entLayer.m_tiles[y + 1, i])) {
							break;
						}
						else {
							numCoverTiles++;
						}
					}
					
					GameObject fluffyInstance = ((Transform)Instantiate(m_roofCover[Mathf.Min(m_roofCover.Length - 1, numCoverTiles)], gPos.GridToVector3(), Quaternion.Euler(270, 180, 0))).gameObject;
					fluffyInstance.name = "Roof_" + x.ToString("D3") + "_" + y.ToString("D3");
					fluffyInstance.isStatic = true;
					fluffyInstance.transform.parent = m_sceneryRoot.transform;

					OptimizerAdd(fluffyInstance);

					x += numCoverTiles;
				}
			}
		}

		// Player
		if (createPlayer)
		{
			// Until a checkpoint is reached, respawns return to grid cell (4, 0). The first player
			// appears at the configured cell without spawn effects.
			m_lastPlayerPos = (new GridPos(4, 0)).GridToVector3();
			GridPos playerPos = new GridPos(m_initialPlayerGridX, m_initialPlayerGridY);
			SpawnPlayer(playerPos.GridToVector3(), false);
		}

		entLayer = level.GetEntitiesLayer();
		scenery = level.GetSceneryLayer();
		liqLayer = level.GetLiquidLayer();
		rspLayer = level.GetRespawnLayer();
		
		// Sentinel separators at row -100 and at row m_gridH bracket the rooms. OPT_NEWROOM adds a
		// separator, while OPT_MINUS, OPT_PLUS and the zoom markers adjust the latest one. Markers
		// therefore apply to the room they follow in scan order, or to the top sentinel if no room
		// has started yet.
		m_optPos.Add (new RoomSeparator((new GridPos (0, -100)).GridToVector3()));
		for (int y = 0; y < entLayer.m_tiles.GetLength(0); y++) {
			for (int x = 0; x < entLayer.m_tiles.GetLength(1); x++) {
				GridPos gPos = new GridPos(x, y);
	
				// Pattern for most pickups below: on an empty scenery cell (0) a loose instance is
				// spawned. Otherwise the prefab is attached to the tile with SetTileBonus and,
				// inside ice, also shown frozen with FreezeTileBonus.
				if (entLayer.m_tiles[y, x] == (int)IndexEntities.STAR_NORMAL || entLayer.m_tiles[y, x] == (int)IndexEntities.STAR_GOLD) {
					bool goldStar = (entLayer.m_tiles[y, x] == (int)IndexEntities.STAR_GOLD);
					Transform prefab = !goldStar ? m_bonusStar : m_bonusStarGolden;
					
					if (scenery.m_tiles[y, x] == 0) {
						Transform bonusInstance = (Transform)Instantiate(prefab, gPos.GridToVector3(), Quaternion.identity);
						m_levelTotalPoints += bonusInstance.GetComponent<ControlBonusStar>().m_givePoints;
					
						// A star floats unless the cell below holds an index from STONE to CRYSTAL
						// inclusive. Stars are numbered by m_starsTotal in scan order, which
						// matches the bits AddStar sets.
						bonusInstance.GetComponent<ControlBonusStar>().m_isFloatingStar = (y < (scenery.m_tiles.GetLength(0) - 1) && scenery.m_tiles[y + 1, x] >= (int)IndexScenery.STONE && !(scenery.m_tiles[y + 1, x] > (int)IndexScenery.CRYSTAL)) ? false : true;
						bonusInstance.GetComponent<ControlBonusStar>().m_starNum = m_starsTotal;
						
						OptimizerAdd(bonusInstance.gameObject);
					}
					else {
						SetTileBonus(gPos, prefab, m_starsTotal);
						
						if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE) {
							FreezeTileBonus(gPos, prefab);
						}
					}
					
					m_starsTotal++;
				}
				else if (entLayer.m_tiles[y, x] >= (int)IndexEntities.GEM_RED && entLayer.m_tiles[y, x] < ((int)IndexEntities.GEM_RED + m_bonusGems.Length)) {
					// The gem's offset from GEM_RED selects its prefab, and the range check uses
					// m_bonusGems.Length. Points are counted even for gems hidden inside tiles.
					Transform prefab = m_bonusGems[entLayer.m_tiles[y, x] - (int)IndexEntities.GEM_RED];
					m_gemsTotalPoints += prefab.GetComponent<ControlBonusGem>().m_givePoints;
					if (scenery.m_tiles[y, x] == 0) {
						Transform bonusInstance = (Transform)Instantiate(prefab, gPos.GridToVector3(), Quaternion.identity);
						// Loose gems use gravity only when resting on an index from STONE to
						// CRYSTAL; otherwise they stay in place.
						bonusInstance.GetComponent<Rigidbody>().useGravity = (y < scenery.m_tiles.GetLength(0) - 1 && scenery.m_tiles[y + 1, x] >= (int)IndexScenery.STONE && 
						                                                      !(scenery.m_tiles[y + 1, x] > (int)IndexScenery.CRYSTAL)) ? true : false;
						
						bonusInstance.GetComponent<ControlBonusGem>().m_discovered = false;
						
						bonusInstance.parent = m_entitiesRoot.transform;
						
						OptimizerAdd(bonusInstance.gameObject);
					}
					else {
						SetTileBonus(gPos, prefab);
						
						if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE) {
							FreezeTileBonus(gPos, prefab);
						}
					}
					
					m_gemsTotal += 1;
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.CHEST) {
					// Chests, keys, monkeys, fruits, stamps and tokens turn gravity off when the
					// cell below is empty or a cloud, and keep it on otherwise.
					m_chestsTotal++;
					
					if (scenery.m_tiles[y, x] == 0) {
						Transform bonusInstance = (Transform)Instantiate(m_bonusChest, gPos.GridToVector3(), Quaternion.identity);
						
						if (bonusInstance.GetComponent<Rigidbody>() != null && y < scenery.m_tiles.GetLength(0) - 1) {
							if (scenery.m_tiles[y + 1, x] == 0 || scenery.m_tiles[y + 1, x] == (int)IndexScenery.CLOUD) {
								bonusInstance.GetComponent<Rigidbody>().useGravity = false;
							}
						}
						
						bonusInstance.parent = m_entitiesRoot.transform;

						OptimizerAdd(bonusInstance.gameObject);
					}
					else {
						SetTileBonus(gPos, m_bonusChest);

						if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE) {
							FreezeTileBonus(gPos, m_bonusChest);
						}
					}
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.KEY) {
					m_keysTotal++;
					
					if (scenery.m_tiles[y, x] == 0) {
						Transform bonusInstance = (Transform)Instantiate(m_bonusKey, gPos.GridToVector3(), Quaternion.identity);
						
						if (y < scenery.m_tiles.GetLength(0) - 1) {
							if (scenery.m_tiles[y + 1, x] == 0 || scenery.m_tiles[y + 1, x] == (int)IndexScenery.CLOUD) {
								bonusInstance.GetComponent<Rigidbody>().useGravity = false;
							}
						}
						
						bonusInstance.parent = m_entitiesRoot.transform;

						OptimizerAdd(bonusInstance.gameObject);
					}
					else {
						SetTileBonus(gPos, m_bonusKey);

						if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE) {
							FreezeTileBonus(gPos, m_bonusKey);
						}
					}
				}
				else if (entLayer.m_tiles[y, x] >= (int)IndexEntities.MONKEY_BLUE && entLayer.m_tiles[y, x] <= (int)IndexEntities.MONKEY_YELLOW) {
					m_monkeysTotal++;
					Transform prefab = m_bonusMonkeys[entLayer.m_tiles[y, x] - (int)IndexEntities.MONKEY_BLUE];
					
					if (scenery.m_tiles[y, x] == 0) {
						Transform bonusInstance = (Transform)Instantiate(prefab, gPos.GridToVector3(), Quaternion.identity);
						
						if (bonusInstance.GetComponent<Rigidbody>() != null && y < scenery.m_tiles.GetLength(0) - 1) {
							if (scenery.m_tiles[y + 1, x] == 0 || scenery.m_tiles[y + 1, x] == (int)IndexScenery.CLOUD) {
								bonusInstance.GetComponent<Rigidbody>().useGravity = false;
							}
						}
						
						bonusInstance.parent = m_entitiesRoot.transform;

						OptimizerAdd(bonusInstance.gameObject);
					}
					else {
						SetTileBonus(gPos, prefab);

						if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE) {
							FreezeTileBonus(gPos, prefab);
						}
					}
				}
				else if (entLayer.m_tiles[y, x] >= (int)IndexEntities.FRUIT_RED && entLayer.m_tiles[y, x] <= (int)IndexEntities.FRUIT_YELLOW) {
					m_fruitsTotal++;
					Transform prefab = m_bonusFruits[entLayer.m_tiles[y, x] - (int)IndexEntities.FRUIT_RED];
					
					if (scenery.m_tiles[y, x] == 0) {
						Transform bonusInstance = (Transform)Instantiate(prefab, gPos.GridToVector3(), Quaternion.identity);

						if (y < scenery.m_tiles.GetLength(0) - 1) {
							if (scenery.m_tiles[y + 1, x] == 0 || scenery.m_tiles[y + 1, x] == (int)IndexScenery.CLOUD) {
								bonusInstance.GetComponent<Rigidbody>().useGravity = false;
							}
						}
						
						bonusInstance.parent = m_entitiesRoot.transform;
						
						OptimizerAdd(bonusInstance.gameObject);
					}
					else {
						SetTileBonus(gPos, prefab);

						if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE) {
							FreezeTileBonus(gPos, prefab);
						}
					}
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.CHECKPOINT) {
					m_checkpointsTotal++;
					
					GameObject chInstance = ((Transform)Instantiate(m_checkpoint, gPos.GridToVector3(), Quaternion.identity)).gameObject;
					m_levelTotalPoints += chInstance.GetComponent<ControlCheckpoint>().m_givePoints;
					
					// Each checkpoint overwrites this, so the boss start position ends at the last
					// checkpoint in scan order.
					m_bossFightPlayerStartPos = gPos.GridToVector3();
					
					chInstance.transform.parent = m_entitiesRoot.transform;
					
					OptimizerAdd(chInstance);
				}
				else if ((liqLayer != null && liqLayer.m_tiles[y, x] == (int)IndexLiquid.FLOWER_SPAWN) ||
				          entLayer.m_tiles[y, x] == (int)IndexEntities.FLOWER) {
					// Both the liquid layer and the entity layer can place flowers. Only
					// respawning flowers on a respawn cell are registered for SpawnPlayer, and
					// those start ready.
					GameObject flowerInstance = ((Transform)Instantiate(m_bonusFlower, gPos.GridToVector3(), Quaternion.identity)).gameObject;
					flowerInstance.transform.parent = m_entitiesRoot.transform;
				}
				else if ((liqLayer != null && liqLayer.m_tiles[y, x] == (int)IndexLiquid.FLOWER_RESPAWN) ||
			         		 entLayer.m_tiles[y, x] == (int)IndexEntities.FLOWER_RESPAWN) {
					GameObject flowerInstance = ((Transform)Instantiate(m_bonusFlower, gPos.GridToVector3(), Quaternion.identity)).gameObject;
					
					if (rspLayer != null && rspLayer.m_tiles[y, x] == (int)IndexRespawn.TILE)
					{
						AddToRespawnListEntities(flowerInstance.transform, m_bonusFlower, gPos.GridToVector3());
					}
					flowerInstance.GetComponent<ControlBonusFlower>().MakeFlowerReady();
					flowerInstance.transform.parent = m_entitiesRoot.transform;
					OptimizerAdd(flowerInstance);
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.COLLECTABLE) {
					m_stampsTotal++;
					
					// Story and Challenge ask the save data whether the sticker pack was taken;
					// Endless and the bonus stage always offer it. A taken pack is replaced by the
					// last gem prefab, which counts toward the gem totals. m_stampsTotal counts
					// the cell either way.
					bool stampTaken = true;

					switch (g_AllLevels.GetGameMode())
					{
						case GameMode.Story:
							stampTaken = g_SaveData.m_curPlayer.GetLevel(g_AllLevels.GetSelLevelIndex()).CheckStickersPackTaken();
							break;

						case GameMode.Challenge:
							stampTaken = g_SaveData.m_curPlayer.GetChallengeLevel(g_AllLevels.GetSelChallengeLevelIndex()).CheckStickersPackTaken();
							break;

						case GameMode.Endless:
							stampTaken = false;
							break;

						case GameMode.BonusStage:
							stampTaken = false;
							break;
					}
					
					if (!stampTaken)
					{
						if (scenery.m_tiles[y, x] == 0)
						{
							Transform bonusInstance = (Transform)Instantiate(m_bonusStamps, gPos.GridToVector3(), Quaternion.identity);
							
							if (y < scenery.m_tiles.GetLength(0) - 1) {
								if (scenery.m_tiles[y + 1, x] == 0 || scenery.m_tiles[y + 1, x] == (int)IndexScenery.CLOUD) {
									bonusInstance.GetComponent<Rigidbody>().useGravity = false;
								}
							}
							
							bonusInstance.GetComponent<ControlBonusStamps>().m_discovered = false;
							bonusInstance.parent = m_entitiesRoot.transform;
							
							OptimizerAdd(bonusInstance.gameObject);
						}
						else
						{
							SetTileBonus(gPos, m_bonusStamps);
							if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE)
							{
								FreezeTileBonus(gPos, m_bonusStamps);
							}
						}
					}
					else
					{
						Transform magnifyingGem = m_bonusGems[m_bonusGems.Length - 1];
						m_gemsTotalPoints += magnifyingGem.GetComponent<ControlBonusGem>().m_givePoints;
						
						if (scenery.m_tiles[y, x] == 0)
						{
							Transform bonusInstance = (Transform)Instantiate(magnifyingGem, gPos.GridToVector3(), Quaternion.identity);
							bonusInstance.GetComponent<Rigidbody>().useGravity = (y < scenery.m_tiles.GetLength(0) - 1 && scenery.m_tiles[y + 1, x] >= (int)IndexScenery.STONE && 
							                                                      !(scenery.m_tiles[y + 1, x] > (int)IndexScenery.CRYSTAL)) ? true : false;
							
							bonusInstance.GetComponent<ControlBonusGem>().m_discovered = false;
							bonusInstance.parent = m_entitiesRoot.transform;
							
							OptimizerAdd(bonusInstance.gameObject);
						}
						else
						{
							SetTileBonus(gPos, magnifyingGem);
							if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE)
							{
								FreezeTileBonus(gPos, magnifyingGem);
							}
						}
						
						m_gemsTotal += 1;
					}
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.TOKEN) {

					if (scenery.m_tiles[y, x] == 0) {
						Transform bonusInstance = (Transform)Instantiate(m_bonusToken, gPos.GridToVector3(), Quaternion.identity);
						
						if (y < scenery.m_tiles.GetLength(0) - 1) {
							if (scenery.m_tiles[y + 1, x] == 0 || scenery.m_tiles[y + 1, x] == (int)IndexScenery.CLOUD) {
								bonusInstance.GetComponent<Rigidbody>().useGravity = false;
							}
						}

						bonusInstance.parent = m_entitiesRoot.transform;
						
						OptimizerAdd(bonusInstance.gameObject);
					}
					else {
						SetTileBonus(gPos, m_bonusToken);
						
						if (scenery.m_tiles[y, x] == (int)IndexScenery.ICE) {
							FreezeTileBonus(gPos, m_bonusToken);
						}
					}
				}
				else if (entLayer.m_tiles[y, x] >= (int)IndexEntities.ENEMY_YELLOW && entLayer.m_tiles[y, x] < ((int)IndexEntities.ENEMY_YELLOW + m_enemies.Length)) {
					// Enemy indices start at ENEMY_YELLOW and map onto m_enemies. Their points go
					// into both the level and enemy totals, and enemies on respawn cells are
					// registered for SpawnPlayer.
					Transform prefab = m_enemies[entLayer.m_tiles[y, x] - (int)IndexEntities.ENEMY_YELLOW];
					m_levelTotalPoints += prefab.GetComponent<ControlEnemy>().m_givePoints;
					m_enemiesTotalPoints += prefab.GetComponent<ControlEnemy>().m_givePoints;
					
					GameObject enInstance = ((Transform)Instantiate(prefab, gPos.GridToVector3(), Quaternion.identity)).gameObject;
					
					if (rspLayer != null && rspLayer.m_tiles[y, x] == (int)IndexRespawn.TILE)
					{
						AddToRespawnListEntities(enInstance.transform, prefab, gPos.GridToVector3());
					}
					
					enInstance.transform.parent = m_entitiesRoot.transform;
					
					OptimizerAdd(enInstance);
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.OPT_NEWROOM) {
					m_optPos.Add (new RoomSeparator(gPos.GridToVector3()));
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.OPT_MINUS) {
					((RoomSeparator)m_optPos[m_optPos.Count - 1]).m_deltaLines --;
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.OPT_PLUS) {
					((RoomSeparator)m_optPos[m_optPos.Count - 1]).m_deltaLines ++;
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.OPT_ZOOM_PLUS) {
					((RoomSeparator)m_optPos[m_optPos.Count - 1]).m_deltaZoom ++;
				}
				else if (entLayer.m_tiles[y, x] == (int)IndexEntities.OPT_ZOOM_MINUS) {
					((RoomSeparator)m_optPos[m_optPos.Count - 1]).m_deltaZoom --;
				}
			}
		}
		
		// Closing separator at row m_gridH, so the last room ends after the final row.
		m_optPos.Add (new RoomSeparator((new GridPos (0, entLayer.m_tiles.GetLength(0))).GridToVector3()));

		if (m_bgTop != null) {
			m_bgTopInstance = (Transform)Instantiate(m_bgTop, new Vector3(0, 0, 0), Quaternion.Euler(0, 180, 0));
			m_bgTopInstance.gameObject.isStatic = true;
			if (m_bgTopInstance.GetComponent<Animation>()) {
				m_bgTopInstance.GetComponent<Animation>().Stop();
			}
			m_bgTopInstance.parent = m_surroundingsRoot.transform;
		}

		if (m_bgRep != null) {
			// The repeating backdrop loop starts i at -1, giving m_bgRepCount + 1 copies. Example:
			// count 7 and height 13 place copies at y = 13, 0, -13 and so on down to -78. A boss
			// level uses m_bgRepCountBoss instead.
			for (int i = -1; i < (!m_isBossLevel ? m_bgRepCount : m_bgRepCountBoss); i++) {
				Transform bgRepInstance = (Transform)Instantiate(m_bgRep, new Vector3(0, -i * m_bgRepHeight, 0), Quaternion.Euler(-90, 180, 0));
				bgRepInstance.gameObject.isStatic = true;
				bgRepInstance.parent = m_surroundingsRoot.transform;
			}
		}

		if (m_bgBot != null) {
			// Bottom pieces sit at y = -m_gridH, the same height the camera clamp measures from.
			Transform bgBottomInstance = (Transform)Instantiate(m_bgBot, new Vector3(0, -m_gridH, 0), Quaternion.Euler(0, 180, 0));
			bgBottomInstance.gameObject.isStatic = true;
			bgBottomInstance.parent = m_surroundingsRoot.transform;
			if (m_bgBotAux) {
				Transform bgBottomAux = (Transform)Instantiate(m_bgBot, new Vector3(0, -m_gridH - 4, 0.5f), Quaternion.Euler(0, 180, 180));
				bgBottomAux.name = "bgBottomAux";
				bgBottomAux.gameObject.isStatic = true;
				bgBottomAux.parent = m_surroundingsRoot.transform;
			}
		}

		// Cave, door and flags appear only on normal levels. The door instance is kept because the
		// C2_Open cutscene plays its Open animation. Boss levels hide the ending object instead.
		if (!m_isBossLevel) {
			if (m_bgBotCave != null) {
				Transform bgBotCaveTransf = (Transform)Instantiate(m_bgBotCave, new Vector3(0, -m_gridH, 0), Quaternion.Euler(0, 180, 0));
				bgBotCaveTransf.gameObject.isStatic = true;
				if (bgBotCaveTransf.GetComponent<Animation>() && bgBotCaveTransf.GetComponent<Animation>()["Auto"]) {
					bgBotCaveTransf.GetComponent<Animation>().Play("auto");
				}
				bgBotCaveTransf.parent = m_surroundingsRoot.transform;
			}

			if (m_bgBotDoor != null) {
				m_bgBotDoorInstance = (Transform)Instantiate(m_bgBotDoor, new Vector3(0, -m_gridH, 0), Quaternion.Euler(0, 180, 0));
				m_bgBotDoorInstance.gameObject.isStatic = true;
				if (m_bgBotDoorInstance.GetComponent<Animation>()) {
					m_bgBotDoorInstance.GetComponent<Animation>().Stop();
				}
				m_bgBotDoorInstance.parent = m_surroundingsRoot.transform;
			}

			if (m_bgBotFlags != null) {
				Transform bgBotFlagsTransf = (Transform)Instantiate(m_bgBotFlags, new Vector3(0, -m_gridH, 0), Quaternion.Euler(0, 180, 0));
				bgBotFlagsTransf.gameObject.isStatic = true;
				if (bgBotFlagsTransf.GetComponent<Animation>() && bgBotFlagsTransf.GetComponent<Animation>()["Auto"]) {
					bgBotFlagsTransf.GetComponent<Animation>().Play("auto");
				}
				bgBotFlagsTransf.parent = m_surroundingsRoot.transform;
			}
		}
		else {
			if (m_cutsceneEndingObj) {
				m_cutsceneEndingObj.gameObject.SetActive(false);
			}
		}
	}
	
	//---------------------------------
	
	void CreateRandomLevel()
	{
		// Fills a fixed 9 by 100 grid from the last row upward. Row 0 stays empty and row 2 is
		// always earth. Any other cell gets a tile with a 4 in 10 chance; of those, 7 in 10 are
		// earth. The remainder become crystal with a 9 in 10 chance when GetTile at y + 1 is
		// non-null, and a base tile otherwise.
		m_gridW = 9;
		m_gridH = 100;
		
		m_grid = new GridTile[m_gridH, m_gridW];
		
		for (int y = (m_gridH - 1); y >= 0; y--)
		{
			for(int x = 0; x < m_gridW; x++)
			{
				GridTile newTile = null;
				GridPos gPos = new GridPos(x, y);
				
				if (y > 0) {
					if (UnityEngine.Random.Range(0, 10) > 5 || y == 2) {
						if (UnityEngine.Random.Range(0, 10) >= 3 || y == 2) {
							newTile = new GridTileEarth(this, gPos);
						}
						else if (UnityEngine.Random.Range(0, 10) >= 1 && GetTile(new GridPos(x, y + 1)) != null) {
							newTile = new GridTileCrystal(this, gPos);
						}
						else {
							newTile = new GridTile(this, gPos);
						}
					}
				}
				
				SetTile(newTile, gPos, SetTileFX.None);
			}
		}
	}
	
	//---------------------------------
	
	void GameOver()
	{
		// GameOver and EndOfLevel exclude each other: whichever runs first sets its flag and
		// messages the user interface once.
		if (!m_gameOver && !m_endOfLevel) {
			m_gameOver = true;
			m_userInterface.SendMessage("GameOver");
		}
	}
	
	//---------------------------------
	
	void EndOfLevel()
	{
		if (!m_endOfLevel && !m_gameOver) {
			m_endOfLevel = true;
			m_userInterface.SendMessage("EndOfLevel");
		}
	}
	
	//---------------------------------
	
	public void ClearLevel()
	{
		// Clear persistent memory
		
		m_cloudInstances.Clear();
		// Only objects under m_levelRoot are destroyed. The player instance and effects spawned
		// without a parent survive, and SpawnPlayer later replaces the player. The optimizer and
		// both respawn lists are emptied too.
		m_platInstances.Clear();
		m_teleInstances.Clear();
		
		m_newBonuses.Clear();
		m_bgObj.Clear();
		
		// Clear level

		Destroy(m_levelRoot.gameObject);

		OptimizerClear();

		m_respawnListEntities.Clear();
		m_respawnListTiles.Clear();
	}
	
	//---------------------------------
	
	public void ReloadLevel()
	{
		// Rebuilds the level without a new player and restarts the water. It then resets this
		// attempt's points, gems, stars, keys and stamp flag, and spawns the player at the last
		// position with effects. Setting m_restartPlayer to 0 cancels any pending countdown.
		ClearLevel();
		CreateCurrentLevel(false);
		
		m_waterSim = gameObject.GetComponent<WaterSim>();
		
		if (m_waterSim && !m_waterSim.StartWater(this)) {
			m_waterSim = null;
		}
		
		m_isStampCollectedInGame = false;
		m_pointsCounter = 0;
		m_gemsCounter = 0;
		m_starsTaken = 0;
		m_keysCounter = 0;

		m_gameOver = false;
		m_endOfLevel = false;
		
		m_bonusLifeActive = true;
		
		SpawnPlayer(m_lastPlayerPos, true);
		m_restartPlayer = 0.0f;
	}

	//---------------------------------
	
	public void SetLastCheckpoint(ControlCheckpoint ctrlCheckpoint)
	{
	    // The previous checkpoint rejoins the optimizer and the new one leaves it, so only the
	    // current checkpoint stays active out of view. Its position becomes the respawn point.
	    if (m_lastCheckpoint != null)
		{
			OptimizerAdd(m_lastCheckpoint.gameObject);
		}

		m_lastCheckpoint = ctrlCheckpoint;
		m_lastPlayerPos = ctrlCheckpoint.transform.position;
		m_checkpointCounter++;

		OptimizerDel(m_lastCheckpoint.gameObject);
	}
	
	public void SpawnPlayer(Vector3 playerPos, bool doFX)
	{
		// Spawn sequence: projectiles are removed along with their respawn entries, and any boss
		// fight is cancelled. Teleports, clouds and platforms are then re-enabled, and the
		// checkpoint plays its spawn before the old player is replaced.
		RemoveAllEntities<ControlProjectile>(true, m_entitiesRoot);
		
		// CANCEL BOSS FIGHT IF ALREADY
		CancelBossFight();
		
		m_teleportsEnabled = true;
		
		foreach (ControlCloud cloud in m_cloudInstances)
		{
			cloud.enabled = true;
			cloud.EnableCloud();
			cloud.Respawn();
		}
		
		foreach (ControlPlat plat in m_platInstances)
		{
			plat.enabled = true;
			plat.EnablePlat();
		}
		
		if (m_lastCheckpoint != null)
		{
			m_lastCheckpoint.CheckpointSpawn();
		}
		
		if (m_playerInstance != null) {
			Destroy(m_playerInstance.gameObject);
			m_playerInstance = null;
		}
		
		// The new player is registered with the optimizer. With doFX, level music resumes after a
		// 0.65 s mute unless the boss was beaten, and a spawn sound and a 5-second effect play.
		m_playerInstance = ((Transform)Instantiate(m_playerSuit, playerPos, Quaternion.identity)).GetComponent<ControlPlayer>();
		m_playerInstance.m_isDead = false;

		OptimizerAdd(m_playerInstance.gameObject);
		
		if (doFX && m_spawnPlayerFX != null) {
			
			if(!m_bossFightWon)
			{
				m_sound.m_songType = SongType.Level;
				m_sound.m_songMuteTimer = 0.65f;
			}
			
			SoundMan.Play(m_sound.m_checkpointSpawn, playerPos);
			
			Transform FXInstance = (Transform)Instantiate(m_spawnPlayerFX, playerPos + new Vector3(0,0,-1), Quaternion.identity);
			Destroy(FXInstance.gameObject, 5.0f);
		}
		
		// Tiles respawn which are still alive
		for (int y = 0; y < m_gridH; y++) {
			// Living tiles are reset first. Then each queued dead tile clears its space: any
			// ControlBase within 0.45 of its centre dies in cleanup mode before the tile respawns.
			for (int x = 0; x < m_gridW; x++) {
				if(m_grid[y,x] != null)
				{
					m_grid[y,x].Respawn();
				}
			}
		}
		
		// Respawn tiles which are dead
		foreach (GridTile tile in m_respawnListTiles) {
			int killCount = 0;
			Collider[] hitColliders = Physics.OverlapSphere(tile.m_gridPos.GridToVector3(), 0.45f, 0x00608301);
			foreach (Collider c in hitColliders)
			{
				ControlBase cb = c.GetComponent<ControlBase>();
				if (cb)
				{
					killCount += cb.Die(DieMode.Cleanup, this);
				}
			}
			tile.Respawn();
		}
		// The queue is emptied so each dead tile is respawned only once.
		m_respawnListTiles.Clear();
		
		// Respawn all entities in the Respawn List
		foreach (RespawnEntity a in m_respawnListEntities)
		{
			// Every respawn entry gets a new instance. AddToRespawnListEntities finds the same
			// entry, destroys the previous instance and stores the new one; it changes only the
			// entry and not the list, so this foreach stays valid.
			GameObject currInstance = ((Transform)Instantiate(a.m_prefab, a.m_initPos, Quaternion.identity)).gameObject;
			
			AddToRespawnListEntities(currInstance.transform, a.m_prefab, a.m_initPos);
			
			if (m_spawnPlayerFX != null)
			{
				Transform FXInstance = (Transform)Instantiate(m_spawnPlayerFX, a.m_initPos + new Vector3(0,0,-1), Quaternion.identity);
				Destroy(FXInstance.gameObject, 5.0f);
			}
			
			if (currInstance.GetComponent<ControlBonusFlower>())
			{
				currInstance.GetComponent<ControlBonusFlower>().MakeFlowerReady();
			}
			
			currInstance.transform.parent = m_entitiesRoot.transform;
			
			OptimizerAdd(currInstance);
		}
	}
	
	public void RespawnPlayer()
	{
		// Challenges in FreeFall or RainbowFlower mode restart the whole level instead of
		// returning to the last checkpoint.
		if (g_AllLevels.GetGameMode() == GameMode.Challenge && g_AllChallenges.GetSelChallengeBase() != null) {
			if (g_AllChallenges.GetSelChallengeBase().m_challengeMode == ChallengeMode.FreeFall || g_AllChallenges.GetSelChallengeBase().m_challengeMode == ChallengeMode.RainbowFlower)
			{
				ReloadLevel();
				return;
			}
		}
		
		SpawnPlayer(m_lastPlayerPos, true);
	}
	
	//---------------------------------
	
	public virtual void Update()
	{
		// Runs once per rendered frame; the cutscene machine and the camera run in FixedUpdate
		// instead.
		float dt = Time.deltaTime;
		
		if (m_restartPlayer > 0.0f)
		{
			m_restartPlayer -= Time.deltaTime;
			
			if (m_restartPlayer <= 0) {
				// Lives are checked only when the countdown crosses zero, and rumble is stopped
				// either way.
				if (m_lifeCur == 0)
				{
					GameOver();
				}
				else
				{
					RespawnPlayer();
				}
				
				m_camRumbleAmountLF = 0.0f;
				m_camRumbleAmountHF = 0.0f;
			}
		}
		
		// Each background's tint eases toward its stored color at rate 2 through
		// InterpolColorWithTime. During a boss fight the target is a quarter of its red, green and
		// blue, with alpha kept.
		foreach (BgObjData bOD in m_bgObj) {
			bOD.m_gameObject.GetComponent<Renderer>().material.SetColor("_Color",
			                                                            g_Misc.InterpolColorWithTime(bOD.m_gameObject.GetComponent<Renderer>().material.GetColor("_Color"),
			                                                                                         (!m_inBossFight) ? bOD.m_color : new Color(bOD.m_color.r * 0.25f, bOD.m_color.g * 0.25f, bOD.m_color.b * 0.25f, bOD.m_color.a), 2.0f));
		}
		// Wait for the earthquake
		if (m_giveStarTimer > 0)
		{
			// Stop water
			if (m_waterSim)
			{
				// While the star timer runs, the water drains at the bottom every frame. When the
				// timer expires, a golden star numbered with the next m_starsTotal is pushed
				// upward with a relative force of 2400, and the level-done sound plays.
				m_waterSim.DrainWaterAtBottom();
			}
			
			m_giveStarTimer -= dt;
			
			if (m_giveStarTimer <= 0)
			{
				Transform gStarInstance = (Transform)Instantiate(m_bonusStarGolden, m_giveStarPos, Quaternion.identity);
				OptimizerAdd(gStarInstance.gameObject);
				gStarInstance.GetComponent<ControlBonusStar>().m_starNum = m_starsTotal;
				m_starsTotal++;
				gStarInstance.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0, 2400, 0));
				SoundMan.Play(m_sound.m_levelDone, m_giveStarPos);
			}
		}

		// Add to distance counter
		if (m_playerInstance != null && m_playerInstance.m_visual != null && !m_playerInstance.m_isDead && m_cutsceneState == CutsceneState.None && !m_endOfLevelActivated)
		{
			m_matchTime += dt;

			int count = m_distanceCounter;
			// Distance only grows: it becomes the larger of the old value and |y| + offset,
			// truncated to int. Example: counter 40, player y -43.7 and offset 0 give 43, and the
			// gain of 3 is credited to the current gadget's slot.
			m_distanceCounter = (int)Mathf.Max(m_distanceCounter, Mathf.Abs(m_playerInstance.m_visual.position.y) + m_distanceOffset);
			int addCount      = m_distanceCounter - count;
			m_distanceCounterPerSuit[(int)g_Globals.m_gadget] += addCount;
		}
	}
	
	//---------------------------------
	
	public void EnterCutsceneState(CutsceneState newState)
	{
		// Already there
		if (newState == m_cutsceneState) {
			// Entering the current state again is ignored, so a state's entry effects run only on
			// a real change. The timer and camera settings for each state are set here; the
			// transitions live in UpdateCutsceneState.
			return;
		}
		
		LeaveCutsceneState(newState);
		m_cutsceneState = newState;
		m_cutsceneCurTime = 0.0f;
		
		switch (m_cutsceneState)
		{
			//-------------------------------
			// CS1 - INITIAL CUTSCENE
			//-------------------------------

			// Fixed Position
			case CutsceneState.C1_Stay: {
				// Opening sequence: C1_Stay holds the first camera take for 1.5 s and opens the
				// top backdrop. C1_Dig lasts up to 2 s. C1_Fall releases the camera, starts the
				// music and plays the spawn sound, and lasts until landing or 2 s.
				m_camTake = m_cutsceneCamTake1;
				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 1.5f;
				
				if (m_bgTopInstance && m_bgTopInstance.GetComponent<Animation>()) {
					m_bgTopInstance.GetComponent<Animation>().Play("Open");
				}

				m_cutsceneVignette.PlayVignette(0, false);
				
			} break;
			
			case CutsceneState.C1_Dig: {
				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 2.0f;
			} break;

			// Smoothly goes back to the player in the air
			case CutsceneState.C1_Fall: {

				m_cutsceneCamSpeed = 4.0f;
				
				// Enable Current Mode Music
				m_sound.m_songType = SongType.Level;
				m_sound.m_songMuteTimer = 0.65f;

				m_camTake = null;

				// Play spawn FX
				SoundMan.Play(m_sound.m_checkpointSpawn, transform.position);

				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 2.0f;

			} break;

			//-------------------------------
			// CS2 - ENDING CUTSCENE
			//-------------------------------
			
			// Enter the end zone
			case CutsceneState.C2_Move: {
				// Ending sequence: C2_Move switches to the second take for 0.5 s, C2_Dig enables
				// the ending object's timer for 1 s, and C2_Open opens the door for 0.5 s. C2_End
				// then waits 0.5 s, and C2_Wait reports the end of the level.
				m_sound.m_songType = SongType.None;

				m_cutsceneCamSpeed = 2.0f;

				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 0.5f;
				
				// Animate Vignetting
				m_cutsceneVignette.PlayVignette(1, true);
				
				SoundMan.Play(m_sound.m_endOfLevel, transform.position);
				m_camTake = m_cutsceneCamTake2;
			} break;

			case CutsceneState.C2_Dig: {
				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 1.0f;

				// The timer component is optional, but m_cutsceneEndingObj itself is dereferenced,
				// so it must be assigned for levels that reach this state.
				AnimActivateWithTimer ai = m_cutsceneEndingObj.GetComponent<AnimActivateWithTimer>();
				if (ai) {
					ai.enabled = true;
				}
			} break;
			
			case CutsceneState.C2_Open: {
				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 0.5f;
				
				if (m_bgBotDoorInstance && m_bgBotDoorInstance.GetComponent<Animation>()) {
					m_bgBotDoorInstance.GetComponent<Animation>().Play("Open");
				}
			} break;
			
			case CutsceneState.C2_End: {
				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 0.5f;
			} break;

			case CutsceneState.C2_Wait: {
				m_camZoomTimer = 0.01f;
				EndOfLevel();
			} break;

			//-------------------------------
			
			//-------------------------------
			// CS3 - VICTORY CUTSCENE
			//-------------------------------
			
			case CutsceneState.C3_Victory: {
				// Victory centres the camera one unit above the player. The victory animation
				// plays now if the player is grounded, otherwise on landing through m_playVictory.
				// After 2 s the state moves to C3_Wait, which reports the end of the level.
				m_sound.m_songType = SongType.None;
				
				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 2.0f;
				
				if (m_playerInstance != null) {
					m_camTarget = m_playerInstance.gameObject;
					m_camTargetDelta = new Vector3(0, 1, 0);
				}
				
				SoundMan.Play(m_sound.m_endOfLevel, transform.position);
				
				if (m_playerInstance != null) {
					if (m_playerInstance.m_onGround) {
						m_playerInstance.PlayVictory();
					}
					else {
						m_playerInstance.m_playVictory = true;
					}
				}
				
				// Animate Vignetting
				m_cutsceneVignette.PlayVignette(2, true);
			} break;
			
			case CutsceneState.C3_Wait: {
				m_camZoomTimer = 0.01f;
				EndOfLevel();
			} break;
			
			//-------------------------------
			// CS4 - BOSS FIGHT
			//-------------------------------

			case CutsceneState.C4_WaitPlayer: {
				// Boss intro: a 1.5 s wait, then the boss focus shot for m_cutsceneFocusBossTime,
				// then 1 s on the boss, then a return to the player. The return ends on the next
				// fixed step, because C4_FocusPlayer's update leaves at once.
				m_camZoomTimer = 0.01f;
				m_cutsceneCamSpeed = 4.0f;
				m_cutsceneTimer = 1.5f;
			} break;
			
			case CutsceneState.C4_FocusBoss: {
				// Boss tiles respawn here, so each intro or continue restores the arena.
				foreach (GridTile tile in m_bossTiles) {
					tile.Respawn();
				}

				m_cutsceneCamSpeed = 0.5f;
				m_camZoomTimer = 0.01f;

				if (m_bossFight.m_bossCharacter != null && m_bossFight.m_bossCharacter.gameObject != null) {
					m_camTarget = m_bossFight.m_bossCharacter.gameObject;
					m_camTargetDelta = m_bossFight.m_bossFocusDeltaPos;
				}
				
				m_cutsceneTimer = m_cutsceneFocusBossTime;
				
				// The player is turned to face the boss: direction 1 when standing to its left, -1
				// otherwise.
				if (m_playerInstance != null && m_bossFight.m_bossCharacter != null) {
					Vector3 playerPos = m_playerInstance.transform.position;
					
					if (playerPos.x < m_bossFight.m_bossCharacter.transform.position.x) {
						m_playerInstance.m_dir = 1;
					}
					else {
						m_playerInstance.m_dir = -1;
					}
				}
				
				// The HUD is hidden and the boss HUD shown only on the first intro, not after
				// ContinueBossFight.
				if (!m_continuedBossFight)
				{
					m_userInterface.SendMessage("HideInGameHUD");
				}
				
			} break;
				
			case CutsceneState.C4_WaitBoss: {
				m_camZoomTimer = 0.01f;
				
				m_cutsceneTimer = 1.0f;
			} break;
				
			case CutsceneState.C4_FocusPlayer: {
				m_cutsceneCamSpeed = 0.5f;
				m_camZoomTimer = 0.01f;

				m_camTarget = null;
				
				m_cutsceneTimer = 2.0f;
				
				if (!m_continuedBossFight)
				{
					m_userInterface.SendMessage("ShowBossHUD");
				}
				
			} break;
				
			//-------------------------------
			// CE - ENDLESS MODE
			//-------------------------------
			
			case CutsceneState.CE1_EndlessStart: {
				m_cutsceneCamSpeed = 2.0f;
				m_camTake = null;
			
				// Music and the spawn sound start only on the first endless start. Loops from
				// CE2_EndlessEnd set m_restarted and skip them.
				if (!m_restarted) {
					// Enable Current Mode Music
					m_sound.m_songType = SongType.Level;
					m_sound.m_songMuteTimer = 0.65f;
					
					// Play spawn FX
					SoundMan.Play(m_sound.m_checkpointSpawn, transform.position);
				}
				
				m_camZoomTimer = 0.01f;
				m_cutsceneTimer = 1.5f;
				m_cutsceneVignette.PlayVignette(4, false);
			} break;
				
			// The endless end cutscene uses a 0.5 s zoom timer instead of 0.01 and loops back to
			// CE1_EndlessStart after 1.5 s.
			case CutsceneState.CE2_EndlessEnd: {
				m_cutsceneCamSpeed = 2.0f;
				m_camTake = null;
				m_camZoomTimer = 0.5f;
				m_cutsceneTimer = 1.5f;
				m_cutsceneVignette.PlayVignette(3, false);
			} break;
		}
	}
	
	//-------------------------------
	
	public void LeaveCutsceneState(CutsceneState nextState)
	{
	}
	
	//-------------------------------
	
	void UpdateCutsceneState(float dt)
	{
		// Called every fixed step with the fixed delta. Most states rewrite m_camZoomTimer to
		// 0.01, so the UpdateCamera that follows in the same step still sees it positive and keeps
		// fast mode on.
		m_cutsceneTimer -= dt;
		m_cutsceneCurTime += dt;
		
		switch (m_cutsceneState) {
			
			//-------------------------------
			// CS1 - INITIAL CUTSCENE
			//-------------------------------

			case CutsceneState.C1_Stay: {
				m_camZoomTimer = 0.01f;
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C1_Dig);
				}
			} break;
			
			case CutsceneState.C1_Dig: {
				m_camZoomTimer = 0.01f;
				// Digging ends early once the player leaves the ground, and the fall ends early on
				// landing.
				if (m_cutsceneTimer <= 0.0f || (m_playerInstance && !m_playerInstance.m_onGround)) {
					EnterCutsceneState(CutsceneState.C1_Fall);
				}
			} break;
			
			case CutsceneState.C1_Fall: {
				m_camZoomTimer = 0.01f;
				if (m_cutsceneTimer <= 0.0f || (m_playerInstance && m_playerInstance.m_onGround)) {
					EnterCutsceneState(CutsceneState.None);
				}
			} break;
			
			//-------------------------------
			// CS2 - ENDING CUTSCENE
			//-------------------------------

			case CutsceneState.C2_Move: {
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C2_Dig);
				}
			} break;
			
			case CutsceneState.C2_Dig: {
				m_camZoomTimer = 0.01f;
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C2_Open);
				}
			} break;

			case CutsceneState.C2_Open: {
				m_camZoomTimer = 0.01f;
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C2_End);
				}
			} break;

			case CutsceneState.C2_End: {
				m_camZoomTimer = 0.01f;
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C2_Wait);
				}
			} break;
			
			// Wait states have no timed exit in this method.
			case CutsceneState.C2_Wait: {
				m_camZoomTimer = 0.01f;
			} break;

			//-------------------------------
			
			//-------------------------------
			// CS3 - VICTORY CUTSCENE
			//-------------------------------
			
			case CutsceneState.C3_Victory: {
				m_camZoomTimer = 0.01f;
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C3_Wait);
				}
			} break;
			
			case CutsceneState.C3_Wait: {
				m_camZoomTimer = 0.01f;
			} break;

			//-------------------------------
			// CS4 - BOSS FIGHT
			//-------------------------------

			case CutsceneState.C4_WaitPlayer: {
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C4_FocusBoss);
				}
				
				// With the Wings gadget, the player's flying flag is cleared on every step of the
				// wait.
				if (g_Globals.m_gadget == Gadget.Wings && m_playerInstance) {
					m_playerInstance.m_isFlying = false;
				}
			} break;
	
			case CutsceneState.C4_FocusBoss: {
				m_camZoomTimer = 0.01f;
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C4_WaitBoss);
				}
			} break;
				
			case CutsceneState.C4_WaitBoss: {
				m_camZoomTimer = 0.01f;
				if (m_cutsceneTimer <= 0.0f) {
					EnterCutsceneState(CutsceneState.C4_FocusPlayer);
				}
			} break;
				
			case CutsceneState.C4_FocusPlayer: {
				m_camZoomTimer = 0.01f;
				// There is no timer check here, so C4_FocusPlayer returns control on the first
				// update after it is entered.
				EnterCutsceneState(CutsceneState.None);
			} break;
					
			//-------------------------------
			// CE - ENDLESS MODE
			//-------------------------------
				
			case CutsceneState.CE1_EndlessStart: {
				m_camZoomTimer = 0.01f;
				// The endless start ends on landing or after 1.5 s, whichever comes first.
				if (m_cutsceneTimer <= 0.0f || (m_playerInstance && m_playerInstance.m_onGround)) {
					EnterCutsceneState(CutsceneState.None);
				}
			} break;
				
			case CutsceneState.CE2_EndlessEnd: {
				m_camZoomTimer = 0.01f;
				
				if (m_cutsceneTimer <= 0.0f) {
					m_restarted = true;
					EnterCutsceneState(CutsceneState.CE1_EndlessStart);
				}
			} break;
		}
	}
	
	public virtual void LateUpdate()
	{
		// Any number of water changes in one frame produce a single dig sound here, after all
		// updates have run.
		if (m_waterFlowSound)
		{
			m_waterFlowSound = false;
			SoundMan.Play(m_sound.m_waterDig, transform.position);
		}
	}

	//---------------------------------
	
	void UpdateCamera(float dt)
	{
		// Room offsets: the room whose first separator is at or above the player's y and whose
		// next separator is at or below it supplies the line and zoom deltas. Both stay 0 during
		// the last second of a restart countdown, after game over, or with no player.
		int deltaHeight = 0;
		int deltaZoom = 0;
		
		if (m_playerInstance != null && !m_gameOver) {
			if (m_restartPlayer <= 0.0f || m_restartPlayer > 1.0f) {
				for (int i = 0; i < (m_optPos.Count - 1); i++) {
					RoomSeparator roomCur = (RoomSeparator) m_optPos[i];
					RoomSeparator roomNext = (RoomSeparator) m_optPos[i + 1];

					if (m_playerInstance.transform.position.y <= roomCur.m_worldPos.y && m_playerInstance.transform.position.y >= roomNext.m_worldPos.y) {
						deltaHeight = roomCur.m_deltaLines;
						deltaZoom = roomCur.m_deltaZoom;
						break;
					}
				}

			}
		}
		
		// Fast mode applies while the zoom timer runs or a target is forced: the camera looks at
		// its focus point and uses the narrow field of view.
		bool fastCam = (m_camZoomTimer > 0 || m_camTarget != null) ? true : false;
		
		if (m_firstCamUpdate) {
			m_camRumbleAmountLF = 0.0f;
			m_camRumbleAmountHF = 0.0f;
		}
		
		// Update earthquake
		Vector2 rumbleOffset = Vector2.zero;
		
		if (m_camRumbleAmountLF != 0.0f || m_camRumbleAmountHF != 0.0f) {
			// Perlin samples minus 0.5 centre the shake on zero. At the cap of 2, the low band
			// moves up to about ±0.3 and the high band ±0.15 on each axis.
			rumbleOffset.x = (Mathf.PerlinNoise(m_camRumbleTimerLF, 0) - 0.5f) * 0.30f * m_camRumbleAmountLF +
					 		(Mathf.PerlinNoise(m_camRumbleTimerHF, 0) - 0.5f) * 0.15f * m_camRumbleAmountHF;
			rumbleOffset.y = (Mathf.PerlinNoise(0, m_camRumbleTimerLF) - 0.5f) * 0.30f * m_camRumbleAmountLF +
							(Mathf.PerlinNoise(0, m_camRumbleTimerHF) - 0.5f) * 0.15f * m_camRumbleAmountHF;
		}
		
		//-----------------
		
		Vector3 pos;
		Vector3 posTarget;
		
		// Focus point: a forced target plus its delta if there is one; otherwise the player, or
		// the object the player is snapped to; otherwise the last player position, followed at
		// double speed.
		float camSpeed = (m_cutsceneState == CutsceneState.None) ? m_camSpeed : m_cutsceneCamSpeed;

		if (m_camTarget == null) {
			if (m_playerInstance != null && !m_gameOver && (m_restartPlayer <= 0.0f || m_restartPlayer > 1.0f)) {
				pos = (m_playerInstance.m_snapObject != null) ? m_playerInstance.m_snapObject.transform.position : m_playerInstance.transform.position;
			}
			else {
				pos = m_lastPlayerPos;
				camSpeed *= 2;
			}
		}
		else {
			pos = m_camTarget.transform.position + m_camTargetDelta;			
		}
	
		// The target keeps m_camPos.x, so that coordinate never changes. Its y sits m_camDistY
		// below the focus plus the room's line offset, and its z stays at -25 - m_camDistZ.
		// Example: focus y -30, m_camDistY 1.5 and delta 2 give -29.5.
		posTarget = new Vector3(m_camPos.x, pos.y - m_camDistY + deltaHeight, -25 - m_camDistZ);
		
		// Without a forced target, both focus and target are kept no lower than -m_gridH + 5. The
		// target never rises above y = 0.
		float bottomY = -m_gridH + 5;
		if (pos.y < bottomY && m_camTarget == null) {
			pos = new Vector3(pos.x, bottomY, pos.z);
		}
		if (posTarget.y < bottomY && m_camTarget == null) {
			posTarget = new Vector3(posTarget.x, bottomY, posTarget.z);
		}
		// Block camera from moving up.
		if(posTarget.y > 0) {
			posTarget = new Vector3(posTarget.x, 0, posTarget.z);
		}
		
		float interpolVal;
		if (!m_firstCamUpdate) {
			// Position eases through a fixed-time helper and rotation through a Lerp by dt *
			// speed; the first update snaps both.
			m_camPos = g_Misc.InterpolVector3WithFixedTime(m_camPos, posTarget, camSpeed, out interpolVal);
		}
		else {
			m_camPos = posTarget;
		}
		
		Quaternion rotTarget = (fastCam) ? Quaternion.LookRotation(pos - m_camPos) : Quaternion.Euler(m_camAngleX, 0, 0);
		m_camRot = (!m_firstCamUpdate) ? Quaternion.Lerp(m_camRot, rotTarget, dt * camSpeed) : rotTarget;
		
		// A camera take overrides the follow pose, easing toward it at rate 3 and arming a
		// one-second blend. After the take clears, m_camTakeTransition counts down so the camera
		// slides from the held pose back to the follow pose.
		if (m_camTake != null) {
			if (!m_firstCamUpdate) {
				Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, m_camTake.position, dt * 3);
				Camera.main.transform.rotation = Quaternion.Lerp(Camera.main.transform.rotation, m_camTake.rotation, dt * 3);
			}
			else {
				Camera.main.transform.position = m_camTake.position;
				Camera.main.transform.rotation = m_camTake.rotation;
			}

			m_camTakeTransition = 1.0f;
		}
		else if (m_camTakeTransition <= 0.0f) {
			Camera.main.transform.position = m_camPos;
			Camera.main.transform.rotation = m_camRot;
		}
		else {
			Camera.main.transform.position = Vector3.Lerp(m_camPos, Camera.main.transform.position, m_camTakeTransition);
			Camera.main.transform.rotation = Quaternion.Lerp(m_camRot, Camera.main.transform.rotation, m_camTakeTransition);
			m_camTakeTransition -= dt;
		}
		
		// The caps apply to the stored amounts; the offset above was already computed from this
		// update's values.
		if (m_camRumbleAmountHF > 2) {
			m_camRumbleAmountHF = 2;
		}
		
		if (m_camRumbleAmountLF > 2) {
			m_camRumbleAmountLF = 2;
		}
		
		Camera.main.transform.position += Camera.main.transform.right * rumbleOffset.x + Camera.main.transform.up * rumbleOffset.y;

		// Field of view is 20 in fast mode or 30 otherwise, minus 2 per zoom step, scaled by
		// GetCameraInGameMultiplierFOV. It drops by up to 2 more as the player's super charge
		// fills. Example: normal mode, zoom 1, multiplier 1 and half charge give 27.
		float fovTarget = ((fastCam) ? 20.0f : 30.0f) - (deltaZoom * 2);
		fovTarget *= UIAppleFixer.GetCameraInGameMultiplierFOV();
		
		if(m_playerInstance != null)
		{
			fovTarget -= 2.0f*Mathf.Clamp01(m_playerInstance.m_superTimer/m_playerInstance.m_superChargeTime);
		}

		Camera.main.fieldOfView = (!m_firstCamUpdate) ? g_Misc.InterpolRealWithFixedTime(Camera.main.fieldOfView, fovTarget, 2.0f) : fovTarget;

		// Noise timers advance at 5 and 20 per second. The earthquake sound plays while the low
		// band exceeds 0.1, and both bands decay toward zero.
		m_camRumbleTimerLF += dt * 5;
		m_camRumbleTimerHF += dt * 20;
		
		m_sound.m_sndEarthquake = (m_camRumbleAmountLF > 0.1f) ? true : false;
		m_camRumbleAmountLF -= dt;
		if (m_camRumbleAmountLF < 0.0) {
			m_camRumbleAmountLF = 0.0f;
		}
		
		m_camRumbleAmountHF -= dt * 2;
		if (m_camRumbleAmountHF < 0.0) {
			m_camRumbleAmountHF = 0.0f;
		}
		
		// The zoom timer stops counting down after game over, so fast mode stays as it was.
		if (!m_gameOver) {
			m_camZoomTimer -= dt;
			
			if (m_camZoomTimer < 0.0f) {
				m_camZoomTimer = 0.0f;
			}
		}

		m_firstCamUpdate = false;

		// The optimizer runs right after the camera moves, so object activation follows the
		// camera's current view.
		OptimizerUpdate();
	}
	
	//-------------------------------
	
	public virtual void FixedUpdate()
	{
		// Fixed step order: cutscene transitions, then the camera, then queued bonuses, then tile
		// updates, then removal of dead tiles.
		UpdateCutsceneState(Time.fixedDeltaTime);
		
		UpdateCamera(Time.fixedDeltaTime);
		
		for (int i = 0; i < m_newBonuses.Count; i++) {
			NewBonus bn = (NewBonus)m_newBonuses[i];
			GameObject bonusInstance = ((Transform)Instantiate(bn.m_bonusPrefab, bn.m_pos, Quaternion.identity)).gameObject;
			
			// A star number of 0 or more is copied onto the star. Orb entries mark their
			// ControlBonus when the instance has one.
			if (bn.m_bonusStarNum >= 0)
			{
				ControlBonusStar star = bonusInstance.GetComponent<ControlBonusStar>();
				star.m_starNum = bn.m_bonusStarNum;
			}
			
			if (bn.m_isOrb) {
				ControlBonus bonus = bonusInstance.GetComponent<ControlBonus>();
				if (bonus != null) {
					bonus.m_isOrb = true;
				}
			}
			
			bonusInstance.transform.parent = m_entitiesRoot.transform;
			
			OptimizerAdd(bonusInstance);
			
			SoundMan.Play(m_sound.m_bonusDiscover, bn.m_pos);
		}
		
		m_newBonuses.Clear();
		
		// Tiles update from the last row up to row 0. Dead tiles are destroyed in a separate pass,
		// so no tile disappears while others are still updating in this step.
		for (int y = (m_gridH - 1); y >= 0; y--) {
			for (int x = 0; x < m_gridW; x++) {
				if (m_grid[y, x] != null) {
					m_grid[y, x].Update();
				}
			}
		}
		
		for (int y = 0; y < m_gridH; y++) {
			for (int x = 0; x < m_gridW; x++) {
				if (m_grid[y, x] != null && m_grid[y, x].m_alive == false) {
					m_grid[y, x].Destroy();
				}
			}
		}
	}
	
	//------------------------------
	// Ice Super Destroy
	//------------------------------
	
	public void DestroySuperIce()
	{
		// Explodes every super ice stone under the scenery root, removing each one from the
		// optimizer before its tile explodes.
		ControlStone[] stones = m_sceneryRoot.GetComponentsInChildren<ControlStone>();
		Console.Log(stones+" - e o tamanho: " +stones.Length);
		foreach (ControlStone stone in stones)
		{
			if (stone.m_tile is GridTileIce && ((GridTileIce)stone.m_tile).m_isSuperIce)
			{
				OptimizerDel(stone.gameObject);
				stone.m_tile.DoExplode();
			}
			
		}
	}


}
