// Stand-in for Unity's audio: clips with a length, sources that keep their play state on the game clock, the listener's statics.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// The real sounds are not loaded; a clip lasts one second unless the host says otherwise.
		public float length { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		bool m_playing, m_paused;
		float m_startTime, m_pausedAt;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float spatialBlend;

		float Length => clip != null && clip.length > 0f ? clip.length / (pitch > 0f ? pitch : 1f) : 0f;
		float Elapsed => m_paused ? m_pausedAt : Time.time - m_startTime;

		// A clip that does not loop stops after its length.
		public bool isPlaying => m_playing && !m_paused && clip != null && (loop || Elapsed < Length);

		public float time
		{
			get { if (!m_playing || clip == null) return 0f; float len = Length; return len <= 0f ? 0f : (loop ? Elapsed % len : Mathf.Min(Elapsed, len)) * (pitch > 0f ? pitch : 1f); }
			set { float at = value / (pitch > 0f ? pitch : 1f); if (m_paused) m_pausedAt = at; else m_startTime = Time.time - at; }
		}

		public void Play()
		{
			if (m_paused) { m_startTime = Time.time - m_pausedAt; m_paused = false; }
			else m_startTime = Time.time;
			m_playing = true;
		}

		public void Stop() { m_playing = false; m_paused = false; }

		public void Pause()
		{
			if (!isPlaying) return;
			m_pausedAt = Elapsed;
			m_paused = true;
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}
}
