// Stand-in for NGUI 2.x layout components: UIGrid, UICenterOnChild, UIDraggablePanel.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public bool repositionNow;

	void Start() { Reposition(); }

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	/// <summary>Lays the children out in rows (or columns) of maxPerLine cells, in child order.</summary>
	public void Reposition()
	{
		int x = 0, y = 0;
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform c = t.GetChild(i);
			if (hideInactive && !c.gameObject.activeSelf) continue;
			float z = c.localPosition.z;
			c.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}

public class UICenterOnChild : MonoBehaviour
{
	GameObject mCentered;

	public GameObject centeredObject { get { return mCentered; } }

	/// <summary>
	/// Only records the target; NGUI's CenterOn also springs the panel so that child sits in the
	/// middle, but here nothing moves.
	/// </summary>
	public void CenterOn(Transform target) { mCentered = target != null ? target.gameObject : null; }
}

public class UIDraggablePanel : MonoBehaviour
{
	Vector3 mStartPos;
	Vector4 mStartClip;
	bool mStored;

	void Awake() { Store(); }

	void Store()
	{
		if (mStored) return;
		mStored = true;
		mStartPos = transform.localPosition;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) mStartClip = p.clipRange;
	}

	/// <summary>Scrolls back to where the panel started.</summary>
	public void ResetPosition()
	{
		Store();
		transform.localPosition = mStartPos;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.clipRange = mStartClip;
	}
}
