using UnityEngine;
using Facebook.MiniJSON;
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Linq;

#if UNITY_ANDROID
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
#endif

public class PlayerSaveData : BaseSaveData
{
	// SAVED data
	private WorldSaveData[] m_worlds;
	private LevelSaveData[] m_levels;
	private ChallengeSaveData[] m_challenges;
	private ChallengeLevelSaveData[] m_challengeLevels;
	private FacebookSaveData m_facebook;
	private List<string> m_friends;
	private List<int> m_stickerPacks;
	private List<int> m_stickersOn;
	private List<int> m_stickersOff;
	private List<StickerSwap> m_stickerSwaps;
	private Achievements m_achievements;
	private SuitType[] m_suitTypes;
	private int m_tokens;
	private int m_spentTokens;
	private int m_purchasedTokens;
	private int m_xp;
	private int m_playerLevel;
	private int m_openedChests;
	private int m_killedEnemies;
	private int m_invitedFriends;
	private int m_lastPlayedLevelIndex;
	private int m_serverSyncCounter;
	private int m_totalPlaysCount;
	private int m_totalRunsCount;
	private int m_endlessRecord;
	private uint m_earnedPrizes;
	/// <summary>
	/// UNSAVED data (session based)
	/// </summary>
	private const int m_xpMinValue = 36000;
	private const int m_xpMaxGap = 100000;
	private const double  m_xpExpCurve = 1.0233;
	private const int m_maxPlayerLevel = 9999;
	private const string m_cloudSaltPrefix = "CLOUD_SAVE_SALT_PLACEHOLDER";
	private const string m_cloudKey = "CLOUD_SAVE_KEY_PLACEHOLDER";
	private static int m_lastXPToPlayerLevelValue = -1;
	private static int m_lastXPToPlayerLevelResult = -1;
	private static float m_lastPlayerLevelGetAmountResult = 0;
	private static int m_lastPlayerLevelGetAmountValue = -1;
	public bool m_wantsReset;
	public bool m_immediateSync;
	
	/// <summary>
	/// Constructors
	/// </summary>
	public PlayerSaveData()
	{
		SetDefaults();	
	}
	
	public PlayerSaveData(string fbId, string name)
	{
		SetDefaults();
		m_facebook.SetId(fbId);
		m_facebook.SetName(name);
	}
	
	public override bool IsDirty()
	{
		if(base.IsDirty()) return true;
		foreach(WorldSaveData data in m_worlds) if(data.IsDirty()) return true;
		foreach(LevelSaveData data in m_levels) if(data.IsDirty()) return true;
		foreach(ChallengeSaveData data in m_challenges) if(data.IsDirty()) return true;
		foreach(ChallengeLevelSaveData data in m_challengeLevels) if(data.IsDirty()) return true;
		if(m_facebook.IsDirty()) return true;
		foreach(StickerSwap swap in m_stickerSwaps) if(swap.IsDirty()) return true;
		if(m_achievements.IsDirty()) return true;
		return false;
	}

	public override void ResetDirty()
	{
		base.ResetDirty();
		foreach(WorldSaveData data in m_worlds) data.ResetDirty();
		foreach(LevelSaveData data in m_levels) data.ResetDirty();
		foreach(ChallengeSaveData data in m_challenges) data.ResetDirty();
		foreach(ChallengeLevelSaveData data in m_challengeLevels) data.ResetDirty();
		m_facebook.ResetDirty();
		foreach(StickerSwap swap in m_stickerSwaps) swap.ResetDirty();
		m_achievements.ResetDirty();
	}
	
	public void Reset()
	{
		FacebookSaveData facebook = m_facebook; // keep facebook on reset
		SetDefaults();
		m_facebook = facebook;
		ResetDirty();
		m_wantsReset = true;	// special dirty state forcing refresh of friend played levels
	}
	
	public void SetDefaults()
	{
		m_worlds = new WorldSaveData[8];
		for(int i = 0; i < m_worlds.Length; i++) m_worlds[i] = new WorldSaveData();
		m_levels = new LevelSaveData[64];
		for(int i = 0; i < m_levels.Length; i++) m_levels[i] = new LevelSaveData();
		m_challenges = new ChallengeSaveData[99];
		for(int i = 0; i < m_challenges.Length; i++) m_challenges[i] = new ChallengeSaveData();
		m_challengeLevels = new ChallengeLevelSaveData[792];
		for(int i = 0; i < m_challengeLevels.Length; i++) m_challengeLevels[i] = new ChallengeLevelSaveData();
		m_facebook = new FacebookSaveData();
		m_friends = new List<string>();
		m_stickerPacks = new List<int>();
		m_stickersOn = new List<int>();
		m_stickersOff = new List<int>();
		m_stickerSwaps = new List<StickerSwap>();
		m_achievements = new Achievements();
		m_suitTypes = new SuitType[Enum.GetValues(typeof(Gadget)).Length];
		foreach(Gadget suit in Enum.GetValues(typeof(Gadget))) m_suitTypes[(int)suit] = (suit==Gadget.None) ? SuitType.Unlocked : SuitType.Locked;
		m_tokens = 20;
		m_spentTokens = 0;
		m_purchasedTokens = 0;
		m_xp = 0;
		m_playerLevel = 0;
		m_openedChests = 0;
		m_killedEnemies = 0;
		m_invitedFriends = 0;
		m_lastPlayedLevelIndex = 0;
		m_serverSyncCounter = 0;
		m_totalPlaysCount = 0;
		m_totalRunsCount = 0;
		m_endlessRecord = 0;
		m_earnedPrizes = 0;
	}
	
	public void Merge(PlayerSaveData other)
	{
		for(int i = 0; i < Mathf.Min(m_worlds.Length, other.m_worlds.Length); i++) m_worlds[i].Merge(other.m_worlds[i]);
		for(int i = 0; i < Mathf.Min(m_levels.Length, other.m_levels.Length); i++) m_levels[i].Merge(other.m_levels[i]);
		for(int i = 0; i < Mathf.Min(m_challenges.Length, other.m_challenges.Length); i++) m_challenges[i].Merge(other.m_challenges[i]);
		for(int i = 0; i < Mathf.Min(m_challengeLevels.Length, other.m_challengeLevels.Length); i++) m_challengeLevels[i].Merge(other.m_challengeLevels[i]);
		for(int i=0; i<other.m_stickerPacks.Count; ++i) {
			bool found = false;
			for(int j=0; j<m_stickerPacks.Count; ++j) {
				if(Mathf.Abs(m_stickerPacks[j]) == Mathf.Abs(other.m_stickerPacks[i])) {
					m_stickerPacks[j] = Mathf.Min(m_stickerPacks[j], other.m_stickerPacks[i]);
					found = true;
					break;
				}
			}
			if(!found) m_stickerPacks.Add(other.m_stickerPacks[i]);
		}
		if(other.m_stickersOn.Count + other.m_stickersOff.Count > m_stickersOn.Count + m_stickersOff.Count || (other.m_stickersOn.Count + other.m_stickersOff.Count == m_stickersOn.Count + m_stickersOff.Count && other.m_stickersOn.Count > m_stickersOn.Count)) {
			m_stickersOn.Clear();
			foreach(int num in other.m_stickersOn) m_stickersOn.Add(num);
			m_stickersOff.Clear();
			foreach(int num in other.m_stickersOff) m_stickersOff.Add(num);
			StickersLimitMaxRepeat();
			m_stickerSwaps.Clear();
			foreach(StickerSwap swap in other.m_stickerSwaps) m_stickerSwaps.Add(new StickerSwap(swap));
		}
		m_achievements.Merge(other.m_achievements);
		for(int i=0; i<m_suitTypes.Length; ++i) m_suitTypes[i] = (SuitType)Mathf.Max((int)m_suitTypes[i], (int)other.m_suitTypes[i]);
		if(m_tokens + m_spentTokens < other.m_tokens + other.m_spentTokens) { // more progress (an alternative way to measure progress is to count won/lost levels)
			m_tokens = other.m_tokens;
			m_spentTokens = other.m_spentTokens;
			m_purchasedTokens = other.m_purchasedTokens;
		}
		m_xp = Mathf.Max(m_xp, other.m_xp);
		m_playerLevel = Mathf.Max(m_playerLevel, other.m_playerLevel);
		m_openedChests = Mathf.Max(m_openedChests, other.m_openedChests);
		m_killedEnemies = Mathf.Max(m_killedEnemies, other.m_killedEnemies);
		m_invitedFriends = Mathf.Max(m_invitedFriends, other.m_invitedFriends);
		m_serverSyncCounter = Mathf.Max(m_serverSyncCounter, other.m_serverSyncCounter);
		m_totalPlaysCount = Mathf.Max(m_totalPlaysCount, other.m_totalPlaysCount);
		m_totalRunsCount = Mathf.Max(m_totalRunsCount, other.m_totalRunsCount);
		m_endlessRecord = Mathf.Max(m_endlessRecord, other.m_endlessRecord);
		m_earnedPrizes |= other.m_earnedPrizes;
	}
	
	public override object Serialize()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		for(int i = 0; i < m_worlds.Length; i++) if(m_worlds[i].GetState() != WorldState.Locked) data["world" + i] = m_worlds[i].Serialize();
		for(int i = 0; i < m_levels.Length; i++) if(m_levels[i].GetState() != LevelState.Locked) data["level" + i] = m_levels[i].Serialize();
		for(int i = 0; i < m_challenges.Length; i++) if(m_challenges[i].GetState() != ChallengeState.Locked) data["chall" + i] = m_challenges[i].Serialize();
		for(int i = 0; i < m_challengeLevels.Length; i++) if(m_challengeLevels[i].GetState() != LevelState.Locked) data["chlev" + i] = m_challengeLevels[i].Serialize();
		data["fb"] = m_facebook.Serialize();
		data["friends"] = new List<string>(m_friends);
		data["stickerPacks"] = new List<int>(m_stickerPacks);
		data["stickersOn"] = new List<int>(m_stickersOn);
		data["stickersOff"] = new List<int>(m_stickersOff);
		for(int i = 0; i < Math.Min(m_stickerSwaps.Count, 20); i++) data["swap" + i] = m_stickerSwaps[i].Serialize();
		data["ach"] = m_achievements.Serialize();
		for(int i=0; i < m_suitTypes.Length; ++i) data["suit" + i] = (int)m_suitTypes[i];
		data["tk"] = m_tokens;
		data["stk"] = m_spentTokens;
		data["ptk"] = m_purchasedTokens;
		data["xp"] = m_xp;
		data["pl"] = m_playerLevel;
		data["oc"] = m_openedChests;
		data["ke"] = m_killedEnemies;
		data["if"] = m_invitedFriends;
		data["lpli"] = m_lastPlayedLevelIndex;
		data["ssc"] = m_serverSyncCounter;
		data["tpc"] = m_totalPlaysCount;
		data["trc"] = m_totalRunsCount;
		data["er"] = m_endlessRecord;
		data["ep"] = m_earnedPrizes;
		return data;
	}
	
	public override void Deserialize(Dictionary<string, object> data)
	{
		SetDefaults();
		for(int i = 0; i < m_worlds.Length; i++) {
			object obj = null;
			if(data.TryGetValue("world" + i, out obj)) m_worlds[i].Deserialize(obj as Dictionary<string, object>);
		}
		for(int i = 0; i < m_levels.Length; i++) {
			object obj = null;
			if(data.TryGetValue("level" + i, out obj)) m_levels[i].Deserialize(obj as Dictionary<string, object>);
		}
		for(int i = 0; i < m_challenges.Length; i++) {
			object obj = null;
			if(data.TryGetValue("chall" + i, out obj)) m_challenges[i].Deserialize(obj as Dictionary<string, object>);
		}
		for(int i = 0; i < m_challengeLevels.Length; i++) {
			object obj = null;
			if(data.TryGetValue("chlev" + i, out obj)) m_challengeLevels[i].Deserialize(obj as Dictionary<string, object>);
		}
		object oFb = null;
		if(data.TryGetValue("fb", out oFb)) m_facebook.Deserialize(oFb as Dictionary<string, object>);
		object oFriends = null;
		if(data.TryGetValue("friends", out oFriends) && oFriends is List<object>) foreach(object f in oFriends as List<object>) m_friends.Add(f.ToString());
		object oStickerPacks = null; if(data.TryGetValue("stickerPacks", out oStickerPacks) && oStickerPacks is List<object>) foreach(object s in oStickerPacks as List<object>) m_stickerPacks.Add(int.Parse(s.ToString()));
		object oStickersOn = null; if(data.TryGetValue("stickersOn", out oStickersOn) && oStickersOn is List<object>) foreach(object s in oStickersOn as List<object>) m_stickersOn.Add(int.Parse(s.ToString()));
		object oStickersOff = null; if(data.TryGetValue("stickersOff", out oStickersOff) && oStickersOff is List<object>) foreach(object s in oStickersOff as List<object>) m_stickersOff.Add(int.Parse(s.ToString()));
		StickersLimitMaxRepeat();
		for(int i = 0; i < 20; i++) {
			object obj_swap = null;
			if(data.TryGetValue("swap" + i, out obj_swap)) {
				StickerSwap swap = new StickerSwap();
				swap.Deserialize(obj_swap as Dictionary<string, object>);
				m_stickerSwaps.Add(swap);
			}
		}
		object oAch = null;
		if(data.TryGetValue("ach", out oAch)) m_achievements.Deserialize(oAch as Dictionary<string, object>);
		for(int i=0; i < m_suitTypes.Length; ++i) m_suitTypes[i] = (SerializeHelper<int>.TryDeserialize(data, "suit" + i, (int)SuitType.Unlocked) == 0) ? SuitType.Locked : SuitType.Unlocked;
		m_tokens = SerializeHelper<int>.TryDeserialize(data, "tk", 0);
		m_spentTokens = SerializeHelper<int>.TryDeserialize(data, "stk", 0);
		m_purchasedTokens = SerializeHelper<int>.TryDeserialize(data, "ptk", 0);
		m_xp = SerializeHelper<int>.TryDeserialize(data, "xp", 0);
		m_playerLevel = SerializeHelper<int>.TryDeserialize(data, "pl", 0);
		m_openedChests = SerializeHelper<int>.TryDeserialize(data, "oc", 0);
		m_killedEnemies = SerializeHelper<int>.TryDeserialize(data, "ke", 0);
		m_invitedFriends = SerializeHelper<int>.TryDeserialize(data, "if", 0);
		m_lastPlayedLevelIndex = SerializeHelper<int>.TryDeserialize(data, "lpli", 0);
		m_serverSyncCounter = SerializeHelper<int>.TryDeserialize(data, "ssc", 0);
		m_totalPlaysCount = SerializeHelper<int>.TryDeserialize(data, "tpc", 0);
		m_totalRunsCount = SerializeHelper<int>.TryDeserialize(data, "trc", 0);
		m_endlessRecord = SerializeHelper<int>.TryDeserialize(data, "er", 0);
		m_earnedPrizes = SerializeHelper<uint>.TryDeserialize(data, "ep", 0);
	}
	
	// GENERAL
	/// returns "Local" for local user
	public string GetPlayerKey()
	{
		return (m_facebook.IsConnected()) ? "FB" + m_facebook.GetId() : "Local";
	}
	
	public bool IsLocalPlayer()
	{
		return !m_facebook.IsConnected();
	}
	
	public WorldSaveData GetWorld(int worldIndex)
	{
		return m_worlds[worldIndex];
	}
	
	public LevelSaveData GetLevel(int levelIndex)
	{
		return m_levels[levelIndex];
	}
	
	public ChallengeSaveData GetChallenge(int challengeIndex)
	{
		return m_challenges[challengeIndex];
	}
	
	public ChallengeLevelSaveData GetChallengeLevel(int challengeLevelIndex)
	{
		return m_challengeLevels[challengeLevelIndex];
	}
	
	public bool CheckBossWasDefeated(int worldIndex)
	{
		if(m_levels == null) return false;
		int challengePair = (worldIndex + 1) * 8 - 1;
		return m_levels[challengePair].CheckLevelWasFinished();
	}
	
	public int GetTotalPoints()
	{
		int points = 0;
		for(int i=0; i<m_levels.Length; ++i) points += m_levels[i].GetHighScore();
		return points;
	}
	
	public int GetTotalStars()
	{
		int stars = 0;
		for(int i=0; i<m_levels.Length; ++i) for(int j=0; j<3; ++j) if(m_levels[i].HasStar(j) && !m_levels[i].IsSpecialStar(i,j)) stars++;
		return stars;
	}
	
	public int GetTotalGoldStars()
	{
		int stars = 0;
		for(int i=0; i<m_levels.Length; ++i) for(int j=0; j<3; ++j) if(m_levels[i].HasStar(j) && m_levels[i].IsSpecialStar(i,j)) stars++;
		return stars;
	}
	
	// TOKENS STUFF
	public void AddTokensPaid(int tokens) { m_tokens += tokens; m_purchasedTokens += tokens; SetDirty(); }
		
	public void AddTokensFree(int tokens) { m_tokens += tokens; SetDirty(); }
	
	public void DecTokens(int tokens) { int old = m_tokens; m_tokens -= Mathf.Max(tokens, 0); m_tokens = Mathf.Max(m_tokens, 0); m_spentTokens += old - m_tokens; SetDirty(); }
		
	public int GetTokens() { return m_tokens; }
	
	public int GetPurchasedTokens() { return m_purchasedTokens; }
	
	// SHOP STUFF
	
	public bool UseTokensForContinue(int amount)
	{
		if(m_tokens >= amount) {
			DecTokens(amount);
			g_SaveData.Save();
			return true;
		}
		return false;
	}
	
	public bool UseTokensForRestore()
	{
		int amount = Mathf.Max(1, Billing.g_Tokens["extra_life"]);
		if(m_tokens >= amount) {
			DecTokens(amount);
			g_SaveData.m_game.RestoreAllLives();
			g_SaveData.Save();
			return true;
		}
		return false;
	}

	public void AddXP(int xp)
	{
		m_xp += xp;
		SetDirty();
	}
	
	public int GetXP()
	{
		return m_xp;
	}
	
	public bool IncPlayerLevel()
	{
		if(PlayerLevelUpAvail()) {
			m_playerLevel++;
			GetAchievements().NewByLevelUp(m_playerLevel+1);
			SetDirty();
			return true;
		}
		return false;
	}
	
	public int GetPlayerLevel()
	{
		return m_playerLevel;
	}
	
	public bool PlayerLevelUpAvail()
	{
		return (GetPlayerLevel() < m_maxPlayerLevel && GetPlayerLevel() < ConvertXPToPlayerLevel(GetXP()));
	}

	// Calculates amount from xp and player level, for showing result player levelup clouds
	public float GetAmountToNextPlayerLevelUp()
	{
		m_lastPlayerLevelGetAmountValue = m_xp;
		float returnValue = 1.0f;
		if(m_playerLevel < m_maxPlayerLevel)
		{
			int levelInXP = ConvertPlayerLevelToXP(m_playerLevel);
			int nextLevelInXP = ConvertPlayerLevelToXP(m_playerLevel+1);
			returnValue = Mathf.Clamp((float)(m_xp - levelInXP) / (nextLevelInXP - levelInXP), 0, 1);
		}
		m_lastPlayerLevelGetAmountResult = returnValue;
		return returnValue;
	}

	private int ConvertPlayerLevelToXP(int playerLevel)
	{
		if(playerLevel <= 0) return 0;
		if(playerLevel > m_maxPlayerLevel) playerLevel = m_maxPlayerLevel;
		double xpGap = m_xpMinValue;
		double xp = xpGap;
		for(int i=0; i<(playerLevel-1); ++i) {
			xpGap *= m_xpExpCurve;
			if(xpGap > m_xpMaxGap) xpGap = m_xpMaxGap;
			xp += xpGap;
		}
		return (int)Math.Floor(xp);
	}
	
	// Converts XP to a player level
	private int ConvertXPToPlayerLevel(int xp)
	{
		if(m_lastXPToPlayerLevelValue == xp) return m_lastXPToPlayerLevelResult;
		m_lastXPToPlayerLevelValue = xp;
		double xpLeft = xp;
		double xpPerLevel = m_xpMinValue;
		int level = 0;
		while(xpLeft > xpPerLevel)
		{
			xpLeft -= xpPerLevel;
			xpPerLevel *= m_xpExpCurve;
            if(xpPerLevel > m_xpMaxGap) xpPerLevel = m_xpMaxGap;
			level++;
			if(level == m_maxPlayerLevel) break;
		}
		m_lastXPToPlayerLevelResult = level;
		return level;
	}

	public void AddOpenedChests(int oc)
	{
		m_openedChests += oc;
		SetDirty();
	}
	
	public int GetOpenedChests()
	{
		return m_openedChests;
	}
	
	public void AddKilledEnemy()
	{
		m_killedEnemies++;
		SetDirty();
		m_achievements.NewByKilledEnemies(m_killedEnemies);
	}
	
	public int GetKilledEnemies()
	{
		return m_killedEnemies;
	}
	
	public void AddInvitedFriends(int invitedFriendsNow)
	{
		int invitedFriends = Mathf.Min(10, m_invitedFriends + invitedFriendsNow);
		int invitedFriendsDelta = Math.Abs(m_invitedFriends - invitedFriends);
		if(invitedFriendsDelta > 0) { BuyStickerPack(invitedFriendsDelta); m_achievements.New(Achievement.INVITE_FRIENDS, true); }
		m_invitedFriends = invitedFriends;
	}
	
	public int GetInvitedFriends()
	{
		return m_invitedFriends;
	}
	
	// SUIT STUFF
	
	public int GetSuitPlayedLevelsCount(Gadget suit)
	{
		int sum = 0;
		foreach(LevelSaveData data in m_levels) if(data.CheckSuitPlayed(suit, SuitType.Unlocked)) sum++;
		foreach(LevelSaveData data in m_challengeLevels) if(data.CheckSuitPlayed(suit, SuitType.Unlocked)) sum++;
		return sum;
	}
	
	public FacebookSaveData GetFacebook()
	{
		return m_facebook;
	}
	
	public Achievements GetAchievements()
	{
		return m_achievements;
	}
	
	public SuitType GetSuitType(Gadget suit)
	{
		return m_suitTypes[(int)suit];
	}
	
	public bool SuitTestIfCanUnlock(Gadget suit, bool testTokens)
	{
		return (GetSuitType(suit) == SuitType.Locked && g_SaveData.m_game.GetSuitState(suit) == SuitState.Locked) &&
			   (testTokens ? m_tokens >= Billing.g_Tokens["unlock_" + SuitsAssets.m_suitIAP[(int)suit]] : true);
	}
	
	public void DoMigration()
	{
		foreach(Gadget suit in Enum.GetValues(typeof(Gadget))) {
			if(GetSuitType(suit) == SuitType.Unlocked) g_SaveData.m_game.SuitPurchase(suit, false);			
		}
		if(g_SaveData.m_game.isAllSuitsUnlocked(SuitTag.Special)) g_SaveData.m_game.BuyInfiniteLives();
	}
	
	public bool SuitUnlock(Gadget suit, bool fake=false)
	{
		if(fake || SuitTestIfCanUnlock(suit, true)) {
			if(!fake) DecTokens(Billing.g_Tokens["unlock_" + SuitsAssets.m_suitIAP[(int)suit]]);
			g_SaveData.m_game.SuitPurchase(suit, true);
			m_suitTypes[(int)suit] = SuitType.Unlocked;
			SetDirty();
			return true;
		}
		return false;
	}
	
	// STICKERS STUFF
	
	private void StickersLimitMaxRepeat() {	// limit max number of repeated stickers (temp. fix for a bug causing stickers to show up max number of times)
		m_stickersOff.Sort();
		int last = -1, lastOff = 0;
		for(int i=m_stickersOff.Count-1; i>=0; --i) {
			int num = m_stickersOff[i];
			if(num != last) {
				last = num;
				lastOff = 1;
			}
			else lastOff++;
			if(lastOff > 4) m_stickersOff.RemoveAt(i);		
		}
		m_stickersOn.Sort();
		last = -1;
		int lastOn = 0;
		for(int i=m_stickersOn.Count-1; i>=0; --i) {
			int num = m_stickersOn[i];
			if(num != last) {
				last = num;
				lastOn = 1;
			}
			else lastOn++;
			if(lastOn > 4) m_stickersOn.RemoveAt(i);		
		}
	}

	public void AddNewSticker(int stickerNum) /// ranges from 1 to 126
	{
		int index = -1;	// keeps stickers sorted
		for(int i=0; i<m_stickersOff.Count; ++i) {
			if(stickerNum <= m_stickersOff[i]) {
				index = i;
				break;
			}
		}
		if(index >= 0) m_stickersOff.Insert(index, stickerNum);
		else m_stickersOff.Add(stickerNum);
		StickersLimitMaxRepeat();
		SetDirty();
	}
	
	public bool IsStickerOn(int stickerNum)
	{
		for(int i=0; i<m_stickersOn.Count; ++i) { if(m_stickersOn[i] == stickerNum) return true; }
		return false;
	}
	
	public int GetCompletePagesCount()
	{
		int pagesComplete = 0;
		for(int i=0; i<14; ++i) {
			int offset = i*9, onStickers = 0;
			for(int j=1; j<=9; ++j) {
				if(IsStickerOn(offset + j)) ++onStickers;
			}
			if(onStickers == 9) ++pagesComplete;
		}
		return pagesComplete;
	}
	
	public bool PutStickerOn(int stickerNum) /// ranges from 1 to 126
	{
		if(IsStickerOn(stickerNum)) return false;
		for(int i=0; i<m_stickersOff.Count; ++i) {
			if(m_stickersOff[i] == stickerNum) {
				m_stickersOff.RemoveAt(i);
				int index = -1;	// keeps stickers sorted
				for(int j=0; j<m_stickersOn.Count; ++j) {
					if(stickerNum <= m_stickersOn[j]) {
						index = j;
						break;
					}
				}
				if(index >= 0) m_stickersOn.Insert(index, stickerNum);
				else m_stickersOn.Add(stickerNum);
				m_achievements.NewByCompletePictures(GetCompletePagesCount());
				SetDirty();
				StickersLimitMaxRepeat();
				return true;
			}
		}
		return false;		
	}
	
	public bool PutStickerOff(int stickerNum) /// ranges from 1 to 126
	{
		if(!IsStickerOn(stickerNum)) return false;
		for(int i=0; i<m_stickersOn.Count; ++i) {
			if(m_stickersOn[i] == stickerNum) {
				m_stickersOn.RemoveAt(i);
				AddNewSticker(stickerNum);
				SetDirty();
				return true;
			}
		}
		return false;
	}
	
	// returns true if you have > 0 packs to open and none stickers
	public bool HasPacksButNeverUsedAlbum()
	{
		return (GetStickerPacksToOpen() > 0 && m_stickersOn.Count + m_stickersOff.Count == 0);
	}
	
	public int GetStickerCount(int stickerNum, bool onlyOff) /// ranges from 1 to 126
	{
		int count = 0;
		if(!onlyOff) for(int i=0; i<m_stickersOn.Count; ++i) if(m_stickersOn[i] == stickerNum) ++count;
		for(int i=0; i<m_stickersOff.Count; ++i) if(m_stickersOff[i] == stickerNum) ++count;
		return count;
	}
	
	public StickerInfo[] GetStickersInfo() { // get all stickers sorted by num and is_on 
		StickerInfo[] stickersInfo = new StickerInfo[126];
		for(int i=0; i<126; ++i) stickersInfo[i] = new StickerInfo(i+1, GetStickerCount(i+1, true), IsStickerOn(i+1));
		stickersInfo = stickersInfo.OrderBy(StickerInfo => StickerInfo.m_isOn).ToArray();
		return stickersInfo;
	}
		
	public int GetStickerPacksToOpen()
	{
		int count = 0;
		foreach(int num in m_stickerPacks) if(num >= 0) ++count;
		return count;
	}
	
	public bool OpenStickerPack(ref List<int> newStickers)
	{
		newStickers.Clear();
		for(int i=m_stickerPacks.Count-1; i>=0; --i) {
			if(m_stickerPacks[i] >= 0) {
				if(m_stickerPacks[i] > 0) m_stickerPacks[i] = -m_stickerPacks[i];
				else m_stickerPacks.RemoveAt(i);
				bool secretSticker = (m_stickersOn.Count + m_stickersOff.Count == 4);
				for(int j=0; j<2/*pack size*/; ++j) {
					int num = -1;
					for(bool failed=true; failed; ) {
						num = UnityEngine.Random.Range(1, 126+1);
						if(secretSticker && j==1) {
							if(m_stickersOn.Count > 0) num = m_stickersOn[UnityEngine.Random.Range(0, m_stickersOn.Count)];
							else if(m_stickersOff.Count > 0) num = m_stickersOff[UnityEngine.Random.Range(0, m_stickersOff.Count)];
						}
						failed = false;
						for(int k=0; k<newStickers.Count; ++k) {
							if(num == newStickers[k]) {
								failed = true;
								break;
							}
						}
					}
					newStickers.Add(num);
					m_stickersOff.Add(num);
				}
				StickersLimitMaxRepeat();
				g_SaveData.Save();
				return true;
			}
		}
		return false;
	}
		
	private int GetNextPurchasedStickerPackId()
	{
		int maxId = 2000;
		foreach(int num in m_stickerPacks) maxId = Mathf.Max(maxId, Mathf.Abs(num)+1);
		return maxId;
	}
	
	public bool TradeStickersForPack()
	{
		StickerInfo[] stickersInfo = GetStickersInfo();
		List<int> stickersForTrade = new List<int>();
		foreach(StickerInfo info in stickersInfo) { // shops duplicates stickers for payment
			for(int i=0; i<info.m_countOff-(info.m_isOn ? 0 : 1); ++i) stickersForTrade.Add(info.m_num);
		}
		if(stickersForTrade.Count < 10) return false;
		if(!BuyStickerPack(1)) return false;
		for(int i=0; i<10; ++i) {
			int idx = UnityEngine.Random.Range(0, stickersForTrade.Count), num = stickersForTrade[idx];
			bool on = IsStickerOn(num); // also put on to keep album pages complete
			stickersForTrade.RemoveAt(idx);
			for(int j=0; j<(on ? 1 : 2); ++j) {
				for(int k=0; k<m_stickersOff.Count; ++k) if(m_stickersOff[k] == num) { m_stickersOff.RemoveAt(k); break; }
				if(!on && j==0) m_stickersOn.Add(num);
			}
		}
		StickersLimitMaxRepeat();
		SetDirty();
		return true;
	}
	
	public bool BuyStickerPack(int numPacks)
	{
		if(numPacks > 0) {
			for(; numPacks>0; --numPacks) m_stickerPacks.Add(GetNextPurchasedStickerPackId());
			SetDirty();
			return true;
		}
		return false;
	}

	public bool AddStickerPack(GameMode gameMode, int levelIndex = -1)
	{
		if(gameMode == GameMode.BonusStage || gameMode == GameMode.Endless) {
			m_stickerPacks.Add(GetNextPurchasedStickerPackId());
		}
		else if(levelIndex >= 0) {
			int levelNumber = levelIndex + 1;
			if(gameMode == GameMode.Challenge) levelNumber += 1000;
			for(int i=0; i<m_stickerPacks.Count; ++i) {
				if(levelNumber == Mathf.Abs(m_stickerPacks[i])) return false;
			}
			m_stickerPacks.Add(levelNumber);
		}
		else return false;
		SetDirty();
		return true;
	}
	
	/// Mark packs in all levels of the world to be given in next level won - cheat allowed mode
	public void GetAllPacksWorld(int numWorld)
	{
		for(int level=0; level<8; ++level)
		{
			LevelSaveData levelSaveData = g_SaveData.m_curPlayer.GetLevel((numWorld-1)*8 + level);
			levelSaveData.TakeStickersPack();
		}
	}

	public List<PlayerSaveData> GetFriendsSwapSticker(int stickerNum)
	{
		List<PlayerSaveData> swapList = new List<PlayerSaveData>();
		foreach(string friendFbId in m_friends) {
			PlayerSaveData friend = g_SaveData.GetPlayerDataByFbId(friendFbId);
			if(friend != null && friend.GetStickerCount(stickerNum, true) > 0 && GetMyStickerNumForSwap(friend) != -1) {	// only if friend can offer item and I can offer item
				swapList.Add(friend);
			}
		}
		return swapList;
	}
	
	public int GetMyStickerNumForSwap(PlayerSaveData friend)
	{
		int num = -1;
		List<StickerInfo> missingCandidates = new List<StickerInfo>();
		List<StickerInfo> repeatedCandidates = new List<StickerInfo>();
		StickerInfo[] stickersInfo = GetStickersInfo();
		// Set up my possible offers
		foreach(StickerInfo info in stickersInfo) { // a possible offer must be (On and repeated) or (Off and semi-repeated)
			if((info.m_isOn && info.m_countOff >= 1) || (!info.m_isOn && info.m_countOff >= 2)) { 
				if(friend.GetStickerCount(info.m_num, false) == 0) missingCandidates.Add(info);
				else repeatedCandidates.Add(info);
			}
		}
		// Select my most interesting offer
		if(missingCandidates.Count > 0) num = missingCandidates[UnityEngine.Random.Range(0, missingCandidates.Count)].m_num;
		else if(repeatedCandidates.Count > 0) num = repeatedCandidates[UnityEngine.Random.Range(0, repeatedCandidates.Count)].m_num;
		return num;
	}
	
	public List<StickerSwap> GetStickerSwapList()
	{
		return m_stickerSwaps;
	}
	
	public float GetStickerAlbumCompletedPercent()
	{
		return Mathf.Min(m_stickersOn.Count / 126f, 1) * 100f;
	}
	
	public List<string> GetFriends()
	{
		return m_friends;
	}
	
	public bool AddFriend(string friendId)
	{
		foreach(string fid in m_friends) if(fid == friendId) return false;
		m_friends.Add(friendId);
		SetDirty();
		return true;
	}
	
	public void SetLastPlayedLevelIndex(int levelIndex)
	{
		if(m_lastPlayedLevelIndex != levelIndex) {
			m_lastPlayedLevelIndex = levelIndex;
			SetDirty();
		}
	}
	
	public int GetLevelsUnlockedCount()
	{
		int count = 0;
		foreach(LevelSaveData data in m_levels) if(data.IsUnlocked()) ++count;
		return count;
	}
	
	public int GetWorldsUnlockedCount()
	{
		int count = 0;
		foreach(WorldSaveData data in m_worlds) if(data.IsUnlocked()) ++count;
		return count;
	}
	
	public int GetChallengeLevelsUnlockedCount()
	{
		int count = 0;
		foreach(ChallengeLevelSaveData data in m_challengeLevels) if(data.IsUnlocked()) ++count;
		return count;
	}
	
	public int GetChallengesUnlockedCount()
	{
		int count = 0;
		foreach(ChallengeSaveData data in m_challenges) if(data.IsUnlocked()) ++count;
		return count;
	}
	
	public int GetServerSyncCounter()
	{
		return m_serverSyncCounter;
	}	

	public int GetTotalPlaysCount()
	{
		return m_totalPlaysCount;
	}
	
	public void IncTotalPlaysCount()
	{
		m_totalPlaysCount++;
		SetDirty();
	}
	
	public int GetTotalRunsCount()
	{
		return m_totalRunsCount;
	}
	
	public void IncTotalRunsCount()
	{
		m_totalRunsCount++;
		SetDirty();
	}
	
	public int GetEndlessRecord()
	{
		return m_endlessRecord;
	}
	
	public void SetEndlessRecord(int dist)
	{
		if(dist > m_endlessRecord) {
			m_endlessRecord = dist;
			SetDirty();
		}
	}
	
	public bool GetPrizeTaken(PlayerPrize prize)
	{
		return (m_earnedPrizes & (1 << (byte)prize)) != 0;
	}
	
	public void SetPrizeTaken(PlayerPrize prize)
	{
		if(!GetPrizeTaken(prize)) {
			m_earnedPrizes |= (uint)1 << (byte)prize;
			SetDirty();
		}
	}

	public int GetLastPlayedLevelIndex()
	{
		return m_lastPlayedLevelIndex;
	}
	
	/// The save as text for the game's server and the cloud: v is the JSON, AES-encrypted with salt as
	/// the key text and key as the IV, in base64; m is the MD5 check of salt + v.
	public void DataToString(out string v, out string m, string salt, string key)
	{
		v = Common.Cryptography.AES.Encrypt(Json.Serialize(Serialize()), salt, key);
		m = MD5Wrapper.Md5Sum(salt + v);
	}

	public bool StringToData(string v, string m, out string json, string salt, string key)
	{
		json = null;
		if(String.IsNullOrEmpty(v) || m == null || MD5Wrapper.Md5Sum(salt + v) != m.ToLower()) return false;
		try { json = Common.Cryptography.AES.Decrypt(v, salt, key); }
		catch(Exception) { return false; }
		return json != null;
	}

	/// data is "v;m" (the server's replies, as in the cloud save)
	public bool LoadFromData(string data, string salt, string key)
	{
		string[] parts = (data ?? String.Empty).Split(';');
		string json;
		if(parts.Length != 2 || !StringToData(parts[0], parts[1], out json, salt, key)) return false;
		Dictionary<string, object> dict;
		try { dict = Json.Deserialize(json) as Dictionary<string, object>; }
		catch(Exception) { return false; }
		if(dict == null) return false;
		Deserialize(dict);
		return true;
	}

	public void SaveToCloud(string key)
	{
		string v, m;
		DataToString(out v, out m, m_cloudSaltPrefix + key, m_cloudKey);
#if UNITY_ANDROID
		if(Social.localUser.authenticated) {
			byte[] data = System.Text.Encoding.UTF8.GetBytes(v + ";" + m);
			((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(key, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseMostRecentlySaved, (openStatus, openGame) => {
				if (openStatus == SavedGameRequestStatus.Success) {
					SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder().Build();
					((PlayGamesPlatform)Social.Active).SavedGame.CommitUpdate(openGame, update, data, (writeStatus, writeGame) => {
						if(writeStatus == SavedGameRequestStatus.Success) SaveGame.GPS_saveSnapshotSucceededEvent();
						else SaveGame.GPS_saveSnapshotFailedEvent("Error writing to GPGS: " + writeStatus.ToString());
					});
				}
				else SaveGame.GPS_saveSnapshotFailedEvent("Error saving to GPGS: " + openStatus.ToString());
			});
		}
#endif
	}
	
	public bool ApplyCloudSave(string key, string v, string m)
	{
		PlayerSaveData cloud = new PlayerSaveData();
		string str;
		if(cloud.StringToData(v, m, out str, m_cloudSaltPrefix + key, m_cloudKey)) {
			var obj = Json.Deserialize(str);
			if(obj != null && obj is Dictionary<string, object>) {
				cloud.Deserialize(obj as Dictionary<string, object>);
				Merge(cloud);
				return true;
			}
		}
		return false;
	}

	public void LoadFromCloud(string key)
	{
#if UNITY_ANDROID
		if(Social.localUser.authenticated) {
			((PlayGamesPlatform)Social.Active).SavedGame.OpenWithAutomaticConflictResolution(key, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseMostRecentlySaved, (openStatus, game) => {
				if(openStatus == SavedGameRequestStatus.Success) {        
					((PlayGamesPlatform)Social.Active).SavedGame.ReadBinaryData(game, (readStatus, data) => {
						if(readStatus == SavedGameRequestStatus.Success) SaveGame.GPS_loadSnapshotSucceededEvent(key, data);
						else SaveGame.GPS_loadSnapshotFailedEvent("Error reading from GPGS: " + readStatus);
					});
				}
				else SaveGame.GPS_loadSnapshotFailedEvent("Error loading from GPGS: " + openStatus);
			});
		}
		else Console.Log("Cloud load failed: PlayGameServices not signed in.");
#endif
	}

}
