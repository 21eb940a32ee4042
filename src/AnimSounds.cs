/*
 * Plays a timed sound track on an object. At Start each entry gets its own non-positional
 * AudioSource on the host object, and it plays its clip once this component's elapsed time passes
 * the entry's time. Each frame, muted music silences every source; unmuted sources fade while the
 * cutscene timer is at 5 or below. Restart and Stop only change the done flags and leave the
 * elapsed time running.
 */
using UnityEngine;

[System.Serializable]
public class AnimSound
{
	public float m_seconds;
	public AudioClip m_clip;
	[System.NonSerialized] public GameObject m_go;
	[System.NonSerialized] public AudioSource m_source;
	[System.NonSerialized] public bool m_done;
	
	/// <summary>
	/// Playback restarts at full volume, undoing any earlier fade.
	/// </summary>
	public void Restart()
	{
		InitSource();
		m_source.Play();
	}
	
	/// <summary>
	/// m_go has to be set before the first call; the source is created only once per entry and
	/// later calls just reset its volume.
	/// </summary>
	public void InitSource()
	{
		if (m_source == null)
		{
			m_source = m_go.AddComponent<AudioSource>();
			m_source.clip = m_clip;
			m_source.spatialBlend = 0.0f;
		}

		m_source.volume = 1.0f;
	}
}

public class AnimSounds : MonoBehaviour 
{
	// Members /////////////////////////////////////////////////////////////
	public AnimSound[] m_animSounds;
	
	private float m_curTime;
	
	// Methods ///////////////////////////////////////////////////////////////
	[ContextMenu("Append sound at the end")]
	void MenuOption_AppendSoundAtTheEnd()
	{
		// Editor helper that appends an empty entry timed at the end of the last clip, e.g. 1 s
		// plus a 2.5 s clip gives 3.5 s.
		if (m_animSounds.Length > 0 && m_animSounds[m_animSounds.Length-1].m_clip != null)
		{
			AnimSound[] oldAnimSounds = m_animSounds;
			m_animSounds = new AnimSound[oldAnimSounds.Length + 1];
			
			for (int idx = 0; idx < oldAnimSounds.Length; idx++)
			{
				m_animSounds[idx] = oldAnimSounds[idx];
			}
			
			m_animSounds[oldAnimSounds.Length] = new AnimSound();
			m_animSounds[oldAnimSounds.Length].m_clip = null;
			m_animSounds[oldAnimSounds.Length].m_seconds = 
				m_animSounds[oldAnimSounds.Length-1].m_seconds + 
					m_animSounds[oldAnimSounds.Length-1].m_clip.length;
		}
	}
	
	// Use this for initialization
	void Start() 
	{
		foreach (AnimSound animSound in m_animSounds)
		{
			animSound.m_go = gameObject;
			animSound.InitSource();
		}
	}

	/// <summary>
	/// The clock keeps running, so every entry whose time has passed replays on the next Update.
	/// </summary>
	public void Restart() 
	{
		foreach (AnimSound animSound in m_animSounds)
		{
			animSound.m_done = false;
		}
	}

	public void Stop() 
	{
		foreach (AnimSound animSound in m_animSounds)
		{
			animSound.m_done = true;
		}
	}
	
	// Update is called once per frame
	void Update() 
	{
		m_curTime += Time.deltaTime;
		foreach (AnimSound animSound in m_animSounds)
		{
			if(!g_SaveData.m_game.IsMusicMute())
			{
				if(UIManagerCutscene.m_currTimer <= 5)
				{
					// Fades by 0.2 per second, so a full source reaches silence in 5 s, clamped at
					// 0.
					animSound.m_source.volume -= Time.deltaTime * 0.2f;
					if(animSound.m_source.volume < 0.0f)
					{
						animSound.m_source.volume = 0.0f;
					}
				}
			}
			else
			{
				animSound.m_source.volume = 0.0f;
			}
			if (!animSound.m_done && m_curTime > animSound.m_seconds)
			{
				animSound.m_done = true;
				// When muted the entry is still marked done, so it is skipped rather than held
				// back until unmute.
				if(!g_SaveData.m_game.IsMusicMute())
					animSound.Restart();
			}
		}
	}
}
