/*
 * Holds a five-day daily reward schedule parsed from a pipe-separated string, and decides whether
 * the current player may claim today's prize. ParseStr fills the reference day, reward type and
 * per-day amounts. GetPrizeInfo checks the unlock, the day and the streak state kept in
 * PlayerPrefs. ClaimPrize records the claim and grants tokens or sticker packs, doubled with ads.
 */
using System;
using UnityEngine;

public class DailyRewardsInfo
{
	public const int m_totalDays = 5;

	public DailyRewardType m_type;
	public int[] m_amount = new int[m_totalDays];
	int m_refDate = -1;

	public DailyRewardsInfo()
	{
	}

	public bool ParseStr(string data)
	{
		var fields = data.Split(new[]{"|"}, StringSplitOptions.RemoveEmptyEntries);
		// Expects the reference day, a type flag and five amounts, seven fields in all; empty
		// entries are dropped first.
		if( fields.Length != (2+m_totalDays) ) { return false; }
		
		m_refDate = int.Parse(fields[0]);
		// Any flag other than "t" means packs.
		m_type = fields[1]=="t"? DailyRewardType.Tokens : DailyRewardType.Packs;
        for (int i=0;i<m_totalDays;i++)
		{
			m_amount[i] = int.Parse(fields[2+i]);
		}

		return true;
	}

	static int DateNum(DateTime date)
	{
		var refDate = new DateTime(2015, 1, 1);
		// Whole days since the reference date, floored; 36 hours gives 1.
		return Mathf.FloorToInt((float)( (date-refDate).TotalSeconds/(24*60*60) ));
	}
	public static int Today()
    {
		int today = DateNum(DateTime.Now);
		today = Mathf.Max(today, PlayerPrefs.GetInt("cdmd", today)); // make sure time doesnt go backwards
		PlayerPrefs.SetInt("cdmd", today);
		
		return today;
	}


	public bool GetPrizeInfo(out DailyRewardType type, out int amount, out int index)
	{
		type = m_type;
		amount = 0; index = 0;
		
		if( !g_SaveData.m_curPlayer.GetLevel(1).IsUnlocked() ) { return false; } // can't get prizes until 2nd island unlocked
		if (m_refDate<0) { return false; }

		int today = Today();
		int consecDate = PlayerPrefs.GetInt("cdrd", -1);
		if (today<0 || (consecDate>=0 &&  Mathf.Abs(today-consecDate)==0)) { return false; }  // only one per day
		// Claimable only within one day of m_refDate: a reference day of 100 allows days 99 to
		// 101.
		if (Mathf.Abs(today - m_refDate)>=2) { return false; } // not for today yet
        // A gap of two or more days since the last claim restarts the streak at the first amount.
        if (consecDate >= 0 && Mathf.Abs(today-consecDate)>=2)
        {
            index = 0; // reset the prize index
        }
        else
        {
            index = PlayerPrefs.GetInt("cdrp", 0);
            if (consecDate < 0 || index < 0 || index >= m_totalDays) { index = 0; }
        }

		amount = m_amount[index];
		return true;
	}
	public bool ClaimPrize(bool withAds)
	{
		DailyRewardType type; int amount; int index;
		if( !GetPrizeInfo(out type, out amount, out index) ) { return false; }

		PlayerPrefs.SetInt("cdrd", Mathf.Max(Today(), PlayerPrefs.GetInt("cdrd", -1)));
		// After the fifth day this stores 5, which GetPrizeInfo turns back into 0 on the next
		// claim.
		PlayerPrefs.SetInt("cdrp", index+1);

		if( type==DailyRewardType.Tokens )
		{
			g_SaveData.m_curPlayer.AddTokensFree(amount*(withAds?2:1));
		}
		else if( type==DailyRewardType.Packs )
		{
			g_SaveData.m_curPlayer.BuyStickerPack(amount*(withAds?2:1));
		}
		return true;
	}
}
