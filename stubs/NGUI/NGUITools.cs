// Stand-in for NGUI 2.x NGUITools and NGUIMath (the static helpers the game calls).
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	/// <summary>Instantiates the prefab under the parent with an identity local transform and the parent's layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		T comp = go.GetComponent<T>();
		for (Transform t = go.transform.parent; comp == null && t != null; t = t.parent) comp = t.gameObject.GetComponent<T>();
		return comp;
	}

	public static void Destroy(Object obj)
	{
		if (obj != null) Object.Destroy(obj);
	}
}

public static class NGUIMath
{
	/// <summary>World corners of a centred widget whose size is its local scale (NGUI 2.x): bottom-left, top-left, top-right, bottom-right.</summary>
	public static Vector3[] CalculateWidgetCorners(UIWidget w)
	{
		Transform t = w.transform;
		return new Vector3[] {
			t.TransformPoint(new Vector3(-0.5f, -0.5f, 0f)), t.TransformPoint(new Vector3(-0.5f, 0.5f, 0f)),
			t.TransformPoint(new Vector3(0.5f, 0.5f, 0f)), t.TransformPoint(new Vector3(0.5f, -0.5f, 0f)) };
	}
}
