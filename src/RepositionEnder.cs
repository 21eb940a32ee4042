using UnityEngine;

/// <summary>
/// The closing piece of a list: put right away in the grid cell after the other items, where the
/// grid's next layout will keep it.
/// </summary>
public class RepositionEnder : MonoBehaviour
{
	public void repositionEnder()
	{
		Transform parent = transform.parent;
		UIGrid grid = (parent != null) ? parent.GetComponent<UIGrid>() : null;
		if (grid == null)
			return;

		int n = 0;
		foreach (Transform child in parent)
		{
			if (child != transform && (!grid.hideInactive || child.gameObject.activeSelf))
				n++;
		}

		int x = (grid.maxPerLine > 0) ? n % grid.maxPerLine : n;
		int y = (grid.maxPerLine > 0) ? n / grid.maxPerLine : 0;
		float z = transform.localPosition.z;
		transform.localPosition = (grid.arrangement == UIGrid.Arrangement.Horizontal)
			? new Vector3(grid.cellWidth * x, -grid.cellHeight * y, z)
			: new Vector3(grid.cellWidth * y, -grid.cellHeight * x, z);
	}
}
