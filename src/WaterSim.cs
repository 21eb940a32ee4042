using System.Collections.Generic;
using UnityEngine;

public class WaterSim : ControlBase
{
	public Transform m_waterAreaPrefab;
	public Transform m_lavaAreaPrefab;
	
	[HideInInspector]
	public List<WaterArea> m_waterAreas;
	
	[HideInInspector]
	public int m_lastIndex;
	
	int m_worldW;
	int m_worldH;
	
	/// <summary>
	/// Returns the first area whose TestPositionHere accepts row gy, or -1. Every caller here
	/// treats -1 as "no liquid on this row".
	/// </summary>
	public int GetWaterAreaIndex(int gy)
	{
		for (int i = 0; i < m_waterAreas.Count; i++)
		{
			if (m_waterAreas[i].TestPositionHere(gy))
			{
				return i;
			}
		}
		return -1;
	}
	
	
	// Use this for initialization
	public bool StartWater(GridWorld world)
	{
		m_world = world;
		
		m_waterAreas = new List<WaterArea>();

		// Build the water areas row by row
		LevelData selLevel = g_AllLevels.GetSelLevel();
		LevelLayer liquidLayer = selLevel.GetLiquidLayer();
		LevelLayer sceneryLayer = selLevel.GetSceneryLayer();
		m_worldW = sceneryLayer.m_width;
		m_worldH = sceneryLayer.m_height;
		
        int lastWaterType = 0;
        
		bool givenWaterIsLava = false;
		int water_blockStart = 0;
		// Runs one row past the grid so the last open block gets closed. Each row holding tile 87
		// or 88 closes the block begun at water_blockStart and starts the next one at that row.
		// Example with height 10 and liquid on rows 3 and 7: areas (start 0, height 3), (3, 4),
		// (7, 3).
		for (int y = 0; y <= m_worldH; y++)
		{
			bool foundSomeWater = false;
			for (int x = 0; x < m_worldW; x++)
			{
				if (y<m_worldH)		// This line allows the for loop to detect one additional line in the y direction to dump the area out after-the-fact.
                {
					if (liquidLayer.m_tiles[y, x] == 88 || liquidLayer.m_tiles[y, x] == 87)
					{
						foundSomeWater = true;
						if (lastWaterType == 87)
						{
							givenWaterIsLava = true;
						}
						else
						{
							givenWaterIsLava = false;
						}
                        lastWaterType = liquidLayer.m_tiles[y, x];
					}
				}
			}
			
			if (y==m_worldH || foundSomeWater)
			{ // The World is finished, or a row with liquid has been found
				
				int blockEnd = y; // one past the last block
				if (y >= m_worldH)
				{
					// The closing block ends one past the last row, following the same rule as
					// the earlier blocks.
					blockEnd = m_worldH;
					if (lastWaterType == 87)
					{
						givenWaterIsLava = true;
					}
					else
					{
						givenWaterIsLava = false;
					}
				}

				Transform waTransform;
				if(givenWaterIsLava)
					waTransform = GameObject.Instantiate(m_lavaAreaPrefab) as Transform;
				else
					waTransform = GameObject.Instantiate(m_waterAreaPrefab) as Transform;
				
				waTransform.parent = m_world.m_liquidsRoot.transform;
				
				WaterArea wa = waTransform.GetComponent<WaterArea>();
				if(!wa.StartWater(world, this, water_blockStart, blockEnd-water_blockStart))
				{
					GameObject.Destroy(waTransform.gameObject);
				}
				// The area is added even when its StartWater returned false. The final pass always
				// adds one, so the list is never empty after StartWater.
				m_waterAreas.Add(wa);
				
				water_blockStart = y;
			}
		}
		return true;
	}
	
	public float DrainWaterAtBottom()
	{
		// Requires StartWater to have run first. It acts on the last, bottom-most area.
		return m_waterAreas[m_waterAreas.Count-1].DrainWaterAtBottom();
	}
	
	public float CreateWaterAtBottom()
	{
		return m_waterAreas[m_waterAreas.Count-1].CreateWaterAtBottom();
	}
	
	
	public float GetWaterAmount(int gx, int gy)
	{
		int waIndex = GetWaterAreaIndex(gy);
		if(waIndex<0) return 0.0f;
		return m_waterAreas[waIndex].GetWaterAmount(gx, gy);
	}
	
	public bool CreateAir(int gx, int gy, SetTileFX setTileFX)
	{
		int waIndex = GetWaterAreaIndex(gy);
		if (waIndex<0) return false;
		return m_waterAreas[waIndex].CreateAir(gx, gy, setTileFX);
	}
	
	public bool RemoveAir(int gx, int gy, SetTileFX setTileFX)
	{
		int waIndex = GetWaterAreaIndex(gy);
		if (waIndex<0) return false;
		return m_waterAreas[waIndex].RemoveAir(gx, gy, setTileFX);
	}
	
	public bool TestWaterBlockAtPosition(Vector3 worldPos)
	{
		GridPos gridPos = new GridPos(worldPos);
		LevelData selLevel = g_AllLevels.GetSelLevel();
		LevelLayer liquidLayer = selLevel.GetLiquidLayer();
		// Only the row is range-checked. Rows outside the layer report no liquid, and any tile
		// other than 58 reports true.
		if (liquidLayer.m_tiles.GetLength(0) <= gridPos.y || gridPos.y < 0)
		{
			return false;
		}
		return (liquidLayer.m_tiles[gridPos.y, gridPos.x] != 58);
	}
	
	public bool TestWaterAtPosition(Vector3 worldPos)
	{
		GridPos gridPos = new GridPos(worldPos);
		int waIndex = GetWaterAreaIndex(gridPos.y);
		if(waIndex<0) return false;
		return m_waterAreas[waIndex].TestWaterAtPosition(worldPos, false);
	}
	
	public bool TestDeadlyAtPosition(Vector3 worldPos)
	{
		GridPos gridPos = new GridPos(worldPos);
		int waIndex = GetWaterAreaIndex(gridPos.y);
		if(waIndex>=0)
		{
			if (m_waterAreas[waIndex].m_areaWaterIsDeadly == true)
			{
				return true;
			}
		}
		return false;
	}
	
	public float DrainWater(Vector3 worldPos)
	{
		GridPos gridPos = new GridPos(worldPos);
		int waIndex = GetWaterAreaIndex(gridPos.y);
		if(waIndex<0) return 0.0f;
		return m_waterAreas[waIndex].DrainWater(worldPos);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Pause compatible
		if (Time.timeScale == 0.0f)
		{
			return;
		}
		
		// Determine Frustum, If water is inside, set it to be visible else set it to be hidden
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
		foreach (WaterArea wa in m_waterAreas)
		{
			// Culling uses only the first liquid plane's bounds. Areas without a plane keep
			// whatever active state they had.
			if (wa.m_liquidPlanes != null && wa.m_liquidPlanes.Length > 0
			    && wa.m_liquidPlanes[0] != null)
			{
				if (GeometryUtility.TestPlanesAABB(planes, wa.m_liquidPlanes[0].GetComponent<Renderer>().bounds)) {
					// Test passed
					NGUITools.SetActive(wa.gameObject, true);
					// m_isOnScreen always mirrors the active state set here.
					wa.m_isOnScreen = true;
				}
				else {
					NGUITools.SetActive(wa.gameObject, false);
					wa.m_isOnScreen = false;
				}
			}
		}
	}
	
	public Transform GetWaterSplashTransform(Vector3 position)
	{	
		GridPos gridPos = new GridPos(position);
		int waIndex = GetWaterAreaIndex(gridPos.y);
		if(waIndex>=0) 
		{
			return m_waterAreas[waIndex].m_splashFX;
		}
		return null;
	}
}
