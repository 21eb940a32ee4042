using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scroll list that shows a long data list with a few pooled rows. It sits on the clipping panel;
/// the rows are clones of m_itemPrefab under m_grid, one grid cell apart in data order (row k of the
/// data is k - m_originIndex cells below the grid's origin). When a row reports that it left the
/// panel, the rows that fell out of the window around the view take the data entries that came in.
/// </summary>
public class InfiniteListPopulator : MonoBehaviour
{
	public Transform m_itemPrefab;		// row template with an InfiniteItemBase
	public UIGrid m_grid;				// parent of the rows; its cellHeight is the row pitch
	public UIPanel m_panel;				// the clipping panel (this object's when left empty)
	public int m_poolSize = 12;			// rows alive at once: the rows in view plus two or more

	private ArrayList m_dataList = new ArrayList();
	private List<InfiniteItemBase> m_pool = new List<InfiniteItemBase>();
	private int m_originIndex;

	void Awake()
	{
		if (m_panel == null)
			m_panel = GetComponent<UIPanel>();
	}

	/// <summary>
	/// Frees every pooled row (hidden, no data) so the next InitView reuses them from the first.
	/// </summary>
	public void RefreshPool()
	{
		foreach (InfiniteItemBase item in m_pool)
		{
			item.m_itemDataIndex = -1;
			NGUITools.SetActive(item.gameObject, false);
		}
	}

	/// <summary>
	/// Shows data with entry startIndex in the first cell of the grid (or as close to it as the
	/// number of rows allows).
	/// </summary>
	public void InitView(ArrayList data, int startIndex)
	{
		m_dataList = data ?? new ArrayList();
		// Near the end the pool is filled from earlier entries, so the rows still fill the grid
		// from its first cell (as UIGrid lays them out).
		m_originIndex = ClampFirst(startIndex);
		ShowWindow(m_originIndex, true);
	}

	/// <summary>
	/// Replaces the data and refreshes the rows where they are, keeping the scroll position.
	/// </summary>
	public void UpdateDataList(ArrayList data)
	{
		m_dataList = data ?? new ArrayList();
		int first = int.MaxValue;
		foreach (InfiniteItemBase item in m_pool)
		{
			if (item.gameObject.activeSelf && item.m_itemDataIndex >= 0)
				first = Mathf.Min(first, item.m_itemDataIndex);
		}
		ShowWindow(ClampFirst(first == int.MaxValue ? m_originIndex : first), true);
	}

	/// <summary>
	/// Called by a row that has just left the panel: the window of rows follows the view.
	/// </summary>
	public IEnumerator ItemIsInvisible(int itemNumber)
	{
		if (itemNumber >= 0 && itemNumber < m_pool.Count && m_panel != null && m_grid != null)
		{
			// Top edge of the clip area in grid space, and the first row that reaches below it.
			Vector4 clip = m_panel.clipRange;
			Vector3 top = m_panel.transform.TransformPoint(new Vector3(clip.x, clip.y + clip.w * 0.5f, 0f));
			float topY = m_grid.transform.InverseTransformPoint(top).y;
			float cell = Mathf.Max(1f, m_grid.cellHeight);
			int firstInView = m_originIndex + Mathf.CeilToInt((-topY - cell * 0.5f) / cell);

			// One spare row is kept above the view, the others below it.
			ShowWindow(ClampFirst(firstInView - 1), false);
		}
		yield break;
	}

	int ClampFirst(int first)
	{
		return Mathf.Clamp(first, 0, Mathf.Max(0, m_dataList.Count - m_poolSize));
	}

	/// <summary>
	/// Makes the rows show entries first .. first+n-1. Rows already on one of them stay (and get
	/// their data again when refresh is set); the others take the entries left over, in pool order.
	/// </summary>
	void ShowWindow(int first, bool refresh)
	{
		int count = Mathf.Min(m_poolSize, m_dataList.Count);
		while (m_pool.Count < count)
		{
			InfiniteItemBase item = CreateItem();
			if (item == null)
				return;
			m_pool.Add(item);
		}

		bool[] taken = new bool[count];
		List<InfiniteItemBase> free = new List<InfiniteItemBase>();
		foreach (InfiniteItemBase item in m_pool)
		{
			int slot = item.gameObject.activeSelf && item.m_itemDataIndex >= 0 ? item.m_itemDataIndex - first : -1;
			if (slot >= 0 && slot < count && !taken[slot])
			{
				taken[slot] = true;
				if (refresh)
					PlaceItem(item, item.m_itemDataIndex);
			}
			else
			{
				free.Add(item);
			}
		}

		int s = 0;
		foreach (InfiniteItemBase item in free)
		{
			while (s < count && taken[s])
				s++;
			if (s < count)
			{
				taken[s] = true;
				PlaceItem(item, first + s);
			}
			else
			{
				item.m_itemDataIndex = -1;
				NGUITools.SetActive(item.gameObject, false);
			}
		}
	}

	InfiniteItemBase CreateItem()
	{
		GameObject parent = (m_grid != null) ? m_grid.gameObject : gameObject;
		GameObject go = NGUITools.AddChild(parent, m_itemPrefab.gameObject);
		InfiniteItemBase item = go.GetComponent<InfiniteItemBase>();
		if (item == null)
		{
			Debug.LogError(name + ": the list item has no InfiniteItemBase");
			Destroy(go);
			return null;
		}
		item.m_panel = m_panel;
		item.m_listPopulator = this;
		item.m_itemNumber = m_pool.Count;
		item.m_itemDataIndex = -1;
		NGUITools.SetActive(go, false);
		return item;
	}

	void PlaceItem(InfiniteItemBase item, int dataIndex)
	{
		float cell = (m_grid != null) ? m_grid.cellHeight : 0f;
		Transform t = item.transform;

		item.m_itemDataIndex = dataIndex;
		item.name = m_itemPrefab.name + "_" + dataIndex.ToString("D3");
		t.localPosition = new Vector3(0f, -cell * (dataIndex - m_originIndex), t.localPosition.z);
		NGUITools.SetActive(item.gameObject, true);
		item.SetData(m_dataList[dataIndex]);
		item.m_isVisible = (item.m_widget == null || m_panel == null) || item.verifyVisibility();
	}
}
