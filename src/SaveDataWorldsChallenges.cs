using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Unlock state of one world. The state only moves forward, and merging keeps the higher enum
/// value.
/// </summary>
public class WorldSaveData : BaseSaveData
{
	// On changes to this class always update the Serialize() and Deserialize() methods at the bottom!
	private WorldState m_state;
	
	public WorldSaveData()
	{
		SetDefaults();
	}
	
	public void SetDefaults()
	{
		m_state = WorldState.Locked;
	}
	
	/// <summary>
	/// This relies on the WorldState values being ordered Locked &lt; UnlockedNew &lt; Unlocked.
	/// </summary>
	public void Merge(WorldSaveData other)
	{
		m_state = (WorldState)Mathf.Max((int)m_state, (int)other.m_state);
	}
	
	public override object Serialize()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();

		// Please try to keep numbers as small as possible for a faster and shorter network transfer!
		data["state"] = (int)m_state;
		
		return data;
	}
		
	public override void Deserialize(Dictionary<string, object> data)
	{
		SetDefaults();
		
		m_state = (WorldState)SerializeHelper<int>.TryDeserialize(data, "state", 0); // WorldState.Locked
	}		
	
	
	/* -------------------------------------------------------------------
	 * Returns the state this world.
	 * ---------------------------------------------------------------------------- */
	public WorldState GetState()
	{
		return m_state;
	}
	
	/* -------------------------------------------------------------------
	 * Check if this world is unlocked.
	 * ---------------------------------------------------------------------------- */
	public bool IsUnlocked()
	{
		return (m_state > WorldState.Locked);
	}

	/* -------------------------------------------------------------------
	 * Unlocks this world.
	 * ---------------------------------------------------------------------------- */
	public void Unlock(bool cheat = false)
	{
		if (m_state == WorldState.Locked)
		{
			// With the cheat the world skips the "new" state and counts as already seen.
			m_state = cheat ? WorldState.Unlocked : WorldState.UnlockedNew;
			SetDirty();
		}
	}
	
	/* -------------------------------------------------------------------
	 * Marks a newly unlocked world as no longer new.
	 * ---------------------------------------------------------------------------- */
	public void SetOld(bool firstWorld = false)
	{
		// firstWorld forces Unlocked even from Locked, so the first world can be opened without
		// Unlock being called.
		if (m_state == WorldState.UnlockedNew || firstWorld)
		{
			m_state = WorldState.Unlocked;				
			SetDirty();
		}
	}
}

/// <summary>
/// Unlock state of one challenge. It keeps the same forward-only rules as WorldSaveData.
/// </summary>
public class ChallengeSaveData : BaseSaveData
{
	// On changes to this class always update the Serialize() and Deserialize() methods at the bottom!
	private ChallengeState m_state;
	
	public ChallengeSaveData()
	{
		SetDefaults();
	}
	
	public void SetDefaults()
	{
		m_state = ChallengeState.Locked;
	}
	
	public void Merge(ChallengeSaveData other)
	{
		m_state = (ChallengeState)Mathf.Max((int)m_state, (int)other.m_state);
	}
	
	public override object Serialize()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();

		// Please try to keep numbers as small as possible for a faster and shorter network transfer!
		data["state"] = (int)m_state;
		
		return data;
	}
		
	public override void Deserialize(Dictionary<string, object> data)
	{
		SetDefaults();
		
		m_state = (ChallengeState)SerializeHelper<int>.TryDeserialize(data, "state", 0); // ChallengeState.Locked
	}		
	
	
	/* -------------------------------------------------------------------
	 * Returns the state this challenge.
	 * ---------------------------------------------------------------------------- */
	public ChallengeState GetState()
	{
		return m_state;
	}
	
	/* -------------------------------------------------------------------
	 * Check if this challenge is unlocked.
	 * ---------------------------------------------------------------------------- */
	public bool IsUnlocked()
	{
		// Any state other than Locked counts as unlocked, without relying on the ordering of the
		// enum values.
		return m_state != ChallengeState.Locked;
	}

	/* -------------------------------------------------------------------
	 * Unlocks this challenge.
	 * ---------------------------------------------------------------------------- */
	public void Unlock(bool cheat = false)
	{
		if (m_state == ChallengeState.Locked)
		{
			m_state = cheat ? ChallengeState.Unlocked : ChallengeState.UnlockedNew;
			SetDirty();
		}
	}
	
	/* -------------------------------------------------------------------
	 * Marks a newly unlocked challenge as no longer new.
	 * ---------------------------------------------------------------------------- */
	public void SetOld(bool firstChallenge = false)
	{
		// firstChallenge forces Unlocked even from Locked.
		if (m_state == ChallengeState.UnlockedNew || firstChallenge)
		{
			m_state = ChallengeState.Unlocked;				
			SetDirty();
		}
	}
}
