// Stand-in for NGUI 2.x UIPanel: alpha, the clip rectangle and the visibility tests against it.
using System;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	float mAlpha = 1f;
	/// <summary>Centre (x, y) and size (z, w) in the panel's local space; a zero size means no clipping.</summary>
	public Vector4 clipRange;

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	bool clipping { get { return clipRange.z > 0f && clipRange.w > 0f; } }

	public bool IsVisible(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
	{
		if (!clipping) return true;
		Transform t = transform;
		a = t.InverseTransformPoint(a); b = t.InverseTransformPoint(b);
		c = t.InverseTransformPoint(c); d = t.InverseTransformPoint(d);
		float minX = Math.Min(Math.Min(a.x, b.x), Math.Min(c.x, d.x)), maxX = Math.Max(Math.Max(a.x, b.x), Math.Max(c.x, d.x));
		float minY = Math.Min(Math.Min(a.y, b.y), Math.Min(c.y, d.y)), maxY = Math.Max(Math.Max(a.y, b.y), Math.Max(c.y, d.y));
		float hw = clipRange.z * 0.5f, hh = clipRange.w * 0.5f;
		return maxX >= clipRange.x - hw && minX <= clipRange.x + hw && maxY >= clipRange.y - hh && minY <= clipRange.y + hh;
	}

	public bool IsVisible(UIWidget w)
	{
		if (!w.enabled || !w.gameObject.activeInHierarchy) return false;
		if (!clipping) return true;
		Vector3[] c = NGUIMath.CalculateWidgetCorners(w);
		return IsVisible(c[0], c[1], c[2], c[3]);
	}
}
