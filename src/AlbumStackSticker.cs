using UnityEngine;

/// <summary>
/// The stack of duplicate stickers in the album strip: the first duplicate on its face and their
/// total count.
/// </summary>
public class AlbumStackSticker : MonoBehaviour
{
	[HideInInspector]
	public int m_firstDuplicateNumber;

	public UITexture m_faceStickerTexture;
	public UITexture m_stackTexture;	// the stickers under the face, shown for two or more
	public UILabel m_counter;
	public UIButton m_button;
}
