/*
 * A grid of integer tile ids for one named map layer, stored as m_tiles[row, column]. It is built
 * empty, by stacking parts of the same layer, or from an XML node holding either CSV text or one
 * tile element per cell. GetCopy can mirror the grid left to right, swapping paired ids on the
 * scenery and ia layers. GetTile returns -1 for positions off the grid.
 */
using System;
using System.Collections.Generic;

public class LevelLayer
{
	public String m_name;
	public int[,] m_tiles;
	public int m_width;	// In tiles
	public int m_height; // In tiles
	
	public LevelLayer()
	{
	}

	public LevelLayer(List<LevelLayer> levelLayerParts)
	{
		int numRows = 0;
		
		string name = null;
		List<int[]> rows = new List<int[]>();
		
		foreach (LevelLayer pr in levelLayerParts)
		{
			// Null parts are skipped. The first part whose name differs from the first name stops
			// the merge with an error, but the rows already gathered are kept.
			if (pr == null)
				continue;
			
			if (name == null)
				name = pr.m_name;
			else
				if (name != pr.m_name)
			{
				UnityEngine.Debug.LogError("Level Load error: Different layer merge!");
				break;
			}
			
			// Width comes from the last merged part while heights add up, so parts of 3 and 2 rows
			// give a 5-row layer.
			m_width = pr.m_width;
			numRows += pr.m_height;
			
			for (int j = 0; j < pr.m_height; j++)
			{
				int[] row = new int[pr.m_width];
				
				for (int i = 0; i < pr.m_width; i++)
				{
					row[i] = pr.m_tiles[j, i];
				}
				
				rows.Add(row);
			}
		}
		
		m_height = numRows;
		m_name = name;
		
		// and copy back down
		m_tiles = new int[m_height, m_width];
		
		for (int y = 0; y < m_height; y++)
		{
			for (int x = 0; x < m_width; x++)
			{
				m_tiles[y, x] = rows[y][x];
			}
		}
	}

	public LevelLayer(XMLNode xmlNode, int worldNum, int levelNum)
	{
		m_width = int.Parse(xmlNode.GetValue("@width"));
		m_height = int.Parse(xmlNode.GetValue("@height"));
		m_name = xmlNode.GetValue("@name");
		
		m_tiles = new int[m_height, m_width];
		
		XMLNode data = xmlNode.GetNode("data>0");
		if (data.GetValue("@encoding") == "csv")
		{
			// Line breaks and tabs are stripped, and a trailing comma is added so the last value
			// is cut the same way as the others; for example, "1,2" becomes "1,2,".
			string csvText = (data.GetValue("_text").Trim().Replace("\n", string.Empty).Replace("\r", string.Empty).Replace("\t", string.Empty) + ",");
			int a = 0;
			int c = 0;
			for (int j = 0; j < m_height; j++)
			{
				for (int q = 0; q < m_width; q++)
				{
					while (csvText[c] != ',') c++;
					// a marks the start of the current value and c the comma that ends it; both
					// then move past that comma.
					string cutText = csvText.Substring(a, c - a);
					c++;
					a = c;
					m_tiles[j, q] = int.Parse(cutText);
				}
			}
		}
		else
		{
			XMLNodeList xmlTiles = xmlNode.GetNodeList("data>0>tile");
			int num = 0;
			for (int y = 0; y < m_height; y++)
			{
				for (int x = 0; x < m_width; x++)
				{
					// Tile elements are consumed in row-major order, one per cell.
					string value = ((XMLNode)xmlTiles[num++]).GetValue("@gid");
					int result;
					// A gid that does not parse stores 0 and logs the world, level, layer and cell
					// where it occurred.
					if (int.TryParse(value, out result))
					{
						m_tiles[y, x] = result;
					}
					else
					{
						m_tiles[y, x] = 0;
						UnityEngine.Debug.LogWarning("World " + worldNum + ", Level " + levelNum + ": Could not parse value \"" + value + "\" at layer " + m_name + ", position (" + x + ", " + y + ")");
					}
				}
			}
		}
	}
	
	public LevelLayer GetCopy(bool inverted = false)
	{
		LevelLayer newLevelLayer = new LevelLayer();
		
		newLevelLayer.m_name = m_name;
		newLevelLayer.m_width = m_width;
		newLevelLayer.m_height = m_height;
		newLevelLayer.m_tiles = new int[m_height, m_width];
		
		if (!inverted)
		{
			for (int j = 0; j < m_height; j++)
			{
				for (int i = 0; i < m_width; i++)
				{
					newLevelLayer.m_tiles[j, i] = m_tiles[j, i];
				}
			}
		}
		else
		{
			for (int j = 0; j < m_height; j++)
			{
				// Column i is written to column o = width - 1 - i, so in a 10-wide layer column 2
				// lands in column 7.
				for (int i = 0, o = m_width - 1; i < m_width; i++, o--)
				{
					if (m_name == "scenery" && m_tiles[j, i] == 66)  // 0001-1 -> 0011-1
					{
						newLevelLayer.m_tiles[j, o] = 68;
					}
					else if (m_name == "scenery" && m_tiles[j, i] == 68)  // 0011-1 -> 0001-1
					{
						newLevelLayer.m_tiles[j, o] = 66;
					}
					else if (m_name == "ia" && m_tiles[j, i] == 47)  // bounce fash fwd right
					{
						newLevelLayer.m_tiles[j, o] = 48;
						
					}
					else if (m_name == "ia" && m_tiles[j, i] == 48)  // bounce fash fwd left
					{
						newLevelLayer.m_tiles[j, o] = 47;
					}
					else if (m_name == "ia" && m_tiles[j, i] == 32)  // mini switch left
					{
						newLevelLayer.m_tiles[j, o] = 40;
					}
					else if (m_name == "ia" && m_tiles[j, i] == 40)  // mini switch right
					{
						newLevelLayer.m_tiles[j, o] = 32;
					}
					else
					{
						newLevelLayer.m_tiles[j, o] = m_tiles[j, i];
					}
				}
			}
		}
		
		return newLevelLayer;
	}
	
	public int GetTile(int x, int y)
	{
		// Bounds come from the array itself rather than from m_width and m_height.
		if (y >= 0 && y < m_tiles.GetLength(0) && x >= 0 && x < m_tiles.GetLength(1))
		{
			return m_tiles[y, x];
		}
		else
		{
			return -1;
		}
	}
}
