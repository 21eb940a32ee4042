using UnityEngine;
using GooglePlayGames.BasicApi;

/// <summary>
/// Persistent object of the boot scene: keeps the unscaled frame time the menu timers use, and
/// syncs the player's save with the Google Play Games cloud after a sign-in (load, merge, save
/// back). The GPS_* methods receive the results of the Play Games calls.
/// </summary>
public class SaveGame : MonoBehaviour
{
	// Seconds since the last frame, whatever Time.timeScale is.
	public static float m_realtimeDeltatime = 0f;

	public static PlayGamesClientConfiguration m_configGPS = new PlayGamesClientConfiguration.Builder().Build();

	private static SaveGame m_instance = null;
	private float m_lastRealtime;

	void Awake()
	{
		if (m_instance != null)
		{
			DestroyImmediate(gameObject);
			return;
		}
		m_instance = this;
		DontDestroyOnLoad(gameObject);
		m_lastRealtime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		m_realtimeDeltatime = Time.realtimeSinceStartup - m_lastRealtime;
		m_lastRealtime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// The cloud save is named after the signed-in account, which also salts its checksum.
	/// </summary>
	public static void GPS_authenticationSucceededEvent(string id)
	{
		Console.Log("GPS: signed in as " + id);
		g_SaveData.m_curPlayer.LoadFromCloud(id);
	}

	public static void GPS_authenticationFailedEvent(string error)
	{
		Console.Log("GPS: sign-in failed: " + error);
	}

	/// <summary>
	/// data is "v;m" as PlayerSaveData.SaveToCloud writes it; it is merged into the local save,
	/// which then goes back to the cloud. Empty data (no cloud save yet) just writes the local one.
	/// </summary>
	public static void GPS_loadSnapshotSucceededEvent(string key, byte[] data)
	{
		string text = (data != null) ? System.Text.Encoding.UTF8.GetString(data) : string.Empty;
		int sep = text.IndexOf(';');
		if (sep >= 0 && g_SaveData.m_curPlayer.ApplyCloudSave(key, text.Substring(0, sep), text.Substring(sep + 1)))
		{
			Console.Log("GPS: cloud save merged");
			g_SaveData.Save();
		}
		g_SaveData.m_curPlayer.SaveToCloud(key);
	}

	public static void GPS_loadSnapshotFailedEvent(string error)
	{
		Console.Log("GPS: " + error);
	}

	public static void GPS_saveSnapshotSucceededEvent()
	{
		Console.Log("GPS: cloud save written");
	}

	public static void GPS_saveSnapshotFailedEvent(string error)
	{
		Console.Log("GPS: " + error);
	}
}
