// Stand-in for NGUI 2.x IgnoreTimeScale and the tweens: UITweener, TweenAlpha, TweenPosition, TweenScale.
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
	float mTimeStart, mActual, mTimeDelta;
	bool mTimeStarted;

	protected virtual void OnEnable() { mTimeStarted = false; }

	/// <summary>The real seconds that the last UpdateRealTimeDelta measured.</summary>
	public float realTimeDelta => mTimeDelta;

	/// <summary>Real seconds since the previous call (at most 1), whatever Time.timeScale is.</summary>
	protected float UpdateRealTimeDelta()
	{
		float rt = Time.realtimeSinceStartup;
		if (mTimeStarted)
		{
			mActual += Mathf.Max(0f, rt - mTimeStart);
			mTimeDelta = 0.001f * Mathf.Round(mActual * 1000f);
			mActual -= mTimeDelta;
			if (mTimeDelta > 1f) mTimeDelta = 1f;
		}
		else
		{
			mTimeStarted = true;
			mTimeDelta = 0f;
		}
		mTimeStart = rt;
		return mTimeDelta;
	}
}

/// <summary>Moves a factor from 0 to 1 (or back) over duration seconds and applies it; a finished Once tween disables itself.</summary>
public abstract class UITweener : IgnoreTimeScale
{
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	float mFactor;
	float mDir = 1f;

	void Start() { Update(); }

	void Update()
	{
		float delta = ignoreTimeScale ? UpdateRealTimeDelta() : Time.deltaTime;
		mFactor += mDir * (duration > 0f ? delta / duration : 1f);
		if (style == Style.Loop) { if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor); }
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 2f - mFactor; mDir = -mDir; }
			else if (mFactor < 0f) { mFactor = -mFactor; mDir = -mDir; }
		}
		bool finished = style == Style.Once && (mFactor > 1f || mFactor < 0f);
		mFactor = Mathf.Clamp01(mFactor);
		OnUpdate(mFactor);
		if (finished) enabled = false;
	}

	public void Play(bool forward)
	{
		mDir = forward ? 1f : -1f;
		enabled = true;
		Update();
	}

	public void Reset()
	{
		mFactor = mDir < 0f ? 1f : 0f;
		OnUpdate(mFactor);
	}

	protected abstract void OnUpdate(float factor);
}

/// <summary>Fades the UIPanel on its object, or else the first UIWidget in it or its children.</summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float alpha
	{
		get
		{
			UIPanel p = GetComponent<UIPanel>();
			if (p != null) return p.alpha;
			UIWidget w = GetComponentInChildren<UIWidget>();
			return w != null ? w.alpha : 0f;
		}
		set
		{
			UIPanel p = GetComponent<UIPanel>();
			if (p != null) { p.alpha = value; return; }
			UIWidget w = GetComponentInChildren<UIWidget>();
			if (w != null) w.alpha = value;
		}
	}

	protected override void OnUpdate(float factor) { alpha = Mathf.Lerp(from, to, factor); }
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor) { transform.localPosition = Vector3.Lerp(from, to, factor); }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor) { transform.localScale = Vector3.Lerp(from, to, factor); }
}
