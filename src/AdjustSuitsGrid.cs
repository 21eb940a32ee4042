using UnityEngine;

/// <summary>
/// On the suit card list: lays the cards out again (blocked suits are removed from it) and centres
/// the card to show first.
/// </summary>
public class AdjustSuitsGrid : MonoBehaviour
{
	/// <summary>
	/// Centres the card of the first gadget given, in this order: the free pass suit, the last
	/// selected suit, the first one the level allows. With none, the first card.
	/// </summary>
	public void Center(Gadget? exclusive, Gadget? selected, Gadget? firstSelectable)
	{
		UIGrid grid = GetComponent<UIGrid>();
		if (grid != null)
			grid.Reposition();

		Gadget? wanted = exclusive ?? selected ?? firstSelectable;
		Transform card = null;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf)
				continue;
			if (card == null)
				card = child;
			SuitInfo info = child.GetComponentInChildren<SuitInfo>();
			if (wanted.HasValue && info != null && info.m_gadget == wanted.Value)
			{
				card = child;
				break;
			}
		}

		UICenterOnChild center = GetComponent<UICenterOnChild>();
		if (center != null && card != null)
			center.CenterOn(card);
	}
}
