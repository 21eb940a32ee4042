using UnityEngine;

/// <summary>
/// Plays the particle system on its object in unscaled time, so it runs while the game is paused
/// (the store sets timeScale to 0).
/// </summary>
public class ParticlesTimeScale : IgnoreTimeScale
{
	public float m_duration = 1f;		// seconds a non-looping effect runs

	private ParticleSystem m_particles;
	private float m_time = -1f;

	public void Play()
	{
		m_particles = GetComponent<ParticleSystem>();
		if (m_particles == null)
			return;
		m_particles.Simulate(0f, true, true);
		m_time = 0f;
		UpdateRealTimeDelta();
	}

	void Update()
	{
		if (m_time < 0f || m_particles == null)
			return;

		float dt = UpdateRealTimeDelta();
		m_particles.Simulate(dt, true, false);
		m_time += dt;
		if (!m_particles.loop && m_time >= m_duration)
			m_time = -1f;
	}
}
