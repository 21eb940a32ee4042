using UnityEngine;

/// <summary>
/// Fades the panel (or else the widget) on its object when UIManager shows or hides the screen it is
/// in. UIManager calls FadeUI_In or FadeUI_Out once a frame; m_mode is Null once the fade is done.
/// Unscaled time, so it also fades while the game is paused.
/// </summary>
public class FadeUI : IgnoreTimeScale
{
	public float m_duration = 0.25f;

	[HideInInspector]
	public FadeMode m_mode = FadeMode.Null;

	public void FadeUI_In()
	{
		Fade(1f, FadeMode.In);
	}

	public void FadeUI_Out()
	{
		Fade(0f, FadeMode.Out);
	}

	void Fade(float target, FadeMode mode)
	{
		float dt = UpdateRealTimeDelta();
		float alpha = GetAlpha();
		if (alpha != target)
		{
			float step = (m_duration > 0f) ? dt / m_duration : 1f;
			alpha = (target > alpha) ? Mathf.Min(alpha + step, target) : Mathf.Max(alpha - step, target);
			SetAlpha(alpha);
		}
		m_mode = (alpha != target) ? mode : FadeMode.Null;
	}

	float GetAlpha()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			return panel.alpha;
		UIWidget widget = GetComponent<UIWidget>();
		return (widget != null) ? widget.alpha : 1f;
	}

	void SetAlpha(float alpha)
	{
		AnimatedAlpha.Apply(gameObject, alpha);
	}
}
