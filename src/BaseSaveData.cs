using System;
using System.Collections.Generic;

/// <summary>
/// Base of every saved part. Serialize gives a MiniJSON-style dictionary that Deserialize reads
/// back. The dirty flag marks changes not yet sent to the game's server (SyncGame clears it);
/// m_unsaved marks changes not yet written to the device (g_SaveData.Save clears it).
/// </summary>
public abstract class BaseSaveData
{
	private bool m_dirty;
	public static bool m_unsaved;

	public abstract object Serialize();

	public abstract void Deserialize(Dictionary<string, object> data);

	public virtual bool IsDirty()
	{
		return m_dirty;
	}

	public virtual void ResetDirty()
	{
		m_dirty = false;
	}

	public void SetDirty()
	{
		m_dirty = true;
		m_unsaved = true;
	}
}
