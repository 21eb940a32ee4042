/*
 * Tracks which achievements the player has unlocked, which still wait for a popup, and which are
 * still unread in the achievement list, as three sets of enum values that go out through Serialize
 * and come back through Deserialize. Gameplay code passes counters to the NewBy methods, which
 * compare them with fixed thresholds and call New for each one reached. New records a first unlock
 * in all three sets, logs an analytics event, reports mapped achievements to the platform social
 * service and calls SetDirty. UI code then uses GetNextNew, MarkAsShown and MarkAsRead to work
 * through the sets, and GetAchievementsInfoArray to build display rows.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Achievements : BaseSaveData
	{
	/// <summary>
	/// Every unlocked achievement; New adds each first unlock here and to both sets below.
	/// </summary>
	public HashSet<Achievement> 	m_allAchievements;
	/// <summary>
	/// Achievements waiting for a popup; GetNextNew reads from here and MarkAsShown removes
	/// entries.
	/// </summary>
	public HashSet<Achievement> 	m_newAchievements;
	/// <summary>
	/// Achievements not yet read in the list; MarkAsRead removes them, and GetAchievementsInfoArray
	/// lists them first.
	/// </summary>
	public HashSet<Achievement> 	m_unreadAchievements;
	/// <summary>
	/// Only achievements present in this map are reported through Social.ReportProgress; the string
	/// is the ID passed to that call.
	/// </summary>
	public static Dictionary<Achievement, string> m_gpAchievements =
		new Dictionary<Achievement, string>()
		{
			{ Achievement.KILL_BOSS_ALL, "GP_ACHIEVEMENT_ID_KILL_BOSS_ALL" },
			{ Achievement.STARS_ALL, "GP_ACHIEVEMENT_ID_STARS_ALL" },
			{ Achievement.ALBUM_PAGE_ALL, "GP_ACHIEVEMENT_ID_ALBUM_PAGE_ALL" },
			{ Achievement.LEVEL_UP_10, "GP_ACHIEVEMENT_ID_LEVEL_UP_10" },
			{ Achievement.LEVEL_UP_50, "GP_ACHIEVEMENT_ID_LEVEL_UP_50" },
			{ Achievement.LEVEL_UP_100, "GP_ACHIEVEMENT_ID_LEVEL_UP_100" },
		};
	
	public Achievements() { SetDefaults(); }
		
	/// <summary>
	/// Turns the enum values into plain ints for saving, in the set's enumeration order, which
	/// HashSet does not fix.
	/// </summary>
	private List<int> EnumToInt(HashSet<Achievement> list) 
		{
		List<int> intList = new List<int>();
		foreach(Achievement a in list) {
			intList.Add((int)a);
		}
		return intList;
		}
	
	public void SetDefaults()
		{
		m_allAchievements = new HashSet<Achievement>();
		m_newAchievements = new HashSet<Achievement>();
		m_unreadAchievements = new HashSet<Achievement>();
		}
	
	/// <summary>
	/// Only achievements missing here are taken from other, along with other's new and unread flags
	/// for them. An achievement already unlocked here keeps its own flags, even if other marks it
	/// new.
	/// </summary>
	public void Merge(Achievements other)
		{
		foreach(Achievement a in other.m_allAchievements) {
			if (!m_allAchievements.Contains(a)) {
				m_allAchievements.Add(a);
				if (other.m_newAchievements.Contains(a) && !m_newAchievements.Contains(a))
					m_newAchievements.Add(a);
				if (other.m_unreadAchievements.Contains(a) && !m_unreadAchievements.Contains(a))
					m_unreadAchievements.Add(a);
				}
			}
		}

	/// <summary>
	/// The keys "all", "new" and "unr" must match the ones Deserialize reads.
	/// </summary>
	public override object Serialize()
		{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["all"] = EnumToInt(m_allAchievements);
		data["new"] = EnumToInt(m_newAchievements);
		data["unr"] = EnumToInt(m_unreadAchievements);
		return data;
		}
	
	public override void Deserialize(Dictionary<string, object> data)
		{
		// Resetting first drops any current state, so a missing or wrongly typed key leaves that
		// set empty.
		SetDefaults();
		object value = null;
		//all achievements
		if (data.TryGetValue("all", out value) && (value is List<object>)) {
			foreach(object o in value as List<object>) {
				m_allAchievements.Add((Achievement)int.Parse(o.ToString()));
				}
			}
		//new achievements
		if (data.TryGetValue("new", out value) && (value is List<object>)) {
			foreach(object o in value as List<object>) {
				m_newAchievements.Add((Achievement)int.Parse(o.ToString()));
				}
			}
		//unread achievements
		if (data.TryGetValue("unr", out value) && (value is List<object>)) {
			foreach(object o in value as List<object>) {
				m_unreadAchievements.Add((Achievement)int.Parse(o.ToString()));
				}
			}
		}
	
	/// <summary>
	/// Only the first unlock updates all sets, logs and reports. A repeat call does nothing unless
	/// forceShow is set, and then it only queues the popup again and calls SetDirty.
	/// </summary>
	public void New (Achievement a, bool forceShow = false)
		{
		if (!m_allAchievements.Contains(a)) {
			m_allAchievements.Add(a);
			m_newAchievements.Add(a);
			m_unreadAchievements.Add(a);
			if (GoogleAnalyticsV4.instance) 
				GoogleAnalyticsV4.instance.LogEvent("Achievement", "Unlock", a.ToString(), 1 );
			// Progress is reported only when the local user is signed in and the achievement maps
			// to a non-empty ID; 100 completes it, and the callback ignores the result.
			string gpAID = string.Empty;
			if (Social.localUser.authenticated && 
				m_gpAchievements.TryGetValue(a, out gpAID) && 
				gpAID.Length > 0) {
				Social.ReportProgress (gpAID, 100d, (bool success) => { });
				}
			SetDirty ();
			} 
		else if (forceShow) 
			{
			m_newAchievements.Add (a);
			SetDirty ();
			}
		}
	
	/// <summary>
	/// Thresholds build on each other: 26000 points calls New for the 12000 and 25000 tiers, and
	/// tiers already unlocked are no-ops inside New.
	/// </summary>
	public void NewByPoints(int points)
		{
		if (points >= 12000)
			New(Achievement.POINTS_12000);
		if (points >= 25000)
			New(Achievement.POINTS_25000);
		if (points >= 30000)
			New(Achievement.POINTS_30000);
		}

	public void NewByGems(int gems)
		{
		if (gems >= 5000)
			New(Achievement.GEM_LEVEL_5000);
		if (gems >= 10000)
			New(Achievement.GEM_LEVEL_10000);
		if (gems >= 15000)
			New(Achievement.GEM_LEVEL_15000);
		}

	public void NewByOpenedChests(int oc)
		{
		if (oc >= 10)
			New(Achievement.CHESTS_10);
		if (oc >= 50)
			New(Achievement.CHESTS_50);
		if (oc >= 100)
			New(Achievement.CHESTS_100);
		}

	public void NewByComboMultiplier(int m)
		{
		if (m >= 3)
			New(Achievement.COMBO_3);
		if (m >= 9)
			New(Achievement.COMBO_9);
		if (m >= 12)
			New(Achievement.COMBO_12);
		if (m >= 15)
			New(Achievement.COMBO_15);
		}

	public void NewByKilledEnemies(int n)
		{
		if (n >= 50)
			New(Achievement.KILL_ENEMY_50);
		if (n >= 100)
			New(Achievement.KILL_ENEMY_100);
		if (n >= 150)
			New(Achievement.KILL_ENEMY_150);
		if (n >= 200)
			New(Achievement.KILL_ENEMY_200);
		if (n >= 500)
			New(Achievement.KILL_ENEMY_500);
		if (n >= 1000)
			New(Achievement.KILL_ENEMY_1000);
		}

	public void NewByCompletePictures(int p)
		{
		if (p >= 1)
			New(Achievement.ALBUM_PAGE_1);
		if (p >= 6)
			New(Achievement.ALBUM_PAGE_6);
		if (p >= 14)
			New(Achievement.ALBUM_PAGE_ALL);
		}

	public void NewByLevelUp(int lvl)
		{
		if (lvl >= 1)
			New(Achievement.LEVEL_UP_FIRST);
		if (lvl >= 10)
			New(Achievement.LEVEL_UP_10);
		if (lvl >= 50)
			New(Achievement.LEVEL_UP_50);
		if (lvl >= 100)
			New(Achievement.LEVEL_UP_100);
		}

	/// <summary>
	/// The perfect tiers are checked apart from the general tiers. For example, a perfect run of
	/// 600 unlocks PERFECT_100, PERFECT_500 and DIST_500.
	/// </summary>
	public void NewByEndlessDist(int rawDist, int[] rawDistPerSuit, int twoMinDist, bool isPerfect)
		{
		if (isPerfect) {
			if (rawDist >= 100)
				New (Achievement.ENDLESS_DIST_PERFECT_100);
			if (rawDist >= 500)
				New (Achievement.ENDLESS_DIST_PERFECT_500);
			if (rawDist >= 1000)
				New (Achievement.ENDLESS_DIST_PERFECT_1000);
			if (rawDist >= 5000)
				New (Achievement.ENDLESS_DIST_PERFECT_5000);
			}
		if (rawDist >= 500)
			New (Achievement.ENDLESS_DIST_500);
		if (rawDist >= 2000)
			New (Achievement.ENDLESS_DIST_2000);
		if (rawDist >= 10000)
			New (Achievement.ENDLESS_DIST_10000);
		if (rawDist >= 20000)
			New (Achievement.ENDLESS_DIST_20000);
		if (twoMinDist >= 200)
			New (Achievement.ENDLESS_DIST_TWO_MINUTES_200);
		if (twoMinDist >= 250)
			New (Achievement.ENDLESS_DIST_TWO_MINUTES_250);
		if (twoMinDist >= 300)
			New (Achievement.ENDLESS_DIST_TWO_MINUTES_300);
		// Each per-suit achievement is found by building its name from the Gadget name, so gadgets
		// with no matching Achievement name are skipped. rawDistPerSuit is indexed by the Gadget's
		// int value, so it must be longer than the largest one.
		foreach(Gadget g in Enum.GetValues(typeof(Gadget))) {
			if (rawDistPerSuit[(int)g] >= 100 && Enum.IsDefined(typeof(Achievement), "ENDLESS_DIST_100_" + g.ToString()))
				 New((Achievement)Enum.Parse(typeof(Achievement), "ENDLESS_DIST_100_" + g.ToString()));
			if (rawDistPerSuit[(int)g] >= 1000 && Enum.IsDefined(typeof(Achievement), "ENDLESS_DIST_1000_" + g.ToString()))
				 New((Achievement)Enum.Parse(typeof(Achievement), "ENDLESS_DIST_1000_" + g.ToString()));
			if (rawDistPerSuit[(int)g] >= 5000 && Enum.IsDefined(typeof(Achievement), "ENDLESS_DIST_5000_" + g.ToString()))
				 New((Achievement)Enum.Parse(typeof(Achievement), "ENDLESS_DIST_5000_" + g.ToString()));
			if (rawDistPerSuit[(int)g] >= 20000 && Enum.IsDefined(typeof(Achievement), "ENDLESS_DIST_20000_" + g.ToString()))
				 New((Achievement)Enum.Parse(typeof(Achievement), "ENDLESS_DIST_20000_" + g.ToString()));
			}
		}

	public void NewByEndlessOpenedChests(int oc)
		{
		if (oc >= 5)
			New(Achievement.ENDLESS_CHESTS_5);
		if (oc >= 10)
			New(Achievement.ENDLESS_CHESTS_10);
		if (oc >= 50)
			New(Achievement.ENDLESS_CHESTS_50);
		}

	public void NewByEndlessEnemies(int enemies)
		{
		if (enemies >= 100)
			New(Achievement.ENDLESS_ENEMIES_100);
		if (enemies >= 500)
			New(Achievement.ENDLESS_ENEMIES_500);
		if (enemies >= 2000)
			New(Achievement.ENDLESS_ENEMIES_2000);
		}

	public void NewByEndlessDist100Gems(int dist100Gems)
		{
		if (dist100Gems >= 8000)
			New(Achievement.ENDLESS_DIST_100_GEMS_8000);
		if (dist100Gems >= 10000)
			New(Achievement.ENDLESS_DIST_100_GEMS_10000);
		if (dist100Gems >= 12000)
			New(Achievement.ENDLESS_DIST_100_GEMS_12000);
		}

	public void NewByEndlessComboMultiplier(int combo)
		{
		if (combo >= 3)
			New(Achievement.ENDLESS_COMBO_3X);
		if (combo >= 5)
			New(Achievement.ENDLESS_COMBO_5X);
		if (combo >= 7)
			New(Achievement.ENDLESS_COMBO_7X);
		if (combo >= 10)
			New(Achievement.ENDLESS_COMBO_10X);
		if (combo >= 14)
			New(Achievement.ENDLESS_COMBO_14X);
		}

	public void MarkAsShown(Achievement a)
		{
		if (m_newAchievements.Contains(a)) {
			m_newAchievements.Remove(a);
			SetDirty();
			}
		}

	public void MarkAsRead(Achievement a)
		{
		if (m_unreadAchievements.Contains(a)) {
			m_unreadAchievements.Remove(a);
			SetDirty();
			}
		}

	/// <summary>
	/// Unread achievements come first with the Unread state, without an IsEnabled check. After
	/// that, every other enabled value follows in enum order as Unlocked or Locked; MAX and unread
	/// ones are skipped so nothing appears twice.
	/// </summary>
	public ArrayList GetAchievementsInfoArray()
		{
		ArrayList list = new ArrayList();
		foreach (Achievement a in m_unreadAchievements) {
			AchievementInfo info = new AchievementInfo( (int)a,
				Localization.Localize(ToString(a)),
				Localization.Localize(ToString(a) + "_Desc"),
				AchievementTabState.Unread);
			list.Add(info);
			}

		foreach (Achievement a in Enum.GetValues(typeof(Achievement))) {
			if (a == Achievement.MAX)
				continue;
			if (!IsEnabled(a))
				continue;
			if (IsUnread(a))
				continue;
			AchievementInfo info = new AchievementInfo( (int)a,
				Localization.Localize(ToString(a)),
				Localization.Localize(ToString(a) + "_Desc"),
				IsUnlocked(a) ? AchievementTabState.Unlocked : AchievementTabState.Locked);
			list.Add(info);
			}
		return list;
		}

	public float GetCompletedPercent()
		{
		// The count is measured against a fixed total of 133, and the float literal keeps the
		// division from truncating. For example, 40 unlocked gives about 30.08, and more than 133
		// stored would go past 100.
		return (m_allAchievements.Count / 133f) * 100;
		}

	/// <summary>
	/// Returns whichever element the HashSet enumerates first, which is not necessarily the oldest,
	/// or null when the set is empty. It returns the same value until MarkAsShown removes it.
	/// </summary>
	public Achievement? GetNextNew()
		{
		if (m_newAchievements.Count > 0) {
			foreach (Achievement a in m_newAchievements) {
				return a;
				}
			}
		return null;
		}

	public List<Achievement> GetUnreadAchievementList()
		{
		// Returns a copy, so callers can loop over it while calling MarkAsRead.
		return m_unreadAchievements.ToList();
		}

	public bool IsUnlocked(Achievement a) 
		{
		return m_allAchievements.Contains(a);
		}

	public bool IsUnread(Achievement a) 
		{
		return m_unreadAchievements.Contains(a);
		}

	/// <summary>
	/// Controls only what the list shows, not whether New can unlock an achievement. When
	/// AMenu.off_ctr is true, every achievement is hidden.
	/// </summary>
	public bool IsEnabled(Achievement a)
		{
		return !AMenu.off_ctr &&
			!a.ToString().StartsWith("ENDLESS_") &&
			!a.ToString().StartsWith("STICKERS_") &&
			!a.ToString().StartsWith("INVITE_") &&
			!a.ToString().StartsWith("RANKING_") &&
			!a.ToString().StartsWith("ALBUM_") &&
			a != Achievement.ENDLESS_SUIT_SUPER_1 &&
			a != Achievement.ENDLESS_SUIT_SUPER_3 &&
			a != Achievement.ENDLESS_SUIT_SUPER_9 &&
			a != Achievement.UPGRADED_SUIT_1 &&
			a != Achievement.UPGRADED_SUIT_3 &&
			a != Achievement.UPGRADED_SUIT_9;
		}

	/// <summary>
	/// Empties the existing sets in place, keeping the same instances, and does not call SetDirty.
	/// </summary>
	public void ResetAchievements()
		{
		m_allAchievements.Clear();
		m_newAchievements.Clear();
		m_unreadAchievements.Clear();
		}

	/// <summary>
	/// The returned string is used as the localization key for the title, and with "_Desc" added
	/// for the description.
	/// </summary>
	public string ToString(Achievement a)
		{
		return "Achievement_" + a.ToString();
		}

	}
