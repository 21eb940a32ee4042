using UnityEngine;

/// <summary>
/// A swap offer of a friend in the album: the friend's sticker the player wants and the player's
/// sticker given for it, shown by the two StickerPieces in m_grid.
/// </summary>
public class SwapTab : MonoBehaviour
{
	public UIGrid m_grid;

	[HideInInspector]
	public string m_friendId;
	[HideInInspector]
	public int m_friendStickerNum;
	[HideInInspector]
	public int m_myStickerNum;
}
