// Stand-in for Unity's ParticleSystem: no particles, only the play state and settings the game reads back.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool m_playing;

		public bool loop = true;
		public float time;
		public float playbackSpeed = 1f;
		public Color startColor = Color.white;
		public uint randomSeed;

		public bool isPlaying => m_playing;

		public void Play() => m_playing = true;

		public void Stop() => m_playing = false;

		public void Clear() { }

		// Like Unity, stepping by hand leaves the system paused at the new time.
		public void Simulate(float t, bool withChildren, bool restart)
		{
			if (restart) time = 0f;
			time += t;
			m_playing = false;
		}
	}
}
