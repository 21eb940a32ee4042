// Stands in for the iOS haptic feedback plug-in: there is no haptic engine, a trigger is only logged.
using UnityEngine;

public class iOSHapticFeedback
{
	public enum iOSFeedbackType { SelectionChange, ImpactLight, ImpactMedium, ImpactHeavy, Success, Warning, Failure }

	static iOSHapticFeedback s_instance;
	public static iOSHapticFeedback Instance { get { return s_instance ?? (s_instance = new iOSHapticFeedback()); } }

	public void Trigger(iOSFeedbackType type)
	{
		Debug.Log("Haptic feedback: " + type);
	}
}
