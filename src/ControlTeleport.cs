/*
 * Moves the player between two linked teleport pads of the same colour. InitTeleport must run
 * before LinkTeleports, which scans the world's teleport list for a partner with the same colour
 * and, when set, the same block ID. In Update, an idle pad watches its vortex point for a player
 * starting a dig while teleports are enabled. It hides that player, and after 0.5 s it moves them
 * to the partner's vortex and hands them over. The partner waits a further 0.5 s, shows the
 * player, plays the leave effects and telefrags whatever overlaps the arrival point.
 */
using UnityEngine;

public class ControlTeleport : ControlBase {
    private const float m_teleTime = 1.0f;
    /// <summary>
    /// Both timers are zero or negative when idle. The enter timer runs on the source pad and the
    /// leave timer on the target pad, and each Update advances at most one of them.
    /// </summary>
    private float m_enterTimer = -1.0f;
    private float m_leaveTimer = -1.0f;

    public Transform m_fxEnter;
    public AudioClip m_sndEnter;
    public Transform m_fxLeave;
    public AudioClip m_sndLeave;
    public AudioClip m_sndFrag;

    private GridTileTeleport m_tile;
    private ControlTeleport m_teleOther;

    /// <summary>
    /// Point one unit above the pad where the player is picked up, arrives, and where effects
    /// spawn.
    /// </summary>
    private Vector3 m_teleVortex;
    private ControlPlayer m_telePlayer;

    /// <summary>
    /// -1 means unassigned. InitTeleport copies the tile's ID, and a non-negative ID limits linking
    /// to pads with the same ID.
    /// </summary>
    [HideInInspector]
    public int m_blockID = -1;

    public ControlTeleport() {
    }

    public override void Start() {
        base.Start();
    }

    public void InitTeleport(GridTileTeleport tile) {
        m_tile = tile;
        m_blockID = tile.m_tileID;
        m_teleVortex = transform.position + new Vector3(0,1,0);
    }

    /// <summary>
    /// Each pad links itself. Extra matches log an error and the first one is kept; no match leaves
    /// m_teleOther null, which makes Update return at once.
    /// </summary>
    public void LinkTeleports() {
        m_teleOther = null;
        if (m_blockID < 0) {
            foreach (ControlTeleport c in m_world.m_teleInstances) {
                if (c != this && c.m_tile.m_color == m_tile.m_color) {
                    if (m_teleOther == null) {
                        m_teleOther = c;
                    }
                    else {
                        Console.LogError("Teleports misconfigured: more than two of " + m_tile.m_color);
                    }
                }
            }
        }
        else {
            foreach (ControlTeleport c in m_world.m_teleInstances) {
                if (c != this && c.m_tile.m_color == m_tile.m_color && c.m_blockID == m_blockID) {
                    if (m_teleOther == null) {
                        m_teleOther = c;
                    }
                    else {
                        Console.LogError("Teleports misconfigured: more than two of " + m_tile.m_color);
                    }
                }
            }
        }

        if (m_teleOther == null) {
            Console.LogError("Teleports misconfigured: must be two of " + m_tile.m_color);
        }
    }

    private void TeleEnterFX() {
		// The player leaves the world optimizer while hidden; TeleLeaveFX adds it back.
		m_world.OptimizerDel(m_world.m_playerInstance.gameObject);

        if (m_sndEnter) {
            SoundMan.Play(m_sndEnter, m_teleVortex);
        }

        if (m_fxEnter) {
            Transform trans = (Transform)Instantiate(m_fxEnter, m_teleVortex + new Vector3(0, 0, -1), Quaternion.identity);
            Destroy(trans.gameObject, 5.0f);
        }
    }

    private void TeleLeaveFX() {
		m_world.OptimizerAdd(m_world.m_playerInstance.gameObject);
        m_world.m_playerInstance.m_isTelefragTimer = 0.1f;

        if (m_sndLeave) {
            SoundMan.Play(m_sndLeave, m_teleVortex);
        }

        if (m_fxLeave) {
            Transform trans = (Transform)Instantiate(m_fxLeave, m_teleVortex + new Vector3(0, 0, -1), Quaternion.identity);
            Destroy(trans.gameObject, 5.0f);
        }
    }

    void Update() {
        // An unlinked pad neither teleports nor updates its visual.
        if (m_teleOther == null) {
            return;
        }

        float dt = Time.deltaTime;
        if (m_enterTimer > 0) {
            m_enterTimer -= dt;
            if (m_enterTimer <= 0) {
                // Handover: the partner takes the player and starts its 0.5 s leave timer, and
                // this pad is idle again because both of its timers are now zero or less.
                m_telePlayer.transform.position = m_teleOther.m_teleVortex;
                m_teleOther.m_telePlayer = m_telePlayer;
                m_teleOther.m_leaveTimer = 0.5f;
            }
        }
        else if (m_leaveTimer > 0) {
            m_leaveTimer -= dt;
            if (m_leaveTimer <= 0) {
                NGUITools.SetActive(m_telePlayer.gameObject, true);
                TeleLeaveFX();

                //kill enemy-visor bugs that we teleported into
                int count = 0;
                // Anything in the mask within 0.45 of the arrival point is told to die by
                // telefrag, and the returns are summed. A collider without a ControlBase that
                // belongs to a diggable tile is dug instead. The frag sound plays only if
                // something reported a kill.
                Collider[] cols = Physics.OverlapSphere(m_teleVortex, 0.45f, 6324993);
                foreach (Collider col in cols) {
                    ControlBase b = col.GetComponent<ControlBase>();
                    if (b != null) {
                        count += b.Die(DieMode.Telefrag, this);
                    }
                    else {
                        GridTile t = m_world.FindTile(col.transform);
                        if (t != null && t.CanDig()) {
                            t.DoDig();
                        }
                    }
                }

                if (count > 0 && m_sndFrag) {
                    SoundMan.Play(m_sndFrag, m_teleVortex);
                }
            }
        }
        else {
            if (m_world.m_teleportsEnabled) {
                // A player within 0.2 of the vortex enters only on a fresh dig press, and that dig
                // input is cleared.
                Collider[] colliders = Physics.OverlapSphere(m_teleVortex, 0.2f, 1024);
                foreach(Collider c in colliders) {
                    ControlPlayer p = c.gameObject.GetComponent<ControlPlayer>();
                    if (p != null) {
                        if (p.m_currDig > 0 && p.m_prevDig == 0) {
                            p.m_currDig = 0;
                            TeleEnterFX();
                            m_telePlayer = p;
							NGUITools.SetActive(m_telePlayer.gameObject, false);
                            m_enterTimer = 0.5f;
                        }
                    }
                }
            }
        }

        //change visual for when it's enabled
        if (m_world.m_teleportsEnabled) {
            // The Y rotation flips the pad model: 0 when teleports are enabled, 180 when they are
            // disabled.
            m_tile.m_tile.transform.rotation = Quaternion.Euler(new Vector3(-90, 00, 0));
        }
        else {
            m_tile.m_tile.transform.rotation = Quaternion.Euler(new Vector3(-90, 180, 0));
        }
    }
}
