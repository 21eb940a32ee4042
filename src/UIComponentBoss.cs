/*
 * Shows a boss's name and a hit-point meter built from a fixed row of sprites. Setting
 * maxHitPoints or hitPoints clamps the value and redraws through UpdateMeter, which lights the
 * first hitPoints sprites and sizes and moves the frame to fit the maximum.
 */
using UnityEngine;

public class UIComponentBoss : MonoBehaviour
{
	public int		m_maxHitPoints;
	public int		m_hitPoints;
	public float	m_startingHeight;
	public UISprite	m_meterFrame;
	public Transform	m_meterTrans;
	public UISprite[]	m_meterPoints;
	public UILabel	m_bossName;
	public UITexture	m_bossPic;

	private bool	m_firstRun = true;

	public string bossName
	{
		get
		{
			return (m_bossName ? m_bossName.text : null);
		}
		set
		{
			if (m_bossName == null)
			{
				Console.LogError("No Boss name label set in the in-game UI.");
				return;
			}
			m_bossName.text = value;
		}
	}

	public int maxHitPoints
	{
		get
		{
			return m_maxHitPoints;
		}
		set
		{
			// Clamps to 0..m_meterPoints.Length; with 8 sprites, 12 becomes 8 and -3 becomes 0.
			m_maxHitPoints = (value <= m_meterPoints.Length ? (value >= 0 ? value : 0) : m_meterPoints.Length);
			UpdateMeter();
		}
	}

	public int hitPoints
	{
		get
		{
			return m_hitPoints;
		}
		set
		{
			// Clamps against m_maxHitPoints, so set maxHitPoints first.
			m_hitPoints = (value <= m_maxHitPoints ? (value >= 0 ? value : 0) : m_maxHitPoints);
			UpdateMeter();
		}
	}

	public void UpdateMeter()
	{
		if(m_firstRun){
			m_firstRun = false;
			// Records the resting height once, so later calls offset from the same base instead of
			// piling up.
			m_startingHeight = m_meterTrans.localPosition.y;
		}

		for(int i=0 ; i<m_meterPoints.Length ; i++){
			NGUITools.SetActive( m_meterPoints[i].gameObject, (i < m_hitPoints) );
		}

		m_meterFrame.transform.localScale = new Vector3(m_meterFrame.transform.localScale.x, 36*m_maxHitPoints, m_meterFrame.transform.localScale.z);
		// The frame is 36 units per point, and the meter moves 18 per point below 8: with 5 points
		// it rises 54.
		m_meterTrans.localPosition = new Vector3(m_meterTrans.localPosition.x, m_startingHeight + 36f/2f*(8-m_maxHitPoints), m_meterTrans.localPosition.z);
	}
}
