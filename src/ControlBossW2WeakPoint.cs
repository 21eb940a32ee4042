/*
 * Sends hits on the weak point to the parent boss's Die.
 */
using UnityEngine;

public class ControlBossW2WeakPoint : ControlBase
{
	public override int Die(DieMode mode, System.Object caller)
	{
		return transform.parent.GetComponent<ControlBossW2>().Die(mode, caller);
	}
}
