using System.Collections.Generic;

/// <summary>
/// Defines a single challenge
/// </summary>
public class ChallengeBase
{
    /// <summary>
    /// Localization num to get the localized name of this challenge (in metaData)
    /// </summary>
    public int m_challengeLocalizationNum = 0;
    
    /// <summary>
    /// Order of this challenge in the whole list of challenges
    /// </summary>
    public int m_challengeOrder = -1;
    
    /// <summary>
    /// Sequence num to count how many challenges are being localized with the same loz num
    /// </summary>
    public int m_sequenceNum = 0;
    
    /// <summary>
    /// World num that is the skin of this challenge's background
    /// </summary>
    public int m_skinWorldNum = 0;
    
    /// <summary>
    /// Mode of this challenge
    /// </summary>
    public ChallengeMode m_challengeMode = ChallengeMode.Normal;
    
    /// <summary>
    /// Challenge index
    /// </summary>
    public int m_challengeIndex = -1;
    
    //
    //  This challenge sequence
    //
    
    /// <summary>
    /// This challenge's previous challenge in sequence mode
    /// </summary>
    public ChallengeBase m_prevChallenge = null;
    
    /// <summary>
    /// This challenge's next challenge in sequence mode
    /// </summary>
    public ChallengeBase m_nextChallenge = null;    
    
    /// <summary>
    /// Creates a challenge
    /// </summary>
    public ChallengeBase(int challengeOrder, int challengeLocalizationNum, int sequenceNum, int skinWorldNum, ChallengeMode challengeMode)
    {
        // The index and the prev/next links are not set here; they stay at -1 and null until
        // g_ChallengesConfig.Start runs.
        m_challengeOrder = challengeOrder;
        m_challengeLocalizationNum = challengeLocalizationNum;
        m_sequenceNum = sequenceNum;
        m_skinWorldNum = skinWorldNum;
        m_challengeMode = challengeMode;
    }
    
    /// <summary>
    /// Get this challenge's save data
    /// </summary>
    public ChallengeSaveData GetSaveData()
    {
        // A challenge whose index was never assigned (Start not yet called) has no save slot, so
        // callers get null rather than slot 0.
        if (m_challengeIndex < 0)
        {
            return null;
        }
        return g_SaveData.m_curPlayer.GetChallenge(m_challengeIndex);
    }
    
    /// <summary>
    /// Get this challenge num (challenge index + 1)
    /// </summary>
    public int GetChallengeNum()
    {
        if (m_challengeIndex < 0)
        {
            return -1;
        }
        return m_challengeIndex + 1;
    }

    /// <summary>
    /// Check if player completed the challenges level before this
    /// </summary>
    public virtual bool CanUnlock()
    {
        // Recursive: the whole earlier chain must be unlockable and finished, so a pack two steps
        // back that is not done still blocks this one.
        return (m_prevChallenge == null || 
                (m_prevChallenge.CanUnlock() &&
                 m_prevChallenge.WasFinished()));
    }
    
    /// <summary>
    /// Check if player already unlocked this challenge
    /// </summary>
    public virtual bool IsUnlocked()
    {
        // GetSaveData returns null while the index is negative, so this must only be called after
        // g_ChallengesConfig.Start.
        return GetSaveData().IsUnlocked();
    }
    
    /// <summary>
    /// Unlock this challenge
    /// </summary>
    public virtual void Unlock()
    {
        GetSaveData().Unlock(false);
    }
    
    /// <summary>
    /// Gets the number of collected stars in the challenge
    /// </summary>
    public int GetStarsCount()
    {
        int stars_count = 0;
        
        if (m_challengeIndex >= 0)
        {
            // Every challenge owns eight consecutive level slots; challenge index 3 uses levels 24
            // to 31.
            int star_index = m_challengeIndex * 8;
            
            for (int i = 0; i < 8; ++i)
            {
                stars_count += g_SaveData.m_curPlayer.GetChallengeLevel(star_index + i).GetStarsCount();
            }
        }       
        
        return stars_count;
    }

    /// <summary>
    /// Get the save data of one level of this challenge
    /// </summary>
    public LevelSaveData GetLevel(int levelIndex)
    {
        // levelIndex is expected in 0..7; a larger value reads a level of the next challenge
        // instead of failing.
        return (m_challengeIndex < 0 ? null : g_SaveData.m_curPlayer.GetChallengeLevel(m_challengeIndex * 8 + levelIndex));
    }

    /// <summary>
    /// Get the level data of one level of this challenge
    /// </summary>
    public LevelData GetLevelData(int levelIndex)
    {
        return (m_challengeIndex < 0 ? null : g_AllLevels.m_challengeLevels[m_challengeIndex * 8 + levelIndex]);
    }
    
    /// <summary>
    /// Checks if all 8 levels of this challenge were finished by the player
    /// </summary>
    public bool WasFinished()
    {
        int levelsFinished = 0;
        
        // Unlike the other level readers this does not check for a negative index; with index -1
        // it would ask for levels -8 to -1.
        int level_index = m_challengeIndex * 8;
        for (int i = 0; i < 8; ++i)
        {
            if (g_SaveData.m_curPlayer.GetChallengeLevel(level_index + i).CheckLevelWasFinished()) 
            {
                levelsFinished++;
            }
        }
        
        // All eight must be finished; seven of eight counts as not finished.
        return levelsFinished == 8;
    }

    /// <summary>
    /// Returns what levels were already finished
    /// </summary>
    public List<bool> GetFinishedLevels()
    {
        List<bool> finishedLevels = new List<bool>();

        if (m_challengeIndex >= 0)
        {
            int level_index = m_challengeIndex * 8;
            for (int i = 0; i < 8; ++i)
            {
                finishedLevels.Add(g_SaveData.m_curPlayer.GetChallengeLevel(level_index + i).CheckLevelWasFinished());
            }
        }

        return finishedLevels;
    }

    /// <summary>
    /// Return this challenge's localized name (to use in the level selection menu)
    /// </summary>
    public string GetLocalizedName()
    {
        // A standalone pack (no previous and no next) fills the name's placeholder with an empty
        // string, so only packs in a sequence show their number, e.g. "2".
        return string.Format(Localization.Localize("Challenge_Name_" + m_challengeLocalizationNum.ToString("D2")), (m_prevChallenge == null && m_nextChallenge == null) ? string.Empty : m_sequenceNum.ToString());
    }
    
    /// <summary>
    /// Return the error message to unlock this challenge
    /// </summary>
    public virtual string GetLocalizedMsgToUnlock()
    {
        // The unfinished previous pack takes priority over the subclass's own unlock message.
        if (m_prevChallenge != null && !m_prevChallenge.WasFinished())
        {
            return string.Format(Localization.Localize("Challenge_Unlock_Challenge"), m_prevChallenge.GetLocalizedName());
        }
        return Localization.Localize(this.GetLocalizationTagToUnlock());
    }
    
    /// <summary>
    /// Return the error message localization tag to unlock this challenge
    /// </summary>
    public virtual string GetLocalizationTagToUnlock()
    {
        return string.Empty;
    }
    
    /// <summary>
    /// Loads the portrait of this challenge
    /// </summary>
    public UnityEngine.Texture2D LoadPortrait()
    {
        return UnityEngine.Resources.Load("ChallengesPortraits/ChallengePortrait_" + m_challengeLocalizationNum.ToString("D2"), typeof(UnityEngine.Texture2D)) as UnityEngine.Texture2D;
    }
}

/// <summary>
/// Defines a single challenge that will only be available on a future updates
/// </summary>
public class ChallengeComingSoon : ChallengeBase
{
    /// <summary>
    /// Creates a challenge
    /// </summary>
    public ChallengeComingSoon(int challengeOrder, int challengeLocalizationNum, int sequenceNum, int skinWorldNum, ChallengeMode challengeMode)
        : base(challengeOrder, challengeLocalizationNum, sequenceNum, skinWorldNum, challengeMode)
    {
 
    }
       
    /// <summary>
    /// This challenge will never be unlockable on this updates, always returns false
    /// </summary>
    public override bool CanUnlock()
    {
        // Together with IsUnlocked returning false, RefreshSaveGame can never unlock this pack,
        // whatever its save data says.
        return false;
    }    

    /// <summary>
    /// This challenge will never be unlocked, always returns false
    /// </summary>
    public override bool IsUnlocked()
    {
        return false;
    }
    
    public override string GetLocalizationTagToUnlock()
    {
        return "Challenge_ComingSoon";
    }
}

/// <summary>
/// Defines a single challenge which can be played from beginning
/// </summary>
public class ChallengeFree : ChallengeBase
{
    /// <summary>
    /// Creates a challenge
    /// </summary>
    public ChallengeFree(int challengeOrder, int challengeLocalizationNum, int sequenceNum, int skinWorldNum, ChallengeMode challengeMode)
        : base(challengeOrder, challengeLocalizationNum, sequenceNum, skinWorldNum, challengeMode)
    {
 
    }    
    
    /// <summary>
    /// Check if player completed the challenges level before this
    /// </summary>
    public override bool CanUnlock()
    {
        return base.CanUnlock();
    } 

  
    
}

/// <summary>
/// Defines a single challenge which needs you to beat n number of world bosses
/// </summary>
public class ChallengeForWorld : ChallengeBase
{
    /// <summary>
    /// Num of world that needs to be beaten
    /// </summary>
    public int m_unlockWorldNum = 1;
    
    /// <summary>
    /// Creates a challenge
    /// </summary>
    public ChallengeForWorld(int challengeOrder, int challengeLocalizationNum, int sequenceNum, int skinWorldNum,ChallengeMode challengeMode, int unlockWorldNum)
        : base(challengeOrder, challengeLocalizationNum, sequenceNum, skinWorldNum, challengeMode)
    {
        m_unlockWorldNum = unlockWorldNum;
    }

    /// <summary>
    /// Check if player completed the challenges level before this
    /// </summary>
    public override bool CanUnlock()
    {
        // World numbers are 1-based while boss indices are 0-based: m_unlockWorldNum 3 checks boss
        // index 2.
        return base.CanUnlock() && g_SaveData.m_curPlayer.CheckBossWasDefeated(m_unlockWorldNum - 1);
    }

    public override string GetLocalizationTagToUnlock()
    {
        return "Challenge_Unlock_World_" + m_unlockWorldNum;
    }


}

/// <summary>
/// Defines a single challenge which needs to be unlocked with a specific suit
/// </summary>
public class ChallengeForSuit : ChallengeBase
{
    /// <summary>
    /// Suit that needs to be unlocked
    /// </summary>
    public Gadget m_suitType = Gadget.None;
    
    /// <summary>
    /// Creates a challenge
    /// </summary>
    public ChallengeForSuit(int challengeOrder, int challengeLocalizationNum, int sequenceNum, int skinWorldNum, ChallengeMode challengeMode, Gadget suitType)
        : base(challengeOrder, challengeLocalizationNum, sequenceNum, skinWorldNum, challengeMode)
    {
        m_suitType = suitType;
    }

    /// <summary>
    /// Check if player completed the challenges level before this
    /// </summary>
    public override bool CanUnlock()
    {
        // The suit counts as owned if either the game-wide state or this player's suit type is not
        // locked.
        bool suitUnlocked = (g_SaveData.m_game.GetSuitState(m_suitType) != SuitState.Locked ||
                             g_SaveData.m_curPlayer.GetSuitType(m_suitType) != SuitType.Locked);
        return base.CanUnlock() && suitUnlocked;
    }  
    
    public override string GetLocalizationTagToUnlock()
    {
        return "Challenge_Unlock_Suit_" + m_suitType.ToString();
    }  
}

/// <summary>
/// Defines a single challenge which needs tokens to be unlocked
/// </summary>
public class ChallengeForTokens : ChallengeBase
{
    public int m_tokensCost = 0;
    
    /// <summary>
    /// Creates a challenge
    /// </summary>
    public ChallengeForTokens(int challengeOrder,int challengeLocalizationNum, int sequenceNum, int skinWorldNum, ChallengeMode challengeMode, int tokensCost)
        : base(challengeOrder, challengeLocalizationNum, sequenceNum, skinWorldNum, challengeMode)
    {
        m_tokensCost = tokensCost;
    }

    /// <summary>
    /// This challenge is only unlocked by buying it, always returns false
    /// </summary>
    public override bool CanUnlock()
    {
        // Returning false keeps RefreshSaveGame from ever unlocking this pack for free; Buy is the
        // only unlock path.
        return false;
    }
    
    /// <summary>
    /// Try to buy (unlock) this challenge
    /// </summary>
    public bool Buy()
    {
        // An already unlocked pack is never charged twice; a cost of 0 always succeeds while
        // locked.
        if (!this.IsUnlocked() && g_SaveData.m_curPlayer.GetTokens() >= m_tokensCost)
        {
            // Tokens are taken before the unlock and both are persisted by one Save call
            // afterwards.
            g_SaveData.m_curPlayer.DecTokens(m_tokensCost);
            this.Unlock();
            g_SaveData.Save();
            return true;
        }
        return false;
    }
    
    public override string GetLocalizationTagToUnlock()
    {
        return "Challenge_Unlock_Tokens";
    }

    /// <summary>
    /// Skips the base check on the previous pack, so the tokens message shows even when that pack
    /// is unfinished.
    /// </summary>
    public override string GetLocalizedMsgToUnlock()
    {
        return Localization.Localize(this.GetLocalizationTagToUnlock());
    }
}

/// <summary>
/// Holds the challenges configuration
/// </summary>
internal static class g_ChallengesConfig
{
    /// <summary>
    /// List of challenges (each challenge defines the available levels for a certain world)
    /// </summary>
    static List<ChallengeBase> m_challenges = new List<ChallengeBase>()
    {
        //
        //  Challenges in sequence that unlocks after bosses
        //
        new ChallengeForWorld(11, 1, 1,  1, ChallengeMode.Normal,   1),
        new ChallengeForWorld(12, 2, 1,  2, ChallengeMode.Normal,   2),
        
        //
        //  Challenges unlocked with tokens
        //
        new ChallengeFree(     7, 27, 1,  1,  ChallengeMode.FreeFall),
        new ChallengeForTokens(8, 27, 2,  1,  ChallengeMode.FreeFall,   30),

        //
        //  Challenges unlocked by choice
        //
        new ChallengeFree(20, 43, 1, 2,  ChallengeMode.Normal),
        new ChallengeForWorld(13, 3, 1, 3, ChallengeMode.Normal, 3),
        new ChallengeFree( 3, 44, 1, 7,  ChallengeMode.Normal),
        new ChallengeFree(19, 45, 1, 4,  ChallengeMode.Normal),
        new ChallengeFree( 6, 13, 1, 8,  ChallengeMode.Normal),
        new ChallengeFree( 4, 17, 1, 5,  ChallengeMode.Normal),
        new ChallengeFree( 2, 46, 1, 1,  ChallengeMode.Normal),
        new ChallengeFree( 5, 14, 1, 3,  ChallengeMode.Normal),
        new ChallengeFree( 1, 47, 1, 8,  ChallengeMode.Normal),
        new ChallengeForWorld(14, 4, 1, 4, ChallengeMode.Normal, 4),
        new ChallengeForWorld(15, 5, 1, 5, ChallengeMode.Normal,  5),
        new ChallengeForWorld(16, 6, 1, 6, ChallengeMode.Normal,6),
        new ChallengeForWorld(17, 7, 1, 7, ChallengeMode.Normal,7),
        new ChallengeForWorld(18, 8, 1, 8, ChallengeMode.Normal, 8),        

       
    };
    
    /// <summary>
    /// Return a list with the challenges
    /// </summary>
    public static List<ChallengeBase> GetChallenges(bool ordered)
    {
        // The ordered list is a copy; sorting it never reorders m_challenges, whose positions are
        // the save indices.
        if (ordered)
        {
            List<ChallengeBase> orderedList = new List<ChallengeBase>(m_challenges);
            orderedList.Sort((a, b) => a.m_challengeOrder.CompareTo(b.m_challengeOrder));
            return orderedList;
        }
        else
        {
            // The shared list itself is returned, so a caller that edits it changes every
            // challenge's save index.
            return m_challenges;   
        }
    }
    
    /// <summary>
    /// Return the number of challenges
    /// </summary>
    public static int GetNumChallenges()
    {
        return m_challenges.Count;
    }
    
    /// <summary>
    /// Configure each challenge
    /// </summary>
    public static void Start()
    {
        for (int i = 0; i < m_challenges.Count; ++i)
        {
            // The list position becomes the save index, so entries must only be appended;
            // reordering or removing one moves the saved progress of every pack after it.
            m_challenges[i].m_challengeIndex = i;
        }    
        
        //Ordered list
        List<ChallengeBase> orderedList = GetChallenges(true);
        // Renumbers to a dense 0-based rank: the configured orders 1, 2, 3 ... 20 become 0, 1, 2
        // ... and gaps disappear.
        int newOrder = 0;
        foreach (ChallengeBase item in orderedList)
        {
            item.m_challengeOrder = newOrder;
            ++newOrder;
        }
        
        //Fixup previous and next challenge for challenges in sequence
        for (int i = 0; i < m_challenges.Count; ++i)
        {
            // Packs are linked by sharing a localization num and counting sequence numbers up from
            // 1; a pack with sequence 2 but no sequence 1 keeps a null previous and only logs an
            // error.
            if (m_challenges[i].m_sequenceNum > 1)
            {
                m_challenges[i].m_prevChallenge = GetChallenge(m_challenges[i].m_challengeLocalizationNum, m_challenges[i].m_sequenceNum - 1);
                if (m_challenges[i].m_prevChallenge == null)
                {
                    Console.LogError("CHALLENGE MISSING PREVIOUS SEQUENCE NUM: LocNum(" + m_challenges[i].m_challengeLocalizationNum + ") SeqNum(" + m_challenges[i].m_sequenceNum + ")");
                }
            }
            else
            {
                m_challenges[i].m_prevChallenge = null;
            }
            // Null when no pack has the next sequence number, which also ends the chain that
            // CanUnlock walks.
            m_challenges[i].m_nextChallenge = GetChallenge(m_challenges[i].m_challengeLocalizationNum, m_challenges[i].m_sequenceNum + 1);
        }
    }
    
    /// <summary>
    /// Some challenges unlocks when player upgrade on the game (after an update)
    /// </summary>
    public static void RefreshSaveGame()
    {
        // Does nothing before a player is loaded; Start must already have run so GetSaveData has
        // an index.
        if (m_challenges != null && g_SaveData.m_curPlayer != null)
        {
            foreach (ChallengeBase item in m_challenges)
            {
                if (item.CanUnlock() && !item.IsUnlocked())
                {
                    item.Unlock();
                }
            }
        }
    }    
    
    private static ChallengeBase GetChallenge(int challengeLocalizationNum, int sequenceNum)
    {
        foreach (ChallengeBase item in m_challenges)
        {
            if (item.m_challengeLocalizationNum == challengeLocalizationNum && item.m_sequenceNum == sequenceNum)
            {
                return item;
            }
        }
        return null;
    }
    
    public static int CountNewChallenges()
    {
        int count = 0;
        
        foreach (ChallengeBase item in m_challenges)
        {
            // A tokens pack keeps counting as new until fully unlocked, so it stays flagged even
            // after being seen.
            if (item.GetSaveData().GetState() == ChallengeState.UnlockedNew ||
                (item is ChallengeForTokens && item.GetSaveData().GetState() != ChallengeState.Unlocked))
            {
                count++;
            }        
        }
        
        return count;
    }
}
