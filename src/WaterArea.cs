/*
 * Simulates liquid inside a horizontal band of tile rows on a finer cell grid of 4×4 cells per
 * tile, and shows it through alpha-map textures on the liquid and waterfall planes. StartWater
 * must run first: it reads the level layers, sizes the grids, seeds cells from the tiles, builds
 * the textures and places the planes, or destroys the planes and itself when the band holds no
 * liquid. Each Update then runs SimulateWater, copies the grid into texture alpha, animates the
 * materials and scans one tile row per frame to place waterfall effects. Other code edits the grid
 * through CreateAir, RemoveAir and the drain and create methods, and reads it through the Test and
 * GetWaterAmount methods.
 */
using UnityEngine;

public class WaterArea : ControlBase
{

	/// <summary>
	/// Update returns at once while this is false.
	/// </summary>
	[HideInInspector]
	public bool m_isOnScreen;
	public Transform m_planesTransform;

	/// <summary>
	/// Planes whose materials get m_liquidTex as "_AlphaMap"; all of them are destroyed when
	/// StartWater finds no liquid.
	/// </summary>
	public Renderer[] m_liquidPlanes;
	/// <summary>
	/// Read from each plane's "_Color" at the start of StartWater; Update fades back to these
	/// outside a boss fight.
	/// </summary>
	Color[] m_liquidPlaneOriginalColor;
	public Color[] m_liquidPlaneBossColor;
	/// <summary>
	/// Captured at the end of StartWater, after the planes are moved, so the boss deltas are added
	/// to the final layout.
	/// </summary>
	Vector3[] m_liquidPlaneBossOriginalPos;
	public Vector3[] m_liquidPlaneBossDeltaPos;
	Vector3[] m_liquidPlaneBossOriginalScale;
	public Vector3[] m_liquidPlaneBossDeltaScale;
	public Renderer[] m_waterfallPlanes;
	public Transform m_waterfallTopFX;
	public Transform m_waterfallBottomFX;
	public Transform m_splashFX;

	/// <summary>
	/// Each tile covers m_pixelsDensityW × m_pixelsDensityH simulation cells and texture pixels.
	/// </summary>
	const int m_pixelsDensityW = 4;
	const int m_pixelsDensityH = 4;
	Texture2D m_liquidTex;
	Texture2D m_waterfallTex;
	/// <summary>
	/// Row-major pixel buffers, index = y * m_liquidW + x; only alpha ever changes, and RGB stays
	/// white.
	/// </summary>
	Color[] m_liquidColorData;
	Color[] m_waterfallColorData;

	int m_offsetY;
	int m_areaW;
	int m_areaH;
	/// <summary>
	/// Cell width leaves out the two outer tile columns, for example 12 tile columns give (12 - 2)
	/// * 4 = 40 cells.
	/// </summary>
	int m_liquidW;
	int m_liquidH;
	public bool m_areaWaterIsDeadly;

	/// <summary>
	/// Rows still to scan for waterfall effects once the waterfall texture stops changing; reset to
	/// m_areaH on every change.
	/// </summary>
	int m_waterfallLineCount = 1;

	/// <summary>
	/// Texture animation rates per second, read in Update for the main, bubble and waterfall
	/// offsets.
	/// </summary>
	public Vector2 m_texAnimMain = new Vector2(0.25f, 3.25f);
	public Vector2 m_texAnimBubb = new Vector2(1.2f, 0.1f);
	public Vector2 m_texAnimWaterfall = new Vector2(0f, -5f);

	[HideInInspector]
	public Vector3 m_waterSeparatorPos1 = new Vector3(0f, 0f, 0f);
	[HideInInspector]
	public Vector3 m_waterSeparatorPos2 = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// Spawned effect instances indexed by [row in band, tile column - 1]; null means none is
	/// placed there.
	/// </summary>
	Transform[,] m_waterfallGridTopFX;
	Transform[,] m_waterfallGridBottomFX;
	
	/// <summary>
	/// Indexed [cellY, cellX] with y = 0 at the top of the band, and gravity moves liquid from y -
	/// 1 to y. Negative marks a blocked cell, 0 or more is the liquid held, 1 is full and anything
	/// above 1 is pressure pushed upward.
	/// </summary>
	public float[,] m_liquidGrid;
	/// <summary>
	/// 1 where the waterfall layer has tile 16, else 0; UpdateWaterfallTexture multiplies it by
	/// liquid alpha.
	/// </summary>
	public float[,] m_waterfallGrid;
	/// <summary>
	/// Per tile [row in band, column]: -1 until UpdateLiquidPath reaches the tile from the top row,
	/// then 0.
	/// </summary>
	public float[,] m_liquidPath;
	/// <summary>
	/// Floor given to cells in a wet run so they stay counted as wet.
	/// </summary>
	const float m_smallValue = 0.00002f;
	/// <summary>
	/// Cells below this count as dry for drawing and for TestWaterAtPosition.
	/// </summary>
	const float m_minWaterValue = 0.2f;
	/// <summary>
	/// Band row that Update scans next for waterfall effects; it wraps to 0 after the last row.
	/// </summary>
	int m_waterfallLineTrace;
	const float m_minWaterLevel = 0.0025f;
	/// <summary>
	/// A texture pixel is rewritten only when its alpha is off by about this much, so unchanged
	/// frames skip the texture upload.
	/// </summary>
	const float m_waterChangeDiff = 0.05f;

	[HideInInspector]
	public bool m_haveWater;

	/// <summary>
	/// Sets up rows offSetY to offSetY + areaH - 1 of the selected level. It returns false after
	/// destroying the planes and the component when the level has no liquid layer, there are no
	/// liquid planes, or no band tile is 57 or 58. Every other method depends on the arrays built
	/// here.
	/// </summary>
	public bool StartWater(GridWorld world, WaterSim waterSim, int offSetY, int areaH)
	{
		m_world = world;

		// World positions of the band's top edge and of the row just below its bottom.
		GridPos gridPos = new GridPos(0, offSetY);
		m_waterSeparatorPos1 = gridPos.GridToVector3();
		GridPos gridPos2 = new GridPos(0, offSetY + areaH);
		m_waterSeparatorPos2 = gridPos2.GridToVector3();

		LevelData levelData = g_AllLevels.GetSelLevel();
		LevelLayer liquidLayer = levelData.GetLiquidLayer();
		LevelLayer sceneryLayer = levelData.GetSceneryLayer();
		LevelLayer waterLayer = levelData.GetWaterfallLayer();

		if (liquidLayer == null || m_liquidPlanes == null || m_liquidPlanes.Length == 0)
		{
			if (m_liquidPlanes != null)
			{
				foreach (Renderer r in m_liquidPlanes)
					Destroy(r.gameObject);
			}
			if (m_waterfallPlanes != null)
			{
				foreach (Renderer r in m_waterfallPlanes)
					Destroy(r.gameObject);
			}
			Destroy(this);
			return false;
		}

		// Colors are captured before any change so boss fades can return to them.
		m_liquidPlaneOriginalColor = new Color[m_liquidPlanes.Length];
		for (int i = 0; i < m_liquidPlanes.Length; i++)
		{
			m_liquidPlaneOriginalColor[i] = m_liquidPlanes[i].material.GetColor("_Color");
		}

		foreach (Renderer r in m_liquidPlanes)
			r.GetComponent<Renderer>().enabled = true;
		if (m_waterfallPlanes != null)
		{
			foreach (Renderer r in m_waterfallPlanes)
				r.GetComponent<Renderer>().enabled = true;
		}

		// The width is the liquid layer's column count and includes the two outer columns that get
		// no cells.
		m_areaW = liquidLayer.m_tiles.GetLength(1);
		m_areaH = areaH;
		m_offsetY = offSetY;
	
		int waterTilesNum = 0;
		// Only liquid tiles 57 and 58 count; a band with neither gets no simulation.
		for (int gy = m_offsetY; gy < m_offsetY + m_areaH; gy++)
		{
			for (int gx = 0; gx < m_areaW; gx++)
			{
				if (liquidLayer.m_tiles[gy, gx] != 0 )
				{
					if (liquidLayer.m_tiles[gy, gx] == 57 || liquidLayer.m_tiles[gy, gx] == 58)
						waterTilesNum ++;
				}
			}
		}

		if (waterTilesNum == 0)
		{
			foreach (Renderer r in m_liquidPlanes)
				Destroy(r.gameObject);
			if (m_waterfallPlanes != null)
			{
				foreach (Renderer r in m_waterfallPlanes)
					Destroy(r.gameObject);
			}
			Destroy(this);
			return false;
		}

		// For example 12 columns and 5 rows give a 40 × 20 cell grid.
		m_liquidW = (m_areaW - 2) * m_pixelsDensityW;
		m_liquidH = m_areaH * m_pixelsDensityH;
		m_liquidGrid = new float[m_liquidH, m_liquidW];
		m_waterfallGrid = new float[m_liquidH, m_liquidW];

		m_waterfallGridTopFX = new Transform[m_areaH, m_areaW - 2];
		for (int gy = 0; gy < m_areaH; gy++)
		{
			for (int gx = 0; gx < m_areaW - 2; gx++)
			{
				m_waterfallGridTopFX[gy, gx] = null;
			}
		}

		m_waterfallGridBottomFX = new Transform[m_areaH, m_areaW - 2];
		for (int gy = 0; gy < m_areaH; gy++)
		{
			for (int gx = 0; gx < m_areaW - 2; gx++)
			{
				m_waterfallGridBottomFX[gy, gx] = null;
			}
		}

		m_liquidColorData = new Color[m_liquidW * m_liquidH];
		m_waterfallColorData = new Color[m_liquidW * m_liquidH];

		m_liquidTex = new Texture2D(m_liquidW, m_liquidH, TextureFormat.ARGB32, false);
		m_liquidTex.filterMode = FilterMode.Bilinear;
		m_liquidTex.wrapMode = TextureWrapMode.Clamp;

		m_waterfallTex = new Texture2D(m_liquidW, m_liquidH, TextureFormat.ARGB32, false);
		m_waterfallTex.filterMode = FilterMode.Bilinear;
		m_waterfallTex.wrapMode = TextureWrapMode.Clamp;

		// Every tile starts unreached; flooding from each top-row column sets reachable open tiles
		// to 0, and the outer columns return at once.
		m_liquidPath = new float[m_areaH, m_areaW];
		for (int gy = 0; gy < m_areaH; gy++)
		{
			for (int gx = 0; gx < m_areaW; gx++)
				m_liquidPath[gy, gx] = -1;
		}

		for (int gx = 0; gx < m_areaW; gx++)
		{
			UpdateLiquidPath(gx, 0);
		}

		// All pixels start white and opaque; UpdateLiquidTexture then sets the real alpha.
		int kd = 0;
		for (int y = 0; y < m_liquidH; y++)
		{
			for (int x = 0; x < m_liquidW; x++, kd++)
			{
				m_liquidColorData[kd].r = 1f;
				m_liquidColorData[kd].g = 1f;
				m_liquidColorData[kd].b = 1f;
				m_liquidColorData[kd].a = 1f;
			}
		}

		int wd = 0;
		for (int y = 0; y < m_liquidH; y++)
		{
			for (int x = 0; x < m_liquidW; x++, wd++)
			{
				m_waterfallColorData[wd].r = 1f;
				m_waterfallColorData[wd].g = 1f;
				m_waterfallColorData[wd].b = 1f;
				m_waterfallColorData[wd].a = 1f;
			}
		}

		// Spike tiles are split at cell row 2: spikes up leave the top two cell rows to the liquid
		// tile, and spikes down leave the bottom two.
		int waterfallWidth = 2;

		// Seeds each 4×4 block from its tile; tile column gx maps to cell column (gx - 1) * 4.
		for (int gy = 0; gy < m_areaH; gy++)
		{
			int lgy = gy * m_pixelsDensityH;

			for (int gx = 1; gx < m_areaW - 1; gx++)
			{
				int lgx = (gx - 1) * m_pixelsDensityW;

				GridTile groundTile = m_world.m_grid[gy + m_offsetY, gx];
				int sceneTile = sceneryLayer.m_tiles[gy + m_offsetY, gx];
				int liquidTile = liquidLayer.m_tiles[gy + m_offsetY, gx];
				int waterTile = waterLayer == null ? 0 : waterLayer.m_tiles[gy + m_offsetY, gx];
				float liquidPathValue = m_liquidPath[gy, gx];

				for (int ly = 0; ly < m_pixelsDensityH; ly++)
				{
					int ylgy = lgy + ly;

					for (int lx = 0; lx < m_pixelsDensityW; lx++)
					{
						int lxlgx = lgx + lx;
						// A tile is solid when its ground blocks water and its liquid tile is not
						// 80, or when the liquid tile is 58.
						if ((groundTile != null && groundTile.BlockWater() && liquidTile != 80) || liquidTile == 58)
						{
							if (groundTile is GridTileSpikesUp)
							{
								if (ly < waterfallWidth)
								{
									// The open part takes 1 for tile 57, -1 for 58 and 0 (empty)
									// for anything else.
									m_liquidGrid[ylgy, lxlgx] = liquidTile == 57 ? 1 : liquidTile == 58 ? -1 : 0;
								}
								else
								{
									m_liquidGrid[ylgy, lxlgx] = -1;
								}
							}
							else if (groundTile is GridTileSpikesDown || groundTile is GridTileSpikesDownFall)
							{
								if (ly >= waterfallWidth)
								{
									m_liquidGrid[ylgy, lxlgx] = liquidTile == 57 ? 1 : liquidTile == 58 ? -1 : 0;
								}
								else
								{
									m_liquidGrid[ylgy, lxlgx] = -1;
								}
							}
							else if (sceneTile == 11) //ice on top
							{
								// Only cell column 2 in the top three cell rows stays open; the
								// rest of the block is solid.
								if (lx > 1 && lx < 3 && ly < 3)
									m_liquidGrid[ylgy, lxlgx] = 0f;
								else
									m_liquidGrid[ylgy, lxlgx] = -1f;
							}
							else
							{
								m_liquidGrid[ylgy, lxlgx] = -1f;
							}
						}
						else if (liquidTile != 57)
						{
							// Non-solid tiles without 57 take the path value, so tiles not reached
							// from the top stay blocked at -1 and reached ones start empty.
							m_liquidGrid[ylgy, lxlgx] = liquidPathValue;
						}
						else
						{
							m_liquidGrid[ylgy, lxlgx] = 1f;
						}

						//waterfall
						m_waterfallGrid[ylgy, lxlgx] = waterTile == 16 ? 1 : 0;

					}
				}
			}
		}

		// The waterfall texture is built after the liquid texture because its alpha is read from
		// the liquid pixel buffer.
		if (m_liquidPlanes.Length > 0)
		{
			UpdateLiquidTexture();
			foreach (Renderer r in m_liquidPlanes)
				r.GetComponent<Renderer>().material.SetTexture("_AlphaMap", m_liquidTex);
			if (m_waterfallPlanes != null)
			{
				UpdateWaterfallTexture();
				foreach (Renderer r in m_waterfallPlanes)
					r.GetComponent<Renderer>().material.SetTexture("_AlphaMap", m_waterfallTex);
			}
		}       

		m_waterfallLineCount = m_areaH;

		float hc = m_areaH;

		GridPos gridPos3 = new GridPos(0, m_offsetY);
		Vector3 gp3 = gridPos3.GridToVector3();

		// Each plane is centred on the band, for example 10 rows place it 4.5 below the top row's
		// y, and its z scale follows the row count (10 rows give -1). Texture tiling scales by
		// rows / 100 so the pattern keeps its density.
		Vector2 planeScale = new Vector2(1f, hc / 100f);
		if (m_liquidPlanes != null)
		{
			foreach (Renderer r in m_liquidPlanes)
			{
				r.transform.position = new Vector3(r.transform.position.x, ((hc - 1f) / -2f) + gp3.y, r.transform.position.z);
				r.transform.localScale = new Vector3(r.transform.localScale.x, r.transform.localScale.y, hc * -0.1f);
				Vector2 planeTextureScale = r.GetComponent<Renderer>().material.GetTextureScale("_MainTex");
				r.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(planeTextureScale.x * planeScale.x, planeTextureScale.y * planeScale.y));
				Vector2 planeBubbleScale = r.GetComponent<Renderer>().material.GetTextureScale("_BubbleTex");
				r.GetComponent<Renderer>().material.SetTextureScale("_BubbleTex", new Vector2(planeBubbleScale.x * planeScale.x, planeBubbleScale.y * planeScale.y));
			}
		}
		if (m_waterfallPlanes != null)
		{
			foreach (Renderer r in m_waterfallPlanes)
			{
				r.transform.position = new Vector3(r.transform.position.x, ((hc - 1f) / -2f) + gp3.y, r.transform.position.z);
				r.transform.localScale = new Vector3(r.transform.localScale.x, r.transform.localScale.y, hc * -0.1f);
				Vector2 planeTextureScale = r.GetComponent<Renderer>().material.GetTextureScale("_MainTex");
				// The waterfall's main texture scale is negated on both axes, unlike the liquid
				// planes.
				r.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(planeTextureScale.x * -planeScale.x, planeTextureScale.y * -planeScale.y));
			}
		}

		m_haveWater = true;

		// Taken after the plane placement above, so boss moves and scaling start from the
		// band-fitted layout.
		m_liquidPlaneBossOriginalPos = new Vector3[m_liquidPlanes.Length];
		for (int i = 0; i < m_liquidPlanes.Length; i++)
		{
			m_liquidPlaneBossOriginalPos[i] = m_liquidPlanes[i].transform.position;
		}

		m_liquidPlaneBossOriginalScale = new Vector3[m_liquidPlanes.Length];
		for (int i = 0; i < m_liquidPlanes.Length; i++)
		{
			m_liquidPlaneBossOriginalScale[i] = m_liquidPlanes[i].transform.localScale;
		}


		return true;
	}

	/// <summary>
	/// Maps the cell grid to pixel alpha and returns true only when at least one pixel changed,
	/// uploading the texture only then. Cells below m_minWaterValue get 0. An interior wet cell
	/// whose four neighbours are all wet gets 0.85, and other wet cells get 1, so the liquid's
	/// edges draw more opaque. Border rows and columns have no full set of neighbours, so they get
	/// only 0 or 1. kd walks the buffer in the same row-major order as the loops.
	/// </summary>
	bool UpdateLiquidTexture()
	{
		float texValue;
		float gridValue;
		int kd = 0;
		bool result = false;
		for (int x = 0; x < m_liquidW; x++, kd++)
		{
			texValue = m_liquidColorData[kd].a;
			gridValue = m_liquidGrid[0, x] < m_minWaterValue ? 0f : 1f;
			if (texValue - gridValue < m_waterChangeDiff && gridValue - texValue < m_waterChangeDiff)
				continue;
			m_liquidColorData[kd].a = gridValue;
			result = true;
		}

		// Middle rows handle the left edge pixel, then the interior, then the right edge pixel,
		// keeping kd in step with y * m_liquidW + x.
		for (int y = 1; y < m_liquidH - 1; y++)
		{
			texValue = m_liquidColorData[kd].a;
			gridValue = m_liquidGrid[y, 0] < m_minWaterValue ? 0f : 1f;
			if (texValue - gridValue > m_waterChangeDiff || gridValue - texValue > m_waterChangeDiff)
			{
				m_liquidColorData[kd].a = gridValue;
				result = true;
			}
			kd++;

			for (int x = 1; x < m_liquidW - 1; x++, kd++)
			{
				texValue = m_liquidColorData[kd].a;
				gridValue = m_liquidGrid[y, x] < m_minWaterValue ? 0f : (m_liquidGrid[y - 1, x] >= m_minWaterValue && m_liquidGrid[y + 1, x] >= m_minWaterValue && m_liquidGrid[y, x + 1] >= m_minWaterValue && m_liquidGrid[y, x - 1] >= m_minWaterValue) ? 0.85f : 1f;
				if (texValue - gridValue < m_waterChangeDiff && gridValue - texValue < m_waterChangeDiff)
					continue;
				m_liquidColorData[kd].a = gridValue;
				result = true;
			}

			texValue = m_liquidColorData[kd].a;
			gridValue = m_liquidGrid[y, m_liquidW - 1] < m_minWaterValue ? 0f : 1f;
			if (texValue - gridValue > m_waterChangeDiff || gridValue - texValue > m_waterChangeDiff)
			{
				m_liquidColorData[kd].a = gridValue;
				result = true;
			}
			kd++;
		}

		for (int x = 0; x < m_liquidW; x++, kd++)
		{
			texValue = m_liquidColorData[kd].a;
			gridValue = m_liquidGrid[m_liquidH - 1, x] < m_minWaterValue ? 0f : 1f;
			if (texValue - gridValue < m_waterChangeDiff && gridValue - texValue < m_waterChangeDiff)
				continue;
			m_liquidColorData[kd].a = gridValue;
			result = true;
		}

		if (result)
		{
			m_liquidTex.SetPixels(m_liquidColorData);
			m_liquidTex.Apply();
		}

		return result;
	}

	/// <summary>
	/// Waterfall alpha is liquid alpha times the waterfall mask, so a waterfall shows only where
	/// liquid is drawn. It depends on m_liquidColorData being current and returns true when any
	/// pixel changed.
	/// </summary>
	bool UpdateWaterfallTexture()
	{
		float texValue;
		float gridValue;
		int kd = 0;
		bool result = false;
		for (int y = 0; y < m_liquidH; y++)
		{
			for (int x = 0; x < m_liquidW; x++, kd++)
			{
				texValue = m_waterfallColorData[kd].a;
				gridValue = m_liquidColorData[kd].a * m_waterfallGrid[y, x];
				if (texValue - gridValue < m_waterChangeDiff && gridValue - texValue < m_waterChangeDiff)
					continue;
				m_waterfallColorData[kd].a = gridValue;
				result = true;
			}
		}
		if (result)
		{
			m_waterfallTex.SetPixels(m_waterfallColorData);
			m_waterfallTex.Apply();
		}

		return result;
	}

	/// <summary>
	/// Counts tile rows from the band's bottom upward until a row has an empty or non-blocking tile
	/// in columns 1 to m_areaW - 2. For example two fully solid bottom rows give 2.
	/// </summary>
	int GetBottomDeltaY()
	{
		int boundY = 0;
		for (int gy = m_areaH - 1; gy >= 0; gy--)
		{
			bool isWater = false;
			for (int gx = 1; gx < m_areaW - 1; gx++)
			{
				GridTile t = m_world.m_grid[gy + m_offsetY, gx];
				if (t == null || !t.BlockWater())
				{
					isWater = true;
					break;
				}
			}

			if (isWater)
				break;

			boundY++;
		}

		return boundY;
	}

	/// <summary>
	/// Clears every wet cell from the solid bottom rows plus the one cell row just above them, and
	/// returns the liquid removed. For example 20 cell rows and 2 solid tile rows clear cell rows
	/// 11 to 19, and 0 solid rows clear only the last cell row.
	/// </summary>
	public float DrainWaterAtBottom()
	{
		int boundY = GetBottomDeltaY();

		float res = 0f;
		for (int y = m_liquidH - m_pixelsDensityH * boundY - 1; y < m_liquidH; y++)
		{
			for (int x = 0; x < m_liquidW; x++)
			{
				if (m_liquidGrid[y, x] > 0f)
				{
					res += m_liquidGrid[y, x];
					m_liquidGrid[y, x] = 0f;
				}
			}
		}
		
		return res;
	}

	/// <summary>
	/// Adds 1 to every non-negative cell in the same rows DrainWaterAtBottom uses, and returns 1 if
	/// any cell got liquid, else 0.
	/// </summary>
	public float CreateWaterAtBottom()
	{
		int boundY = GetBottomDeltaY();

		float res = 0f;
		for (int y = m_liquidH - m_pixelsDensityH * boundY - 1; y < m_liquidH; y++)
		{
			for (int x = 0; x < m_liquidW; x++)
			{
				if (m_liquidGrid[y, x] >= 0f)
				{
					res = 1f;
					m_liquidGrid[y, x] += 1f;
				}
			}
		}

		return res;
	}

	/// <summary>
	/// Empties the 4×4 block of the tile under worldPos and returns the amount removed, or 0 when
	/// the tile lies outside the cell grid.
	/// </summary>
	public float DrainWater(Vector3 worldPos)
	{
		GridPos gridPos = new GridPos(worldPos);
		gridPos.y -= m_offsetY;

		float res = 0f;
		int liquidY = gridPos.y * m_pixelsDensityH;

		// The upper limit keeps the whole block inside the grid: liquidY may be at most m_liquidH
		// - 4.
		if (liquidY >= 0 && liquidY <= m_liquidH - m_pixelsDensityH)
		{
			int liquidX = (gridPos.x - 1) * m_pixelsDensityW;
			if (liquidX >= 0 && liquidX <= m_liquidW - m_pixelsDensityW)
			{
				for (int ly = 0; ly < m_pixelsDensityH; ly++)
				{
					int lydy = liquidY + ly;
					for (int lx = 0; lx < m_pixelsDensityW; lx++)
					{
						int lxdx = liquidX + lx;
						if (m_liquidGrid[lydy, lxdx] > 0f)
						{
							res += m_liquidGrid[lydy, lxdx];
							m_liquidGrid[lydy, lxdx] = 0f;
						}
					}
				}
			}
		}

		return res;
	}

	/// <summary>
	/// True when absolute tile row gy lies inside the band.
	/// </summary>
	public bool TestPositionHere(int gy)
	{
		int liquidY = gy - m_offsetY;
		if (liquidY >= 0 && gy < m_offsetY + m_areaH)
			return true;
		return false;
	}

	public Vector3 getLocalPosition(Vector3 worldPos)
	{
		worldPos.y += m_offsetY;
		return worldPos;
	}

	/// <summary>
	/// Without local, m_offsetY is added to y first. The cell column shifts x by half the inner
	/// width, so with 12 columns x = -5 maps to cell 0 and x = 0 to cell 20. The cell row is
	/// floor((0.5 - y) * 4), so y from 0.5 down to just above -0.5 covers cell rows 0 to 3. It
	/// returns true only for a cell at or above m_minWaterValue.
	/// </summary>
	public bool TestWaterAtPosition(Vector3 localPos, bool local = false)
	{
		if (!local)
			localPos = getLocalPosition(localPos);

		int liquidX = Mathf.FloorToInt((localPos.x + (m_areaW - 2) * 0.5f) * m_pixelsDensityW);
		if (liquidX >= 0 && liquidX < m_liquidW)
		{
			int liquidY = Mathf.FloorToInt((-localPos.y + 0.5f) * m_pixelsDensityH);
			if (liquidY >= 0 && liquidY < m_liquidH)
			{
				bool res = (m_liquidGrid[liquidY, liquidX] < m_minWaterValue) ? false : true;
				return res;
			}
		}

		return false;
	}

	/// <summary>
	/// A tile counts as open when the top-left cell of its block is non-negative; the other 15
	/// cells are not checked.
	/// </summary>
	public bool CanDistributeLiquid(int gx, int gy)
	{
		gy -= m_offsetY;
		int liquidY = gy * m_pixelsDensityH;
		if (liquidY >= 0 && liquidY <= m_liquidH - m_pixelsDensityH)
		{
			int liquidX = (gx - 1) * m_pixelsDensityW;
			if (liquidX >= 0 && liquidX <= m_liquidW - m_pixelsDensityW)
			{
				if (m_liquidGrid[liquidY, liquidX] >= 0f)
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Spreads distr evenly over the 16 cells of the tile's block, for example 3.2 adds 0.2 to
	/// each; callers check CanDistributeLiquid first.
	/// </summary>
	public void DoDistributeLiquid(int gx, int gy, float distr)
	{
		gy -= m_offsetY;
		distr /= m_pixelsDensityW * m_pixelsDensityH;

		int liquidY = gy * m_pixelsDensityH;
		if (liquidY >= 0 && liquidY <= m_liquidH - m_pixelsDensityH)
		{
			int liquidX = (gx - 1) * m_pixelsDensityW;
			if (liquidX >= 0 && liquidX <= m_liquidW - m_pixelsDensityW)
			{
				for (int ly = 0; ly < m_pixelsDensityH; ly++)
				{
					int lydy = liquidY + ly;
					for (int lx = 0; lx < m_pixelsDensityW; lx++)
					{
						int lxdx = liquidX + lx;
						m_liquidGrid[lydy, lxdx] += distr;
					}
				}
			}
		}
	}

	/// <summary>
	/// Sums the liquid in a tile's block, counting blocked cells as 0; a full block holds 16.
	/// </summary>
	public float GetWaterAmount(int gx, int gy)
	{
		gy -= m_offsetY;

		float res = 0f;
		int liquidY = gy * m_pixelsDensityH;
		if (liquidY >= 0 && liquidY <= m_liquidH - m_pixelsDensityH)
		{
			int liquidX = (gx - 1) * m_pixelsDensityW;
			if (liquidX >= 0 && liquidX <= m_liquidW - m_pixelsDensityW)
			{
				for (int ly = 0; ly < m_pixelsDensityH; ly++)
				{
					int lydy = liquidY + ly;
					for (int lx = 0; lx < m_pixelsDensityW; lx++)
					{
						int lxdx = liquidX + lx;

						res += Mathf.Max(0f, m_liquidGrid[lydy, lxdx]);
					}
				}
			}
		}

		return res;

	}

	/// <summary>
	/// Opens the tile at absolute (gx, gy) unless its liquid tile is 58: its cells become empty,
	/// and it is marked reached so UpdateLiquidPath can open connected tiles to the left, right and
	/// below. It returns true when the left, upper and right neighbours together hold more than 4
	/// units. The outer columns, and any call before StartWater succeeds, return false.
	/// </summary>
	public bool CreateAir(int gx, int gy, SetTileFX setTileFX)
	{
		if (!m_haveWater || gx <= 0 || gx >= m_areaW - 1) return false;

		int ly = gy - m_offsetY;

		LevelData levelData = g_AllLevels.GetSelLevel();
		LevelLayer liquidLayer = levelData.GetLiquidLayer();

		if (liquidLayer.m_tiles[gy, gx] != 58)
		{
			int liquidY = ly * m_pixelsDensityH;
			int liquidX = (gx - 1) * m_pixelsDensityW;

			for (int y = 0; y < m_pixelsDensityH; y++)
			{
				int lydy = liquidY + y;
				for (int x = 0; x < m_pixelsDensityW; x++)
				{
					int lxdx = liquidX + x;
					m_liquidGrid[lydy, lxdx] = 0f;
				}
			}

			m_liquidPath[ly, gx] = 0f;

			UpdateLiquidPath(gx, ly);

			float drop = GetWaterAmount(gx - 1, gy) + GetWaterAmount(gx, gy - 1) + GetWaterAmount(gx + 1, gy);

			return drop > 4f ? true : false;
		}
		return false;
	}

	/// <summary>
	/// Blocks the tile at (gx, gy), sets all its cells to -1 and collects the liquid they held.
	/// That amount is split evenly among open neighbours in an order set by setTileFX: Fall goes
	/// below, left and right; PushRight goes right, below and above; PushLeft goes left, below and
	/// above. When none of those is open, it all goes to the opposite side if that is open. For
	/// other setTileFX values it is not placed anywhere. It returns true when more than 4 units
	/// were displaced.
	/// </summary>
	public bool RemoveAir(int gx, int gy, SetTileFX setTileFX)
	{
		int ly = gy - m_offsetY;

		if (!m_haveWater || gx <= 0 || gx >= m_areaW - 1) return false;

		int liquidY = ly * m_pixelsDensityH;
		int liquidX = (gx - 1) * m_pixelsDensityW;

		float rev = 0f;
		for (int y = 0; y < m_pixelsDensityH; y++)
		{
			int lydy = liquidY + y;
			for (int x = 0; x < m_pixelsDensityW; x++)
			{
				int lxdx = liquidX + x;
				if (m_liquidGrid[lydy, lxdx] > 0f)
				{
					rev += m_liquidGrid[lydy, lxdx];
				}
				m_liquidGrid[lydy, lxdx] = -1f;
			}
		}
		m_liquidPath[ly, gx] = -1;

		if (rev > 0f)
		{
			if (setTileFX == SetTileFX.Fall)
			{
				int num = 0;
				bool dn = CanDistributeLiquid(gx, gy + 1);
				bool ln = CanDistributeLiquid(gx - 1, gy);
				bool rn = CanDistributeLiquid(gx + 1, gy);
				num += dn ? 1 : 0;
				num += ln ? 1 : 0;
				num += rn ? 1 : 0;
				if (num > 0)
				{
					// For example 6 units split between two open tiles give 3 each, which
					// DoDistributeLiquid turns into 3/16 per cell.
					rev /= num;
					if (dn)
						DoDistributeLiquid(gx, gy + 1, rev);
					if (ln)
						DoDistributeLiquid(gx - 1, gy, rev);
					if (rn)
						DoDistributeLiquid(gx + 1, gy, rev);
				}
				else
				{
					if (CanDistributeLiquid(gx, gy - 1))
						DoDistributeLiquid(gx, gy - 1, rev);
				}
			}
			else if (setTileFX == SetTileFX.PushRight)
			{
				int num = 0;
				bool rn = CanDistributeLiquid(gx + 1, gy);
				bool dn = CanDistributeLiquid(gx, gy + 1);
				bool un = CanDistributeLiquid(gx, gy - 1);
				num += rn ? 1 : 0;
				num += dn ? 1 : 0;
				num += un ? 1 : 0;
				if (num > 0)
				{
					rev /= num;
					if (rn)
						DoDistributeLiquid(gx + 1, gy, rev);
					if (dn)
						DoDistributeLiquid(gx, gy + 1, rev);
					if (un)
						DoDistributeLiquid(gx, gy - 1, rev);
				}
				else
				{
					if (CanDistributeLiquid(gx - 1, gy))
						DoDistributeLiquid(gx - 1, gy, rev);
				}
			}
			else if (setTileFX == SetTileFX.PushLeft)
			{
				int num = 0;
				bool ln = CanDistributeLiquid(gx - 1, gy);
				bool dn = CanDistributeLiquid(gx, gy + 1);
				bool un = CanDistributeLiquid(gx, gy - 1);
				num += ln ? 1 : 0;
				num += dn ? 1 : 0;
				num += un ? 1 : 0;
				if (num > 0)
				{
					rev /= num;
					if (ln)
						DoDistributeLiquid(gx - 1, gy, rev);
					if (dn)
						DoDistributeLiquid(gx, gy + 1, rev);
					if (un)
						DoDistributeLiquid(gx, gy - 1, rev);
				}
				else
				{
					if (CanDistributeLiquid(gx + 1, gy))
						DoDistributeLiquid(gx + 1, gy, rev);
				}
			}
		}

		return rev > 4f ? true : false;
	}

	/// <summary>
	/// Recursive flood fill over band tiles (gy relative to the band) that marks reached tiles with
	/// 0 in m_liquidPath. It moves left, right and down, never up, so only tiles reachable from
	/// above get opened. Outer columns and blocking tiles in band rows 2 and below stop it; rows 0
	/// and 1 skip the blocking test. A tile reached for the first time has its negative cells reset
	/// to empty unless its liquid tile is 58.
	/// </summary>
	void UpdateLiquidPath(int gx, int gy)
	{
		LevelData levelData = g_AllLevels.GetSelLevel();
		LevelLayer liquidLayer = levelData.GetLiquidLayer();
		LevelLayer sceneryLayer = levelData.GetSceneryLayer();

		if (gx == 0 || gx == m_areaW - 1)
			return;
		if (gy > 1 && gy + m_offsetY < sceneryLayer.m_height && m_world.m_grid[gy + m_offsetY, gx] != null && m_world.m_grid[gy + m_offsetY, gx].BlockWater() && liquidLayer.m_tiles[gy + m_offsetY, gx] != 80)
			return;

		if (m_liquidPath[gy, gx] != 0f)
		{
			m_liquidPath[gy, gx] = 0f;
			if (liquidLayer.m_tiles[gy + m_offsetY, gx] != 58)
			{
				int liquidY = gy * m_pixelsDensityH;
				int liquidX = (gx - 1) * m_pixelsDensityW;
				for (int y = 0; y < m_pixelsDensityH; y++)
				{
					int lydy = liquidY + y;
					for (int x = 0; x < m_pixelsDensityW; x++)
					{
						int lxdx = liquidX + x;
						if (m_liquidGrid[lydy, lxdx] < 0f)
							m_liquidGrid[lydy, lxdx] = 0f;
					}
				}
			}
		}

		if (gx > 1)
		{
			if (m_liquidPath[gy, gx - 1] != 0)
			{
				UpdateLiquidPath(gx - 1, gy);
			}
		}
		if (gx < m_areaW - 2)
		{
			if (m_liquidPath[gy, gx + 1] != 0)
			{
				UpdateLiquidPath(gx + 1, gy);
			}
		}
		if (gy < m_areaH - 1)
		{
			if (m_liquidPath[gy + 1, gx] != 0)
			{
				UpdateLiquidPath(gx, gy + 1);
			}
		}
	}

	/// <summary>
	/// Runs three passes per frame over the cell grid: gravity, horizontal levelling and upward
	/// pressure.
	/// </summary>
	void SimulateWater()
	{
		// Gravity runs bottom to top, and each open cell below 1 pulls what fits from the cell
		// above. For example 0.3 below 0.5 has room 0.7, so 0.5 moves down, leaving 0.8 and 0.
		for (int i = m_liquidH - 1; i > 0; i--)
		{
			for (int j = 0; j < m_liquidW; j++)
			{
				if (m_liquidGrid[i, j] >= 0f && m_liquidGrid[i, j] < 1f && m_liquidGrid[i - 1, j] > 0f)
				{
					float currDepth = Mathf.Max(1.0f - m_liquidGrid[i, j], m_smallValue);
					float flow = Mathf.Min(currDepth, m_liquidGrid[i - 1, j]);
					m_liquidGrid[i - 1, j] -= flow;
					m_liquidGrid[i, j] += flow;
				}
			}
		}

		// vertical[j] is the liquid stacked in column j from the last dry or blocked cell down to
		// the current row; horizontal holds the levelling weights.
		float[] vertical = new float[m_liquidW];
		float[] horizontal = new float[m_liquidW];

		for (int j = 0; j < m_liquidW; j++)
		{
			vertical[j] = 0f;
		}

		for (int i = 0; i < m_liquidH; i++)
		{
			for (int j = 0; j < m_liquidW; j++)
			{
				// Non-positive cells reset the column stack, and specks below m_smallValue are
				// zeroed.
				if (m_liquidGrid[i, j] <= 0f)
				{
					vertical[j] = 0f;
				}
				else if (m_liquidGrid[i, j] >= m_smallValue)
				{
					vertical[j] += m_liquidGrid[i, j];
				}
				else
				{
					vertical[j] = m_liquidGrid[i, j] = 0f;
				}
			}

			for (int j = 0; j < m_liquidW; j++)
			{
				if (m_liquidGrid[i, j] < m_smallValue)
					continue;
				// A run starts at a wet cell j and extends right over positive cells, then takes
				// one more open cell at each end so liquid can spill sideways.
				int r = j + 1;
				for (; r < m_liquidW && m_liquidGrid[i, r] > 0f; r++) ;
				--r;
				if (j > 0 && m_liquidGrid[i, j - 1] >= 0f)
					--j;
				if (r < m_liquidW - 1 && m_liquidGrid[i, r + 1] >= 0f)
					++r;

				float sum = 0;
				float sum1 = 0;
				int width;
				for (width = j; width <= r; width++)
				{
					horizontal[width] = vertical[width];
					sum += vertical[width];
					sum1 += m_liquidGrid[i, width];
				}

				width = r - j + 1;

				if (sum1 < width * m_smallValue)
				{
					for (int jj = j; jj <= r; jj++)
					{
						m_liquidGrid[i, jj] = m_smallValue;
					}
				}
				else
				{
					// Weights are the columns' stack shares, inverted and renormalised, so shorter
					// stacks get more of the row's liquid. For example stacks 3 and 1 give shares
					// 0.75 and 0.25, inverted to 0.25 and 0.75, so a row total of 1.2 becomes 0.3
					// and 0.9.
					float invSum = 1f / sum;
					for (int jj = j; jj <= r; jj++)
					{
						horizontal[jj] *= invSum;
					}

					sum = 0f;
					for (int jj = j; jj <= r; jj++)
					{
						// A one-cell run keeps a weight of 1, since its inverted weight would be 0
						// and leave nothing to renormalise.
						horizontal[jj] = width > 1 ? 1f - horizontal[jj] : 1f;
						sum += horizontal[jj];
					}

					invSum = 1f / sum;
					for (int jj = j; jj <= r; jj++)
					{
						horizontal[jj] *= invSum;
					}

					for (int jj = j; jj <= r; jj++)
					{
						m_liquidGrid[i, jj] = Mathf.Max(m_smallValue, sum1 * horizontal[jj]);
					}
				}

				// Resuming after r keeps the cells of a run from being levelled twice in one row.
				j = r;
			}
		}

		// Excess above 1 moves up into the cell above when that cell is open; for example 1.3
		// becomes 1 and adds 0.3 above. Going bottom to top lets excess climb several rows in one
		// frame.
		for (int i = m_liquidH - 1; i > 0; i--)
		{
			for (int j = 0; j < m_liquidW; j++)
			{
				if (m_liquidGrid[i, j] > 1f && m_liquidGrid[i - 1, j] >= 0f)
				{
					float press = m_liquidGrid[i, j] - 1f;
					if (press > 0.00004f)
					{
						m_liquidGrid[i, j] -= press;
						m_liquidGrid[i - 1, j] += press;
					}
				}
			}
		}
	}

	void Update()
	{
		// Nothing runs while off screen, before StartWater succeeds, or while time is paused.
		if (!m_isOnScreen || !m_haveWater || Time.timeScale == 0) return;

		SimulateWater();

		if (m_liquidPlanes.Length > 0)
		{
			// In boss levels color, position and scale move toward the boss targets during a fight
			// and back to the originals otherwise, through g_Misc helpers called with 4f.
			if (m_world.m_isBossLevel)
			{
				if (m_liquidPlaneBossColor != null && m_liquidPlaneOriginalColor != null && m_liquidPlaneOriginalColor.Length == m_liquidPlaneBossColor.Length)
				{
					for (int i = 0; i < m_liquidPlanes.Length; i++)
					{
						m_liquidPlanes[i].material.SetColor("_Color", g_Misc.InterpolColorWithTime(m_liquidPlanes[i].material.GetColor("_Color"), !m_world.m_inBossFight ? m_liquidPlaneOriginalColor[i] : m_liquidPlaneBossColor[i], 4f));
					}
				}

				float localx;
				if (m_liquidPlaneBossDeltaPos != null && m_liquidPlaneBossDeltaPos.Length > 0)
				{
					for (int i = 0; i < m_liquidPlanes.Length; i++)
					{
						m_liquidPlanes[i].transform.position = g_Misc.InterpolVector3WithTime(m_liquidPlanes[i].transform.position, !m_world.m_inBossFight ? m_liquidPlaneBossOriginalPos[i] : m_liquidPlaneBossDeltaPos[i] + m_liquidPlaneBossOriginalPos[i], 4f, out localx);
					}
				}

				if (m_liquidPlaneBossDeltaScale != null && m_liquidPlaneBossDeltaScale.Length > 0)
				{
					for (int i = 0; i < m_liquidPlanes.Length; i++)
					{
						m_liquidPlanes[i].transform.localScale = g_Misc.InterpolVector3WithTime(m_liquidPlanes[i].transform.localScale, !m_world.m_inBossFight ? m_liquidPlaneBossOriginalScale[i] : m_liquidPlaneBossDeltaScale[i] + m_liquidPlaneBossOriginalScale[i], 4f, out localx);
					}
				}
			}

			// The main texture scrolls in x and wobbles in y with a 0.025 sine; the bubble texture
			// does the reverse with a 0.02 sine, and each offset is kept in (-1, 1) with % 1.
			Vector2 mainTextureOffset = new Vector2(Time.time * m_texAnimMain.x % 1, 0.025f * Mathf.Sin(Time.time * m_texAnimMain.y) % 1);
			Vector2 bubbleTextureOffset = new Vector2(0.02f * Mathf.Sin(Time.time * m_texAnimBubb.x) % 1, Time.time * m_texAnimBubb.y % 1);
			foreach (Renderer r in m_liquidPlanes)
			{
				r.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", mainTextureOffset);
				r.GetComponent<Renderer>().material.SetTextureOffset("_BubbleTex", bubbleTextureOffset);
			}


			bool texChanged = UpdateLiquidTexture();
			if (m_waterfallPlanes != null && m_waterfallPlanes.Length > 0)
			{
				Vector2 waterfallTextureOffset = new Vector2(Time.time * m_texAnimWaterfall.x % 1, Time.time * -m_texAnimWaterfall.y % 1);
				foreach (Renderer r in m_waterfallPlanes)
				{
					r.GetComponent<Renderer>().material.SetTextureOffset("_MainTex", waterfallTextureOffset);
				}

				// The && means the waterfall texture is rebuilt only on frames when the liquid
				// texture changed.
				bool waterfallChanged = texChanged && UpdateWaterfallTexture();

				// A change restarts a full pass of m_areaH row scans; after the water settles each
				// row is scanned once more, then scanning stops.
				if (waterfallChanged)
				{
					m_waterfallLineCount = m_areaH;
				}
				else if (m_waterfallLineCount > 0)
				{
					--m_waterfallLineCount;
					LevelData levelData = g_AllLevels.GetSelLevel();
					LevelLayer waterfallLayer = levelData.GetWaterfallLayer();
					if (waterfallLayer != null)
					{
						if (m_waterfallTopFX != null)
						{
							int ly = m_waterfallLineTrace;
							int gy = m_offsetY + ly;
							for (int lx = 0; lx < m_areaW - 2; lx++)
							{
								bool createFx = false;
								Vector3 localPos = Vector3.zero;
								// A top effect goes on the first tile of a waterfall, a tile with
								// 16 whose upper neighbour is not 16 and that holds water; gy > 0
								// keeps the upper lookup in range.
								if (gy > 0)
								{
									if (waterfallLayer.m_tiles[gy, lx + 1] == 16 && waterfallLayer.m_tiles[gy - 1, lx + 1] != 16)
									{
										GridPos gp = new GridPos(lx + 1, gy);
										localPos = gp.GridToVector3();
										if (TestWaterAtPosition(localPos, false))
										{
											createFx = true;
										}
									}
								}

								if (createFx)
								{
									if (m_waterfallGridTopFX[ly, lx] == null)
									{
										m_waterfallGridTopFX[ly, lx] = (Instantiate(m_waterfallTopFX, new Vector3(localPos.x, localPos.y + 0.5f, -0.5f), m_waterfallTopFX.rotation) as Transform);
										m_waterfallGridTopFX[ly, lx].parent = m_world.m_sceneryRoot.transform;
										// Every spawned effect is registered with OptimizerAdd and
										// unregistered with OptimizerDel before being destroyed,
										// so the two calls stay paired.
										m_world.OptimizerAdd(m_waterfallGridTopFX[ly, lx].gameObject);
									}
								}
								else
								{
									if (m_waterfallGridTopFX[ly, lx] != null)
									{
										m_world.OptimizerDel(m_waterfallGridTopFX[ly, lx].gameObject);
										Destroy(m_waterfallGridTopFX[ly, lx].gameObject);
										m_waterfallGridTopFX[ly, lx] = null;
									}
								}
							}
						}

						if (m_waterfallBottomFX != null)
						{
							int ly = m_waterfallLineTrace;
							int gy = m_offsetY + ly;
							for (int lx = 0; lx < m_areaW - 2; lx++)
							{
								bool createFx = false;
								Vector3 localPos = Vector3.zero;
								if (waterfallLayer.m_tiles[gy, lx + 1] == 16)
								{
									GridPos gp = new GridPos(lx + 1, gy);
									localPos = gp.GridToVector3();
									// A bottom effect goes on a waterfall tile that holds water
									// while the position one unit below does not.
									if (TestWaterAtPosition(localPos, false) && !TestWaterAtPosition(localPos + new Vector3(0f, -1f, 0f), false))
									{
										createFx = true;
									}
								}

								if (createFx)
								{
									if (m_waterfallGridBottomFX[ly, lx] == null)
									{
										m_waterfallGridBottomFX[ly, lx] = (Instantiate(m_waterfallBottomFX, new Vector3(localPos.x, localPos.y - 0.5f, -0.75f), m_waterfallBottomFX.rotation) as Transform);
										m_waterfallGridBottomFX[ly, lx].parent = m_world.m_sceneryRoot.transform;
										m_world.OptimizerAdd(m_waterfallGridBottomFX[ly, lx].gameObject);
									}
								}
								else
								{
									if (m_waterfallGridBottomFX[ly, lx] != null)
									{
										m_world.OptimizerDel(m_waterfallGridBottomFX[ly, lx].gameObject);
										Destroy(m_waterfallGridBottomFX[ly, lx].gameObject);
										m_waterfallGridBottomFX[ly, lx] = null;
									}
								}
							}
						}

						m_waterfallLineTrace++;
						if (m_waterfallLineTrace >= m_areaH)
							m_waterfallLineTrace = 0;
					}
				}
			}
		}
	}

}
