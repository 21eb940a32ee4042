using UnityEngine;
using Facebook.MiniJSON;
using System;
using System.Collections.Generic;

/// <summary>
/// The root of the save: the device-wide GameSaveData and one PlayerSaveData per player (the local
/// player, and Facebook players and friends by their id). Each is kept as JSON in PlayerPrefs and
/// read back on first use, so the save survives a restart.
/// </summary>
public static class g_SaveData
{
	private const string m_keyGame = "sd_game";
	private const string m_keyPlayers = "sd_players";		// JSON list of the players' keys
	private const string m_keyCurPlayer = "sd_cur";
	private const string m_keyPlayerPrefix = "sd_p_";		// + PlayerSaveData.GetPlayerKey()

	public static GameSaveData m_game;
	public static PlayerSaveData m_curPlayer;
	public static List<PlayerSaveData> m_allPlayers;
	private static Dictionary<string, string> m_written;	// text last read or written for each key

	static g_SaveData()
	{
		Load();
	}

	/// Reads the save from PlayerPrefs, with defaults for what is missing. Runs on first use; a host
	/// that restarts the engine in the same process calls it again.
	public static void Load()
	{
		m_written = new Dictionary<string, string>();
		m_game = new GameSaveData();
		m_allPlayers = new List<PlayerSaveData>();
		Dictionary<string, object> data = Read(m_keyGame) as Dictionary<string, object>;
		if(data != null) m_game.Deserialize(data);
		List<object> keys = Read(m_keyPlayers) as List<object>;
		if(keys != null) {
			foreach(object key in keys) {
				data = Read(m_keyPlayerPrefix + key) as Dictionary<string, object>;
				if(data == null) continue;
				PlayerSaveData player = new PlayerSaveData();
				player.Deserialize(data);
				m_allPlayers.Add(player);
			}
		}
		string cur = PlayerPrefs.GetString(m_keyCurPlayer, "Local");
		m_curPlayer = m_allPlayers.Find(p => p.GetPlayerKey() == cur);
		if(m_curPlayer == null) m_curPlayer = GetLocalPlayer();
		BaseSaveData.m_unsaved = false;
	}

	private static object Read(string key)
	{
		string text = PlayerPrefs.GetString(key, String.Empty);
		if(text == String.Empty) return null;
		m_written[key] = text;
		try {
			return Json.Deserialize(text);
		}
		catch(Exception e) {
			Console.LogError("Save data " + key + " unreadable: " + e.Message);
			return null;
		}
	}

	private static bool Write(string key, string text)
	{
		string old;
		if(m_written.TryGetValue(key, out old) && old == text) return false;
		PlayerPrefs.SetString(key, text);
		m_written[key] = text;
		return true;
	}

	/// Writes what changed. The players' dirty flags belong to the server sync (SyncGame clears
	/// them), so a player is written whenever its text differs from the one last written.
	public static void Save()
	{
		bool written = false;
		if(m_game.IsDirty()) {
			written |= Write(m_keyGame, Json.Serialize(m_game.Serialize()));
			m_game.ResetDirty();
		}
		List<object> keys = new List<object>();
		foreach(PlayerSaveData player in m_allPlayers) {
			keys.Add(player.GetPlayerKey());
			written |= Write(m_keyPlayerPrefix + player.GetPlayerKey(), Json.Serialize(player.Serialize()));
		}
		written |= Write(m_keyPlayers, Json.Serialize(keys));
		written |= Write(m_keyCurPlayer, m_curPlayer.GetPlayerKey());
		if(written) PlayerPrefs.Save();
		BaseSaveData.m_unsaved = false;
	}

	public static PlayerSaveData GetLocalPlayer()
	{
		foreach(PlayerSaveData player in m_allPlayers) if(player.IsLocalPlayer()) return player;
		PlayerSaveData local = new PlayerSaveData();
		m_allPlayers.Insert(0, local);
		return local;
	}

	public static void SetLocalPlayer()
	{
		m_curPlayer = GetLocalPlayer();
		BaseSaveData.m_unsaved = true;
	}

	public static void SetCurPlayerData(PlayerSaveData data)
	{
		int index = m_allPlayers.IndexOf(m_curPlayer);
		if(index >= 0) m_allPlayers[index] = data;
		else m_allPlayers.Add(data);
		m_curPlayer = data;
		BaseSaveData.m_unsaved = true;
	}

	public static bool IsCurrentPlayer(string fbId)
	{
		return m_curPlayer != null && m_curPlayer.GetFacebook().IsConnected() && m_curPlayer.GetFacebook().GetId() == fbId;
	}

	public static PlayerSaveData GetPlayerDataByFbId(string fbId)
	{
		foreach(PlayerSaveData player in m_allPlayers) if(player.GetFacebook().IsConnected() && player.GetFacebook().GetId() == fbId) return player;
		return null;
	}

	/// Puts a player's data read from the server in place of the one with that id (or adds it).
	/// Returns true when it is the current player's, which it then replaces.
	public static bool SetPlayerDataByFbId(string fbId, PlayerSaveData data)
	{
		bool current = IsCurrentPlayer(fbId);
		data.GetFacebook().SetId(fbId);
		int index = m_allPlayers.IndexOf(GetPlayerDataByFbId(fbId));
		if(index >= 0) m_allPlayers[index] = data;
		else m_allPlayers.Add(data);
		if(current) m_curPlayer = data;
		BaseSaveData.m_unsaved = true;
		return current;
	}
}
