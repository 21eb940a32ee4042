/*
 * A grappling hook that flies sideways until it reaches a wall tile or a boss, player or boss weak
 * point, then pulls its owning player toward the point where it stopped. Launch creates a pivot
 * object that the owner snaps to. While m_shooting is true, FixedUpdate adds the distance flown to
 * m_hookTotalDist. After the hook attaches, FixedUpdate advances m_hookMoveDist with a rising
 * speed and moves the pivot, so the player follows it. The playfield wraps at x = ±4, so
 * distances, pivot positions and a second rope piece are all handled across that seam. Die
 * releases the player, removes any temporary tile the hook placed and destroys the hook; OnDestroy
 * then removes the pivot and the detached rope piece.
 */
using UnityEngine;

public class ControlHook : ControlProjectile 
{
    public AudioClip m_sndLaunch;
    public AudioClip m_sndHitEnemy;
    public AudioClip m_sndHitWall;
    public Transform m_visualTip;
    public Transform m_visualRope;
    public Transform m_visualRopeAux;

	/// <summary>
	/// True while the hook is flying. It becomes false on attach or cancel, which switches
	/// FixedUpdate to pulling and lets Update fade the loop sound out.
	/// </summary>
	bool m_shooting = true;

    public AudioClip m_sndHookLoop;
    private AudioSource m_srcHookLoop;
    public AudioClip m_sndPull;
    private AudioSource m_srcPull;



    public ParticleSystem m_trailFX;
    private Transform m_playerPivot;
    /// <summary>
    /// Launch point; the pull moves the pivot away from here along the owner's facing.
    /// </summary>
    private Vector3 m_startPos;
    private Vector3 m_lastPos;
    /// <summary>
    /// Rope length: each physics step adds the distance moved while flying, and this becomes the
    /// total distance the player is pulled.
    /// </summary>
    private float m_hookTotalDist;
    /// <summary>
    /// How far the pivot has travelled during the pull; the hook dies once this reaches
    /// m_hookTotalDist.
    /// </summary>
    private float m_hookMoveDist;
    /// <summary>
    /// Copy of m_hookTotalDist taken at the first wrap, used to size the rope piece left at the
    /// seam.
    /// </summary>
    private float m_hookAuxDist;
    /// <summary>
    /// Pull speed in units per second, starting at 0 and rising by 40 every second, so the pull
    /// accelerates.
    /// </summary>
    private float m_attachSpeed;

    private float m_tipRot;

    /// <summary>
    /// Temporary tile placed one cell behind the stop point; Die destroys it.
    /// </summary>
    private GridTile m_moveTempTile;
    /// <summary>
    /// Defers the launch sound to the next Update, or to the first collision if that comes earlier.
    /// </summary>
    private bool m_playLaunchSound;

    /// <summary>
    /// Set on the first wrap and never cleared; after it is set the hook may also hit its own
    /// owner.
    /// </summary>
    private bool m_wrappedAround;



    // Use this for initialization
    public void Start() 
    {
        base.Start();
        // The loop sound plays from the start at zero volume, and Update only fades it between 0
        // and 1, so it never has to be started or stopped.
        m_srcHookLoop = gameObject.AddComponent<AudioSource>();
        m_srcHookLoop.clip = m_sndHookLoop;
        m_srcHookLoop.loop = true;
        m_srcHookLoop.volume = 0.0f;
        m_srcHookLoop.spatialBlend = 0.0f;
        m_srcHookLoop.Play();
        
        // Created but not played here; the pull sound starts on attach and Die stops it.
        m_srcPull = gameObject.AddComponent<AudioSource>();
        m_srcPull.clip = m_sndPull;
        m_srcPull.loop = false;
        m_srcPull.volume = 1.0f;
        m_srcPull.spatialBlend = 0.0f;
    }

    /// <summary>
    /// Stops the hook exactly as an attach does, then dies at once, so the owner is released
    /// without being pulled.
    /// </summary>
    public void CancelAttack ()
	{
		m_shooting = false;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		// The cell one unit behind the hook, against its flight direction. For example, a hook at
		// x = 2.3 moving right (m_dirH = 1) checks x = 1.3.
		GridPos backTilePos = new GridPos (transform.position - new Vector3 (m_dirH, 0.0f, 0.0f));
		if (m_world.GetTile (backTilePos) == null) {
			m_moveTempTile = new GridTileTemp (m_world, backTilePos, false, this);
			m_world.SetTile (m_moveTempTile, backTilePos, SetTileFX.None);
		}
		Die (DieMode.Alone, this);
	}

    public override void Launch(int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        base.Launch(dirH, dirV, owner, world, initVel);
        bool bInWater = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position);


        // Keeps only the horizontal part of initVel, then adds a fixed upward push of 750.
        GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0.0f, 0.0f);
        GetComponent<Rigidbody>().AddForce(transform.up * 750.0f);

        m_playLaunchSound = true;

        m_startPos = transform.position;
        m_lastPos = transform.position;
        // The pivot is a separate scene object; the owner, which must have a ControlPlayer, is
        // snapped to it, and the pull moves the player by moving the pivot.
        m_playerPivot = new GameObject("HookPlayerPivot").transform;
        m_playerPivot.transform.position = transform.position;
        m_owner.GetComponent<ControlPlayer>().SnapToObject(m_playerPivot, Vector3.zero, 10.0f);

        m_attachSpeed = 0.0f;
        m_shooting = true;
    }

    void Update()
    {
        float fDeltaTime = Time.deltaTime;

        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }

		if(m_shooting) {
            if (m_visualTip) 
            {
                m_visualTip.transform.localRotation = Quaternion.Euler(m_tipRot, 0.0f, 0.0f);
            }
            // While flying, the tip spins two full turns per second, with the spin direction given
            // by m_dirH.
            m_tipRot += fDeltaTime * 360.0f * 2.0f * m_dirH;
        }

        m_srcHookLoop.volume = g_Misc.InterpolReal(m_srcHookLoop.volume, m_shooting ? 1.0f : 0.0f, 16, fDeltaTime);


    }

    void OnDestroy ()
    {
        // The pivot is not a child of the hook, so it must be destroyed explicitly.
        if (m_playerPivot) 
        {
            Destroy (m_playerPivot.gameObject);
            m_playerPivot = null;
        }

        // The rope piece is unparented at the first wrap, so it would not be destroyed along with
        // the hook.
        if (m_visualRopeAux) 
        {
            Destroy (m_visualRopeAux.gameObject);
            m_visualRopeAux = null;
        }
    }

    void FixedUpdate()
    {
        bool bWrappedAround = false;


		Vector3 oldPosWrap = transform.position;

        // Wraps across the 8-unit-wide playfield. m_lastPos is shifted too, so the jump is not
        // counted as rope: moving from x = 3.9 to 4.1 gives a position of -3.9, a m_lastPos of
        // -4.1, and adds only 0.2.
        if (transform.position.x < -4.0f)
        {
            m_lastPos.x += 8.0f;
            transform.position = transform.position + new Vector3(8.0f, 0.0f, 0.0f);
            bWrappedAround = true;
        }
        else if (transform.position.x > 4.0f)
        {
            m_lastPos.x -= 8.0f;
            transform.position = transform.position - new Vector3(8.0f, 0.0f, 0.0f);
            bWrappedAround = true;
        }

        // Only on the first wrap, the rope piece copies the current rope scale, is detached and is
        // left at the pre-wrap position on the seam, while the main rope keeps following the hook.
        if (bWrappedAround && !m_wrappedAround) 
        {
            m_wrappedAround = true;
            if (m_visualRopeAux && m_visualRope) 
            {
                m_hookAuxDist = m_hookTotalDist;
                m_visualRopeAux.transform.localScale = m_visualRope.transform.localScale;
                m_visualRopeAux.transform.parent = null;
                m_visualRopeAux.transform.position = oldPosWrap;

                NGUITools.SetActive(m_visualRopeAux.gameObject,true);
            }
        }

        if (m_shooting)
        {
            bool bAttachToPlayer = false;
            //Stone hit test
			int hitMask = 15238913;
            Collider[] hitColliders = Physics.OverlapSphere (transform.position, 0.5f, hitMask);
            int i = 0;
            while (i < hitColliders.Length)
            {
                ControlStone ctrlStone = hitColliders[i].GetComponent<ControlStone> ();
                // A breakable stone tile within 0.25 plus its hit radius has DoHit called
                // repeatedly until DoHit returns false.
                if (ctrlStone != null && ctrlStone.m_tile != null && ctrlStone.m_tile.CanDie () && Vector3.Distance (transform.position, ctrlStone.transform.position) <= 0.25f + ctrlStone.m_damageHitRadius) 
                {
                    while (ctrlStone.m_tile.DoHit ());
                }
                else
                {
                    ControlBase ctrlBase = hitColliders[i].gameObject.GetComponent<ControlBase>();
                    if (ctrlBase != null) 
                    {
						// Before the first wrap the owner is skipped; after wrapping any character
						// can be hit.
						if (m_wrappedAround || (!m_wrappedAround && ctrlBase != m_owner)) {
							if (ctrlBase != this) {
								if (Vector3.Distance (transform.position, hitColliders [i].bounds.center) <= 0.25f + ctrlBase.m_damageHitRadius) {
                                    // Only these types stop the hook and start the pull. Other
                                    // characters are hit and the hook keeps flying.
                                    if (ctrlBase is ControlBoss || ctrlBase is ControlPlayer || ctrlBase is ControlBossW8WeakPoint)
                                    {
                                        bAttachToPlayer = true;
                                    }

									// The hit sound plays only when Die reports a positive result.
									if (ctrlBase.Die (DieMode.Hook, this) > 0) {
										SoundMan.Play (m_sndHitEnemy, transform.position);
									}
								}
							}
						}
                    }
                }
                i++;
            }

            //Wall hit test
            GridTile hitTile = m_world.GetTile(new GridPos(transform.position));
            // Any tile that is not temporary counts as a wall, so temporary tiles, including ones
            // placed by hooks, are flown through.
            if (hitTile != null && !(hitTile is GridTileTemp))
            {
				SoundMan.Play(m_sndHitWall, transform.position);

                bAttachToPlayer = true;
            }

            if (bAttachToPlayer)
            {
                m_srcPull.Play();

                if (m_trailFX)
                {
                    m_trailFX.loop = false;
                    m_trailFX.Stop();
                }

				m_shooting = false;
				GetComponent<Rigidbody>().isKinematic = false;
				GetComponent<Rigidbody>().velocity = Vector3.zero;
				// The temporary tile is placed only if the back cell is empty, and it is kept in
				// m_moveTempTile so Die can remove it.
				GridPos backTilePos = new GridPos (transform.position - new Vector3 (m_dirH, 0.0f, 0.0f));
				if (m_world.GetTile (backTilePos) == null) {
	                m_moveTempTile = new GridTileTemp(m_world, backTilePos, false, this);
		            m_world.SetTile(m_moveTempTile, backTilePos, SetTileFX.None);
				}
            }
            else
            {
                m_hookTotalDist += Vector3.Distance(m_lastPos, transform.position);
            }

        }
        else if (m_owner)
        {
            // Pull phase. Once the pulled distance reaches the rope length, the hook dies and the
            // owner is released; the early return skips the rope update for this step.
            if (m_hookMoveDist <= m_hookTotalDist)
            {
                m_hookMoveDist += m_attachSpeed * Time.deltaTime;
                if (m_hookMoveDist >= m_hookTotalDist) 
                {
                    Die (DieMode.Alone, this);
                    return;
                }
            }


            ControlPlayer ctrlPlayer = m_owner.GetComponent<ControlPlayer>();
            // The pivot sits at the start point plus the owner's direction times the pulled
            // distance, wrapped into [-4, 4). Example: start 3, direction 1, pulled 2 gives 5,
            // then 9, then 9 % 8 = 1, then -3. The line after the modulo handles C#'s negative
            // remainder: -7 gives -3, then 5, then 1.
            Vector3 newPos = m_startPos + new Vector3(ctrlPlayer.m_dir * m_hookMoveDist, 0, 0);
            newPos.x += 4.0f;
            newPos.x %= 8.0f;
            if (newPos.x < 0) newPos.x += 8.0f;
            newPos.x -= 4.0f;
            m_playerPivot.position = newPos;

            // The speed rises by 40 per second each second; for example, 0.5 s after attaching the
            // pull runs at 20 units per second.
            m_attachSpeed += Time.deltaTime * 40.0f;
        }


        if (m_visualRope) 
        {
            // Shows the remaining rope minus 0.25, never shorter than 0.1. For example, a rope of
            // 3 pulled by 1 is drawn at 1.75.
            m_visualRope.transform.localScale = new Vector3(Mathf.Max(m_hookTotalDist - m_hookMoveDist - 0.25f, 0.1f), m_visualRope.transform.localScale.y, m_visualRope.transform.localScale.z);
        }

        if (m_visualRopeAux && m_wrappedAround) 
        {
            // The seam rope piece shrinks from its snapshot length as the pull advances, with no
            // 0.25 offset.
            m_visualRopeAux.transform.localScale = new Vector3(Mathf.Max(m_hookAuxDist - m_hookMoveDist, 0.1f), m_visualRopeAux.transform.localScale.y, m_visualRopeAux.transform.localScale.z);
        }

        // Stored for the distance accumulation in the next step.
        m_lastPos = transform.position;
    }

    private void PlayerReleased(ControlPlayer ctrlPlayer)
    {
    }


    public override int Die(DieMode mode, object caller)
    {
        // A null owner means the hook has already died, so later calls from CancelAttack, the pull
        // or other hits return 0 and do nothing.
        if (!m_owner)
        {
            return 0;
        }

        m_srcPull.Stop();

        ControlPlayer ctrlPlayer = m_owner.GetComponent<ControlPlayer>();
        // The owner is cleared before the release so that any further Die call stops at the check
        // above, and the pull branch in FixedUpdate, which needs m_owner, no longer runs.
        m_owner = null;
        ctrlPlayer.ReleaseFromObject(Vector3.zero);
        if (m_moveTempTile != null)
        {
            m_moveTempTile.Destroy();
            m_moveTempTile = null;
        }
        Destroy (gameObject);
        return 1;
    }
}
