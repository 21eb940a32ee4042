/*
 * Draws seven stacked buttons, one per haptic feedback type, each triggering its type when
 * pressed.
 */
using UnityEngine;

public class iOSHapticFeedbackExample : MonoBehaviour
{
	void OnGUI()
	{
		for( int type = 0; type < 7; type++ )
		{
			if ( GUI.Button( new Rect( 0, type * 60, 300, 50 ), "Trigger " + (iOSHapticFeedback.iOSFeedbackType) type ) )
				iOSHapticFeedback.Instance.Trigger( (iOSHapticFeedback.iOSFeedbackType) type );
		}
	}
}
