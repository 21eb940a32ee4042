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
		Apply(gameObject, alpha);
	}

	// Sets the alpha of the panel on go, or else of its widget.
	public static void Apply(GameObject go, float alpha)
	{
		UIPanel panel = go.GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.alpha = alpha;
			return;
		}
		UIWidget widget = go.GetComponent<UIWidget>();
		if (widget != null)
			widget.alpha = alpha;
	}
}
