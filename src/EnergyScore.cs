using UnityEngine;

/// <summary>
/// The hearts of the end of run score: one slot per life with its heart, the points that fly out of
/// it and its burst of particles.
/// </summary>
public class EnergyScore : MonoBehaviour
{
	public Transform[] m_energy;		// hearts
	public Transform[] m_points;		// points label of each heart, moved by its tweens
	public ParticleSystem[] m_particles;

	/// <summary>
	/// Shows the hearts of the first count slots (the lives of the run) and hides the others.
	/// </summary>
	public void Ajust(int count)
	{
		for (int i = 0; i < m_energy.Length; i++)
		{
			setComponentsVisibility(i, i < count);
			setActivePointTween(i, false);
		}
	}

	public void setComponentsVisibility(int index, bool visible)
	{
		NGUITools.SetActive(m_energy[index].gameObject, visible);
	}

	/// <summary>
	/// Shows the points of a heart and plays their tweens from the start, or hides them.
	/// </summary>
	public void setActivePointTween(int index, bool active)
	{
		if (m_points == null || index >= m_points.Length)
			return;

		NGUITools.SetActive(m_points[index].gameObject, active);
		foreach (UITweener tween in m_points[index].GetComponentsInChildren<UITweener>(true))
		{
			tween.Reset();
			if (active)
				tween.Play(true);
			else
				tween.enabled = false;
		}
	}
}
