/*
 * Base for boss enemies, holding display data, sounds and energy, and switching the particle
 * effects shown while vulnerable.
 */
using UnityEngine;

public class ControlBoss : ControlBase 
{
	public Transform m_visual;
	
	public string m_bossName = null;
	public Texture2D m_bossPicture = null;
	
	public AudioClip m_sndHit = null;
	public AudioClip m_sndDeath = null;
	public AudioClip m_sndAttack = null;
	public AudioClip m_sndLand = null;
	public AudioClip m_sndCutscene = null;

	[HideInInspector] public bool m_isChallenge;
	
	public int m_maxEnergy = 4;
	/// <summary>
	/// Stays -1 until InitBoss copies m_maxEnergy in.
	/// </summary>
	[HideInInspector] public int m_curEnergy = -1;

	public ParticleSystem[] m_vulnerableFX;
	private bool m_vulnerableFXState;
	
	public virtual void Start()
	{
		base.Start();

		// Read once at start, so a later game mode change is not seen.
		m_isChallenge = g_AllLevels.GetGameMode () == GameMode.Challenge;
	}

	public virtual void InitBoss()
	{
		m_curEnergy = m_maxEnergy;
	}

	public virtual void FinishBoss()
	{
	}
	
	public virtual void PlayerHit()
	{
	}

	public virtual void SetVunerableFX(bool state)
	{
		// Acts only on a change of state, so repeated calls don't restart particles; the stored
		// state starts false, so an initial false does nothing.
		if (state != m_vulnerableFXState)
		{
			m_vulnerableFXState = state;
			if (state == true)
			{
				// A null array skips the effects but the new state is still recorded.
				if (m_vulnerableFX != null)
				{
					foreach(ParticleSystem fx in m_vulnerableFX)
					{
						fx.Play();
					}
				}
			}
			else
			{
				if (m_vulnerableFX != null)
				{
					foreach(ParticleSystem fx in m_vulnerableFX)
					{
						fx.Stop();
					}
				}
			}
		}
	}
}
