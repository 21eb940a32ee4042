using UnityEngine;

/// <summary>
/// One loose sticker (in the album strip, an opened pack or a swap offer): its number, its cell of
/// the picture's thumbnail sheet, how many copies the player has and whether it can be pasted.
/// </summary>
public class StickerPiece : MonoBehaviour
{
	[HideInInspector]
	public int m_stickerNumber;

	public UILabel m_stickerNumberLabel;
	public UILabel m_stickerCounter;
	public UISprite m_stickerCounterBG;
	public UITexture m_stickerPicture;
	public Transform m_pasteGlyph;
	public UIButton m_button;

	/// <summary>
	/// Shows the sheet cell whose corner is (x, y); the cell keeps the size set on the texture.
	/// </summary>
	public void UpdateUV(float x, float y)
	{
		Rect uv = m_stickerPicture.uvRect;
		m_stickerPicture.uvRect = new Rect(x, y, uv.width, uv.height);
	}
}
