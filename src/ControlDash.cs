/*
 * A player dash run as a projectile: Launch snaps the owning player to the projectile and marks
 * them as dashing, and FixedUpdate wraps it across the screen edges. FixedUpdate also digs or
 * explodes tiles, hits stones and enemies, and stops on walls or after enough columns. LateUpdate
 * stretches the two trail effects from the start point to the current position, split in two after
 * a wrap. CancelDash and Die end the dash, release the player and tear down the effects. The
 * launch sound is queued by a flag and played by Update.
 */
using UnityEngine;

[System.Serializable]
public class DashEffectPair
{
    /// <summary>
    /// Start and end points of one trail segment; LateUpdate positions and rotates them.
    /// </summary>
    public Transform m_src;
    public Transform m_tgt;
    public Renderer m_visual;
}

public class ControlDash : ControlProjectile {

    public AudioClip m_sndLaunch = null;
    public AudioClip m_sndHitEnemy = null;
    public AudioClip m_sndHitWall = null;
    public DashEffectPair[] m_dashEffect;
    /// <summary>
    /// Temporary tile created by CancelDash; Die destroys it and clears the field.
    /// </summary>
    GridTile m_moveTempTile = null;
    Vector3 m_startPos = new Vector3();
    Vector3 m_lastPos = new Vector3();
    /// <summary>
    /// Position just before the last wrap; after a wrap, the first trail segment ends here.
    /// </summary>
    Vector3 m_wrapStartPos = new Vector3();
    bool m_wrapEffect = false;
    public Transform m_dashParticles;

    public static int m_dashSpeedIndex;
    public bool m_alwaysDoStomp = false;
    public bool m_destroyStones = false;
    public float m_speed = 1150;
    public float m_delayStomp = 1;

    bool m_playLaunchSound = false;
    bool m_wrappedAround = false;
    bool m_shooting = true;
    /// <summary>
    /// Horizontal sign passed to Launch; used to place the temp tile behind the dash and to knock
    /// the player back.
    /// </summary>
    int m_dashDir;
    GridPos m_currTilePos;
    /// <summary>
    /// Count of grid columns entered; reaching 9 stops the dash.
    /// </summary>
    int m_tilesMoved;
    ControlPlayer m_player;

    public override void Start()
    {
        base.Start();

    }

    public override void Launch(int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        base.Launch(dirH, dirV, owner, world, initVel);

        m_dashDir = dirH;

        //do underwater check
        bool isUnderwater = (m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position));

        GetComponent<Rigidbody>().velocity = new Vector3(1, 0, 0);
        GetComponent<Rigidbody>().AddForce(transform.up * m_speed);

        // The player is attached to the projectile, so they ride along with the dash until Die
        // releases them.
        m_owner.GetComponent<ControlPlayer>().SnapToObject(transform, Vector3.zero, 10f, true);
        m_shooting = true;

        // Start column for the m_tilesMoved count and start point for the trail.
        m_currTilePos = new GridPos(transform.position);
        m_startPos = transform.position;

        if(m_owner is ControlPlayer)
        {
            m_player = (ControlPlayer)m_owner;
            m_player.m_isDashing = true;
        }
        else
        {
            m_player = null;
        }

        m_playLaunchSound = true;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        //yeah yeah, this is stupid. But since u can only play on main thread, we can't
        //call the sound in launch.
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }
    }

    void FixedUpdate()
    {
        bool m_isWrapping = false;
        Vector3 tempPos = transform.position;

        // we wraparound the beam.
        Vector3 p = transform.position;
        // The play area spans x = -4 to 4 and wraps by 8 units. For example, x = -4.2 becomes 3.8.
        // m_lastPos is shifted by the same amount so it stays consistent with the new position.
        if (p.x < -4)
        {
            m_lastPos.x += 8;
            m_wrapStartPos = transform.position;
            transform.position += new Vector3(8, 0, 0);
            m_isWrapping = true;
        }
        else if (transform.position.x > 4)
        {
            m_lastPos.x -= 8;
            m_wrapStartPos = transform.position;
            transform.position -= new Vector3(8, 0, 0);
            m_isWrapping = true;
        }
        if (m_isWrapping && !m_wrappedAround)
        {
            m_wrappedAround = true;
        }

        if (m_shooting)
        {
            bool hitStop = false;

            //test collision with stones/enemies
            int hitMask = 15238913;

            Collider[] detectedObj = Physics.OverlapSphere(transform.position, 0.5f, hitMask);
            for (int i = 0; i < detectedObj.Length; i++)
            {
                //test the stones first
                ControlStone stone = detectedObj[i].GetComponent<ControlStone>();
                // The stone must also be within 0.25 plus its damage radius, which is tighter than
                // the 0.5 overlap sphere.
                if (stone != null && stone.m_tile!=null && stone.m_tile.CanDie() && (Vector3.Distance(transform.position, stone.transform.position) <= (0.25f + stone.m_damageHitRadius)))
                {
                    while (stone.m_tile.DoHit()) ; //keep calling hit, until it explodes
                    m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
                    
                }
                else
                {

                    //this is for digging
                    GridPos bulletTile = new GridPos(transform.position);
                    GridTile currTile = m_world.GetTile(bulletTile);

                    // The column count only advances inside this loop, so it moves on frames where
                    // some overlapped collider is not a breakable stone.
                    if (m_currTilePos.x != bulletTile.x)
                    {
                        m_tilesMoved++;
                        m_currTilePos = bulletTile;
                    }
                    if (m_tilesMoved >= 9)
                    {
                        hitStop = true; //dont dig more than max.
                    }

                    //test grid
                    if (currTile != null)
                    {
                        if (currTile.CanDig())
                        {
                            currTile.BonusIsOrb();
                            currTile.DoDig();
                            m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.35f);
                        }
                        else if (m_destroyStones || m_player.m_isSuperTimer >= 0)
                        {
                            if (currTile.CanDie())
                            {
                                currTile.BonusIsOrb();
                                currTile.DoExplode();
                                m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
                            }
                        }
                    }

                    //test the enemies
                    ControlBase otherEnemy = detectedObj[i].gameObject.GetComponent<ControlBase>();

                    if (otherEnemy != null && otherEnemy != m_owner && otherEnemy != this)
                    {
                        if (Vector3.Distance(transform.position, detectedObj[i].bounds.center) <= (0.25f + otherEnemy.m_damageHitRadius))
                        {
                            // Boss bodies and weak points stop the dash. The boss dies with the
                            // player as caller, and the player is knocked back opposite m_dashDir
                            // with an impulse of 50 plus a force of 5000 tilted slightly upward.
                            // m_delayStomp is added to the action timer, and the early return
                            // skips the wall test.
                            if (otherEnemy is ControlBoss || otherEnemy is ControlBossW2WeakPoint ||
                                otherEnemy is ControlBossW3WeakPoint || otherEnemy is ControlBossW6WeakPoint ||
                                otherEnemy is ControlBossW7WeakPoint || otherEnemy is ControlBossW8WeakPoint)
                            {
                                otherEnemy.Die(DieMode.Arrow, m_player);

                                CancelDash();
                                m_player.GetComponent<Rigidbody>().AddForce(new Vector3(m_dashDir * -1, 0, 0) * 50, ForceMode.Impulse);
                                m_player.GetComponent<Rigidbody>().AddForce(new Vector3(m_dashDir * -1, 0.15f, 0) * 5000);
                                m_player.m_actionTimer += m_delayStomp;
                                return;
                            }
                            else if (otherEnemy.Die (DieMode.Hook, this) > 0)
                            {
                                SoundMan.Play (m_sndHitEnemy, transform.position);
                                m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.25f);
                            }
                        }
                    } // not null END

                } // not a stone BIG ELSE END.

            } // enemy & stone checking END

            //test collision with wall
            {
                GridTile tile = m_world.GetTile(new GridPos(transform.position));
                // Temporary tiles are ignored, so any other tile under the projectile is treated
                // as a wall.
                if (tile != null && !(tile is GridTileTemp))
                {
                    SoundMan.Play(m_sndHitWall, transform.position);
                    hitStop = true;
                }

                if (hitStop)
                {
                    CancelDash();
                }

            }

        }
        else //not shooting 
        {
            m_lastPos = transform.position;
        }

    }

    void LateUpdate()
    {
        //special logic to handle the projectile effect.
        if (m_wrappedAround)
        {

            // After a wrap, segment 0 runs from m_startPos to m_wrapStartPos at the exit edge.
            // Segment 1 runs from the opposite edge (-4 when moving right, 4 when moving left) to
            // the current position.
            NGUITools.SetActive(m_dashEffect[1].m_src.parent.gameObject, true);
            m_dashEffect[1].m_src.position = transform.position;
            m_dashEffect[1].m_tgt.parent.transform.rotation = Quaternion.Euler(new Vector3(0, 0 ,0));

            // The two directions differ only in the rotations that flip the trail visuals and in
            // which edge segment 1 starts from.
            if (m_dirH > 0)
            {
                m_dashEffect[0].m_tgt.position = new Vector3(m_startPos.x, m_dashEffect[0].m_tgt.position.y, m_dashEffect[0].m_tgt.position.z);
                m_dashEffect[0].m_src.position = new Vector3(m_wrapStartPos.x, m_dashEffect[0].m_src.position.y, m_dashEffect[0].m_src.position.z);
                m_dashEffect[0].m_tgt.localRotation = Quaternion.Euler(new Vector3(-90, 180, 0));
                m_dashEffect[0].m_src.localRotation = Quaternion.Euler(new Vector3(-90, 180, 0));
                m_dashEffect[0].m_tgt.parent.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
                m_dashEffect[1].m_tgt.position = new Vector3(-4, m_wrapStartPos.y, m_wrapStartPos.z);
            }
            else
            {
                m_dashEffect[0].m_tgt.position = new Vector3(m_startPos.x, m_dashEffect[0].m_tgt.position.y, m_dashEffect[0].m_tgt.position.z);
                m_dashEffect[0].m_src.position = new Vector3(m_wrapStartPos.x, m_dashEffect[0].m_src.position.y, m_dashEffect[0].m_src.position.z);
                m_dashEffect[0].m_tgt.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));
                m_dashEffect[0].m_src.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));
                m_dashEffect[0].m_tgt.parent.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 180));
                m_dashEffect[1].m_tgt.position = new Vector3(4, m_wrapStartPos.y, m_wrapStartPos.z);
            }

        }
        else
        {
            if (m_dirH > 0)
            {
                // Without a wrap, only segment 0 is used, with its end pinned to the start x at
                // the source's height.
                m_dashEffect[0].m_tgt.position = new Vector3(m_startPos.x, m_dashEffect[0].m_src.position.y, m_dashEffect[0].m_src.position.z);
                m_dashEffect[0].m_tgt.localRotation = Quaternion.Euler(new Vector3(-90, 180, 0));
                m_dashEffect[0].m_src.localRotation = Quaternion.Euler(new Vector3(-90, 180, 0));
                m_dashEffect[0].m_tgt.parent.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
            }
            else
            {
                m_dashEffect[0].m_tgt.position = new Vector3(m_startPos.x, m_dashEffect[0].m_src.position.y, m_dashEffect[0].m_src.position.z);
                m_dashEffect[0].m_tgt.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));
                m_dashEffect[0].m_src.localRotation = Quaternion.Euler(new Vector3(-90, 0, 0));
                m_dashEffect[0].m_tgt.parent.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 180));
            }

        }
    }

    /// <summary>
    /// Stops shooting and zeroes the velocity. If the grid cell one unit behind the dash direction
    /// is empty, a temporary tile is placed there and stored in m_moveTempTile, which Die then
    /// destroys.
    /// </summary>
    public void CancelDash()
    {
        m_shooting = false;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GridPos newTemp = new GridPos(transform.position - new Vector3(m_dashDir, 0, 0));
        if (m_world.GetTile(newTemp) == null)
        {
            m_moveTempTile = new GridTileTemp(m_world, newTemp, false, this);
            m_world.SetTile(m_moveTempTile, newTemp, SetTileFX.None);
        }
        Die(DieMode.Alone, this);
    }

    public override int Die(DieMode mode, object caller)
    {
        // m_owner is cleared below, so a second call returns 0 and does nothing.
        if (!m_owner)
        {
            return 0;
        }

        ControlPlayer thePlayer = m_owner.GetComponent<ControlPlayer>();
        // Stops the player's visual animation and detaches the player before the projectile is
        // destroyed.
        thePlayer.m_visual.GetComponent<Animation>().Stop();
        m_owner = null;
        thePlayer.ReleaseFromObject(Vector3.zero);

        if (m_moveTempTile != null)
        {
            m_moveTempTile.Destroy();
            m_moveTempTile = null;
        }

        if (m_player)
        {
            m_player.m_isDashing = false;
        }
        // Both trail parents are destroyed at once. The projectile and its particles linger for
        // 0.6 s while this component is disabled, so FixedUpdate and LateUpdate stop running.
        Destroy(m_dashEffect[0].m_src.parent.gameObject);
        Destroy(m_dashEffect[1].m_src.parent.gameObject);
        Destroy(m_dashParticles, 0.6f);
        Destroy(gameObject, 0.6f);
        GetComponent<ControlDash>().enabled = false;
        return 1;
    }
}
