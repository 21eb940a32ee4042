/*
 * Builds and runs the endless mode. SelectCurrentLevel stitches a begin piece, random suit blocks
 * with glue pieces around them and an ender into one combined LevelData within a row budget, then
 * spawns suit pickups and chests from its tile codes. EndOfLevelActivated arms a short timer that
 * Update counts down to LoadNextLevel, which raises the static difficulty, clears the level and
 * regenerates it along with its backgrounds and record tabs. Start sorts the block lists by
 * difficulty so that BlockInfo can turn a difficulty value into an index range. Update also feeds
 * two ring buffers used for distance and gem achievements.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GridWorldEndless : GridWorld {

	public Transform m_bonusSuitPower;
	public Transform[] m_endOfLevelBonus;
	/// <summary>
	/// Counts chests spawned since Start; used modulo m_endOfLevelBonus.Length to cycle the chest
	/// prefabs, and not reset between generated levels.
	/// </summary>
	internal int m_endOfLevelBonusIndex = 0;

	public Texture2D m_worldBackground;
	public Vector3 m_worldBackgroundPosition;
	public Vector2 m_worldBackgroundSize;
	public bool m_worldBackgroundIsAdditive;

	/// <summary>
	/// Upper limit on how many suit blocks one generated level tries to add; the size budget below
	/// can stop the loop earlier.
	/// </summary>
	public int m_numberOfBlocks;

	/// <summary>
	/// Budget in scenery rows, summed from the height of every piece added, including the begin
	/// piece. It is checked before each block is picked, so the last block, glue or key piece can
	/// push the total past it.
	/// </summary>
	public int m_levelSizeBudget = 100;

	//start of public part
	[HideInInspector] public GridWorldEndlessTest m_testBlock;
	[HideInInspector] public GridWorldEndlessSettings m_settings;
	[HideInInspector] public Transform[] m_suits;
	[HideInInspector] public Gadget[] m_selectedSuits;
	//end of public part:
	
	public Transform[] m_endlessBackgrounds;
	private bool m_createdBackground = false;

	/// <summary>
	/// One random pick of a suit block: which suit, which index in that suit's sorted block list,
	/// and whether to mirror it.
	/// </summary>
	private struct BlockInfo{
		public Gadget m_selectedSuit;
		public int m_suitIndex;
		public int m_blockIndex;
		public bool m_inverted;
		
		public BlockInfo(bool canInvert, Gadget[] possibleSuits, float difficultyLevel, float difficultyWindow){
			if (possibleSuits != null){
				// Random.Range with ints excludes the upper bound, so any element of possibleSuits
				// can be chosen.
				m_selectedSuit = possibleSuits[UnityEngine.Random.Range(0, possibleSuits.Length)];
				m_suitIndex = (int)SuitsAssets.GetGadgetAlias(m_selectedSuit);
			}else{
				// With no suit list, picks a suit index from 0 to 7 and casts it straight to
				// Gadget.
				m_suitIndex = UnityEngine.Random.Range(0, 8);
				m_selectedSuit = (Gadget)m_suitIndex;
			}
			// Slides a window of width difficultyWindow across the sorted list as difficulty
			// rises. With difficulty 0.4 and window 0.5, min is 0.2 and max is 0.7; with 11 blocks
			// the range is round(0.2*10)=2 up to round(0.7*11)=8 exclusive, so indexes 2 to 7. At
			// difficulty 1 the window covers the upper half of the list.
			float min = difficultyLevel * (1 - difficultyWindow);
			float max = min + difficultyWindow;
			m_blockIndex = UnityEngine.Random.Range((int)Mathf.Round(min * (g_AllLevels.m_endlessBlocks[m_suitIndex].Count - 1)), (int)Mathf.Round(max * (g_AllLevels.m_endlessBlocks[m_suitIndex].Count)));
			if (canInvert){
				// Coin flip for mirroring, used only when canInvert is set.
				m_inverted = UnityEngine.Random.Range(0, 2) == 0 ? false : true;
			}else{
				m_inverted = false;
			}
		}
	};

	/// <summary>
	/// Static, so it is shared by all instances and keeps its value across level loads; Start does
	/// not reset it. LoadNextLevel adds m_endlessDifficultyInc per level and caps it at 1.
	/// </summary>
	public static float m_endlessDifficultyLevel = 0f;
	public const float m_endlessDifficultyInc = 0.1f;
	public const float m_endlessDifficultyWindow = 0.5f;

	/// <summary>
	/// Seconds left before LoadNextLevel runs; values of zero or below mean no load is pending.
	/// </summary>
	private float m_nextLevelTimer = 0.0f;

	/// <summary>
	/// Suit of the previous block whose glue had no selectable extra suits; with m_canRepeatSuit it
	/// lets GenerateGlueBlock see two such blocks of the same suit in a row.
	/// </summary>
	private Gadget m_lastSortedSuit;
	private bool m_canRepeatSuit = false;

	private class TimeDist {
		public int m_dist;
		public float m_matchTime;
	};

	// achievements
	private const int m_twoMinutesEntries = 120;
	/// <summary>
	/// Ring buffer of distance samples, one per whole second of match time, so it covers the last
	/// 120 seconds.
	/// </summary>
	private int[] m_twoMinutesDist = new int[m_twoMinutesEntries];
	private int m_twoMinutesCount = 0;
	private int m_twoMinutesPrevTime = 0;

	private const int m_gemsSumEntries = 100;
	/// <summary>
	/// Ring buffer of gem counts, one per distance unit travelled, covering the last 100 units.
	/// </summary>
	private int[] m_gemsSumDist = new int[m_gemsSumEntries];
	private int m_gemsSumCount = 0;
	private int m_gemsSumPrevDist = 0;

	public Transform m_recordTabPrefab;
	private bool m_createRecordTabs = false;

	public override void Start(){
		Console.Log("START GRID WORLD ENDLESS");
		m_cubeFrozenWater = null;
		// Chest prefab cycling restarts from the first entry each time the world starts.
		m_endOfLevelBonusIndex = 0;
		m_testBlock = null;
		m_settings = null;
		// sort all block by difficulty
		if (true) {
			// blocks
			foreach(Gadget suit in Enum.GetValues(typeof(Gadget))) {
				if (g_AllLevels.m_endlessBlocks[(int)suit].Count > 0){
					// Ascending sort by m_difficulty, so low indexes hold the easiest blocks;
					// BlockInfo's difficulty window relies on this order. It runs before
					// base.Start.
					g_AllLevels.m_endlessBlocks[(int)suit].Sort(
						(LevelData levelA, LevelData levelB) => { return levelA.m_difficulty.CompareTo(levelB.m_difficulty); }
					);
				}
			}
			// glues
			if (g_AllLevels.m_endlessGlues[0].Count > 0){
				g_AllLevels.m_endlessBlocks[0].Sort(
					(LevelData levelA, LevelData levelB) => { return levelA.m_difficulty.CompareTo(levelB.m_difficulty); }
					);
			}
		}

		base.Start();

		CreateRecordTabs();
		// instantiate suits for quick load
		m_suits = new Transform[Enum.GetValues(typeof(Gadget)).Length];
		foreach(Gadget suit in Enum.GetValues(typeof(Gadget))) {
			SuitType type = g_SaveData.m_curPlayer.GetSuitType(suit);
			m_suits[(int)suit] = ((GameObject)Resources.Load("Suits/Player" + suit.ToString())).transform;
		}
		// Needs m_selectedSuits to be filled already (SelectCurrentLevel does this) and respawns
		// the player at the current position in one of those suits, with spawn effects.
		ChangePlayerSuit(m_selectedSuits[UnityEngine.Random.Range(0, m_selectedSuits.Length-1)], m_playerInstance.transform.position);
	}
	/// <summary>
	/// Returns false without doing anything if m_endOfLevelActivated is already set. Otherwise it
	/// starts the endless end cutscene, stops player flight and arms a 1.5 second timer; Update
	/// then calls LoadNextLevel.
	/// </summary>
	public override bool EndOfLevelActivated(){
		if (m_endOfLevelActivated){
			return false;
		}
		EnterCutsceneState( CutsceneState.CE2_EndlessEnd );
		if (m_playerInstance != null){
			ControlPlayer control = m_playerInstance.GetComponent<ControlPlayer>();
			if (control != null){
				control.m_isFlying = false;
			}
		}
		m_nextLevelTimer = 1.5f;
		return true;
	}

	/// <summary>
	/// Ensures a level piece keeps a lava marker before it is combined. If no tile in the liquid
	/// layer equals 87, the first tile equal to 0, scanning row by row, is set to 88. Pieces with
	/// no liquid layer, or with no zero tile, are left as they are.
	/// </summary>
	protected void ResetLavaFlag( LevelData block )
	{
		// before we move on, make sure that there is at least one lava tile that is active on this level
		LevelLayer liquid = block.GetLiquidLayer();
		if (liquid == null)
		{
			return;
		}
		
		bool foundLava = false;

		int lengthX = liquid.m_tiles.GetLength( 1 );
		int lengthY = liquid.m_tiles.GetLength( 0 );
		for (int y = 0; y < lengthY; y++)
		{
			for (int x = 0; x < lengthX; x++)
			{
				if (liquid.m_tiles[y, x] == 87)
				{
					foundLava = true;
					// Leaves only the inner loop, but foundLava stays true, so the fallback write
					// is still skipped.
					break;
				}
			}
		}

		// found lava will be false if we didn't find any lava in this level. then the dead lava flag goes on the first empty tile
		if (foundLava == false)
		{
			for (int y = 0; y < lengthY; y++)
			{
				for (int x = 0; x < lengthX; x++)
				{
					if ( liquid.m_tiles[y, x] == 0 )
					{
						liquid.m_tiles[y, x] = 88;
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Generates the endless level. The list is ordered top to bottom: the begin piece, then for
	/// each block an optional size glue and a suit glue in random order, the block, and a key glue
	/// if the block has a key, then the ender. size holds the running row total checked against
	/// m_levelSizeBudget.
	/// </summary>
	protected override void SelectCurrentLevel(){
		Console.Log("GridWorldEndless: SelectCurrentLevel");
		List<LevelData> finalLevel = new List<LevelData>();

		// Pick one of the beginnings
		finalLevel.Add( g_AllLevels.m_endlessBegin );
		int size = g_AllLevels.m_endlessBegin.GetSceneryLayer().m_height;

		g_AllLevels.SetGameMode( GameMode.Endless );

		// Add random glues and suits for the game mode
		LevelData newBlock = null;
		LevelData postGlue = null;
		bool testLevel = false;

		// Suits chosen for this run; BlockInfo draws block suits from this array and
		// GenerateGlueBlock filters glue power-ups against it.
		m_selectedSuits = g_SaveData.m_game.GetSelectedSuits().ToArray();

		SuitType suitType = g_SaveData.m_curPlayer.GetSuitType(g_Globals.m_gadget);
		m_playerSuit = ((GameObject)Resources.Load("Suits/Player" + g_Globals.m_gadget.ToString())).transform;
		if (m_selectedSuits != null){
			foreach (Gadget suit in m_selectedSuits){
				SuitType type = g_SaveData.m_curPlayer.GetSuitType(suit);
			}
		}

		// generate level
		if (testLevel && m_testBlock != null && m_testBlock.enabled){
			//Build test block
			newBlock = null;
			Gadget blockSuit = m_testBlock.m_suitName;
			if (g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)].Count <= m_testBlock.m_blockIndex ||
			    g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)][m_testBlock.m_blockIndex] == null) {
				Console.LogError("Test Block Error: Block Invalid index! Max index = " + (g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)].Count-1));
				Console.LogWarning("Loading Block Index" + (g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)].Count-1));
				newBlock = g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)][g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)].Count-1].GetCopy(m_testBlock.m_isInverted);
			}else{
				newBlock = g_AllLevels.m_endlessBlocks[(int)m_testBlock.m_suitName][m_testBlock.m_blockIndex].GetCopy( m_testBlock.m_isInverted);
			}
			newBlock.SetBlockID(1);

			//Check a pre glue
			if (m_testBlock.m_preGlue){
				LevelData preGlue = null;
				if (m_testBlock.m_preGlueIndex < g_AllLevels.m_endlessGlues[(int)(m_testBlock.m_preGlueType)].Count &&
				    g_AllLevels.m_endlessGlues[(int)(m_testBlock.m_preGlueType)][m_testBlock.m_preGlueIndex] != null) {

					preGlue = g_AllLevels.m_endlessGlues[(int)(m_testBlock.m_preGlueType)][m_testBlock.m_preGlueIndex].GetCopy();
					List<Gadget> possibleSuits = GetPossibleSuits( newBlock, blockSuit );
					List<Gadget> selectedSuits = new List<Gadget>();
					// Go trough selected suits that are avaliable and add them to the list of acceptable suits
					foreach (Gadget suit in m_selectedSuits){
						if (possibleSuits.Contains(suit)){
							selectedSuits.Add(suit);
						}
					}
					preGlue.SetSuitsPower(blockSuit, selectedSuits);
					finalLevel.Add(preGlue);
					size += preGlue.GetSceneryLayer().m_height;
				}else{
					Console.LogError("Test Block Error: Pre-Glue Invalid index!");
				}
			}

			//Add the three block
			if (newBlock != null){
				finalLevel.Add(newBlock);
				size += newBlock.GetSceneryLayer().m_height;
			}

			//Check for post glu
			if (m_testBlock.m_postGlue){
				LevelData postGlu = null;
				if (m_testBlock.m_postGlueIndex < g_AllLevels.m_endlessGlues[(int)(m_testBlock.m_postGlueType)].Count && g_AllLevels.m_endlessGlues[(int)(m_testBlock.m_postGlueType)][m_testBlock.m_postGlueIndex] != null) {
					postGlue = g_AllLevels.m_endlessGlues[(int)(m_testBlock.m_postGlueType)][m_testBlock.m_postGlueIndex].GetCopy();
					List<Gadget> possibleSuits =  GetPossibleSuits( newBlock, blockSuit );
					postGlue.SetSuitsPower(blockSuit, possibleSuits);
					
					finalLevel.Add(postGlue);
					size += postGlue.GetSceneryLayer().m_height;
				}else{
					Console.LogError("Test Block Error: Pos-Glue Invalid index!");
				}
			}
			
			// Add all sequencial blocks from the main index
			if (m_testBlock.m_getAll && g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)].Count > m_testBlock.m_blockIndex &&
			    g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)][m_testBlock.m_blockIndex] != null) {
				int index = m_testBlock.m_blockIndex + 1;
				int count = 0;
				while (index < g_AllLevels.m_endlessBlocks[(int)(m_testBlock.m_suitName)].Count){
					newBlock = g_AllLevels.m_endlessBlocks[(int)m_testBlock.m_suitName][index].GetCopy(m_testBlock.m_isInverted);
					newBlock.SetBlockID(index);
					LevelData noGlu = g_AllLevels.m_endlessGlues[1][0].GetCopy();//Emptu Glue
					noGlu.SetSuitsPower(blockSuit, null);
					finalLevel.Add(newBlock);
					size += newBlock.GetSceneryLayer().m_height;
					finalLevel.Add(noGlu);
					size += noGlu.GetSceneryLayer().m_height;
					if (count > 5){
						m_testBlock.m_blockIndex = index;
						break;
					}
					index++;
					count++;
				}
			}
		}else{
			LevelData glue = null;
			LevelData block = null;
			// Blocks already used in this level, checked to avoid repeating the same suit and
			// index pair.
			List<BlockInfo> finishedBlocks = new List<BlockInfo>();
			// Passed as the firstBlock argument of GenerateGlueBlock. Because it is always true
			// here, that method's early empty-glue return never fires from this loop.
			bool twiceSuitLock = true;

			for (int i = 0; i < m_numberOfBlocks; i++){
				//test for level size budget
				if ( size > m_levelSizeBudget ){
					break;
				}
				//pick a block
				BlockInfo selectedBlockInfo = new BlockInfo(true, m_selectedSuits, m_endlessDifficultyLevel, m_endlessDifficultyWindow);
				LevelData preGlu = null;
				bool preIsGlu = false;

				//Add variable glue part 1 (size)
				int suitIndex = 0;
				// Half the time a size glue from glue list 0 is drawn, with random mirroring.
				suitIndex = UnityEngine.Random.Range(0, 2) == 0 ? 0 : 1;
				if (suitIndex != 0){
					int gluIndex = UnityEngine.Random.Range(0, g_AllLevels.m_endlessGlues[0].Count);
					LevelData current = g_AllLevels.m_endlessGlues[0][gluIndex];
					preGlu = current.GetCopy( UnityEngine.Random.Range(0, 2) == 0 ? false : true );
					// Test if the size is out of budget
					if (size + preGlu.GetSceneryLayer().m_height > m_levelSizeBudget){
						// A size glue that would overflow the budget is dropped, but the block
						// that follows is still added.
						preGlu = null;
					}
					// Chooses whether the size glue goes before or after the suit glue.
					preIsGlu = (UnityEngine.Random.Range(0, 2) == 0) ? false : true;
				}


				// pick another block if a already selected one is chosen
				int couter = 0;
				// Rerolls on a duplicate pick. couter reaches 5 after five rerolls, so at most six
				// candidates are tried and the last one is accepted even if it repeats.
				while(true){
					//Test if the selected blocks have duplicates
					bool canAdd = true;
					foreach (BlockInfo info in finishedBlocks){
						if (info.m_blockIndex == selectedBlockInfo.m_blockIndex && info.m_suitIndex == selectedBlockInfo.m_suitIndex){
							canAdd = false;
						}
					}
					//When valid add the block to a list of previous blocks if it has 5 tries, add block anyway
					if (canAdd || couter > 4){
						finishedBlocks.Add(selectedBlockInfo);	
						break;
					}
					selectedBlockInfo = new BlockInfo(true, m_selectedSuits, m_endlessDifficultyLevel, m_endlessDifficultyWindow);
					couter ++;
				}

				// A suit with no blocks skips this slot; its pick is already recorded and any
				// drawn size glue is dropped.
				if (g_AllLevels.m_endlessBlocks[selectedBlockInfo.m_suitIndex].Count <= 0){
					continue;
				}
				block = g_AllLevels.m_endlessBlocks[selectedBlockInfo.m_suitIndex][selectedBlockInfo.m_blockIndex].GetCopy(selectedBlockInfo.m_inverted);
				// Block IDs start at i+1, suit glues are offset by m_numberOfBlocks, and key glues
				// by twice that.
				block.SetBlockID(i+1);
				glue = GenerateGlueBlock( block, selectedBlockInfo.m_selectedSuit, twiceSuitLock);
				if (glue != null){
					glue.SetBlockID(i+ m_numberOfBlocks);
				}

				//Add the pieces to the level
				if (preIsGlu){
					//check and add first glue from suit blocks
					if (preGlu != null){
						finalLevel.Add(preGlu);
						size += preGlu.GetSceneryLayer().m_height;
					}

					//add variable valid glue from inside suit section
					if (glue != null){
						finalLevel.Add(glue);
						size += glue.GetSceneryLayer().m_height;
					}
				}else{
					//add variable valid glue from inside suit section
					if (glue != null){
						finalLevel.Add(glue);
						size += glue.GetSceneryLayer().m_height;
					}

					//check and add first glue from suit blocks
					if (preGlu != null){
						finalLevel.Add(preGlu);
						size += preGlu.GetSceneryLayer().m_height;
					}
				}
				
				// add main block
				finalLevel.Add(block);
				size += block.GetSceneryLayer().m_height;

				// Key Test
				if (block.m_hasKey){
					// A block that contains a key is followed by a random, randomly mirrored piece
					// from glue list 4.
					int suitKeyIndex = UnityEngine.Random.Range(0, g_AllLevels.m_endlessGlues[4].Count);
					LevelData keyLevel = g_AllLevels.m_endlessGlues[4][suitKeyIndex];
					LevelData keyGlue = keyLevel.GetCopy(UnityEngine.Random.Range(0, 2) == 0 ? false : true);
					keyGlue.SetBlockID( i+m_numberOfBlocks*2); //unique number
					finalLevel.Add(keyGlue);
					size += keyGlue.GetSceneryLayer().m_height;
				}
			}
		}

		//manditory ender
		finalLevel.Add( g_AllLevels.m_endlessEnder );


		// before we build the level, make sure all lava in all levels are live. the lava will be killed if a combine has already taken place
		foreach(LevelData level in finalLevel)
		{
			// before we move on, make sure that there is at least one lava tile that is active on this level
			ResetLavaFlag( level );
		}

		// Combine all and create level
		LevelData combinedLevel = new LevelData(finalLevel);
		// Repeat count is the combined row count divided by m_bgRepHeight, cast to int, plus 2.
		m_bgRepCount = (int)(combinedLevel.GetSceneryLayer().m_tiles.GetLength(0) / m_bgRepHeight) + 2;	// 走り切るまでに二枚以上の背景が必要なので、背景画像のタイル数より決める。
		g_AllLevels.SetSelLevelData( combinedLevel );
		LevelData selectedLevel = g_AllLevels.GetSelLevel();
		LevelLayer entities = selectedLevel.GetEntitiesLayer();
		LevelLayer scenery = selectedLevel.GetSceneryLayer();
		LevelLayer liquid = selectedLevel.GetLiquidLayer();
		LevelLayer ia = selectedLevel.GetIALayer();
		// Scans the combined layers to spawn objects; only tiles with empty scenery (0) get a
		// spawn.
		for (int y=0; y<entities.m_tiles.GetLength(0); y++){
			for (int x=0; x<entities.m_tiles.GetLength(1); x++){
				GridPos pos = new GridPos(x, y);
				// suits
				if (entities.m_tiles[y, x] == 79 && scenery.m_tiles[y, x] == 0){
					Transform suitsInstance = (Transform)GameObject.Instantiate(m_bonusSuitPower, pos.GridToVector3() - new Vector3(0, 0, 0), Quaternion.identity);
					Gadget gadget = (Gadget)(ia.m_tiles[y, x] - 80);
					if (ia.m_tiles[y, x] == 0){
						gadget = Gadget.None;
					}
					suitsInstance.GetComponent<ControlSuitsPower>().m_suit = gadget;
					// The pickup rests on the ground only when the tile in the next row down holds
					// scenery code 2 to 5; in the last row, or over any other code, it floats.
					suitsInstance.GetComponent<ControlSuitsPower>().m_isFloating = !(y < scenery.m_tiles.GetLength(0)-1 && scenery.m_tiles[y+1, x] >= 2 && scenery.m_tiles[y+1, x] <= 5);
					OptimizerAdd( suitsInstance.gameObject );
				}

				// chests
				if (entities.m_tiles[y, x] == 81 && scenery.m_tiles[y, x] == 0){
					Transform bonusSuit = (Transform)GameObject.Instantiate(m_endOfLevelBonus[m_endOfLevelBonusIndex % m_endOfLevelBonus.Length], pos.GridToVector3() - new Vector3(0, 0, 0), Quaternion.identity);
					OptimizerAdd( bonusSuit.gameObject );
					m_endOfLevelBonusIndex++;
				}
			}

		}
	}

	/// <summary>
	/// Moves on to the next endless segment. Distance offset, render settings and difficulty are
	/// updated before the old level is cleared, and SelectCurrentLevel must run before
	/// CreateCurrentLevel, since creation and the backgrounds read the newly selected level. Water
	/// simulation and the per-level flags are then reset, and record tabs are added for the new
	/// distance range.
	/// </summary>
	public void LoadNextLevel(){
		// Save distance offset before level generation
		m_distanceOffset = m_distanceCounter;

		// Render Settings change
		WorldEndlessRenderSettings.NextRenderSettingsIndex();
		m_userInterface.SendMessage("StopSuperParticles");
		// The endless title with the current day is shown only when the render settings index has
		// wrapped back to 0.
		if (WorldEndlessRenderSettings.GetRenderSettingsIndex() == 0){
			Console.Log(WorldEndlessRenderSettings.GetRenderSettingsIndex());
			m_userInterface.SendMessage("ShowEndlessTitle", WorldEndlessRenderSettings.GetCurrentDay().ToString());
		}

		// Inc difficulty on each level
		m_endlessDifficultyLevel = Mathf.Min(m_endlessDifficultyLevel + m_endlessDifficultyInc, 1f);

		// Finish and Generate 
		ClearLevel();
		SelectCurrentLevel();
		CreateCurrentLevel(true);
		m_waterSim = gameObject.GetComponent<WaterSim>();
		// If the WaterSim component exists but StartWater reports failure, the reference is
		// cleared so that no water is simulated for this level.
		if (m_waterSim && !m_waterSim.StartWater(this))
		{
			m_waterSim = null;
		}

		if (m_isStampCollectedInGame){
			// A sticker collected during the level is counted for Endless mode once the level is
			// finished.
			g_SaveData.m_curPlayer.AddStickerPack(GameMode.Endless, -1);
		}
		m_isStampCollectedInGame = false;
		m_gameOver = false;
		m_endOfLevel = false;
		m_bonusLifeActive = true;
		m_firstCamUpdate = true;

		CreateRecordTabs();
	}
	
	/// <summary>
	/// Adds the endless backgrounds after the base class has built the level.
	/// </summary>
	protected override void CreateCurrentLevel(bool createPlayer){
		base.CreateCurrentLevel(createPlayer);
		CreateBackgrounds();
	}

	/// <summary>
	/// Swaps the player for the prefab preloaded in Start for this suit and updates
	/// g_Globals.m_gadget before respawning at playerPos with effects.
	/// </summary>
	public void ChangePlayerSuit(Gadget suit, Vector3 playerPos){
		m_playerSuit = m_suits[(int)suit];
		m_userInterface.SendMessage("StopSuperParticles");
		g_Globals.m_gadget = suit;
		SpawnPlayerSuit(playerPos, true);
	}

	/// <summary>
	/// Replaces any existing player object with a fresh instance of m_playerSuit, marked alive and
	/// registered with the optimizer. With doFX, a sound is played and a spawn effect is placed one
	/// unit toward the camera and destroyed after 5 seconds.
	/// </summary>
	public void SpawnPlayerSuit( Vector3 playerPos, bool doFX ){
		if (m_playerInstance != null){
			GameObject.Destroy (m_playerInstance.gameObject);
			m_playerInstance = null;
		}
		m_playerInstance = ((Transform)GameObject.Instantiate (m_playerSuit, playerPos, Quaternion.identity)).GetComponent<ControlPlayer> ();
		m_playerInstance.m_isDead = false;
		OptimizerAdd( m_playerInstance.gameObject );

		if (doFX && m_spawnPlayerFX != null)
		{
			SoundMan.Play(m_sound.m_checkpointSpawn, playerPos);
			var fx = (Transform)GameObject.Instantiate(m_spawnPlayerFX, playerPos + new Vector3( 0, 0, -1), Quaternion.identity);
			GameObject.Destroy(fx.gameObject, 5);
		}
	}
	/// <summary>
	/// Lists the block's allowed suits other than mainSuit, keeping duplicates and order; it
	/// returns an empty list when the block has no allowed suits.
	/// </summary>
	public List<Gadget> GetPossibleSuits(LevelData block, Gadget mainSuit){
		List<Gadget> possibleSuits = new List<Gadget>();
		if (block.m_allowedSuits != null){
			for (int j = 0; j < block.m_allowedSuits.Length; j++) {
				if ( block.m_allowedSuits[j].m_gadget != mainSuit ){
					possibleSuits.Add(block.m_allowedSuits[j].m_gadget);
				}
			}
		}
		return possibleSuits;
	}

	/// <summary>
	/// Builds the glue that offers suit power-ups before a block. Offered suits are the block's
	/// allowed suits that are also in m_selectedSuits, shuffled. The glue list is chosen from how
	/// many suits are offered, and one random, randomly mirrored glue from that list is powered
	/// with blockSuit and the offered suits. It can instead return a copy of the empty piece, as
	/// described below.
	/// </summary>
	public LevelData GenerateGlueBlock(LevelData block, Gadget blockSuit, bool firstBlock = false){
		List<Gadget> possibleSuits = GetPossibleSuits( block, blockSuit );
		List<Gadget> selectedSuits = new List<Gadget>();


		// Go trough selected suits that are avaliable and add them to the list of acceptable suits
		foreach (Gadget suit in m_selectedSuits){
			if (possibleSuits.Contains(suit)){
				selectedSuits.Add(suit);
			}
		}

		//Cancel glue creatcion if there are no repeated suits and i cant repeat
		if (selectedSuits.Count <= 0) {
			//If cant repeat this suit, don't make a glu
			bool changedSuit = false;
			if (m_canRepeatSuit && m_lastSortedSuit == blockSuit){
				changedSuit = true;
			}
			m_lastSortedSuit = blockSuit;
			m_canRepeatSuit = true;
			if (changedSuit && !firstBlock) {
				return g_AllLevels.m_endlessEmpty.GetCopy();
			}
		}else {
			m_canRepeatSuit = false;
		}

		Gadget suitToPower = Gadget.None;

		suitToPower = blockSuit;

		// Shuffle avaliable list
		for (int i = 0; i < selectedSuits.Count; i++) {
			// Fisher–Yates shuffle: indexToSwap is drawn from i to Count-1, so each order is
			// equally likely.
			int indexToSwap = i + UnityEngine.Random.Range(0, selectedSuits.Count - i);
			// Swap
			Gadget aux = selectedSuits[indexToSwap];
			selectedSuits[indexToSwap] = selectedSuits[i];
			selectedSuits[i] = aux;
		}

		//Type of glue, not taken to make the glue
		EndlessGlueType type;
		// With one offered suit: 50% PowerUp and 50% PowerUp2. With two or more: 25% PowerUp, 40%
		// PowerUp2 and 35% PowerUp3. With none: PowerUp.
		if (selectedSuits.Count > 0){
			float greatEmptyChance = UnityEngine.Random.Range(0.0f, 1.0f);
			if (selectedSuits.Count < 2){
				if (greatEmptyChance >= 0.0f && greatEmptyChance < 0.5f){
					type = EndlessGlueType.PowerUp;
				}else{
					type = EndlessGlueType.PowerUp2;
				}
			}else if (greatEmptyChance >= 0.0f && greatEmptyChance < 0.25f){
				type = EndlessGlueType.PowerUp;
			}else if (greatEmptyChance >= 0.25f && greatEmptyChance < 0.65f){
				type = EndlessGlueType.PowerUp2;
			}else{
				type = EndlessGlueType.PowerUp3;
			}
		}else{
			type = EndlessGlueType.PowerUp;
		}

		// pick and mix normal and inverted
		int glueIndex = UnityEngine.Random.Range(0, g_AllLevels.m_endlessGlues[(int)type].Count);
		LevelData newBlock = g_AllLevels.m_endlessGlues[(int)type][glueIndex];
		LevelData output = newBlock.GetCopy( (UnityEngine.Random.Range(0, 2) == 0) ? false : true );      

		output.SetSuitsPower( suitToPower, selectedSuits );

		return output;       
	}


	/// <summary>
	/// Stacks random background prefabs downward under m_surroundingsRoot until they cover the
	/// level height plus 10 rows, then rebuilds the sky planes. Nothing is built when no level is
	/// selected.
	/// </summary>
	public void CreateBackgrounds() {
		if (g_AllLevels.GetSelLevel() == null) {
			return;
		}
		LevelData selLevel = g_AllLevels.GetSelLevel();

		LevelLayer scenery = selLevel.GetSceneryLayer();
		float levelHeight = (float)scenery.m_height + 10;

		float lastLevelHeight = -10f;
		float counter = 0;
		// The first piece adds no height, so it is placed at y=10 and the stack starts from -10.
		// For a 50-row level (limit 60) with pieces 20 high, the total goes -10, 10, 30, 50, 70,
		// which gives five pieces.
		while (lastLevelHeight <= levelHeight) {
			Transform backPick = m_endlessBackgrounds[UnityEngine.Random.Range(0, m_endlessBackgrounds.Length)];
			float height = backPick.GetComponent<Renderer>().bounds.extents.y*2f;
			float actualHeight = height;
			if (counter == 0){
				//Add preview distance
				actualHeight = 0;
			}
			counter ++;
			Transform back = ((Transform)Instantiate(backPick, new Vector3(0, -1f* (lastLevelHeight + actualHeight), 0f),
			                                         Quaternion.Euler(-90f, 180f, 0f)));
			back.gameObject.isStatic = true;
			back.parent = m_surroundingsRoot.transform;

			lastLevelHeight+=actualHeight;
		}
		if (WorldEndlessRenderSettings.m_instance != null){
			createBackgroundSky(WorldEndlessRenderSettings.m_instance.GetBackgroundTextures());
		}
	}

	/// <summary>
	/// Replaces all children of m_backgroundRoot with a column of textured quads running down from
	/// m_worldBackgroundPosition, each size.y below the last. textures must be non-empty, since one
	/// is drawn at random per quad.
	/// </summary>
	public void createBackgroundSky(Texture[] textures) {
		if (g_AllLevels.GetSelLevel() == null) {
			return;
		}

		// Destroy old GameObjects before creating a new background
		int cBackBg = m_backgroundRoot.transform.childCount;
		// Children are destroyed in reverse index order.
		for (int i = cBackBg-1; i >= 0; --i) {
			GameObject.Destroy(m_backgroundRoot.transform.GetChild(i).gameObject);
		}

		LevelData selLevel = g_AllLevels.GetSelLevel();
		LevelLayer scenery = selLevel.GetSceneryLayer();
		int levelHeight = scenery.m_height;
		// The loop is inclusive, so one more quad is made than this count: a 100-row level with
		// size.x 30 gives 100/30+2 = 5, so 6 quads.
		int numberOfInstances = (int)((float)levelHeight / m_worldBackgroundSize.x) + 2;

		for (int i = 0; i <= numberOfInstances; i++) {
			var obj = GameObject.Instantiate(m_prefabQuadBG.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
			if (obj.GetComponent<Collider>() != null) {
				GameObject.Destroy(obj.GetComponent<Collider>());
			}
			obj.name =  "BackPlane_" + (i+1);
			obj.transform.position = new Vector3( 
			                                     m_worldBackgroundPosition.x + m_worldBackgroundSize.x*0.5f - 4.5f ,
			                                     -m_worldBackgroundPosition.y - m_worldBackgroundSize.y*0.5f + 0.5f - i * m_worldBackgroundSize.y,
			                                     m_worldBackgroundPosition.z
			                                     );
			obj.transform.localRotation = Quaternion.Euler(0, 0, 0);
			obj.transform.localScale = new Vector3(m_worldBackgroundSize.x, m_worldBackgroundSize.y, 1);
			if (!m_worldBackgroundIsAdditive) {
				obj.GetComponent<Renderer>().material = m_backgroundMaterial;
			}
			else {
				obj.GetComponent<Renderer>().material = m_backgroundMaterialAdd;
			}
			obj.GetComponent<Renderer>().material.mainTexture = textures[UnityEngine.Random.Range(0, textures.Length)];
			obj.transform.parent = m_backgroundRoot.transform;
		}
	}
	/// <summary>
	/// Counts down the next-level timer and feeds the achievement windows. Chest and enemy totals
	/// are sent every frame.
	/// </summary>
	public override void Update() {
		base.Update();

		if (m_nextLevelTimer > 0f){
			m_nextLevelTimer -= Time.deltaTime;
			if (m_nextLevelTimer <= 0f){
				LoadNextLevel();
			}
		}

		// update achievements
		if (m_distanceCounter != m_gemsSumPrevDist) {
			// Writes one sample for each distance unit passed since the last frame, so a jump of
			// several units stores the same gem count several times.
			for (int dist = m_gemsSumPrevDist + 1; dist <= m_distanceCounter; ++ dist) {
				m_gemsSumDist[m_gemsSumCount%m_gemsSumEntries] = m_gemsCounter;
				++ m_gemsSumCount;
				// check achievement
				if (m_gemsSumCount > m_gemsSumEntries) {
					int num = (int)Mathf.Abs(m_gemsCounter - m_gemsSumDist[m_gemsSumCount%m_gemsSumEntries]);
					g_SaveData.m_curPlayer.GetAchievements().NewByEndlessDist100Gems(num);
				}
			}
			m_gemsSumPrevDist = m_distanceCounter;
		}
		// Samples distance once for each change of the whole-second value of m_matchTime.
		if (m_twoMinutesPrevTime != (int)m_matchTime) {
			m_twoMinutesPrevTime = (int)m_matchTime;
			int num = 0;
			m_twoMinutesDist[m_twoMinutesCount%m_twoMinutesEntries] = m_distanceCounter;
			++ m_twoMinutesCount;
			// check achievement
			if (m_twoMinutesCount > m_twoMinutesEntries) {
				// num stays 0 until 120 samples exist; after that it is the distance covered since
				// the oldest sample.
				num = Mathf.Abs(m_distanceCounter - m_twoMinutesDist[m_twoMinutesCount%m_twoMinutesEntries]);
			}
			g_SaveData.m_curPlayer.GetAchievements().NewByEndlessDist(m_distanceCounter, m_distanceCounterPerSuit, num, !m_isPlayerDie);
		}
		g_SaveData.m_curPlayer.GetAchievements().NewByEndlessOpenedChests(m_openedChestsCounter);
		g_SaveData.m_curPlayer.GetAchievements().NewByEndlessEnemies(m_killedEnemies);
}

	/// <summary>
	/// Stars are not collected in endless mode, so the base behaviour is suppressed.
	/// </summary>
	public override void AddStar( int num ) { }

	public override void LateUpdate() {
		base.LateUpdate();
	}
	public override void FixedUpdate() {
		base.FixedUpdate();
	}

	/// <summary>
	/// Places record tabs for player records that fall inside the current screen span, from
	/// m_distanceOffset to m_distanceOffset plus m_gridH. Only players with the same Facebook
	/// connection state as the current player are compared.
	/// </summary>
	public void CreateRecordTabs(){
		int startPoint = m_distanceOffset;
		int renderDistance = startPoint + m_gridH;
		List<PlayerSaveData> playersSorted = new List<PlayerSaveData>();
		foreach (PlayerSaveData player in g_SaveData.m_allPlayers) {
			if (g_SaveData.m_curPlayer.GetFacebook().IsConnected() != player.GetFacebook().IsConnected())	continue;
			playersSorted.Add(player);
		}
		// Sorts by endless record, highest first.
		playersSorted.Sort ( (PlayerSaveData p1, PlayerSaveData p2) => { return p2.GetEndlessRecord().CompareTo(p1.GetEndlessRecord()); } );
	
		int prevValue = -999;
		int pos = 0;
		foreach(PlayerSaveData player in playersSorted){
			// A tab is skipped if the record is 10 or less, or within 5 of the last placed tab;
			// the -999 start lets the first candidate through. pos counts every player checked,
			// including skipped ones, so the label stays the player's rank.
			if (player.GetEndlessRecord() >= startPoint && player.GetEndlessRecord() <= renderDistance && 
			    Mathf.Abs(player.GetEndlessRecord()) > 10 &&
			    Mathf.Abs(player.GetEndlessRecord()-prevValue)>5)
		    {
				prevValue = player.GetEndlessRecord();
				// Player data is passed only for Facebook-connected players, otherwise null.
				AddRecordTab(RecordTabType.PlayerRecord, pos+1, player.GetEndlessRecord(), !player.GetFacebook().IsConnected() ? null : player);
			}
			pos++;
			// At most the top 50 ranked players are considered.
			if (pos == 50){
				break;
			}
		}			
	}

	public void AddRecordTab(RecordTabType type, int pos, int recordValue, PlayerSaveData psd = null){
		Transform recordTabInstance = NGUITools.AddChild(m_gameHUD, m_recordTabPrefab.gameObject).transform;
		recordTabInstance.transform.localScale = m_recordTabPrefab.transform.localScale;
		// Places the tab at negative distance relative to the current offset, plus half a unit: a
		// record of 130 with offset 100 gives -30.5.
		recordTabInstance.GetComponent<AnimRecordTab>().Config(type, pos, -(recordValue-m_distanceOffset + 0.5f), recordValue, psd, Camera.main, m_userInterface.GetComponent<Camera>());
	}
}
