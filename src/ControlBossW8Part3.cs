/*
 * Runs the third phase of a boss as a state machine around an eye object that it takes from
 * m_main. StartFight enters Start, and Start switches to Throw when the intro animation ends. In
 * Throw, FixedUpdate moves the eye one grid cell at a time and wraps it horizontally. At each cell
 * where the set of open neighbours changes, it steers toward the player. Meanwhile the part itself
 * drifts after the player and the eye fires. After Throw comes WaitHit, where the guard is open
 * and a player landing on the eye calls Die. Die enters Hit, which costs m_main one energy and
 * blinks for two seconds before Throw resumes, or calls PartEnd when energy reaches zero.
 */
using UnityEngine;
using System.Collections.Generic;

partial class ControlBossW8Part3 : ControlBase
{
    /// <summary>
    /// FixedUpdate has no branch for Null, so the part stays idle both before StartFight and after
    /// energy runs out.
    /// </summary>
    public enum PartState
    {
        Null,
        Start,
        Throw,
        WaitHit,
        Hit,
        Die
    }

    public ControlBossW8Main m_main = null;

    /// <summary>
    /// Changed only through EnterPartState, so the leave and enter side effects always come in
    /// pairs.
    /// </summary>
    public PartState m_currentState = PartState.Null;
    public int m_stateMaxEnergy = 0;

    public GridPos m_startPosition = new GridPos();
    /// <summary>
    /// Rebuilt by findPartPositions on every Start.
    /// </summary>
    public List<GridPos> m_stopPositions = null;
    public float m_scaleTime = 0.0f;

    /// <summary>
    /// Stays null until the first Throw frame, which runs the setup branch instead of steering.
    /// After that it holds the last open-direction set, and comparing a new set against it detects
    /// corners and junctions.
    /// </summary>
    List<EyeDir> m_possibleDir = null;
    /// <summary>
    /// m_curPos is the cell the eye last reached and m_tgtPos the cell it is heading to. Their x
    /// can leave the grid width after stepping past an edge, so lookups and comparisons pass it
    /// through WrapX.
    /// </summary>
    GridPos m_curPos = new GridPos();
    GridPos m_tgtPos = new GridPos();

    /// <summary>
    /// Used to forbid reversing. GetPossibleDirections leaves out the opposite of this direction.
    /// </summary>
    EyeDir m_dir = EyeDir.Up;

    public enum EyeDir
    {
        /// <summary>
        /// Max serves as the loop bound in GetPossibleDirections and as the "not chosen yet" marker
        /// while steering.
        /// </summary>
        Left, Right, Up, Down, Max
    };

    public float m_speed = 1.0f;
    /// <summary>
    /// In Throw this moves toward m_speed, or down to a floor of 1 near the end. Leaving Throw sets
    /// it to 0, so each new Throw speeds up from rest.
    /// </summary>
    float m_currentSpeed = 0.0f;

    /// <summary>
    /// CheckValidTile only accepts rows with y greater than this value.
    /// </summary>
    const int m_lastValidRowForEye = 72;

    /// <summary>
    /// Modulo that always lands in the range 0 to width minus 1. For a width of 9, -1 becomes 8 and
    /// 10 becomes 1.
    /// </summary>
    public int WrapX(int x)
    {
        int w = m_world.m_gridW;
        x %= w;
        if (x < 0)
            x += w;
        return x;
    }

    /// <summary>
    /// Scans every column of rows 1 to gridH-2 in the selected level's IA layer. If several cells
    /// hold 64, the last one in row-major order becomes the start. Cells holding 70 are added as
    /// stop positions in scan order. If no 64 is found, m_startPosition keeps its default.
    /// </summary>
    void findPartPositions()
    {
        LevelData ld = g_AllLevels.GetSelLevel();

        LevelLayer ll = ld.GetIALayer();
        LevelLayer next = ld.GetSceneryLayer();

        m_stopPositions = new List<GridPos>();
        for (int row = 1; row < m_world.m_gridH - 1; row++)
        {
            for (int col = 0; col < m_world.m_gridW; col++)
            {
                if (ll.m_tiles[row, col] == 64)
                    m_startPosition = new GridPos(col, row);
                if (ll.m_tiles[row, col] == 70)
                    m_stopPositions.Add(new GridPos(col, row));
            }
        }
    }

    /// <summary>
    /// The comparison depends on order. That works because GetPossibleDirections always adds
    /// directions in enum order.
    /// </summary>
    bool AreSameDirections(List<EyeDir> test)
    {
        if (test.Count == m_possibleDir.Count)
        {
            for (int i = 0; i < test.Count; i++)
            {
                if (test[i] != m_possibleDir[i])
                    return false;
            }
        }
        else
            return false;

        return true;
    }

    /// <summary>
    /// True when t is in the current m_possibleDir set.
    /// </summary>
    bool TryDir(EyeDir t)
    {
        foreach (EyeDir dir in m_possibleDir)
        {
            if (dir == t)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A cell is open when it lies below the eye's row limit, the world tile there is empty or is a
    /// bomb or temp tile, and the entities layer does not hold 14. The indices are clamped so a row
    /// beyond the layer cannot throw.
    /// </summary>
    bool CheckValidTile(GridPos p)
    {
        if (p.y <= m_lastValidRowForEye)
            return false;

        LevelData ld = g_AllLevels.GetSelLevel();
        LevelLayer ll = ld.GetEntitiesLayer();

        GridTile tile = m_world.GetTile(p);
        return (tile == null || tile is GridTileBomb || tile is GridTileTemp) && !(ll.m_tiles[Mathf.Clamp(p.y, 0, ll.m_tiles.GetLength(0) - 1), Mathf.Clamp(p.x, 0, ll.m_tiles.GetLength(1) - 1)] == 14);
    }

    /// <summary>
    /// Checks the four neighbours in enum order. Horizontal neighbours wrap through WrapX; vertical
    /// ones do not. For example, with m_dir Up, Down is never offered, and Left, Right and Up are
    /// added only if CheckValidTile accepts (x-1,y), (x+1,y) and (x,y-1).
    /// </summary>
    List<EyeDir> GetPossibleDirections()
    {
        List<EyeDir> dirs = new List<EyeDir>();

        for (int i = 0; i < (int)EyeDir.Max; i++)
        {
            switch ((EyeDir)i)
            {
                case EyeDir.Left:
                    if (m_dir != EyeDir.Right && CheckValidTile(new GridPos(WrapX(m_curPos.x - 1), m_curPos.y)))
                    {
                        dirs.Add(EyeDir.Left);
                    }
                    break;
                case EyeDir.Right:
                    if (m_dir != EyeDir.Left && CheckValidTile(new GridPos(WrapX(m_curPos.x + 1), m_curPos.y)))
                    {
                        dirs.Add(EyeDir.Right);
                    }
                    break;
                case EyeDir.Up:
                    if (m_dir != EyeDir.Down && CheckValidTile(new GridPos(WrapX(m_curPos.x), m_curPos.y - 1)))
                    {
                        dirs.Add(EyeDir.Up);
                    }
                    break;
                case EyeDir.Down:
                    if (m_dir != EyeDir.Up && CheckValidTile(new GridPos(WrapX(m_curPos.x), m_curPos.y + 1)))
                    {
                        dirs.Add(EyeDir.Down);
                    }
                    break;
            }
        }

        return dirs;
    }

    /// <summary>
    /// Must run before StartFight. It reads the start cell and gives the shared eye its m_main
    /// link. It also turns the eye's fire off and puts it on the "Boss" layer.
    /// </summary>
    public override void Start()
    {
        base.Start();

        findPartPositions();

        m_main.m_isVulnerable = true;

        m_eye = m_main.m_eye;
        m_eye.GetComponent<ControlBossW8WeakPoint>().m_main = m_main;
        m_eye.GetComponent<ControlBossW8WeakPoint>().SetFire(false);

        m_eye.gameObject.layer = LayerMask.NameToLayer("Boss");
    }

    /// <summary>
    /// The eye jumps to the start cell now. Throw begins only when FixedUpdate sees that the intro
    /// animation has stopped.
    /// </summary>
    public void StartFight()
    {
        EnterPartState(PartState.Start);
        m_eye.transform.position = m_startPosition.GridToVector3();
        m_currentSpeed = m_speed;
    }

    /// <summary>
    /// With dt as the Lerp factor, the part covers about dt of the remaining gap each step. It aims
    /// 3 units below the player and keeps its own z.
    /// </summary>
    void FollowPlayer(float dt)
    {
        float eyeZ = transform.position.z;
        Vector3 disp = new Vector3(0, -3, 0);
        if (m_world.m_playerInstance != null)
        {
            transform.position = Vector3.Lerp(transform.position, m_world.m_playerInstance.transform.position + disp, dt);
            transform.position = new Vector3(transform.position.x, transform.position.y, eyeZ);
        }
    }

    /// <summary>
    /// LeavePartState runs before the assignment, so it still sees the old state. In Hit with no
    /// energy left, the recursive call switches to Null. LeavePartState has nothing to undo for
    /// Hit, so the part ends idle.
    /// </summary>
    void EnterPartState(PartState newState)
    {
        Console.Log("EnterPartState: " + newState);
        LeavePartState(m_currentState);
        m_currentState = newState;

        switch (m_currentState)
        {
            case PartState.Throw:
                m_main.m_visual.GetComponent<Animation>().Play("Phase03_Attack");

                // The eye wanders for at least 15 seconds. After that it stops at a stop position,
                // or unconditionally once the extra 4 seconds of m_throwTimerMax run out.
                m_throwTimer = m_throwTime;
                m_throwTimerMax = m_throwTimer + 4;
                m_eye.GetComponent<ControlBossW8WeakPoint>().SetFire(true);

                m_main.m_isVulnerable = false;
                break;

            case PartState.WaitHit:
                m_main.m_visual.GetComponent<Animation>().Play("Phase03_OpenGuard");
                SoundMan.Play(m_main.m_sndTired, transform.position);

                // WaitHit lasts m_waitTime seconds unless a stomp comes first.
                m_waitTimer = 0.0f;
                m_main.m_isVulnerable = true;
                m_main.m_eye.SetVunerableFX(true);
                break;
            case PartState.Hit:
                m_main.m_visual.GetComponent<Animation>().Play("Phase03_Hit");
                m_main.m_curEnergy--;
                m_main.m_isVulnerable = false;

                // Restarts the two-second blink that FixedUpdate plays in Hit.
                m_invincibleTimer = 0;
                if (m_main.m_curEnergy <= 0)
                {
                    m_main.PartEnd();
                    EnterPartState(PartState.Null);
                }

                break;
        }
    }

    void LeavePartState(PartState newState)
    {
        // This switches on m_currentState, not the argument; during EnterPartState that field
        // still holds the state being left.
        switch (m_currentState)
        {
            case PartState.Throw:
                // Zero speed makes the next Throw speed up from rest, because its timer starts at
                // 15.
                m_currentSpeed = 0;
                m_eye.GetComponent<ControlBossW8WeakPoint>().SetFire(false);
                break;
            case PartState.WaitHit:
                m_main.m_eye.SetVunerableFX(false);
                break;
        }
    }

    const float m_throwTime = 15.0f;
    float m_throwTimer = 0.0f;
    float m_throwTimerMax = 0.0f;

    const float m_waitTime = 6.0f;
    float m_waitTimer = 0.0f;

    float m_invincibleTimer = 0;
    const float m_invincibleTime = 2;
    [HideInInspector]
    public ControlBossW8WeakPoint m_eye = null;

    float m_sizeAmount = 0;

    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;

        switch (m_currentState)
        {
            case PartState.Start:
                if (!m_main.m_visual.GetComponent<Animation>().IsPlaying("Phase03_Intro"))
                    EnterPartState(PartState.Throw);
                break;

            // Also runs FollowPlayer. The eye keeps moving between cells even on the frame that
            // triggers WaitHit.
            case PartState.Throw:
                {
                    m_throwTimer -= dt;
                    m_throwTimerMax -= dt;
                    FollowPlayer(dt);

                    GridPos stoppos;
                    // getNearestStopPos is only consulted once the minimum throw time has passed.
                    if (m_throwTimer <= 0 &&
                        (getNearestStopPos(0.1f, out stoppos) || m_throwTimerMax <= 0))
                    {
                        EnterPartState(PartState.WaitHit);
                    }

                    // During the last m_speed seconds of the minimum time, speed falls by 1 per
                    // second down to 1, and it stays at 1 while the timer goes negative. Before
                    // that it rises by 1 per second up to m_speed. For example, with m_speed 3,
                    // the slowdown starts when 3 seconds remain.
                    if (m_throwTimer < m_speed)
                    {
                        m_currentSpeed -= dt;
                        if (m_currentSpeed <= 1)
                        {
                            m_currentSpeed = 1;
                        }
                    }
                    else if(m_currentSpeed<m_speed)
                    {
                        m_currentSpeed += dt;
                        if(m_currentSpeed>=m_speed)
                        {
                            m_currentSpeed = m_speed;
                        }
                    }

                    // Wrapped copies so a step across the edge still counts as arriving.
                    GridPos actualtgt = new GridPos(WrapX(m_tgtPos.x), m_tgtPos.y);
                    GridPos actual = new GridPos(WrapX(m_curPos.x), m_curPos.y);

                    // World x of columns 0 and 8. Further down they are widened by one unit and
                    // used to measure distances that wrap around.
                    Vector3 leftMost = new GridPos(0, 1).GridToVector3();
                    Vector3 rightMost = new GridPos(8, 1).GridToVector3();
                    m_sizeAmount += dt;
                    // The pulse amplitude is 1% of the remaining throw timer, so it is ±0.15 at
                    // the start and dies out as the timer reaches 0.
                    float s = 2 + Mathf.Sin(m_sizeAmount * 14) * (m_throwTimer * 0.01f);
                    m_eye.transform.localScale = new Vector3(s, s, s);

                    // While null, the else branch sets up the position, direction and first target
                    // instead.
                    if (m_possibleDir != null)
                    {
                        // A new direction is chosen only when the eye has reached its target cell.
                        if (actual.x == actualtgt.x && actual.y == actualtgt.y)
                        {
                            List<EyeDir> getCurrentDir = GetPossibleDirections();
                            if (getCurrentDir.Count > 0)
                            {
                                // In a straight corridor the open set repeats and m_dir is kept. A
                                // new choice happens only when the set changes.
                                if (!AreSameDirections(getCurrentDir))
                                {
                                    m_possibleDir = getCurrentDir;
                                    EyeDir lastDir = m_dir;
                                    // Each check below assigns only while m_dir is still Max, so
                                    // the first check that matches wins.
                                    m_dir = EyeDir.Max;

                                    if (m_world.m_playerInstance)
                                    {
                                        leftMost = new GridPos(0, 1).GridToVector3();
                                        rightMost = new GridPos(8, 1).GridToVector3();

                                        leftMost.x -= 1;
                                        rightMost.x += 1;

                                        float playerX = m_world.m_playerInstance.transform.position.x;
                                        float playerY = m_world.m_playerInstance.transform.position.y;

                                        // outA is the direct horizontal gap. outB runs from the
                                        // eye to the right edge and then from the left edge to the
                                        // player, and outC is the mirror route. Example with edges
                                        // at -5 and 5, the eye at 3 and the player at -3: outA is
                                        // 6, outB is |(3-5)+(-5+3)| = 4, and outC is |-5-3+(-3-5)|
                                        // = 16, so the route past the right edge wins.
                                        float outA = Mathf.Abs(m_eye.transform.position.x - playerX);
                                        float outB = Mathf.Abs((m_eye.transform.position.x - rightMost.x) + (leftMost.x - playerX));
                                        float outC = Mathf.Abs(leftMost.x - m_eye.transform.position.x + (playerX - rightMost.x));

                                        bool flip = false;
                                        float tgtMin;

                                        if (outA < outC && outA < outB)
                                        {
                                            tgtMin = outA;
                                        }
                                        else if (outC < outB && outC < outA)
                                        {
                                            tgtMin = outC;
                                            // When the shortest route needs a turn against the
                                            // eye's last horizontal direction, flip sends the
                                            // choice to the vertical-first branch.
                                            if (lastDir == EyeDir.Right)
                                                flip = true;
                                        }
                                        else
                                        {
                                            tgtMin = outB;
                                            if (lastDir == EyeDir.Left)
                                                flip = true;
                                        }

                                        // Horizontal steering comes first only when the shortest
                                        // horizontal gap is larger than the vertical gap. Ties
                                        // favour vertical.
                                        if (!flip && tgtMin > Mathf.Abs(m_eye.transform.position.y - playerY))
                                        {
                                            if (tgtMin == outA)
                                            {
                                                // Uses rounded x, so a player within the same
                                                // rounded column gives no horizontal preference.
                                                if (Mathf.Round(m_eye.transform.position.x) <  Mathf.Round(playerX) && TryDir(EyeDir.Right) && m_dir == EyeDir.Max)
                                                {
                                                    m_dir = EyeDir.Right;
                                                }

                                                if (Mathf.Round(m_eye.transform.position.x) > Mathf.Round(playerX) && TryDir(EyeDir.Left) && m_dir == EyeDir.Max)
                                                {
                                                    m_dir = EyeDir.Left;
                                                }
                                            }
                                            else if (tgtMin == outC)
                                            {
                                                // For the left-edge route Left is tried before
                                                // Right; the outB branch below does the reverse.
                                                if (TryDir(EyeDir.Left) && m_dir == EyeDir.Max)
                                                    m_dir = EyeDir.Left;
                                                if (TryDir(EyeDir.Right) && m_dir == EyeDir.Max)
                                                    m_dir = EyeDir.Right;
                                            }
                                            else if (tgtMin == outB)
                                            {
                                                if (TryDir(EyeDir.Right) && m_dir == EyeDir.Max)
                                                    m_dir = EyeDir.Right;
                                                if (TryDir(EyeDir.Left) && m_dir == EyeDir.Max)
                                                    m_dir = EyeDir.Left;
                                            }

                                            // If no horizontal direction fit, this falls back to
                                            // closing the vertical gap.
                                            if (Mathf.Round(m_eye.transform.position.y) < Mathf.Round(playerY) && TryDir(EyeDir.Up) && m_dir == EyeDir.Max)
                                            {
                                                m_dir = EyeDir.Up;
                                            }

                                            if (Mathf.Round(m_eye.transform.position.y) > Mathf.Round(playerY) && TryDir(EyeDir.Down) && m_dir == EyeDir.Max)
                                            {
                                                m_dir = EyeDir.Down;
                                            }
                                        }
                                        else
                                        {
                                            // Vertical steering comes first here, and horizontal
                                            // by direct comparison only as a fallback.
                                            if (Mathf.Round(m_eye.transform.position.y) < Mathf.Round(playerY) && TryDir(EyeDir.Up) && m_dir == EyeDir.Max)
                                            {
                                                m_dir = EyeDir.Up;
                                            }

                                            if (Mathf.Round(m_eye.transform.position.y) > Mathf.Round(playerY) && TryDir(EyeDir.Down) && m_dir == EyeDir.Max)
                                            {
                                                m_dir = EyeDir.Down;
                                            }

                                            if (Mathf.Round(m_eye.transform.position.x) < Mathf.Round(playerX) && TryDir(EyeDir.Right) && m_dir == EyeDir.Max)
                                            {
                                                m_dir = EyeDir.Right;
                                            }

                                            if (Mathf.Round(m_eye.transform.position.x) > Mathf.Round(playerX) && TryDir(EyeDir.Left) && m_dir == EyeDir.Max)
                                            {
                                                m_dir = EyeDir.Left;
                                            }
                                        }
                                    }

                                    // When no move toward the player is open, or there is no
                                    // player, the eye takes a random open direction.
                                    if(m_dir == EyeDir.Max)
                                        m_dir =  m_possibleDir[UnityEngine.Random.Range(0, m_possibleDir.Count)];
                                }
                            }
                            else
                            {
                                Console.LogWarning("Boss04 without moves!");
                                // With no open neighbour the eye is pushed Down.
                                m_dir = EyeDir.Down;
                            }


                            // The target is one cell from the unwrapped current cell, so x may
                            // fall outside the grid until it is wrapped where used.
                            m_tgtPos = new GridPos(m_curPos.x, m_curPos.y);
                            switch (m_dir)
                            {
                                case EyeDir.Left:
                                    m_tgtPos.x--;
                                    break;
                                case EyeDir.Right:
                                    m_tgtPos.x++;
                                    break;
                                case EyeDir.Up:
                                    m_tgtPos.y--;
                                    break;
                                case EyeDir.Down:
                                    m_tgtPos.y++;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // First Throw frame: the eye starts heading Up from the cell under its
                        // current position.
                        m_possibleDir = GetPossibleDirections();
                        m_dir = EyeDir.Up;
                        // init pos
                        m_curPos = new GridPos(m_eye.transform.position);
                        m_tgtPos = new GridPos(m_curPos.x, m_curPos.y - 1);
                    }

                    // The route from eye to target is chosen again, the same way as for the
                    // player, so steps across the edge take the short way round.
                    Vector3 actualtgtv = new GridPos(WrapX(m_tgtPos.x), m_tgtPos.y).GridToVector3();

                    float outAb = Mathf.Abs(m_eye.transform.position.x - actualtgtv.x);
                    float outBb = Mathf.Abs(m_eye.transform.position.x - rightMost.x + (leftMost.x - actualtgtv.x));
                    float outCb = Mathf.Abs(leftMost.x - m_eye.transform.position.x + (actualtgtv.x - rightMost.x));

                    float tgtMinb;

                    if (outAb < outCb && outAb < outBb)
                    {
                        tgtMinb = outAb;
                    }
                    else if (outCb < outBb && outCb < outAb)
                    {
                        tgtMinb = outCb;
                    }
                    else
                    {
                        tgtMinb = outBb;
                    }

                    // For example, with dt 0.02 and speed 2 the step is 0.04, or 0.06 in challenge
                    // mode.
                    float moveAmountD = dt * m_currentSpeed * (m_main.m_isChallenge ? 1.5f : 1);

                    // On the direct route the eye moves toward the target and snaps onto it on
                    // overshoot. Updating m_curPos.x is what lets the arrival check pass.
                    if (tgtMinb == outAb)
                    {
                        if (m_eye.transform.position.x < actualtgtv.x)
                        {
                            m_eye.transform.position = new Vector3(m_eye.transform.position.x + moveAmountD, m_eye.transform.position.y, m_eye.transform.position.z);
                            if (m_eye.transform.position.x >= actualtgtv.x)
                            {
                                m_eye.transform.position = new Vector3(actualtgtv.x, m_eye.transform.position.y, 0);
                                m_curPos.x = m_tgtPos.x;
                            }
                        }
                        else if (m_eye.transform.position.x > actualtgtv.x)
                        {
                            m_eye.transform.position = new Vector3(m_eye.transform.position.x - moveAmountD, m_eye.transform.position.y, m_eye.transform.position.z);
                            if (m_eye.transform.position.x <= actualtgtv.x)
                            {
                                m_eye.transform.position = new Vector3(actualtgtv.x, m_eye.transform.position.y, 0);
                                m_curPos.x = m_tgtPos.x;
                            }
                        }
                    }
                    else if (tgtMinb == outCb)
                    {
                        // On the left-edge route the eye keeps moving left. The snap test fires
                        // once x reaches the target's x, which on this route follows the +8 jump
                        // below -4.
                        m_eye.transform.position = new Vector3(m_eye.transform.position.x - moveAmountD, m_eye.transform.position.y, m_eye.transform.position.z);
                        if (m_eye.transform.position.x >= actualtgtv.x)
                        {
                            m_eye.transform.position = new Vector3(actualtgtv.x, m_eye.transform.position.y, 0);
                            m_curPos.x = m_tgtPos.x;
                        }
                    }
                    else 
                    {
                        // Mirror of the left-edge route: moving right until the -8 jump above 4
                        // carries the eye past the target.
                        m_eye.transform.position = new Vector3(m_eye.transform.position.x + moveAmountD, m_eye.transform.position.y, m_eye.transform.position.z);
                        if (m_eye.transform.position.x <= actualtgtv.x)
                        {
                            m_eye.transform.position = new Vector3(actualtgtv.x, m_eye.transform.position.y, 0);
                            m_curPos.x = m_tgtPos.x;
                        }
                    }

                    // Vertical movement never wraps and snaps the same way as horizontal.
                    if (m_eye.transform.position.y < actualtgtv.y)
                    {
                        m_eye.transform.position = new Vector3(m_eye.transform.position.x, m_eye.transform.position.y + moveAmountD, m_eye.transform.position.z);
                        if (m_eye.transform.position.y >= actualtgtv.y)
                        {
                            m_eye.transform.position = new Vector3(m_eye.transform.position.x, actualtgtv.y, 0);
                            m_curPos.y = m_tgtPos.y;
                        }
                    }
                    else if (m_eye.transform.position.y > actualtgtv.y)
                    {
                        m_eye.transform.position = new Vector3(m_eye.transform.position.x, m_eye.transform.position.y - moveAmountD, m_eye.transform.position.z);
                        if (m_eye.transform.position.y <= actualtgtv.y)
                        {
                            m_eye.transform.position = new Vector3(m_eye.transform.position.x, actualtgtv.y, 0);
                            m_curPos.y = m_tgtPos.y;
                        }
                    }

                    // World x wraps over a span of 8, from -4 to 4, to match the grid's horizontal
                    // wrap.
                    if (m_eye.transform.position.x < -4.0f)
                    {
                        m_eye.transform.position = m_eye.transform.position + new Vector3(8, 0, 0);
                    }
                    else if (m_eye.transform.position.x > 4.00f)
                    {
                        m_eye.transform.position = m_eye.transform.position - new Vector3(8, 0, 0);
                    }
                }
                break;

            case PartState.WaitHit:

                m_waitTimer += dt;
                if (m_waitTimer >= m_waitTime)
                {
                    // EnterPartState has already started the attack clip. Playing CloseGuard now
                    // and queuing Attack shows the guard closing first.
                    EnterPartState(PartState.Throw);
                    m_main.m_visual.GetComponent<Animation>().Play("Phase03_CloseGuard");
                    m_main.m_visual.GetComponent<Animation>().PlayQueued("Phase03_Attack");
                }

                // Kill player
                foreach (Collider j in Physics.OverlapSphere(m_eye.transform.position, 0.85f, (1 << 8) | (1 << 10)))
                {
                    ControlPlayer cp = j.gameObject.GetComponent<ControlPlayer>();
                    if (cp != null)
                    {
                        if (!cp.m_onGround && cp.transform.position.y > m_eye.transform.position.y + 0.5f)
                        {
                            cp.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0, 2500, 0));
                            Die(DieMode.SmashCharacter, this);
                        }
                    }
                }

                m_sizeAmount += dt;
                // A slow breathing pulse of ±0.25 around scale 2.
                float s1 = 2 + Mathf.Sin(m_sizeAmount * 3) * 0.25f;
                m_eye.transform.localScale = new Vector3(s1, s1, s1);
                break;

            case PartState.Hit:
                m_invincibleTimer += dt;

                // Visibility flips every 1/16 second. At 0.05 s the value is 0 and the eye is
                // shown; at 0.07 s it is 1 and the eye is hidden.
                bool show = ((int)(m_invincibleTimer * 16) & 1) == 0;
                m_eye.SetVisible(show);
                m_main.SetVisible(show);

                // m_sizeAmount is not advanced in Hit, so this scale stays fixed while blinking.
                float s2 = 1.9f + Mathf.Sin(m_sizeAmount * 1) * 0.15f;
                m_eye.transform.localScale = new Vector3(s2, s2, s2);

                // After m_invincibleTime seconds the eye resumes wandering.
                if (m_invincibleTimer >= m_invincibleTime)
                {
                    EnterPartState(PartState.Throw);
                }

                break;
        }
    }

    void LateUpdate()
    {
        // Advances m_scaleTime every frame, in any state.
        float dt = Time.deltaTime;

        m_scaleTime += dt;

        // Look towards direction
        if (m_currentState == PartState.Throw)
        {
            // The unwrapped cells are one step apart while moving. A zero vector, before the first
            // target or after arrival, is skipped because LookRotation needs a nonzero direction.
            Vector3 dir = m_tgtPos.GridToVector3() - m_curPos.GridToVector3();
            if (dir.magnitude > 0.001f)
                m_eye.transform.localRotation = g_Misc.InterpolQuaternionWithTime(m_eye.transform.localRotation, Quaternion.LookRotation(dir), 4.0f);
        }
    }

    /// <summary>
    /// Going through EnterPartState(Hit) is what costs m_main one energy. Returning 1 matches
    /// ControlProjectile's Die in the shot.
    /// </summary>
    public override int Die(DieMode mode, System.Object caller)
    {
        Console.Log("Part3 DIE");
        EnterPartState(PartState.Hit);
        m_main.m_particleHit.Play();
        return 1;
    }

    void OnDestroy()
    {
        // The eye comes from m_main but is destroyed together with this part.
        if (m_eye != null)
        {
            Destroy(m_eye.gameObject);
            m_eye = null;
        }
    }
}
