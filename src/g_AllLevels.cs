/*
 * Loads every level text bundle from Resources, splits it on '~' and parses the pieces into
 * LevelData for story, bonus, endless and challenge levels, on a worker thread or inline. The
 * arrays are allocated on the first LoadLevels call and locked while they are filled, and
 * m_allLevelsLoaded turns true only after parsing ends. The class also keeps the selected level,
 * set by index into the story or challenge array or directly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public static class g_AllLevels
{
	// Statics
	//---------
	private static GameMode m_gameMode;
	private static int m_selLevelIndex;
	private static int m_selChallengeLevelIndex;
	private static LevelData m_selLevelData;

	public static bool m_mainMenuLevelSelected;	
	
	public static LevelData[] m_levels;
	public static LevelData m_bonusLevel;
	public static LevelData[] m_challengeLevels;
	// Endless
	public static List<LevelData>[] m_endlessBlocks;
	public static List<LevelData>[] m_endlessGlues;
	public static LevelData m_endlessBegin;
	public static LevelData m_endlessEmpty;
	public static LevelData m_endlessEnder;

	// Static utils
	//---------
	public static int m_numLevels;
	public static int m_numChallengeLevels;
	public static bool m_allLevelsLoaded;

	// Xml cache
	//--------
	private static string[] m_allLevelsXMLText = null;
	private static string[] m_allChallengesXMLText = null;
	private static string   m_bonusLevelXMLText = null;
	private static Dictionary<string, string>  m_endlessBlocksXMLText = null;

	private static ThreadStart threadParse;

	public static void SetGameMode(GameMode gameMode)
	{
		m_gameMode = gameMode;
	}

	public static GameMode GetGameMode()
	{
		return m_gameMode;
	}

	public static int GetSelLevelIndex()
	{
		return m_selLevelIndex;
	}

	public static void SetSelLevelIndex(int selLevelIndex)
	{
		m_selLevelIndex = selLevelIndex;
		// The stored index is left unclamped, but the lookup is clamped: index 70 with 64 slots
		// stores 70 and selects slot 63.
		m_selLevelData = (m_levels == null) ? null : m_levels[Mathf.Clamp(m_selLevelIndex, 0, m_levels.Length - 1)];
	}

	public static int GetSelChallengeLevelIndex()
	{
		return m_selChallengeLevelIndex;
	}

	public static void SetSelChallengeLevelIndex(int selChallengeLevelIndex)
	{
		m_selChallengeLevelIndex = selChallengeLevelIndex;
		m_selLevelData = (m_challengeLevels == null) ? null : m_challengeLevels[Mathf.Clamp(m_selChallengeLevelIndex, 0, m_challengeLevels.Length - 1)];
	}
	
	public static LevelData GetSelLevel()
	{
		return m_selLevelData;
	}

	/// <summary>
	/// A direct selection clears both indices to -1 and resets the world and challenge selections.
	/// </summary>
	public static void SetSelLevelData(LevelData levelData)
	{
		m_selLevelData = levelData;
		m_selLevelIndex = -1;
		m_selChallengeLevelIndex = -1;
		g_AllWorlds.ResetSelInfo();
		g_AllChallenges.ResetSelInfo();
	}

	/// <summary>
	/// Empty text slots are skipped. The bonus level, endless pieces and challenges are parsed
	/// after the story levels, each under its own lock.
	/// </summary>
	private static void ParseLevels()
	{
		lock(m_levels)
		{
			for(int i=0; i<m_numLevels; i++)
			{
				if(m_allLevelsXMLText[i] != null)
					m_levels[i] = new LevelData(XMLParser.Parse(m_allLevelsXMLText[i]), -1, -1);
			}

			m_bonusLevel    = new LevelData(XMLParser.Parse(m_bonusLevelXMLText), -1, -1);
		}

		// Endless
		lock(m_endlessBlocksXMLText)
		{
			lock(m_endlessBlocks)
			lock(m_endlessGlues)
			{
				string auxString = string.Empty;
				foreach(Gadget auxGadget in Enum.GetValues(typeof(Gadget)))
				{
					m_endlessBlocks[(int)auxGadget] = new List<LevelData>();
					// Keys run Block_<gadget>_001, _002 and so on; the first missing number ends
					// that gadget's list, so 001, 002 and 004 load only 001 and 002.
					for(int i=1; i<=999; i++)
					{
						string auxID = "Block_" + auxGadget.ToString() + "_" + (i).ToString("D3");
						if(m_endlessBlocksXMLText.TryGetValue(auxID, out auxString))
						{
							LevelData auxLevelData = new LevelData(XMLParser.Parse(auxString), -1, -1);

							List<GadgetLevel> suitLevels;
							if(auxLevelData.m_allowedSuits != null)
								suitLevels = new List<GadgetLevel>(auxLevelData.m_allowedSuits);
							else
								suitLevels = new List<GadgetLevel>();

							// Add power-ups versions
							int numOfSuits = Enum.GetValues(typeof(Gadget)).Length;
							// Widens each block's suits with every gadget whose m_suitFeatures
							// entry is this block's gadget, whether or not the block is exclusive.
							for(int g = 0; g < numOfSuits; g++)
							{
								if(g != (int)auxGadget && SuitsAssets.m_suitFeatures[g] == (Gadget)auxGadget)
								{
									suitLevels.Add(new GadgetLevel((Gadget)g));
								}
							}

							auxLevelData.m_allowedSuits = suitLevels.ToArray();

							m_endlessBlocks[(int)auxGadget].Add(auxLevelData);
						}
						else
							break;
					}
				}

				if(m_endlessBlocksXMLText.TryGetValue("Block_Begin", out auxString))
				{
					LevelData auxLevelData = new LevelData(XMLParser.Parse(auxString), -1, -1);
					m_endlessBegin = auxLevelData;
				}

				if(m_endlessBlocksXMLText.TryGetValue("Block_Ender", out auxString))
				{
					LevelData auxLevelData = new LevelData(XMLParser.Parse(auxString), -1, -1);
					m_endlessEnder = auxLevelData;
				}

				if(m_endlessBlocksXMLText.TryGetValue("Block_Empty", out auxString))
				{
					LevelData auxLevelData = new LevelData(XMLParser.Parse(auxString), -1, -1);
					m_endlessEmpty = auxLevelData;
				}

				foreach(EndlessGlueType auxGlue in Enum.GetValues(typeof(EndlessGlueType)))
				{
					m_endlessGlues[(int)auxGlue] = new List<LevelData>();
					for(int i=1; i<=999; i++)
					{
						string auxID = "Glue_" + auxGlue.ToString() + "_" + (i).ToString("D3");
						if(m_endlessBlocksXMLText.TryGetValue(auxID, out auxString))
						{
							LevelData auxLevelData = new LevelData(XMLParser.Parse(auxString), -1, -1);
							m_endlessGlues[(int)auxGlue].Add(auxLevelData);
						}
						else
							break;
					}
				}
			}
		}

		// Challenges
		lock(m_challengeLevels)
		{
			for(int i=0; i<m_numChallengeLevels; i++)
			{
				if(m_allChallengesXMLText[i] != null)
					m_challengeLevels[i] = new LevelData(XMLParser.Parse(m_allChallengesXMLText[i]), -1, -1);
			}
		}

		// Set last, so a reader that sees true finds every slot filled.
		m_allLevelsLoaded = true;
	}

	/// <summary>
	/// Without forceReload a repeat call returns at once. With forceReload the existing arrays are
	/// reused, so an earlier plain call is needed, since lock on a null array throws.
	/// </summary>
	public static void LoadLevels(bool useThread, bool forceReload = false)
	{
		if(!forceReload)
		{
			if (m_allLevelsLoaded || m_levels != null)
			{
				return;
			}
			g_Bootstrap.InitQualitySettings();
			// Fixed capacities of 64 story and 792 challenge slots.
			m_levels								= new LevelData[64];
			m_challengeLevels						= new LevelData[792];
			// Endless
			m_endlessBlocks							= new List<LevelData>[Enum.GetValues(typeof(Gadget)).Length];
			m_endlessGlues							= new List<LevelData>[Enum.GetValues(typeof(EndlessGlueType)).Length];
			m_endlessBlocksXMLText					= new Dictionary<string, string>();
		}


		// Load Levels //
		m_allLevelsLoaded = false;
		lock(m_levels)
		{
			m_numLevels = 0;
			TextAsset auxAsset = (TextAsset)Resources.Load("Levels/_all_levels_optimized", typeof(TextAsset));
			if (auxAsset != null)
			{
				m_allLevelsXMLText = auxAsset.text.Split(new Char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
				m_numLevels = m_allLevelsXMLText.Length;
			}

			// Re-reads the selected slot with the index capped at m_numLevels; on the first load
			// the slots are still empty, so this selects null.
			SetSelLevelIndex(Mathf.Min(GetSelLevelIndex(), m_numLevels));

			
			auxAsset = (TextAsset)Resources.Load("Levels/_bonus_level_optimized", typeof(TextAsset));
			if (auxAsset != null) m_bonusLevelXMLText = auxAsset.text;


			// Load Endless //
			m_endlessBlocksXMLText					= new Dictionary<string, string>();
			TextAsset auxAsset2 = (TextAsset)Resources.Load("Endless/_endless_optimized", typeof(TextAsset));
			if (auxAsset2 != null)
			{
				string[] auxDelim = auxAsset2.text.Split(new Char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);

				// The endless text alternates name and XML pieces, so its count must be even.
				if((auxDelim.Length & 1) != 0)
					Debug.LogError("File \"_endless_optimized\" is corrupted!");
				for(int i=0; i<auxDelim.Length; i+=2)
					m_endlessBlocksXMLText[auxDelim[i]] = auxDelim[i+1];
			}

			// Load Challenges //
			m_numChallengeLevels = 0;
			auxAsset = (TextAsset)Resources.Load("Challenges/_all_challenge_levels_optimized", typeof(TextAsset));
			if (auxAsset != null)
			{
				m_allChallengesXMLText = auxAsset.text.Split(new Char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
				m_numChallengeLevels = m_allChallengesXMLText.Length;
			}
		}

		// Parse //
		if(useThread)
		{
			if(threadParse == null)
				threadParse = new ThreadStart(ParseLevels);

			// A new thread runs on each call; m_allLevelsLoaded was cleared above, so callers wait
			// for it.
			Thread parseThread = new Thread(threadParse);
	    	parseThread.Start();
	    }
	    else
	    {
	    	ParseLevels();
		}
	}
}
