using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Per-level progress. Stars and played suits are bit sets, so merging two saves can OR them
/// together.
/// </summary>
public class LevelSaveData : BaseSaveData
{
	// On changes to this class always update the Serialize() and Deserialize() methods at the bottom!
	private LevelState m_state;
	private uint       m_stars;
	private uint       m_playedSuits;
	private bool       m_stickersPackTaken;
	
	private int        m_highScore;
	private Gadget     m_highSuit;
	private SuitType   m_highSuitType;
	
	private int        m_playedTimes;
	private int 	   m_startedTimes;
	private int        m_continuedTimes;
	
	public LevelSaveData()
	{
		SetDefaults();
	}
	
	public void SetDefaults()
	{
		m_state             = LevelState.Locked;
		m_stars             = 0;
		m_playedSuits       = 0;
		m_stickersPackTaken = false; // Sticker pack needs to be unlocked through play!
		m_highScore         = 0;
		m_highSuit          = Gadget.None;
		m_highSuitType      = SuitType.Unlocked;
		m_playedTimes       = 0;
		m_startedTimes		= 0;
     }
	
	/// <summary>
	/// Merging never loses progress: the state takes the higher enum value, bit sets are ORed, and
	/// counters take the maximum. The high-score suit moves only together with a strictly higher
	/// score.
	/// </summary>
	public void Merge(LevelSaveData other)
	{
		m_state             = (LevelState)Mathf.Max((int)m_state, (int)other.m_state);
		m_stars            |= other.m_stars;
		m_playedSuits      |= other.m_playedSuits;
		m_stickersPackTaken = m_stickersPackTaken || other.m_stickersPackTaken;
		if (m_highScore < other.m_highScore)
		{
			m_highScore = other.m_highScore;
			m_highSuit = other.m_highSuit;
			m_highSuitType = other.m_highSuitType;
		}
		m_playedTimes		= Mathf.Max(m_playedTimes, other.m_playedTimes);
		m_startedTimes		= Mathf.Max(m_startedTimes, other.m_startedTimes);
		m_continuedTimes	= Math.Max(m_continuedTimes, other.m_continuedTimes);
	}
	
	public override object Serialize()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();

		// Please try to keep numbers as small as possible for a faster and shorter network transfer!
		data["state"]    = (int)m_state;		data["stars"]    = m_stars;
		data["suits"]    = m_playedSuits;
		data["taken"]    = m_stickersPackTaken ? 1 : 0;
		// The suit is written in the old char form and as the enum number, so older readers can
		// still load the save.
		data["score"]    = m_highScore;		data["hsuit"]    = g_Globals.GadgetToOldCharSuit(m_highSuit);		data["nsuit"]    = (int)m_highSuit;		data["htype"]    = (int)m_highSuitType;		data["plays"]    = m_playedTimes;
		data["start"]    = m_startedTimes;
		data["continue"] = m_continuedTimes;
		
		return data;
	}
		
	public override void Deserialize(Dictionary<string, object> data)
	{
		// Resetting first means every key that is missing from the data keeps its default value.
		SetDefaults();
		
		m_state             =       (LevelState)SerializeHelper<int>   .TryDeserialize(data, "state", 0);           // LevelState.Locked
		m_stars             =                   SerializeHelper<uint>  .TryDeserialize(data, "stars", 0);
		m_playedSuits       =                   SerializeHelper<uint>  .TryDeserialize(data, "suits", 0);
		m_stickersPackTaken = (SerializeHelper<int>   .TryDeserialize(data, "taken", 0) == 1) ? true : false;
		m_highScore         =                   SerializeHelper<int>   .TryDeserialize(data, "score", 0);	
		
		// Old saves have only "hsuit". Newer ones also have "nsuit", which takes priority below.
		char suit						  =                   SerializeHelper<char>  .TryDeserialize(data, "hsuit", 'N');
		int  newSuit					  =                   SerializeHelper<int>   .TryDeserialize(data, "nsuit", -1);
		
		m_highSuitType      =       (SuitType) SerializeHelper<int>   .TryDeserialize(data, "htype", 1);            // SuitType.Unlocked
		m_playedTimes           =                   SerializeHelper<int>   .TryDeserialize(data, "plays", 0);
		// Saves from before "start" existed use the play count as the start count.
		m_startedTimes		=					SerializeHelper<int>   .TryDeserialize(data, "start", m_playedTimes);
		// This default is the value SetDefaults left in m_continuedTimes.
		m_continuedTimes        =                   SerializeHelper<int>   .TryDeserialize(data, "continue", m_continuedTimes);
		
		// Backwards compability. Convert from separate Gadget gear (no more char/suit) to enum.
		if (newSuit < 0 && suit != 'N')
			newSuit = (int)g_Globals.OldCharSuitToGadget(suit);

		// Set new gadget.
		if (newSuit >= 0 && newSuit < Enum.GetValues(typeof(Gadget)).Length)
			m_highSuit = (Gadget)newSuit;
	}
	
	
	/* -------------------------------------------------------------------
	 * Returns the state this level.
	 * ---------------------------------------------------------------------------- */
	public LevelState GetState()
	{
		return m_state;
	}
	
	/* -------------------------------------------------------------------
	 * Check if this level is unlocked.
	 * ---------------------------------------------------------------------------- */
	public bool IsUnlocked()
	{
		return (m_state > LevelState.Locked);
	}
	
	/* -------------------------------------------------------------------
	 * Unlocks this level.
	 * ---------------------------------------------------------------------------- */
	public void Unlock(bool cheatEnable = false)
	{
		if (cheatEnable)
		{
			m_state = LevelState.Unlocked;
			m_stars = 7;      //3 stars
			m_playedTimes = Math.Max(m_playedTimes, 1);    //1 play
			SetDirty();
		}
		else if (m_state == LevelState.Locked)
		{
			// Just got unlocked. Is not unlocked and played yet.
			m_state = LevelState.UnlockedNew;       
			SetDirty();
		}
	}
	
	/* -------------------------------------------------------------------
	 * Marks a newly unlocked level as no longer new.
	 * ---------------------------------------------------------------------------- */
	public void SetOld(bool firstLevel = false)
	{
		// firstLevel forces the state even when the level is locked or already played, which can
		// move a played level back to UnlockedNeverPlayed.
		if (m_state == LevelState.UnlockedNew || firstLevel)
		{
			m_state = LevelState.UnlockedNeverPlayed;				
			SetDirty();
		}
	}
	
	
	public int GetHighScore()
	{
		return m_highScore;
	}
		
	public Gadget GetHighScoreSuit()
	{
		return m_highSuit;
	}
	
	public SuitType GetHighScoreSuitType()
	{
		return m_highSuitType;
	}
	
	/// <summary>
	/// Records one finished play. It returns true only for a strictly higher score, and a tie keeps
	/// the earlier suit.
	/// </summary>
	public bool SetNewScore(int score, Gadget suit, SuitType suitType)
	{
		m_playedTimes++;
		SetDirty();
		
		// Remember which suits we have played with this level.
		g_SaveData.m_game.SuitPlayed(suit);
			
		// Each Gadget value is a bit index, so there must be fewer than 32 gadgets to fit in the
		// uint mask.
		uint suitValue = (uint)(1 << (int)suit);
		if ((m_playedSuits & suitValue) != suitValue)
		{
			m_playedSuits |= suitValue;
			SetDirty();
		}
		
		// Unlock this level on game play.
		if (m_state != LevelState.Locked)
		{
			m_state = LevelState.Unlocked;
			SetDirty();
		}
		
		// Check for a new highscore.
		if (score > m_highScore)
		{
			m_highScore = score;
			m_highSuit = suit;
			m_highSuitType = suitType;
			SetDirty();
			return true;
		}
		
		return false;
	}

	public void Started()
	{
		m_startedTimes++;
		SetDirty();
	}

	public void Continued()
	{
		m_continuedTimes++;
		SetDirty();
	}

	public bool CheckStickersPackTaken()
	{
		return m_stickersPackTaken;
	}

	public void TakeStickersPack()
	{
		if (!m_stickersPackTaken)
		{
			m_stickersPackTaken = true;
			SetDirty();
		}
	}

	/* -------------------------------------------------------------------
	 * The star flags.
	 * ---------------------------------------------------------------------------- */
	public int GetStars()
	{
		return Convert.ToInt32(m_stars);
	}

	public int GetStarsCount() //used to compare levels
	{
		int starsCount = 0;
		// Only the first three star bits are counted, for example m_stars = 0b1011 gives 2.
		for (int i = 0; i < 3; i++)
			if ((m_stars & (1 << i)) != 0)
				starsCount++;

		return starsCount;
	}
		
	/// <summary>
	/// suitType is not used, so every played suit is counted.
	/// </summary>
	public int GetPlayedSuitsCount(SuitType suitType = SuitType.Unlocked)
	{
		int count = 0;
		foreach (Gadget suit in Enum.GetValues(typeof(Gadget)))
			if ((m_playedSuits & (1 << (int)suit)) != 0)
				count++;
		
		return count;
	}
	
	public bool CheckSuitPlayed(Gadget suit, SuitType suitType = SuitType.Unlocked)
	{
		return ((m_playedSuits & (1 << (int)suit)) != 0);
	}
	
	public bool HasStar(int s)
	{
		return ((m_stars & (1 << s)) != 0);
	}
	
	/* -------------------------------------------------------------------
	 * Returns true for a golden star. Overridden by challenge levels which use a different levels array.
	 * ---------------------------------------------------------------------------- */
	public virtual bool IsSpecialStar(int levelIndex, int s)
	{
		return (g_AllLevels.m_levels != null && g_AllLevels.m_levels[levelIndex] != null && g_AllLevels.m_levels[levelIndex].GetStarAt(s) == StarType.Golden);
	}
	
	public void SetStar(int s)
	{
		if (!HasStar(s))
		{
			m_stars |= (uint)(1 << s);
			SetDirty();
		}
	}


	/* -------------------------------------------------------------------
	 * How often did the user play any suit on this level.
	 * ---------------------------------------------------------------------------- */
	public int GetPlayedTimes()
	{
		return m_playedTimes;
	}

	/* -------------------------------------------------------------------
	 * How often did the user start this level.
	 * ---------------------------------------------------------------------------- */
	public int GetStartedTimes()
	{
		return m_startedTimes;
	}

	/* -------------------------------------------------------------------
	 * How often did the user continue this level.
	 * ---------------------------------------------------------------------------- */
	public int GetContinuedTimes()
	{
		return m_continuedTimes;
	}
	
	public bool CheckLevelWasFinished()
	{
		return GetPlayedTimes() > 0;
	}
}

/// <summary>
/// Level save data for challenge levels. Golden stars are looked up in the challenge levels array
/// instead.
/// </summary>
public class ChallengeLevelSaveData : LevelSaveData
{
	public ChallengeLevelSaveData() : base()
	{
	}
	
	/* -------------------------------------------------------------------
	 * Returns true for a golden star, looked up in the challenge levels array.
	 * ---------------------------------------------------------------------------- */
	public override bool IsSpecialStar(int levelIndex, int s)
	{
		// Unlike the base version, this has no null checks on the array or its entry.
		return (g_AllLevels.m_challengeLevels[levelIndex].GetStarAt(s) == StarType.Golden);
	}	
}
