/*
 * Ends the level once a player that is not flying enters the trigger, then disables itself so it
 * fires only once.
 */
using UnityEngine;

public class EndingDetector : ControlBase 
{
	void OnTriggerEnter(Collider other)
	{
		if (enabled == false)
			return;

		ControlPlayer cp = other.GetComponent<ControlPlayer>();
		if (cp != null && cp.m_isFlying == false)
		{
			if (m_world is GridWorldEndless)
				m_world.EndOfLevelActivated();
			else
				m_world.EnterCutsceneState(CutsceneState.C2_Move);
			enabled = false;
		}
	}
}
