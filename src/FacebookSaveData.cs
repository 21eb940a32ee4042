/*
 * Holds a social account id and display name as save data, and converts them to and from a
 * string-keyed dictionary. The setters call SetDirty only when the value actually changes, and
 * IsConnected treats an empty id as no account.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FacebookSaveData : BaseSaveData
{
	private string m_id;
	private string m_name;
	
	public FacebookSaveData()
	{
		SetDefaults();
	}
	
	public void SetDefaults()
	{
		m_id   = String.Empty;
		m_name = String.Empty;
	}
	
	public override object Serialize()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		
		// Please try to keep numbers as small as possible for a faster and shorter network transfer!
		data["fbid"] = m_id;
		data["name"] = m_name;
		
		return data;
	}
		
	public override void Deserialize(Dictionary<string, object> data)
	{
		SetDefaults();
		
		// TryDeserialize returns String.Empty when data is null or the key is absent, so a record
		// without an id reads as not connected.
		m_id   = SerializeHelper<string>.TryDeserialize(data, "fbid", String.Empty);
		m_name = SerializeHelper<string>.TryDeserialize(data, "name", String.Empty);
	}		
	
	public bool IsConnected()
	{
		return (m_id != String.Empty);
	}
	
	public void SetId(string id)
	{
		if (m_id != id)
		{
			m_id = id;
			SetDirty();
		}
	}
	
	public void SetName(string name)
	{
		if (m_name != name)
		{
			m_name = name;
			SetDirty();
		}
	}
	
	public string GetId()
	{
		return m_id;
	}
	
	public string GetName()
	{
		return m_name;
	}
	
	public Texture2D GetPictureTex2D()
	{
		// RequestTexture returns null until this URL is cached and queues the download only if it
		// is not already queued, running or failed, so callers must call again later to get the
		// picture.
		Texture2D picTex2d = g_TexManager.RequestTexture("http://graph.facebook.com/" + m_id + "/picture?width=" + g_TexManager.m_cachedTexWidth + "&height=" + g_TexManager.m_cachedTexHeight);
		return picTex2d;
	}
}
