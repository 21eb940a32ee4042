/*
 * Holds one level read from a tile-map XML document: world and level numbers, allowed suits,
 * difficulty, star list, background object groups and six named tile layers, which are also kept
 * in m_layers. The list constructor stacks several parsed levels into one tall level. GetCopy
 * builds a new level from each layer's and background's GetCopy, optionally inverted.
 * SetSuitsPower and SetBlockID then write into the ia layer at cells found in the entities or
 * scenery layers, indexing [row, column] with the entities bounds, so all layers must share one
 * grid size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/////////////////
// Class to control level behavior, geometry and content
public class LevelData : System.Object
{
	// Data
	//--------
	public int                	m_worldNum;
	public int                	m_levelNum;
	public GadgetLevel[]      	m_allowedSuits;
	/// <summary>
	/// Set when the Suits property contains '*'; the suit list is then not widened with power-up
	/// variants.
	/// </summary>
	private bool              	m_isExclusiveLevel;
	public int                	m_difficulty;
	public int                	m_frequency;

	private LevelLayer        	m_scenery;
	private LevelLayer        	m_entities;
	private LevelLayer        	m_ia;
	private LevelLayer        	m_liquid;
	private LevelLayer        	m_waterfall;
	private LevelLayer        	m_respawn;
	private ArrayList         	m_layers = new ArrayList();

	public ArrayList          	m_BGs = new ArrayList();

	/// <summary>
	/// One entry per star tile in the entities layer, in row-major scan order; filled only by the
	/// XML constructor.
	/// </summary>
	public StarType[] 			m_stars;

	public bool					m_hasKey;

	//--------
	// ENDLESS FUNCTIONS
	//--------
	public int					m_blockID = -1;

	//--------
	// CONSTRUCTOR & DESTRUCTOR
	//--------
	public LevelData()
	{	
	}

	/// <summary>
	/// Joins parts top to bottom: each named layer is built from that layer's list across the
	/// parts, and each part's copied backgrounds have their y raised by the summed scenery heights
	/// of earlier parts, e.g. heights 10, 12, 8 give offsets 0, 10, 22. Each part needs a scenery
	/// layer. Suits, stars, difficulty and key flag are not carried over.
	/// </summary>
	public LevelData(List<LevelData> levelDataParts)
	{
		m_worldNum = 0;
		m_levelNum = 0;

		List<LevelLayer> scenery = new List<LevelLayer>();
		List<LevelLayer> entities = new List<LevelLayer>();
		List<LevelLayer> ia = new List<LevelLayer>();
		List<LevelLayer> liquid = new List<LevelLayer>();
		List<LevelLayer> waterfall = new List<LevelLayer>();
		List<LevelLayer> respawn = new List<LevelLayer>();

		int auxOffset = 0;
		foreach (LevelData levelData in levelDataParts)
		{
			foreach (LevelBG auxBG in levelData.m_BGs)
			{
				LevelBG auxCopyBG = auxBG.GetCopy();
				foreach (LevelObj auxLevelObj in auxCopyBG.m_objs)
					auxLevelObj.m_pos.y += auxOffset;
				m_BGs.Add(auxCopyBG);
			}

			scenery.Add(levelData.m_scenery);
			entities.Add(levelData.m_entities);
			ia.Add(levelData.m_ia);
			liquid.Add(levelData.m_liquid);
			waterfall.Add(levelData.m_waterfall);
			respawn.Add(levelData.m_respawn);

			auxOffset += levelData.m_scenery.m_height;
		}

		m_scenery = new LevelLayer(scenery);
		m_entities = new LevelLayer(entities);
		m_ia = new LevelLayer(ia);
		m_liquid = new LevelLayer(liquid);
		m_waterfall = new LevelLayer(waterfall);
		m_respawn = new LevelLayer(respawn);

		m_layers.Add(m_scenery);
		m_layers.Add(m_entities);
		m_layers.Add(m_ia);
		m_layers.Add(m_liquid);
		m_layers.Add(m_waterfall);
		m_layers.Add(m_respawn);
	}

	/// <summary>
	/// Properties named Level, World, Suits and Difficulty override the arguments or set suit data;
	/// other names are ignored, and a non-numeric value makes int.Parse throw.
	/// </summary>
	public LevelData(XMLNode xmlNode, int worldNum, int levelNum)
	{
		m_worldNum = worldNum;
		m_levelNum = levelNum;

		// Map Clear Conditions
		//-------------------------
		if (xmlNode.GetNodeList("map>0>properties") != null)
		{
			int length = xmlNode.GetNodeList("map>0>properties>0>property").Count;
			for (int i = 0; i < length; ++i)
			{
				XMLNode node = xmlNode.GetNode("map>0>properties>0>property>" + i);
				if (node.GetValue("@name") == "Level")
				{
					m_levelNum = int.Parse(node.GetValue("@value"));
				}
				else if (node.GetValue("@name") == "World")
				{
					m_worldNum = int.Parse(node.GetValue("@value"));
				}
				else if (node.GetValue("@name") == "Suits")
				{
					string suitLevelValue = node.GetValue("@value");
					if (suitLevelValue.Contains("*"))
					{
						m_isExclusiveLevel = true;
						// Trim strips '*' only from the two ends of the value.
						suitLevelValue = suitLevelValue.Trim(new char[] { '*' } );
					}
					string[] suitsUsed = suitLevelValue.Split( new Char[] {','}, StringSplitOptions.RemoveEmptyEntries );
					if (suitsUsed.Length > 0)
					{
						int numOfSuits = Enum.GetValues(typeof(Gadget)).Length;
						List<GadgetLevel> suitLevels = new List<GadgetLevel>();
						for (int j = 0; j < suitsUsed.Length; ++j)
						{
							// Matches Gadget members case-insensitively; an unknown name makes
							// Enum.Parse throw.
							Gadget gadget = (Gadget)Enum.Parse( typeof(Gadget), suitsUsed[j], true );
							suitLevels.Add(new GadgetLevel(gadget));

							// Add power-ups versions, if not an exclusive level
							if(!m_isExclusiveLevel)
							{
								// Puts each other gadget whose SuitsAssets.m_suitFeatures entry
								// equals the listed gadget right after that gadget.
								for(int g = 0; g < numOfSuits; g++)
								{
									if(g != (int)gadget && SuitsAssets.m_suitFeatures[g] == gadget)
									{
										suitLevels.Add(new GadgetLevel((Gadget)g));
									}
								}
							}
						}
						
						m_allowedSuits = suitLevels.ToArray();
					}
					else
					{
						// A value with no names, such as a lone '*', stores null.
						m_allowedSuits = null;
					}
				}
				else if(node.GetValue("@name") == "Difficulty")
				{
					m_difficulty = int.Parse(node.GetValue("@value"));
				}
			}
		}

		// Map Layers
		//-------------------------
		int lengthLayer = xmlNode.GetNodeList("map>0>layer").Count;
		for (int i = 0; i < lengthLayer; ++i)
		{
			// Layers receive the worldNum and levelNum arguments, not World or Level values read
			// above.
			m_layers.Add(new LevelLayer(xmlNode.GetNode("map>0>layer>" + i), worldNum, levelNum));
		}

		// Each named field takes the first layer with that name; a missing name leaves it null,
		// and a missing entities layer makes the star scan throw.
		foreach (LevelLayer layer in m_layers)
		{
			if (layer.m_name == "scenery")
			{
				m_scenery = layer;
				break;
			}
		}

		foreach (LevelLayer layer in m_layers)
		{
			if (layer.m_name == "entities")
			{
				m_entities = layer;
				break;
			}
		}

		foreach (LevelLayer layer in m_layers)
		{
			if (layer.m_name == "ia")
			{
				m_ia = layer;
				break;
			}
		}

		foreach (LevelLayer layer in m_layers)
		{
			if (layer.m_name == "liquid")
			{
				m_liquid = layer;
				break;
			}
		}

		foreach (LevelLayer layer in m_layers)
		{
			if (layer.m_name == "waterfall")
			{
				m_waterfall = layer;
				break;
			}
		}

		foreach (LevelLayer layer in m_layers)
		{
			if (layer.m_name == "respawn")
			{
				m_respawn = layer;
				break;
			}
		}

		//------
		// Stars

		List<StarType> auxStars = new List<StarType>();

		// Tile 9 adds Golden and 10 adds Normal; rows start at index 1, so row 0 is not scanned.
		for (int i = 1; i < m_entities.m_tiles.GetLength(0); i++)
		{
			for (int j = 0; j < m_entities.m_tiles.GetLength(1); j++)
			{
				int val = m_entities.m_tiles[i,j];

				if(val == 9 || val == 10)
				{
					StarType auxStar = (val == 9) ? StarType.Golden : StarType.Normal;
					auxStars.Add(auxStar);
				}
			}
		}

		m_stars = auxStars.ToArray();

		// Map Backgrounds
		//-------------------------
		if (xmlNode.GetNodeList("map>0>objectgroup") != null)
		{
			int lengthBGs = xmlNode.GetNodeList("map>0>objectgroup").Count;
			for (int i = 0; i < lengthBGs; ++i)
			{
				LevelBG bg = new LevelBG(xmlNode.GetNode("map>0>objectgroup>" + i));
				if (bg.m_objs != null)
				{
					m_BGs.Add(bg);
				}
			}
		}
	}

	/// <summary>
	/// Scanning entities row by row, the first cell holding 79 gets 80 plus mainSuit in the same ia
	/// cell, and later ones take possibleSuits in turn, wrapping round: four glue cells with [A, B]
	/// get mainSuit, A, B, A. Without possibleSuits, each later cell logs an error and gets
	/// mainSuit.
	/// </summary>
	public void SetSuitsPower(Gadget mainSuit, List<Gadget> possibleSuits = null)
	{
		bool created = false;
		int idx = 0;
		for (int y = 0; y < m_entities.m_tiles.GetLength(0); y++)							
		{																			
			for (int x = 0; x < m_entities.m_tiles.GetLength(1); x++)						
			{																		
				GridPos pos = new GridPos(x, y);									
				if (m_entities.m_tiles[y, x] == 79) // SuitsGlue
				{
					if (!created)
					{
						created = true;
						m_ia.m_tiles[y, x] = 80 + (int)mainSuit;
					}
					else
					{
						if (possibleSuits != null && possibleSuits.Count > 0)
						{
							m_ia.m_tiles[y, x] = 80 + (int)possibleSuits[idx];
							idx++;
							if (idx >= possibleSuits.Count)
							{
								idx = 0;
							}
						}
						else
						{
							Debug.LogError("Error: Wrong Glue, main suit being created more than once");
							m_ia.m_tiles[y, x] = 80 + (int)mainSuit;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Writes m_blockID into the ia cell over each scenery tile 74 to 77 whose ia cell is still 0;
	/// nothing is written while m_blockID is negative.
	/// </summary>
	public void SetBlockTeleports()
	{
		for (int y = 0; y < m_entities.m_tiles.GetLength(0); y++)
		{
			for (int x = 0; x < m_entities.m_tiles.GetLength(1); x++)
			{
				GridPos pos = new GridPos(x, y);
				//Basic teleport - 74, 75, 76, 77
				if (m_scenery.m_tiles[y, x] >= 74 && m_scenery.m_tiles[y, x] < 78 && m_ia.m_tiles[y, x] == 0 && m_blockID > -1) // IA Replacement
				{
					m_ia.m_tiles[y, x] = m_blockID; // IA Replacement
				}
			}
		}
	}

	/// <summary>
	/// Only ever sets m_hasKey to true; a flag already set or copied is never cleared.
	/// </summary>
	public void CheckKey()
	{
		for (int y = 0; y < m_entities.m_tiles.GetLength(0); y++)
		{
			for (int x = 0; x < m_entities.m_tiles.GetLength(1); x++)
			{
				GridPos pos = new GridPos(x, y);
				if (m_entities.m_tiles[y, x] == 54)
				{
					m_hasKey = true;
				}
			}
		}
	}

	/// <summary>
	/// Returns true at the first liquid cell equal to 57.
	/// </summary>
	public bool CheckWater()
	{
		for (int y = 0; y < m_liquid.m_tiles.GetLength(0); y++)
		{
			for (int x = 0; x < m_liquid.m_tiles.GetLength(1); x++)
			{
				GridPos pos = new GridPos(x, y);
				if (m_liquid.m_tiles[y, x] == 57)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// m_blockID is stored first because SetBlockTeleports reads it.
	/// </summary>
	public void SetBlockID(int blockID)
	{
		m_blockID = blockID;
		SetBlockTeleports();
		CheckKey();
	}

	/// <summary>
	/// m_allowedSuits and m_stars are assigned, so both levels refer to the same arrays; m_blockID
	/// is not copied and stays -1.
	/// </summary>
	public LevelData GetCopy(bool inverted = false)
	{
		LevelData levelData = new LevelData();
		levelData.m_worldNum = this.m_worldNum;
		levelData.m_levelNum = this.m_levelNum;
		levelData.m_BGs = new ArrayList();
		foreach (LevelBG bg in this.m_BGs)
		{
			LevelBG bgAux = bg.GetCopy(inverted);
			levelData.m_BGs.Add(bgAux);
		}
		levelData.m_allowedSuits = this.m_allowedSuits;
		levelData.m_isExclusiveLevel = this.m_isExclusiveLevel;
		levelData.m_difficulty = this.m_difficulty;

		levelData.m_scenery = this.m_scenery.GetCopy(inverted);
		levelData.m_entities = this.m_entities.GetCopy(inverted);
		levelData.m_ia = this.m_ia.GetCopy(inverted);
		levelData.m_liquid = this.m_liquid.GetCopy(inverted);
		levelData.m_waterfall = this.m_waterfall.GetCopy(inverted);
		levelData.m_respawn = this.m_respawn.GetCopy(inverted);

		levelData.m_layers.Add(levelData.m_scenery);
		levelData.m_layers.Add(levelData.m_entities);
		levelData.m_layers.Add(levelData.m_ia);
		levelData.m_layers.Add(levelData.m_liquid);
		levelData.m_layers.Add(levelData.m_waterfall);
		levelData.m_layers.Add(levelData.m_respawn);

		levelData.m_hasKey = m_hasKey;

		levelData.m_stars = m_stars;

		return levelData;
	}

	// Methods
	//-------------------------

	public StarType GetStarAt(int index)
	{
		// Level 8 has one extra Golden star just past the list: with 3 stars, index 3 gives Golden
		// there and None elsewhere, and index 4 gives None.
		if(m_levelNum == 8 && index == m_stars.Length)
			return StarType.Golden;
		else if(m_stars.Length <= index)
			return StarType.None;
		else
			return m_stars[index];
	}

	// Accessors
	//-------------------------
	public bool IsExclusiveLevel()
	{
		return m_isExclusiveLevel;
	}
	
	public LevelLayer GetSceneryLayer()
	{
		return m_scenery;
	}

	public LevelLayer GetEntitiesLayer()
	{
		return m_entities;
	}

	public LevelLayer GetIALayer()
	{
		return m_ia;
	}

	public LevelLayer GetLiquidLayer()
	{
		return m_liquid;
	}

	public LevelLayer GetWaterfallLayer()
	{
		return m_waterfall;
	}

	public LevelLayer GetRespawnLayer()
	{
		return m_respawn;
	}
}
