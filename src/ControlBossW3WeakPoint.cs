/*
 * Forwards every kill attempt on this weak point to the ControlBossW3 three parents up.
 */
using UnityEngine;

public class ControlBossW3WeakPoint : ControlBase
{
	public override int Die(DieMode mode, object caller) {
		return transform.parent.parent.parent.GetComponent<ControlBossW3>().Die(mode, caller);
	}
}
