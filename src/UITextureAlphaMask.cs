using UnityEngine;

/// <summary>
/// Texture widget cut out by a second texture's alpha (round Facebook portraits).
/// </summary>
public class UITextureAlphaMask : UITexture
{
	public Texture alphaTexture;
}
