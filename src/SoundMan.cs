using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sound manager on the main camera: one-shot sounds at a point, the level and boss music loops and the
/// score count, earthquake and saw loops. Everything obeys the sound and music mute options.
/// </summary>
public class SoundMan : MonoBehaviour
{
	// Members /////////////////////////////////////////////////////////////
	public AudioClip m_beat;
	public AudioClip m_shockHit;
	public AudioClip m_breakBoulder;
	public AudioClip m_levelDone;
	public AudioClip m_checkpointSpawn;
	public AudioClip m_checkpointActivate;
	public AudioClip m_landStone;
	public AudioClip m_bonusDiscover;
	public AudioClip m_starCollect;
	public AudioClip m_waterDig;
	public AudioClip m_bombDrop;
	public AudioClip m_endOfLevelActivate;
	public AudioClip m_endOfLevel;
	public AudioClip m_breakCrystal;
	public AudioClip m_tileCrack;
	public AudioClip m_tileShake;
	public AudioClip m_breakIce;
	public AudioClip m_breakIcePlayer;
	public AudioClip m_breakStone;
	public AudioClip m_breakFrozenWater;
	public AudioClip m_dig;
	public AudioClip m_lifeBonusEndScore;

	// Loops
	public AudioClip m_songLevel;
	public AudioClip m_songBoss;
	public AudioClip m_loopScoreCount;
	public AudioClip m_loopEarthquake;
	public AudioClip m_loopSaw;
	// The saw loop is silent at this distance from the nearest saw and full at 0.
	public float m_sawHearDistance = 5.0f;

	[HideInInspector] public SongType m_songType = SongType.None;
	// The music stays silent until this runs out.
	[HideInInspector] public float m_songMuteTimer;
	[HideInInspector] public AudioSource m_srcSongLevelLoop;
	[HideInInspector] public AudioSource m_srcSongBossLoop;
	[HideInInspector] public bool m_sndScoreCount;
	[HideInInspector] public bool m_sndEarthquake;
	// Saws lower it to their distance to the player each frame; it is read and reset in LateUpdate.
	[HideInInspector] public float m_sawMinPlayerDist = float.MaxValue;

	private AudioSource m_srcScoreCount;
	private AudioSource m_srcEarthquake;
	private AudioSource m_srcSaw;

	public static bool IsGamePaused;

	// Sounds waiting to be played; m_time counts down to 0. Driven by PlayScheduledSounds.
	private static List<ScheduledSound> m_scheduledSounds = new List<ScheduledSound>();

	// Methods /////////////////////////////////////////////////////////////
	void Awake()
	{
		m_srcSongLevelLoop = CreateLoop(m_songLevel);
		m_srcSongBossLoop = CreateLoop(m_songBoss);
		m_srcScoreCount = CreateLoop(m_loopScoreCount);
		m_srcEarthquake = CreateLoop(m_loopEarthquake);
		m_srcSaw = CreateLoop(m_loopSaw);
	}

	AudioSource CreateLoop(AudioClip clip)
	{
		AudioSource src = gameObject.AddComponent<AudioSource>();
		src.clip = clip;
		src.loop = true;
		src.volume = 1.0f;
		src.spatialBlend = 0;
		return src;
	}

	// Runs after every Update and FixedUpdate of the frame, so the flags and the saw distance are final.
	void LateUpdate()
	{
		if (m_songMuteTimer > 0.0f)
		{
			m_songMuteTimer -= Time.deltaTime;
		}

		bool music = m_songMuteTimer <= 0.0f && !IsMusicMuted();
		UpdateLoop(m_srcSongLevelLoop, music && m_songType == SongType.Level);
		UpdateLoop(m_srcSongBossLoop, music && m_songType == SongType.Boss);

		bool sound = !IsSoundMuted();
		UpdateLoop(m_srcScoreCount, sound && m_sndScoreCount);
		UpdateLoop(m_srcEarthquake, sound && m_sndEarthquake);

		float sawVolume = Mathf.Clamp01(1.0f - m_sawMinPlayerDist / m_sawHearDistance);
		m_srcSaw.volume = sawVolume;
		UpdateLoop(m_srcSaw, sound && sawVolume > 0.0f);
		m_sawMinPlayerDist = float.MaxValue;
	}

	// A loop that should not sound is paused while the game is paused (it resumes after) and stopped otherwise.
	static void UpdateLoop(AudioSource src, bool on)
	{
		if (on && !IsGamePaused)
		{
			if (!src.isPlaying)
				src.Play();
		}
		else if (IsGamePaused)
		{
			if (src.isPlaying)
				src.Pause();
		}
		else
		{
			src.Stop();
		}
	}

	static bool IsSoundMuted()
	{
		return g_SaveData.m_game != null && g_SaveData.m_game.IsSoundMute();
	}

	static bool IsMusicMuted()
	{
		return g_SaveData.m_game != null && g_SaveData.m_game.IsMusicMute();
	}

	public static void Play(AudioClip clip, Vector3 pos)
	{
		PlayClipAtPoint(clip, pos, 1.0f, 0.0f);
	}

	/// <summary>
	/// Plays the clip once on a temporary object at pos, destroyed when the clip ends. With a delay the clip
	/// is queued instead and played at full volume by PlayScheduledSounds.
	/// </summary>
	public static void PlayClipAtPoint(AudioClip clip, Vector3 pos, float volume = 1.0f, float delay = 0.0f)
	{
		if (clip == null || IsSoundMuted())
			return;

		if (delay > 0.0f)
		{
			ScheduledSound s = new ScheduledSound(clip);
			s.m_time = delay;
			m_scheduledSounds.Add(s);
			return;
		}

		GameObject go = new GameObject("One shot audio");
		go.transform.position = pos;
		AudioSource src = go.AddComponent<AudioSource>();
		src.clip = clip;
		src.volume = volume;
		src.Play();
		Destroy(go, clip.length);
	}

	public static void PlayScheduledSounds(float dt)
	{
		for (int i = m_scheduledSounds.Count - 1; i >= 0; i--)
		{
			ScheduledSound s = m_scheduledSounds[i];
			s.m_time -= dt;
			if (s.m_time <= 0.0f)
			{
				m_scheduledSounds.RemoveAt(i);
				PlayClipAtPoint(s.m_audioClip, Vector3.zero);
			}
		}
	}
}
