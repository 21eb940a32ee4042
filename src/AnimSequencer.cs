/*
 * Plays a timeline of animation clips from each entry's start time, measured by this component's
 * own elapsed time. Each entry fires once. The legacy Animation component is used when present,
 * otherwise the Animator plays the clip by name. Done flags are not serialized, so every entry
 * starts unplayed.
 */
using UnityEngine;

[System.Serializable]
public class AnimSequence
{
	public float m_seconds;
	public AnimationClip m_clip;
	[System.NonSerialized] public bool m_done;
}

public class AnimSequencer : MonoBehaviour 
{
	// Members ///////////////////////////////////////////////////////////////
	public AnimSequence[] m_animSequences;
	
	private Animator m_animator;
	private float m_curTime;
	
	// Methods ///////////////////////////////////////////////////////////////
	[ContextMenu("Append animation at the end")]
	void MenuOption_AppendAnimationAtTheEnd()
	{
		// Editor menu helper that appends an empty entry starting when the last clip ends, e.g. 2
		// s plus a 1.5 s clip gives 3.5 s. It does nothing for an empty list or an unset last
		// clip.
		if (m_animSequences.Length > 0 && m_animSequences[m_animSequences.Length-1].m_clip != null)
		{
			AnimSequence[] oldAnimSequences = m_animSequences;
			m_animSequences = new AnimSequence[oldAnimSequences.Length + 1];
			
			for (int idx = 0; idx < oldAnimSequences.Length; idx++)
			{
				m_animSequences[idx] = oldAnimSequences[idx];
			}
			
			m_animSequences[oldAnimSequences.Length] = new AnimSequence();
			m_animSequences[oldAnimSequences.Length].m_clip = null;
			m_animSequences[oldAnimSequences.Length].m_seconds = 
				m_animSequences[oldAnimSequences.Length-1].m_seconds + 
					m_animSequences[oldAnimSequences.Length-1].m_clip.length;
		}
	}

	// Use this for initialization
	void Start() 
	{
		m_animator = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update() 
	{
		// With neither component there is nothing to drive, and the clock does not advance.
		if (!GetComponent<Animation>() && !m_animator)
		{
			return;
		}

		m_curTime += Time.deltaTime;
		foreach (AnimSequence animSeq in m_animSequences)
		{
			// Entries are checked in array order; if several come due in one frame, each plays in
			// turn and the last one checked is left playing.
			if (!animSeq.m_done && m_curTime > animSeq.m_seconds)
			{
				animSeq.m_done = true;
				if (GetComponent<Animation>())
				{
					// Stop runs before Play, so an entry without a clip acts as a stop marker on
					// the legacy path; with only an Animator such an entry does nothing.
					GetComponent<Animation>().Stop();
					if (animSeq.m_clip != null)
					{
						GetComponent<Animation>().Play(animSeq.m_clip.name);
					}
				}
				else if (m_animator && animSeq.m_clip != null)
				{
					m_animator.Play(animSeq.m_clip.name);
				}
			}
		}
	}
}
