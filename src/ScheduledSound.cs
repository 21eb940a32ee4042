using UnityEngine;

/////////////////
// Class to schedule sounds based on seconds. 

public class ScheduledSound
{
	public AudioClip m_audioClip;
	/// <summary>
	/// m_time is not set by the constructor and starts at 0.
	/// </summary>
	public float m_time;

	public ScheduledSound(AudioClip audioClip)
	{
		m_audioClip = audioClip;
	}
}
