/*
 * Holds the golden flag that UIGoldenSwitch components read.
 */
using UnityEngine;

public class UIGoldenSwitchSource : MonoBehaviour
{
	public bool m_goldenSwitch;
}
