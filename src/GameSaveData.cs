/*
 * Holds the device-wide save in private fields. SetDefaults gives every field its starting value.
 * Serialize writes them as a flat dictionary of short keys, with flags stored as 0 or 1.
 * Deserialize resets to the defaults and then overlays whichever keys are present, so older or
 * partial saves still load. Most setters call SetDirty only when the value actually changes.
 * UpdateLifeRegen, called every frame, adds one life per GetLifeRegenSeconds period, measured from
 * a Unix-seconds timestamp, up to GetMaxLives, and calls g_SaveData.Save when m_unsaved is set,
 * except in the Gameplay context.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The device-wide save, shared by every player on the device: suits bought, suits selected for
/// the endless mode, lives with their regeneration over real time, and the options.
/// </summary>
public class GameSaveData : BaseSaveData
{
	/// <summary>
	/// Within this class only Gameplay is handled differently: UpdateLifeRegen skips saving for it.
	/// </summary>
	public enum UpdateLifeRegenContext
	{
		MainMenu,
		Gameplay,
		Alert,
		OutOfLivesExit
	}

	private SuitState[] m_suitStates;
	private List<Gadget> m_selectedSuits;
	private Gadget m_lastSelSuit;
	private int m_lives;
	private long m_lifeRegenStart;	// unix seconds the next life started to regenerate, 0 when not regenerating
	private bool m_infiniteLives;
	private bool m_extraEnergy;
	private bool m_extraLives;
	private bool m_fasterRefill;
	private bool m_soundMute;
	private bool m_musicMute;
	private int m_languageIndex;
	private bool m_hapticFeedback;
	private bool m_iOSReplayKit;
	private string m_lastAnnouncementMd5;

	public GameSaveData()
	{
		SetDefaults();
	}

	public void SetDefaults()
	{
		// Indexed by (int)Gadget, so the enum values must run from 0 without gaps. Only
		// Gadget.None starts unlocked, and it is also the one suit selected at first.
		m_suitStates = new SuitState[Enum.GetValues(typeof(Gadget)).Length];
		for(int i = 0; i < m_suitStates.Length; i++) m_suitStates[i] = ((Gadget)i == Gadget.None) ? SuitState.Unlocked : SuitState.Locked;
		m_selectedSuits = new List<Gadget>();
		m_selectedSuits.Add(Gadget.None);
		m_lastSelSuit = Gadget.None;
		m_lives = g_Globals.m_maxLives;
		m_lifeRegenStart = 0;
		m_infiniteLives = false;
		m_extraEnergy = false;
		m_extraLives = false;
		m_fasterRefill = false;
		m_soundMute = false;
		m_musicMute = false;
		m_languageIndex = 0;
		m_hapticFeedback = true;
		m_iOSReplayKit = false;
		m_lastAnnouncementMd5 = String.Empty;
	}

	public override object Serialize()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		// One key per suit ("suit0", "suit1", ...). A suit added at the end of the enum is missing
		// from older saves, so on load it keeps its default, Locked.
		for(int i = 0; i < m_suitStates.Length; i++) data["suit" + i] = (int)m_suitStates[i];
		List<int> sel = new List<int>();
		foreach(Gadget g in m_selectedSuits) sel.Add((int)g);
		data["sel"] = sel;
		data["lsel"] = (int)m_lastSelSuit;
		data["lives"] = m_lives;
		data["lrs"] = m_lifeRegenStart;
		data["inf"] = m_infiniteLives ? 1 : 0;
		data["xen"] = m_extraEnergy ? 1 : 0;
		data["xlv"] = m_extraLives ? 1 : 0;
		data["fre"] = m_fasterRefill ? 1 : 0;
		data["snd"] = m_soundMute ? 1 : 0;
		data["mus"] = m_musicMute ? 1 : 0;
		data["lang"] = m_languageIndex;
		data["hap"] = m_hapticFeedback ? 1 : 0;
		data["rk"] = m_iOSReplayKit ? 1 : 0;
		data["ann"] = m_lastAnnouncementMd5;
		return data;
	}

	public override void Deserialize(Dictionary<string, object> data)
	{
		// Resetting first makes every missing key fall back to its default and sizes m_suitStates
		// for the current enum.
		SetDefaults();
		for(int i = 0; i < m_suitStates.Length; i++) m_suitStates[i] = (SuitState)SerializeHelper<int>.TryDeserialize(data, "suit" + i, (int)m_suitStates[i]);
		object oSel = null;
		// The stored list replaces the default only when it is a List<object>. Entries outside the
		// enum range are dropped, e.g. 20 with 12 suits, so an all-invalid list leaves the
		// selection empty.
		if(data.TryGetValue("sel", out oSel) && oSel is List<object>) {
			m_selectedSuits.Clear();
			foreach(object s in oSel as List<object>) {
				int g = Convert.ToInt32(s);
				if(g >= 0 && g < m_suitStates.Length) m_selectedSuits.Add((Gadget)g);
			}
		}
		int last = SerializeHelper<int>.TryDeserialize(data, "lsel", 0);
		// An out-of-range stored value falls back to None.
		m_lastSelSuit = (last >= 0 && last < m_suitStates.Length) ? (Gadget)last : Gadget.None;
		m_lives = SerializeHelper<int>.TryDeserialize(data, "lives", m_lives);
		m_lifeRegenStart = SerializeHelper<long>.TryDeserialize(data, "lrs", 0);
		m_infiniteLives = SerializeHelper<int>.TryDeserialize(data, "inf", 0) == 1;
		m_extraEnergy = SerializeHelper<int>.TryDeserialize(data, "xen", 0) == 1;
		m_extraLives = SerializeHelper<int>.TryDeserialize(data, "xlv", 0) == 1;
		m_fasterRefill = SerializeHelper<int>.TryDeserialize(data, "fre", 0) == 1;
		m_soundMute = SerializeHelper<int>.TryDeserialize(data, "snd", 0) == 1;
		m_musicMute = SerializeHelper<int>.TryDeserialize(data, "mus", 0) == 1;
		// Clamped to the languages available now, e.g. a stored 7 with five languages becomes 4.
		m_languageIndex = Mathf.Clamp(SerializeHelper<int>.TryDeserialize(data, "lang", 0), 0, g_Globals.m_availableLanguages.Length - 1);
		// Unlike the other flags, haptics default to on when the key is absent.
		m_hapticFeedback = SerializeHelper<int>.TryDeserialize(data, "hap", 1) == 1;
		m_iOSReplayKit = SerializeHelper<int>.TryDeserialize(data, "rk", 0) == 1;
		m_lastAnnouncementMd5 = SerializeHelper<string>.TryDeserialize(data, "ann", String.Empty);
	}

	// SUITS

	private static bool HasTag(Gadget suit, SuitTag tag)
	{
		// Suits past the end of the tag table, or any suit when the table is null, match no tag.
		return SuitsAssets.m_suitTags != null && (int)suit < SuitsAssets.m_suitTags.Length && SuitsAssets.m_suitTags[(int)suit] == tag;
	}

	public SuitState GetSuitState(Gadget suit)
	{
		return m_suitStates[(int)suit];
	}

	/// isNew marks the suit as new until it is played (false for suits the player already knew, as in a migration)
	public void SuitPurchase(Gadget suit, bool isNew)
	{
		// Only Locked suits change, so buying an owned suit again never turns Unlocked back into
		// UnlockedNew.
		if(m_suitStates[(int)suit] == SuitState.Locked) {
			m_suitStates[(int)suit] = isNew ? SuitState.UnlockedNew : SuitState.Unlocked;
			SetDirty();
		}
	}

	public void SuitPurchaseAll(SuitTag tag)
	{
		foreach(Gadget suit in Enum.GetValues(typeof(Gadget))) if(HasTag(suit, tag)) SuitPurchase(suit, true);
	}

	public bool isAllSuitsUnlocked(SuitTag tag)
	{
		// Returns true when no suit carries the tag.
		foreach(Gadget suit in Enum.GetValues(typeof(Gadget))) if(HasTag(suit, tag) && GetSuitState(suit) == SuitState.Locked) return false;
		return true;
	}

	public int CountUnlockedSuits(SuitTag tag)
	{
		int count = 0;
		foreach(Gadget suit in Enum.GetValues(typeof(Gadget))) if(HasTag(suit, tag) && GetSuitState(suit) != SuitState.Locked) count++;
		return count;
	}

	/// every suit owned besides the one everybody starts with
	public int CountPurchasedSuits()
	{
		int count = 0;
		foreach(Gadget suit in Enum.GetValues(typeof(Gadget))) if(suit != Gadget.None && GetSuitState(suit) != SuitState.Locked) count++;
		return count;
	}

	public void SuitPlayed(Gadget suit)
	{
		if(m_suitStates[(int)suit] == SuitState.UnlockedNew) {
			m_suitStates[(int)suit] = SuitState.Unlocked;
			SetDirty();
		}
	}

	public bool IsSuitSelected(Gadget suit)
	{
		return m_selectedSuits.Contains(suit);
	}

	public void SuitSelect(Gadget suit, bool select)
	{
		// Returns early when already in the requested state, so the list never holds duplicates.
		if(select == IsSuitSelected(suit)) return;
		if(select) m_selectedSuits.Add(suit);
		else m_selectedSuits.Remove(suit);
		SetDirty();
	}

	public List<Gadget> GetSelectedSuits()
	{
		// A copy: changes made by the caller do not reach the save.
		return new List<Gadget>(m_selectedSuits);
	}

	public int CountSelectedSuits()
	{
		return m_selectedSuits.Count;
	}

	public Gadget GetLastSelSuit()
	{
		return m_lastSelSuit;
	}

	public void SetLastSelSuit(Gadget suit)
	{
		if(m_lastSelSuit != suit) {
			m_lastSelSuit = suit;
			SetDirty();
		}
	}

	// LIVES

	private static long Now()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public int GetLives()
	{
		// With infinite lives the stored count is ignored and the maximum is reported.
		return m_infiniteLives ? GetMaxLives() : m_lives;
	}

	public int GetMaxLives()
	{
		return m_extraLives ? g_Globals.m_maxLivesExtra : g_Globals.m_maxLives;
	}

	/// hearts (energy) the hero starts a level with
	public int GetInitialHearts()
	{
		return m_extraEnergy ? g_Globals.m_initialHeartsExtra : g_Globals.m_initialHearts;
	}

	public int GetLifeRegenSeconds()
	{
		return m_fasterRefill ? g_Globals.m_lifeRegenSecondsFast : g_Globals.m_lifeRegenSeconds;
	}

	public bool HasInfiniteLives() { return m_infiniteLives; }

	public bool HasExtraEnergy() { return m_extraEnergy; }

	public bool HasExtraLives() { return m_extraLives; }

	public bool HasFasterRefill() { return m_fasterRefill; }

	public void BuyInfiniteLives() { m_infiniteLives = true; RestoreAllLives(); }

	public void BuyExtraEnergy() { m_extraEnergy = true; SetDirty(); }

	public void BuyExtraLives() { m_extraLives = true; SetDirty(); }

	public void BuyFasterRefill() { m_fasterRefill = true; SetDirty(); }

	public void UseLife()
	{
		// No life is spent when lives are infinite or already at zero.
		if(m_infiniteLives || m_lives <= 0) return;
		// Starts the timer when spending from full or when no timer runs. Otherwise the running
		// timer keeps its progress. Example: max 5 and lives 5 give a timer starting now and 4
		// lives.
		if(m_lives >= GetMaxLives() || m_lifeRegenStart == 0) m_lifeRegenStart = Now();
		m_lives--;
		SetDirty();
	}

	public void RestoreAllLives()
	{
		m_lives = GetMaxLives();
		m_lifeRegenStart = 0;
		SetDirty();
	}

	/// Called every frame: adds the lives regenerated since the timer started, and writes the save
	/// when something changed, except during gameplay.
	public void UpdateLifeRegen(UpdateLifeRegenContext context)
	{
		long now = Now();
		// At full or infinite lives there is nothing to regenerate, so the timer is cleared.
		if(m_infiniteLives || m_lives >= GetMaxLives()) {
			if(m_lifeRegenStart != 0) { m_lifeRegenStart = 0; SetDirty(); }
		}
		else if(m_lifeRegenStart == 0 || m_lifeRegenStart > now) {	// not started yet, or the clock went back
			m_lifeRegenStart = now;
			SetDirty();
		}
		else {
			int regen = GetLifeRegenSeconds();
			// Whole periods elapsed. Example: a 600 s period, start 1000 and now 2300 give count
			// 2, so 2 lives become 4 of 5. The start moves to 2200, keeping the leftover 100 s
			// toward the next life. Reaching the maximum clears it to 0.
			long count = (now - m_lifeRegenStart) / regen;
			if(count > 0) {
				m_lives = (int)Math.Min(GetMaxLives(), m_lives + count);
				m_lifeRegenStart = (m_lives < GetMaxLives()) ? m_lifeRegenStart + count * regen : 0;
				SetDirty();
			}
		}
		// m_unsaved comes from the base class. During gameplay the pending changes are only marked
		// dirty here, and the write happens on a later call from another context.
		if(context != UpdateLifeRegenContext.Gameplay && m_unsaved) g_SaveData.Save();
	}

	/// seconds until the next life (a full period when the timer has not started, 0 when full)
	public int GetNextLifeTotalSeconds()
	{
		if(m_infiniteLives || m_lives >= GetMaxLives()) return 0;
		if(m_lifeRegenStart == 0) return GetLifeRegenSeconds();
		// Clamped to 0..period. Example: start 1000, period 600 and now 1450 give 150. A clock set
		// back cannot exceed one period.
		return (int)Math.Max(0, Math.Min(GetLifeRegenSeconds(), m_lifeRegenStart + GetLifeRegenSeconds() - Now()));
	}

	public bool GetNextLifeTime(out int min, out int sec)
	{
		int total = GetNextLifeTotalSeconds();
		min = total / 60;
		sec = total % 60;
		// min and sec are always filled (0:00 when full); the result says whether a countdown
		// applies.
		return !m_infiniteLives && m_lives < GetMaxLives();
	}

	// OPTIONS

	public bool IsSoundMute() { return m_soundMute; }

	public void SetSoundMute(bool mute) { if(m_soundMute != mute) { m_soundMute = mute; SetDirty(); } }

	public bool IsMusicMute() { return m_musicMute; }

	public void SetMusicMute(bool mute) { if(m_musicMute != mute) { m_musicMute = mute; SetDirty(); } }

	public int GetLanguageIndex() { return m_languageIndex; }

	public void SetLanguageIndex(int index)
	{
		// Clamped before the comparison, so an out-of-range index that clamps to the current one
		// changes nothing.
		index = Mathf.Clamp(index, 0, g_Globals.m_availableLanguages.Length - 1);
		if(m_languageIndex != index) { m_languageIndex = index; SetDirty(); }
	}

	public string GetLanguageName() { return g_Globals.m_availableLanguages[m_languageIndex]; }

	public bool UseHapticFeedback() { return m_hapticFeedback; }

	public bool GetiOSReplayKit() { return m_iOSReplayKit; }

	public void SetiOSReplayKit(bool on) { if(m_iOSReplayKit != on) { m_iOSReplayKit = on; SetDirty(); } }

	public string GetLastAnnouncementMd5() { return m_lastAnnouncementMd5; }

	public void SetLastAnnouncementMd5(string md5) { if(m_lastAnnouncementMd5 != md5) { m_lastAnnouncementMd5 = md5; SetDirty(); } }
}
