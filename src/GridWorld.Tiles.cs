/*
 * Defines the cell-based level tiles and how grid cells map to world positions. Each GridTile
 * registers itself in its GridWorld through SetTile and GetTile. It builds its visual in
 * CreateSolid from the prefab its subclass returns. On Destroy it frees its cell, queues its bonus
 * and, when flagged, enlists itself for Respawn. Subclasses mostly swap prefabs and answer the
 * capability queries CanDig, CanPush, CanDie and BlockWater. GridTileMovable adds per-tick motion:
 * a move or fall first reserves the target cell with a GridTileTemp, animates the visual there,
 * then commits the new grid position, wrapping horizontal moves around the grid width.
 */
using System;
using UnityEngine;

public struct GridPos
{
    public int x;
    public int y;

    public GridPos (int gx, int gy)
    {
        x = gx;
        y = gy;
    }

    /// <summary>
    /// Grid x is the rounded world x shifted by 4, and grid y is the negated rounded world y, so
    /// rows grow downward. For example, world (-4.3, -2.6) rounds to (-4, -3) and becomes cell (0,
    /// 3).
    /// </summary>
    public GridPos (Vector3 worldPos)
    {
        x = Mathf.RoundToInt(worldPos.x)+4;
        y = -Mathf.RoundToInt(worldPos.y);
    }

    /// <summary>
    /// Inverse of the world constructor: cell (0, 3) maps back to (-4, -3). Fractional world input
    /// does not survive a round trip because the constructor rounds.
    /// </summary>
    public Vector2 GridToVector2 ()
    {
        return new Vector2(x - 4, -y);
    }

    public Vector3 GridToVector3 ()
    {
        return new Vector3(x - 4, -y, 0);
    }

    public bool IsEqual (GridPos other)
    {
        return x == other.x && y == other.y;
    }
}

public class GridTile
{
    /// <summary>
    /// Bit flags combined in m_flags; each constant occupies its own bit, so several can be set at
    /// once.
    /// </summary>
    public const uint FLAG_RESPAWN = 0x00000001;
    public const uint FLAG_BOSS = 0x00000002;
    public const uint FLAG_DISABLE_VISUAL = 0x00000004;
    public const uint FLAG_BONUS_IS_ORB = 0x00000008;
    public const uint FLAG_PILLAR = 0x00000010;

    public GridWorld m_world;
    public GridPos m_gridPos = new GridPos(0, 0);
    /// <summary>
    /// Home cell captured at construction; Respawn compares against it and moves the tile back
    /// there.
    /// </summary>
    private GridPos m_originalGridPos;
    public Transform m_cube;
    public Transform m_tile;
    public Transform m_bonusPrefab;
    public bool m_alive = true;
    /// <summary>
    /// Star count handed to the NewBonus that Destroy queues together with m_bonusPrefab.
    /// </summary>
    public int m_bonusStarNum = -1;
    public uint m_flags;

    public GridTile (GridWorld world, GridPos gridPos)
    {
        m_world = world;
        m_gridPos = gridPos;
        m_originalGridPos = m_gridPos;
    }

    /// <summary>
    /// Marks the tile dead and frees its cell only if the world still maps that cell to this tile,
    /// so a tile that has since replaced it there is left alone. m_tile is parented under m_cube by
    /// CreateSolid, so destroying the cube's GameObject takes the tile visual with it.
    /// </summary>
    public virtual void Destroy ()
    {
        m_alive = false;

        if (m_world.GetTile(m_gridPos) == this)
        {
            m_world.SetTile(null, m_gridPos, SetTileFX.None);
        }

        if (m_cube != null)
        {
            // The cube leaves the world's optimizer before it is destroyed; Respawn adds a rebuilt
            // cube back through OptimizerAdd.
            m_world.OptimizerDel(m_cube.gameObject);

            UnityEngine.Object.Destroy(m_cube.gameObject);
            m_cube = null;
        }

        if (m_bonusPrefab != null)
        {
            // The bonus spawns at this tile's world position. The prefab is then cleared, so a
            // second Destroy cannot queue it again.
            m_world.m_newBonuses.Add(new NewBonus(m_bonusPrefab, m_bonusStarNum, m_gridPos.GridToVector3(), (m_flags & FLAG_BONUS_IS_ORB) != 0));
            m_bonusPrefab = null;
        }

        // Tiles flagged for respawn put themselves on the world's respawn list.
        if ((m_flags & FLAG_RESPAWN) != 0)
        {
            m_world.AddToRespawnListTiles(this);
        }
    }

    /// <summary>
    /// Does nothing unless FLAG_RESPAWN is set and the tile is either dead or away from its home
    /// cell. It vacates its current cell, destroys whatever now occupies the home cell, drops its
    /// old visuals and reinserts itself at home.
    /// </summary>
    public virtual void Respawn ()
    {
        if ((m_flags & FLAG_RESPAWN) != 0)
        {
            if (m_alive == false || m_gridPos.x != m_originalGridPos.x || m_gridPos.y != m_originalGridPos.y)
            {
                m_alive = true;

                if (m_cube != null)
                {
                    m_world.OptimizerDel(m_cube.gameObject);
                }

                if (m_world.GetTile(m_gridPos) == this)
                {
                    m_world.SetTile(null, m_gridPos, SetTileFX.None);
                }

                m_gridPos = m_originalGridPos;

                // Anything sitting on the home cell, including another tile that moved in, is
                // destroyed to make room.
                GridTile t = m_world.GetTile(m_gridPos);
                if (t != null)
                {
                    t.Destroy();
                }

                if (m_tile != null)
                {
                    UnityEngine.Object.Destroy(m_tile.gameObject);
                    m_tile = null;
                }

                if (m_cube != null)
                {
                    UnityEngine.Object.Destroy(m_cube.gameObject);
                    m_cube = null;
                }

                m_world.SetTile(this, m_gridPos, SetTileFX.None);        

                // m_cube was nulled just above, so OptimizerAdd runs only if SetTile rebuilt the
                // visual.
                if (m_cube != null)
                {
                    m_world.OptimizerAdd(m_cube.gameObject);
                }

                if (m_world.m_spawnPlayerFX != null)
                {
                    // The spawn effect is placed one unit toward negative z from the cell and
                    // removed after 5 seconds.
                    Transform vis = (Transform)UnityEngine.Object.Instantiate(m_world.m_spawnPlayerFX, m_gridPos.GridToVector3() + new Vector3(0, 0, -1), Quaternion.identity);
                    GameObject.Destroy(vis.gameObject, 5);
                }
            }
        }
    }

    public virtual void Update ()
    {
    }

    public virtual Transform GetCubePrefab ()
    {
        return m_world.m_cubeStatic;
    }

    public virtual Transform GetTilePrefab ()
    {
        return m_world.m_tileStatic;
    }

    public virtual bool RotatedVisual ()
    {
        return true;
    }

    public virtual bool IsOkToRestart ()
    {
        return true;
    }

    /// <summary>
    /// Instantiates the cube and its tile child only once; later calls just re-place the cube at
    /// its cell. With no cube prefab, nothing is created.
    /// </summary>
    public virtual void CreateSolid ()
    {
        Transform cubePrefab = GetCubePrefab();

        if (m_cube == null && cubePrefab != null)
        {
            m_cube = (Transform)UnityEngine.Object.Instantiate(cubePrefab);
            m_cube.position = Vector3.zero;

            Transform tilePrefab = GetTilePrefab();
            if (tilePrefab != null)
            {
                m_tile = (Transform)UnityEngine.Object.Instantiate(tilePrefab);
                m_tile.gameObject.isStatic = m_cube.gameObject.isStatic;
                m_tile.position = Vector3.zero;
                m_tile.name = "Tile";

                // Parenting makes the tile follow the cube and be removed with it.
                m_tile.parent = m_cube;

                Vector3 eu = tilePrefab.localRotation.eulerAngles;
                Vector3 neweu = new Vector3(0, RotatedVisual() ? 90 : 0, 0);

                // Only the y angle varies. Random.Range(0, 4) with ints yields 0 to 3, so a
                // rotated tile gets 0, 90, 180 or 270 degrees added to the prefab's own yaw; with
                // RotatedVisual false, the prefab rotation is kept.
                m_tile.localRotation = Quaternion.Euler(eu.x + neweu.x * UnityEngine.Random.Range(0, 4), eu.y + neweu.y * UnityEngine.Random.Range(0, 4), eu.z + neweu.z * UnityEngine.Random.Range(0, 4));

                // Falls back to a child renderer when the tile object itself has none.
                Renderer r = m_tile.GetComponent<Renderer>() ? m_tile.GetComponent<Renderer>() : m_tile.GetComponentInChildren<Renderer>();
                if (r)
                {
                    r.castShadows = false;
                    r.receiveShadows = false;

                    // The renderer is hidden when FLAG_DISABLE_VISUAL is set, or for non-pushable
                    // tiles in the leftmost column, rightmost column or bottom row; pushable tiles
                    // stay visible there.
                    if ((m_flags & FLAG_DISABLE_VISUAL) != 0 || (!CanPush() && (m_gridPos.x == 0 || m_gridPos.x == m_world.m_gridW - 1 || m_gridPos.y == m_world.m_gridH - 1)))
                    {
                        r.enabled = false;
                    }
                }
            }
        }

        if (m_cube != null)
        {
            m_cube.transform.position = m_gridPos.GridToVector3();
        }
    }

    public virtual bool CanDig ()
    {
        return false;
    }

    public virtual bool CanPush ()
    {
        return false;
    }

    public virtual bool CanDie ()
    {
        return false;
    }

    public virtual bool DoDig ()
    {
        return false;
    }

    /// <summary>
    /// Base tiles answer TryDig to both push calls and never change state.
    /// </summary>
    public virtual TilePushResult DoPush (TilePush dir, bool pushTileAbove)
    {
        return TilePushResult.TryDig;
    }

    public virtual TilePushResult TestPush (TilePush dir)
    {
        return TilePushResult.TryDig;
    }

    public virtual void DoExplode ()
    {
    }

    public virtual bool DoHit ()
    {
        return false;
    }

    public virtual bool BlockWater ()
    {
        return true;
    }

    /// <summary>
    /// Sets the orb bit that Destroy reads when queuing the bonus; nothing here clears it.
    /// </summary>
    public void BonusIsOrb ()
    {
        m_flags |= FLAG_BONUS_IS_ORB;

    }
}

public class GridTileStone : GridTile
{
    public GridTileStone (GridWorld world, GridPos gridPos)
        : base(world, gridPos)
    {
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeStone;
    }

    public override Transform GetTilePrefab ()
    {
        return m_world.m_tileStone;
    }

    public override bool CanDie ()
    {
        return true;
    }

    /// <summary>
    /// Spawns dust for 3 seconds if a dust prefab is assigned, plays the break sound at the cell,
    /// then frees the tile through Destroy.
    /// </summary>
    public override void DoExplode ()
    {
        if (m_world.m_fxTileStone != null)
        {
            Transform dust = (Transform)UnityEngine.Object.Instantiate(m_world.m_fxTileStone, m_gridPos.GridToVector3(), Quaternion.identity);
            GameObject.Destroy(dust.gameObject, 3);
        }

        SoundMan.Play(m_world.m_sound.m_breakStone, m_gridPos.GridToVector3());

        Destroy();
    }
}

public class GridTileEarth : GridTile
{
    public GridTileEarth (GridWorld world, GridPos gridPos)
        : base(world, gridPos)
    {
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeEarth;
    }

    public override Transform GetTilePrefab ()
    {
        return m_world.m_tileEarth;
    }

    public override bool CanDie ()
    {
        return true;
    }

    public override void DoExplode ()
    {
        if (m_world.m_fxTileDig != null)
        {
            Transform dust = (Transform)UnityEngine.Object.Instantiate(m_world.m_fxTileDig, m_gridPos.GridToVector3(), Quaternion.identity);
            GameObject.Destroy(dust.gameObject, 3);
        }

        SoundMan.Play(m_world.m_sound.m_dig, m_gridPos.GridToVector3());

        Destroy();
    }

    public override bool CanDig ()
    {
        return true;
    }

    /// <summary>
    /// Digging succeeds only on a live tile, so a second dig after the explosion returns false.
    /// </summary>
    public override bool DoDig ()
    {
        if (m_alive)
        {
            DoExplode();
            return true;
        }

        return false;
    }
}

public class GridTileDrain : GridTile
{
    private bool m_isLava;

    public GridTileDrain (GridWorld world, GridPos gridPos, bool isLava=false)
        : base(world, gridPos)
    {
        m_isLava = isLava;
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeDrain;
    }

    /// <summary>
    /// Lava drains use the lava prefab only when one is assigned; otherwise they look like plain
    /// drains.
    /// </summary>
    public override Transform GetTilePrefab ()
    {
        if (m_isLava && m_world.m_tileDrainLava!=null)
        {
            return m_world.m_tileDrainLava;
        }
        return m_world.m_tileDrain;
    }

    public override bool RotatedVisual ()
    {
        return false;
    }
}

public class GridTileTeleport : GridTile
{
    public TeleportColor m_color;
    public int m_tileID;

    public GridTileTeleport (GridWorld world, GridPos gridPos, TeleportColor color, int blockID)
        : base(world, gridPos)
    {
        m_color = color;
        m_tileID = blockID;
    }

    /// <summary>
    /// Leaves m_tileID at 0.
    /// </summary>
    public GridTileTeleport (GridWorld world, GridPos gridPos, TeleportColor color)
        : base(world, gridPos)
    {
        m_color = color;
    }

    /// <summary>
    /// Relies on base.CreateSolid having produced a cube that carries a ControlTeleport. Every call
    /// registers that control in m_teleInstances again.
    /// </summary>
    public override void CreateSolid ()
    {
        base.CreateSolid();

        ControlTeleport control = m_cube.GetComponent<ControlTeleport>();
        control.InitTeleport(this);
        m_world.m_teleInstances.Add(control);
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeTeleport;
    }

    public override Transform GetTilePrefab ()
    {
        // Indexes the prefab array by the enum value of m_color, so the array needs an entry for
        // each color in use.
        return m_world.m_tileTeleport[(int)m_color];
    }

    public override bool RotatedVisual ()
    {
        return false;
    }
}

public class GridTileDrum : GridTile
{
    public GridTileDrum (GridWorld world, GridPos gridPos)
        : base(world, gridPos)
    {
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeDrum;
    }

    public override Transform GetTilePrefab ()
    {
        return m_world.m_tileDrum;
    }

    public override bool RotatedVisual ()
    {
        return false;
    }
}

public class GridTileFrozenWater : GridTile
{
    public GridTileFrozenWater (GridWorld world, GridPos gridPos)
        : base(world, gridPos)
    {
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeFrozenWater;
    }

    public override Transform GetTilePrefab ()
    {
        return m_world.m_tileFrozenWater;
    }

    public override bool CanDie ()
    {
        return true;
    }

    public override void DoExplode ()
    {
        if (m_world.m_fxTileFrozenWater != null)
        {
            Transform dust = (Transform)UnityEngine.Object.Instantiate(m_world.m_fxTileFrozenWater, m_gridPos.GridToVector3(), Quaternion.identity);
            GameObject.Destroy(dust.gameObject, 3);
        }

        SoundMan.Play(m_world.m_sound.m_breakFrozenWater, m_gridPos.GridToVector3());

        Destroy();
    }

    public override bool CanDig ()
    {
        return true;
    }

    public override bool DoDig ()
    {
        if (m_alive)
        {
            DoExplode();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike the base tile, frozen water does not block water.
    /// </summary>
    public override bool BlockWater ()
    {
        return false;
    }
}

/// <summary>
/// Placeholder that occupies a cell and has no tile visual. GridTileMovable uses one to reserve the
/// cell it is moving into.
/// </summary>
public class GridTileTemp : GridTile
{
    private bool m_blockWater;
    /// <summary>
    /// Read by GridTileMovable.DoPush and TestPush: a null owner, or one whose TryPush refuses,
    /// makes the cell unpushable.
    /// </summary>
    public ControlBase m_owner;

    public GridTileTemp (GridWorld world, GridPos gridPos, bool blockWater, ControlBase owner)
        : base(world, gridPos)
    {
        m_blockWater = blockWater;
        m_owner = owner;
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeTemp;
    }

    public override Transform GetTilePrefab ()
    {
        return null;
    }

    public override bool BlockWater ()
    {
        return m_blockWater;
    }
}

public class GridTileMovable : GridTile
{
    /// <summary>
    /// Velocity in world units per second. m_accel drives pushes, m_gravity drives falls,
    /// m_friction damps both, and m_maxVel caps x and y separately.
    /// </summary>
    private Vector3 m_vel = Vector2.zero;
    private float m_accel = 32;
    private Vector3 m_maxVel = new Vector3(4, 4, 0);
    private float m_friction = 8;
    private float m_gravity = 100;
    /// <summary>
    /// Counts down while the cell below is empty, and the tile starts falling at zero. It starts at
    /// 0, not m_fallWaitTime, so a tile that begins unsupported falls on its first idle tick. It
    /// also cannot be pushed until it has rested once and had the timer reset.
    /// </summary>
    public float m_fallTimer;
    public float m_fallWaitTime = 0.5f;
    public TileMove m_move;

    /// <summary>
    /// Reservation for the cell being entered; null when idle.
    /// </summary>
    private GridTileTemp m_moveTempTile;
    /// <summary>
    /// Direction of the last accepted push, reused when the tile sits in an edge column; before any
    /// push it holds the enum's default value.
    /// </summary>
    private TilePush m_lastPush;

    public GridTileMovable (GridWorld world, GridPos gridPos)
        : base(world, gridPos)
    {
    }

    public override void Destroy ()
    {
        // Remove the temp tile
        if (m_moveTempTile != null)
        {
            // The reservation is freed first so the cell it holds does not stay blocked after this
            // tile is gone.
            m_moveTempTile.Destroy();
            m_moveTempTile = null;
        }

        base.Destroy();
    }

    /// <summary>
    /// Runs once a fall stops. Crushing tiles look for ControlBase objects near the cell below. A
    /// player with m_isSuperTimer at 0 or more breaks a destructible tile instead, which ends the
    /// search. If anything died, falling resumes on the next tick.
    /// </summary>
    public virtual void Landed ()
    {
        if (KillOnLanding())
        {            
            int numKilled = 0;
            // One unit down in world space is the cell directly beneath, since grid rows grow with
            // decreasing world y.
            Vector3 pos = m_gridPos.GridToVector3() + new Vector3(0, -1, 0);
            // Crush reach of 0.45 units, added to each victim's m_damageHitRadius; the radius-8
            // sphere query only gathers candidates.
            float r = 0.95f - 0.5f;
            foreach (Collider body in Physics.OverlapSphere(pos, 4*2))
            {
                ControlBase c = body.gameObject.GetComponent<ControlBase>();
                if (c != null)
                {
                    float dist = Vector3.Distance(pos, c.transform.position);
                    if (dist <= r + c.m_damageHitRadius)
                    {
                        // Crates and sponges report CanDie false, so this super-player exception
                        // skips them.
                        if (CanDie() && !SelfDestroyOnLanding() && c is ControlPlayer && (c as ControlPlayer).m_isSuperTimer >= 0)
                        {
                            DoExplode();
                            break;
                        }
                        numKilled += c.Die(DieMode.SmashTile, this);
                    }
                }
            }

            // The landing sound plays only when something was killed.
            if (numKilled > 0)
            {
                m_move = TileMove.Fall;
                SoundMan.Play(m_world.m_sound.m_landStone, m_gridPos.GridToVector3());
            }
        }

        if (SelfDestroyOnLanding())
        {
            DoExplode();
        }

        // Raises the high-frequency rumble to at least 0.5 without lowering a stronger one.
        m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
    }

    /// <summary>
    /// C# % keeps the dividend's sign, hence the fix-up: with width 10, -1 becomes 9 and 10 becomes
    /// 0. A width of 0 would throw.
    /// </summary>
    public int WrapX (int x)
    {
        int width = m_world.m_gridW;

        x %= width;
        if (x < 0)
            x += width;

        return x;
    }

    /// <summary>
    /// One motion step using Time.fixedDeltaTime. A falling or sliding tile checks whether its
    /// visual has reached the reserved cell, then commits the grid move. An idle tile counts down
    /// toward falling when unsupported. Velocity is then integrated and damped, and the cube is
    /// moved, with a small shake while the fall countdown runs.
    /// </summary>
    public override void Update ()
    {
        if (m_alive == false || !m_cube)
        {
            return;
        }

        float dt = Time.fixedDeltaTime;
        Vector3 pos = m_cube.transform.position;
        if (m_move == TileMove.Fall)
        {
            if (m_moveTempTile != null)
            {
                // Grid y grows downward, so arrival means world y has dropped to the reserved row.
                if (pos.y <= m_moveTempTile.m_gridPos.GridToVector2().y)
                {
                    GridTile t = m_world.GetTile(new GridPos(m_gridPos.x, m_gridPos.y + 1));
                    // The move commits only if the cell below is still empty or holds this tile's
                    // own reservation.
                    if (t == null || t == m_moveTempTile)
                    {
                        if (m_world.GetTile(m_gridPos) == this)
                        {
                            m_world.SetTile(null, m_gridPos, SetTileFX.Fall);
                        }

                        m_moveTempTile.Destroy();
                        m_moveTempTile = null;

                        m_gridPos.y += 1;

                        // If the world refuses the new cell, the tile destroys itself.
                        if (!m_world.SetTile(this, m_gridPos, SetTileFX.Fall))
                        {
                            // Tile destroyed itself
                            Destroy();
                            return;
                        }
                    }
                }
            }
            // Reserves the next row at once so the fall continues without a pause. An occupied
            // cell or a refused reservation means the tile has landed.
            if (m_moveTempTile == null)
            {
                m_moveTempTile = new GridTileTemp(m_world, new GridPos(m_gridPos.x, m_gridPos.y + 1), BlockWater(), null);

                GridTile t = m_world.GetTile(new GridPos(m_gridPos.x, m_gridPos.y + 1));
                if (t != null || (t == null && !m_world.SetTile(m_moveTempTile, m_moveTempTile.m_gridPos, SetTileFX.Fall)))
                {
                    pos = m_gridPos.GridToVector3();
                    m_vel.y = 0;

                    m_moveTempTile.Destroy();
                    m_moveTempTile = null;

                    m_move = TileMove.None;

                    Landed();
                }
            }
            if (m_move == TileMove.Fall)
            {
                // With gravity 100 and a 0.02 step, vy gains -2 per tick. Friction and the 4-unit
                // cap below then hold fall speed at 4 units per second from the third tick on.
                m_vel.y -= m_gravity * dt;
            }
        }
        else if (m_move == TileMove.Right)
        {
            if (m_moveTempTile != null)
            {
                // Arrival test in world x. On a wrap the reserved cell is on the opposite edge:
                // with width 10, moving right from cell 9 (world x 5) into cell 0 (world x -4)
                // passes this test on the first tick, so the tile jumps across.
                if (pos.x >= m_moveTempTile.m_gridPos.GridToVector2().x)
                {
                    GridTile t = m_world.GetTile(m_moveTempTile.m_gridPos);
                    if (t == null || t == m_moveTempTile)
                    {
                        if (m_world.GetTile(m_gridPos) == this)
                        {
                            m_world.SetTile(null, m_gridPos, SetTileFX.PushRight);
                        }

                        m_moveTempTile.Destroy();
                        m_moveTempTile = null;

                        m_gridPos.x += 1;
                        m_gridPos.x = WrapX(m_gridPos.x);

                        if (m_world.SetTile(this, m_gridPos, SetTileFX.PushRight) == false)
                        {
                            // Tile destroyed itself
                            Console.LogError("Tile destroyed.");
                            Destroy();
                            return;
                        }

                        pos = m_gridPos.GridToVector3();
                        m_vel.x = 0;
                        m_move = TileMove.None;
                        m_fallTimer = m_fallWaitTime;
                    }
                    else
                    {
                        // The target is taken by something other than the reservation. The visual
                        // is held at the reserved cell and the move stays pending, so the check
                        // repeats each tick.
                        pos = m_moveTempTile.m_gridPos.GridToVector3();
                        m_vel.x = 0;
                        m_fallTimer = m_fallWaitTime;
                    }
                }
            }
            if (m_move == TileMove.Right)
            {
                m_vel.x += m_accel * dt;
            }
        }
        else if (m_move == TileMove.Left)
        {
            if (m_moveTempTile != null)
            {
                // Mirror of the rightward branch with the comparison reversed.
                if (pos.x <= m_moveTempTile.m_gridPos.GridToVector2().x)
                {
                    GridTile t = m_world.GetTile(m_moveTempTile.m_gridPos);
                    if (t == null || t == m_moveTempTile)
                    {
                        if (m_world.GetTile(m_gridPos) == this)
                        {
                            m_world.SetTile(null, m_gridPos, SetTileFX.PushLeft);
                        }

                        m_moveTempTile.Destroy();
                        m_moveTempTile = null;

                        m_gridPos.x -= 1;
                        m_gridPos.x = WrapX(m_gridPos.x);

                        if (m_world.SetTile(this, m_gridPos, SetTileFX.PushLeft) == false)
                        {
                            // Tile destroyed itself
                            Console.LogError("Tile destroyed.");
                            Destroy();
                            return;
                        }

                        pos = m_gridPos.GridToVector3();
                        m_vel.x = 0;
                        m_move = TileMove.None;
                        m_fallTimer = m_fallWaitTime;
                    }
                    else
                    {
                        pos = m_moveTempTile.m_gridPos.GridToVector3();
                        m_vel.x = 0;
                        m_fallTimer = m_fallWaitTime;
                    }
                }
            }
            if (m_move == TileMove.Left)
            {
                m_vel.x -= m_accel * dt;
            }
        }
        else if (CanPush())
        {
            // An idle pushable tile in the leftmost or rightmost column keeps pushing itself in
            // its last direction, along with whatever stands on it.
            if (m_gridPos.x == 0 || m_gridPos.x == m_world.m_gridW - 1)
            {
                DoPush(m_lastPush, true);
            }
        }

        // Fall?
        if (m_move == TileMove.None)
        {
            // Any tile in the cell below, a reservation included, counts as support and resets the
            // countdown.
            GridTile t = m_world.GetTile(new GridPos(m_gridPos.x, m_gridPos.y + 1));
            if (t == null)
            {
                // The shake sound plays only on the first tick of a countdown; a wait time of 0
                // skips it.
                if (m_fallTimer == m_fallWaitTime && m_fallWaitTime > 0)
                {
                    SoundMan.Play(m_world.m_sound.m_tileShake, m_gridPos.GridToVector3());
                }

                m_fallTimer -= dt;
                if (m_fallTimer <= 0)
                {
                    m_move = TileMove.Fall;
                }
            }
            else
            {
                m_fallTimer = m_fallWaitTime;
            }
        }

        // Velocity
        if (m_move != TileMove.None)
        {
            pos += m_vel * dt;

            float speed = m_vel.magnitude;
            if (speed > 0)
            {
                // Friction scales the whole vector by 1 - friction·dt, which is 0.84 with friction
                // 8 and a 0.02 step. Then x and y are each clamped to m_maxVel, and components
                // below 0.001 snap to zero.
                m_vel *= (speed - speed * m_friction * dt) / speed;
            }
            for (int i = 0; i < 2; ++i)
            {
                float abs = Mathf.Abs(m_vel[i]);
                if (abs > m_maxVel[i])
                {
                    m_vel[i] /= abs;
                    m_vel[i] *= m_maxVel[i];
                }
                else if (abs < 0.001f)
                {
                    m_vel[i] = 0;
                }
            }
        }
        else
        {
            // Idle tiles are pinned to their cell.
            pos = m_gridPos.GridToVector3();
        }

        // Move
        if (m_cube != null && (m_cube.transform.position != pos || (m_move == TileMove.None && m_fallTimer > 0)))
        {
            m_cube.transform.position = pos;

            if (m_tile != null)
            {
                // Shakes the tile child by 0.025 units along local x at 16 cycles per second, only
                // once the countdown has started; otherwise the offset is cleared.
                if (m_move == TileMove.None && m_fallTimer != m_fallWaitTime)
                {
                    m_tile.transform.localPosition = new Vector3(Mathf.Sin(Time.time * 32 * Mathf.PI) * 0.025f, 0, 0);
                }
                else
                {
                    m_tile.transform.localPosition = Vector3.zero;
                }
            }
        }
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeBoulder;
    }

    public override Transform GetTilePrefab ()
    {
        return m_world.m_tileBoulder;
    }

    public override bool CanPush ()
    {
        return true;
    }

    public override bool CanDie ()
    {
        return true;
    }

    public override bool IsOkToRestart ()
    {
        // Restart is allowed only while the tile is neither moving nor falling.
        return m_move == TileMove.None;
    }

    public override void Respawn ()
    {
        base.Respawn();

        // Clears motion after base.Respawn, which moves the tile home only when it carries
        // FLAG_RESPAWN.
        m_move = TileMove.None;
    }

    public virtual bool KillOnLanding ()
    {
        return false;
    }

    public virtual bool SelfDestroyOnLanding ()
    {
        return false;
    }

    /// <summary>
    /// Accepts a push only from an idle, settled tile and reserves the wrapped target cell with a
    /// temp tile. An owned temp tile is asked to move, and a pushable movable neighbour that would
    /// accept the same push is pushed along after this one. Returns Ok when the move starts, TryDig
    /// when the target stays blocked, and Denied otherwise.
    /// </summary>
    public override TilePushResult DoPush (TilePush dir, bool pushTileAbove)
    {
        if (m_move == TileMove.None && m_fallTimer == m_fallWaitTime)
        {
            bool blockedByMovable = true;
            bool blockedByMovableControl = false;
            m_moveTempTile = new GridTileTemp(m_world, dir == TilePush.Right ? new GridPos(WrapX(m_gridPos.x + 1), m_gridPos.y) : new GridPos(WrapX(m_gridPos.x - 1), m_gridPos.y), BlockWater(), null);
            GridTile t = m_world.GetTile(m_moveTempTile.m_gridPos);
            if (t != null)
            {
                if (t is GridTileTemp)
                {
                    // A temp tile without an owner, or whose owner refuses, denies the push. After
                    // a successful TryPush the cell is read again, since its content may have
                    // changed.
                    if (((GridTileTemp)t).m_owner && ((GridTileTemp)t).m_owner.TryPush(dir))
                    {
                        t = m_world.GetTile(m_moveTempTile.m_gridPos);
                    }
                    else
                    {
                        m_moveTempTile.Destroy();
                        m_moveTempTile = null;
                        return TilePushResult.Denied;
                    }
                }
                else if (t is GridTileIce && !(this is GridTileIce))
                {
                    // t still refers to the exploded tile, so the check below returns TryDig and
                    // this tile does not move on this call.
                    t.DoExplode();
                }
                else if (t is GridTileMovable && t.CanPush() && t.TestPush(dir) == TilePushResult.Ok)
                {
                    blockedByMovable = false;
                    blockedByMovableControl = true;
                }
            }

            if (blockedByMovable)
            {
                // An empty target cell must also accept the reservation; otherwise the push falls
                // back to TryDig.
                if (t != null || (t == null && !m_world.SetTile(m_moveTempTile, m_moveTempTile.m_gridPos, dir == TilePush.Right ? SetTileFX.PushRight : SetTileFX.PushLeft)))
                {
                    m_moveTempTile.Destroy();
                    m_moveTempTile = null;

                    return TilePushResult.TryDig;
                }
            }

            m_move = dir == TilePush.Right ? TileMove.Right : TileMove.Left;
            
            // Whatever rests on top (grid y - 1, one row up) is pushed the same way and passes
            // true on, so a whole stack moves.
            if (pushTileAbove)
            {
                GridTile above = m_world.GetTile(new GridPos(m_gridPos.x, m_gridPos.y - 1));
                if (above != null)
                {
                    if (above.CanPush())
                    {
                        above.DoPush(dir, true);
                    }
                }
            }

            if (blockedByMovableControl)
            {
                t.DoPush(dir, true);
            }

            m_lastPush = dir;

            return TilePushResult.Ok;
        }

        return TilePushResult.Denied;
    }

    /// <summary>
    /// Mirrors DoPush but reserves nothing and changes no state of its own. An empty cell is
    /// checked with TestTilePos, and ice gets no special case, so it yields TryDig.
    /// </summary>
    public override TilePushResult TestPush (TilePush dir)
    {
        if (m_move == TileMove.None && m_fallTimer == m_fallWaitTime)
        {
            bool block = true;
            GridPos nextPos = dir == TilePush.Right ? new GridPos(WrapX(m_gridPos.x + 1), m_gridPos.y) : new GridPos(WrapX(m_gridPos.x - 1), m_gridPos.y);
            GridTile t = m_world.GetTile(nextPos);
            if (t != null)
            {
                if (t is GridTileTemp)
                {
                    if (((GridTileTemp)t).m_owner && ((GridTileTemp)t).m_owner.TryPush(dir))
                    {
                    }
                    else
                    {
                        return TilePushResult.Denied;
                    }
                }
                else if (t is GridTileMovable && t.CanPush() && t.TestPush(dir) == TilePushResult.Ok)
                {
                    block = false;
                }
            }

            if (block)
            {
                if (t != null || (t == null && !m_world.TestTilePos(nextPos)))
                {
                    return TilePushResult.TryDig;
                }
            }

            return TilePushResult.Ok;
        }

        return TilePushResult.Denied;
    }
}

public class GridTileBomb : GridTileMovable
{
    /// <summary>
    /// Zero wait time makes an unsupported bomb fall on its first idle tick, with no shake sound.
    /// The visual comes from the caller, which is why CreateSolid is overridden to do nothing.
    /// </summary>
    public GridTileBomb (GridWorld world, GridPos gridPos, Transform visual)
        : base(world, gridPos)
    {
        m_fallWaitTime = 0;
        m_cube = visual;
    }

    public override void CreateSolid ()
    {
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_visualBomb;
    }

    public override Transform GetTilePrefab ()
    {
        return null;
    }

    public override bool BlockWater ()
    {
        return false;
    }

    /// <summary>
    /// Exploding hands off to the ControlBase on the visual through Die instead of calling Destroy;
    /// without such a component nothing happens.
    /// </summary>
    public override void DoExplode ()
    {
        ControlBase c = m_cube.GetComponent<ControlBase>();
        if (c != null)
        {
            c.Die(DieMode.Alone, this);
        }
    }

    public void Disarm ()
    {
        ControlBomb c = m_cube.GetComponent<ControlBomb>();
        if (c != null)
        {
            c.Disarm();
        }
    }
}

public class GridTileBoulder : GridTileMovable
{
    public GridTileBoulder (GridWorld world, GridPos gridPos)
        : base(world, gridPos)
    {
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeBoulder;
    }

    public override Transform GetTilePrefab ()
    {
        return m_world.m_tileBoulder;
    }

    /// <summary>
    /// Boulders crush what is below on landing and survive it.
    /// </summary>
    public override bool KillOnLanding ()
    {
        // Boulder
        return true;
    }

    public override bool SelfDestroyOnLanding ()
    {
        // Boulder
        return false;
    }

    public override void DoExplode ()
    {
        if (m_world.m_fxTileBoulder != null)
        {
            Transform dust = (Transform)UnityEngine.Object.Instantiate(m_world.m_fxTileBoulder, m_gridPos.GridToVector3(), Quaternion.identity);
            GameObject.Destroy(dust.gameObject, 3);
        }

        SoundMan.Play(m_world.m_sound.m_breakBoulder, m_gridPos.GridToVector3());

        Destroy();
    }
}

public class GridTileCrate : GridTileMovable
{
    public GridTileCrate (GridWorld world, GridPos gridPos)
        : base(world, gridPos)
    {
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeCrate;
    }

    public override Transform GetTilePrefab ()
    {
        return m_world.m_tileCrate;
    }

    public override bool CanDie ()
    {
        return false;
    }

    public override bool KillOnLanding ()
    {
        return true;
    }

    public override bool SelfDestroyOnLanding ()
    {
        return false;
    }

    /// <summary>
    /// No dust effect, unlike the boulder; it reuses the boulder break sound.
    /// </summary>
    public override void DoExplode ()
    {
        SoundMan.Play(m_world.m_sound.m_breakBoulder, m_gridPos.GridToVector3());

        Destroy();
    }
}

public class GridTileSponge : GridTileMovable
{
    public GridTileSponge (GridWorld world, GridPos gridPos)
        : base(world, gridPos)
    {
    }

    public override Transform GetCubePrefab ()
    {
        return m_world.m_cubeSponge;
    }

    public override Transform GetTilePrefab ()
    {
        return m_world.m_tileSponge;
    }

    public override bool CanDie ()
    {
        return false;
    }

    public override bool KillOnLanding ()
    {
        return true;
    }

    public override bool SelfDestroyOnLanding ()
    {
        return false;
    }

    /// <summary>
    /// Sponges keep the prefab's rotation instead of a random quarter turn.
    /// </summary>
    public override bool RotatedVisual ()
    {
        return false;
    }

    public override void DoExplode ()
    {
        SoundMan.Play(m_world.m_sound.m_breakBoulder, m_gridPos.GridToVector3());

        Destroy();
    }
}
