using UnityEngine;

/// <summary>
/// One of the nine cells of an album page: the pasted sticker (m_stickerPanel, a part of the page's
/// picture) or the empty cell with its number and a paste or swap hint. A loose copy of the same
/// sticker dropped on it is pasted.
/// </summary>
public class StickerPicture : MonoBehaviour
{
	[HideInInspector]
	public int m_stickerNumber;

	public UILabel m_stickerNumberLabel;
	public UILabel m_swapLabel;
	public UILabel m_pasteLabel;
	public Transform m_swapGlyph;
	public Transform m_pasteGlyph;
	public Transform m_stickerPanel;
	public UITexture m_stickerTexture;
	public ParticleSystem m_particles;
	public UIButton m_button;

	/// <summary>
	/// NGUI sends this when a dragged object is released over the cell.
	/// </summary>
	void OnDrop(GameObject dropped)
	{
		StickerPiece piece = NGUITools.FindInParents<StickerPiece>(dropped);
		if (piece != null && piece.m_stickerNumber == m_stickerNumber)
		{
			UIManagerAlbum.PutStickerOn(this);
		}
	}
}
