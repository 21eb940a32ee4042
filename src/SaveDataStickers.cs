/*
 * StickerSwap records one sticker exchange with a friend: the friend's id, my sticker number, the
 * friend's sticker number and a read flag, serialized under short keys, with -1 marking an unset
 * sticker number. StickerInfo is a plain holder of a sticker number, an off count and an on flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StickerSwap : BaseSaveData
{
	private string  m_friendId;
	private int     m_myStickerNum;
	private int     m_friendStickerNum;
	private bool    m_read;

	public StickerSwap()
	{
		SetDefaults();
	}

	public StickerSwap(string friendId, int myStickerNum, int friendStickerNum)
	{
		SetDefaults();
		
		m_friendId = friendId;
		m_myStickerNum = myStickerNum;
		m_friendStickerNum = friendStickerNum;
	}
	
	public StickerSwap(StickerSwap other)
	{
		SetDefaults();
		
		m_friendId = other.m_friendId;
		m_myStickerNum = other.m_myStickerNum;
		m_friendStickerNum = other.m_friendStickerNum;
		m_read = other.m_read;
  	}
	
	public void SetDefaults()
	{
		m_friendId         = String.Empty;
		m_myStickerNum     = -1;
		m_friendStickerNum = -1;
		m_read = false;
	}
	
	public override object Serialize()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		
		// Please try to keep numbers as small as possible for a faster and shorter network transfer!
		data["fb"] = m_friendId;
		data["ms"] = m_myStickerNum;
		data["fs"] = m_friendStickerNum;
		// The bool is stored as 1 or 0, and Deserialize treats only exactly 1 as read, so any
		// other stored number reads as unread.
		data["re"] = m_read ? 1 : 0;
		
		return data;
	}
		
	public override void Deserialize(Dictionary<string, object> data)
	{
		SetDefaults();
		
		m_friendId         =         SerializeHelper<string> .TryDeserialize(data, "fb", String.Empty);
		// Missing ms or fs keys fall back to -1, the same unset value SetDefaults uses.
		m_myStickerNum     =         SerializeHelper<int>    .TryDeserialize(data, "ms", -1);
		m_friendStickerNum =         SerializeHelper<int>    .TryDeserialize(data, "fs", -1);
		m_read             = (SerializeHelper<int>   .TryDeserialize(data, "re", 0) == 1) ? true : false;
	}

	public string GetFriendFbId()
	{
		return m_friendId;
	}
	
	public int GetMyStickerNum()
	{
		return m_myStickerNum;
	}
	
	public int GetFriendStickerNum()
	{
		return m_friendStickerNum;
	}
	
	public bool WasRead()
	{
		return m_read;
	}
	
	public void SetRead()
	{
		// Checking the old value first keeps repeated SetRead calls from marking the record dirty
		// again.
		if (!m_read)
		{
			m_read = true;
			SetDirty();
		}
	}
}

public class StickerInfo
{
	public int  m_num;
	public int  m_countOff;
	public bool m_isOn;
	
	public StickerInfo(int num, int countOff, bool isOn)
	{
		m_num = num;
		m_countOff = countOff;
		m_isOn = isOn;
	}
}
