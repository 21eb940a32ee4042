/*
 * Pairs a texture with a timestamp and URL, which start at zero and empty.
 */
using UnityEngine;


internal class CachedTex
{
	public Texture2D m_tex2D;
	public float m_timestamp;
	public string m_url;
	public CachedTex(Texture2D tex2D) 
	{ 
		this.m_tex2D = tex2D;
		this.m_timestamp = 0;
		this.m_url = string.Empty;
	}
}
