using UnityEngine;

/// <summary>
/// Alpha value for the panel (or else the widget) on its object; set from code or an animation,
/// applied every frame.
/// </summary>
public class AnimatedAlpha : MonoBehaviour
{
	public float alpha = 1f;

	void OnEnable()
	{
		LateUpdate();
	}

	void LateUpdate()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.alpha = alpha;
			return;
		}
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
			widget.alpha = alpha;
	}
}
