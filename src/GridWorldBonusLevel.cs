/*
 * Sets up the bonus stage. It switches the game mode and selected level data, then sizes the grid
 * from the scenery layer. Every entity tile under an ia value of 80 is cleared, and up to two of
 * those cells, chosen at random, receive entity values 82 and 61.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GridWorldBonusLevel : GridWorld
{
    protected override void SelectCurrentLevel()
    {
        m_keysCounter = 1;
        g_Globals.m_gadget = Gadget.None;

        g_AllLevels.SetGameMode(GameMode.BonusStage);
        g_AllLevels.SetSelLevelData(g_AllLevels.m_bonusLevel);
        LevelData levelData = g_AllLevels.GetSelLevel();
        // Returning here leaves m_grid and m_playerSuit unset for this level.
        if (levelData == null) { Console.LogError("LEVEL DATA IS MISSING!"); return; }

        LevelLayer scenery = levelData.GetSceneryLayer();
        LevelLayer respawn = levelData.GetRespawnLayer();
        LevelLayer ia = levelData.GetIALayer();
        LevelLayer entities = levelData.GetEntitiesLayer();

        // Tile arrays are indexed [y, x], so dimension 1 is the width and dimension 0 the height.
        m_gridW = scenery.m_tiles.GetLength(1);
        m_gridH = scenery.m_tiles.GetLength(0);
        m_grid = new GridTile[m_gridH, m_gridW];

        List<GridPos> cousinList = new List<GridPos>();
        for (int y = 0; y < m_gridH; y++)
        {
            for (int x = 0; x < m_gridW; x++)
            {
                if (ia.m_tiles[y, x] == 80)
                {
                    cousinList.Add(new GridPos(x, y));
                    entities.m_tiles[y, x] = 0;
                }
            }
        }

        // Removing each picked position keeps the second pick on a different cell; with only one
        // marked cell, only 82 is placed.
        if (cousinList.Count > 0)
        {
            int r = UnityEngine.Random.Range(0, cousinList.Count);
            entities.m_tiles[cousinList[r].y, cousinList[r].x] = 82;
            cousinList.RemoveAt(r);
        }

        if (cousinList.Count > 0)
        {
            int r = UnityEngine.Random.Range(0, cousinList.Count);
            entities.m_tiles[cousinList[r].y, cousinList[r].x] = 61;
            cousinList.RemoveAt(r);
        }

        m_playerSuit = ((GameObject)Resources.Load("Suits/PlayerNone")).transform;
    }
}
