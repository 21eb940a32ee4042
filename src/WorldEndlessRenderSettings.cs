/*
 * Switches the scene between sets of fog, ambient light, scene lights and background textures
 * chosen by a static counter. The static methods change the counter and raise a static flag, and
 * the next Update applies the set at counter modulo array length while turning off every other
 * set's lights.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////////////////////////
// Classes for switching fog, ambient light and scene lights

[System.Serializable]
public class MyFog
{
	public bool		m_active = false;
	public Color	m_color = Color.blue;
	public FogMode	m_mode = FogMode.Linear;
	public float 	m_density = 1.0f;
	public float 	m_linearStart = 24.0f;
	public float 	m_linearEnd = 32.0f;
}

[System.Serializable]
public class MyRenderSettings
{
	public	GameObject[]	m_sceneLights;
	public	Color			m_ambientLight = new Color(0.9f, 0.9f, 0.9f, 1.0f);	
	public	MyFog			m_fog = new MyFog();
	public  Texture2D[]		m_backgroundTextures;
	
	/// <summary>
	/// Fog and ambient light are written only for the active set, but lights are toggled for every
	/// set, so an inactive set switches its own lights off.
	/// </summary>
	public void Apply(bool isActive)
	{
		if (isActive)
		{
			RenderSettings.fog = m_fog.m_active;
			RenderSettings.fogColor = m_fog.m_color;
			RenderSettings.fogMode = m_fog.m_mode;
			RenderSettings.fogDensity = m_fog.m_density;
			RenderSettings.fogStartDistance = m_fog.m_linearStart;
			RenderSettings.fogEndDistance= m_fog.m_linearEnd;
			RenderSettings.ambientLight = m_ambientLight;		
		}
		foreach(GameObject go in m_sceneLights)
		{
			NGUITools.SetActive(go, isActive);
		}
	}
}

public class WorldEndlessRenderSettings : MonoBehaviour {
	public static WorldEndlessRenderSettings	m_instance;
	public	MyRenderSettings[]			m_renderSettings;
	public	static int					m_renderSettingsIndex = 0;
	static bool							m_doUpdate = true;
	bool								m_firstRun = true;
	
	public static int GetRenderSettingsIndex()
	{
		return m_renderSettingsIndex % 4;
	}
	
	/// <summary>
	/// With index 9, 9/4+1 gives day 3, and GetRenderSettingsIndex gives 1.
	/// </summary>
	public static int GetCurrentDay()
	{
		return m_renderSettingsIndex / 4 + 1;
	}
	
	public static void ResetRenderSettingsIndex()
	{
		m_renderSettingsIndex = 0;
		m_doUpdate = true;
	}
	
	public static void NextRenderSettingsIndex()
	{
		m_renderSettingsIndex++;
		m_doUpdate = true;
	}
	
	public Texture[] GetBackgroundTextures()
	{
		if (m_renderSettings != null && m_renderSettings.Length > 0)
		{
			return m_renderSettings[m_renderSettingsIndex % m_renderSettings.Length].m_backgroundTextures;
		}		
		return null;
	}
	
	void Start()
	{
		m_instance = this;
	}
	
	void Update()
	{
		if (m_renderSettings != null && m_renderSettings.Length > 0)
		{
			// The first frame applies a set even without a pending change; m_firstRun is cleared
			// below even when the array is empty.
			if (m_doUpdate || m_firstRun)
			{
				m_doUpdate = false;
				int activeIndex = m_renderSettingsIndex % m_renderSettings.Length;
				for(int i = 0; i < m_renderSettings.Length; ++i)
				{
					m_renderSettings[i].Apply(i==activeIndex);				
				}
			}
		}
		m_firstRun = false;
	}
}
