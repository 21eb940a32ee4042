/*
 * Drives a moving platform that a physics body pushes back and forth along one axis, turning
 * around at blocking tiles, and carries a player who lands on it. Start reads the axis and
 * direction from the level's tile layer under the platform, then freezes the other axis.
 * FixedUpdate applies the push force, clamps the speed, sets the cog animation speed and, while a
 * rider is snapped on, handles digging or pushing during pauses, jumping off and dropping off. The
 * trigger handler snaps a standing or falling player on. Most release paths clear the rider and
 * start m_ignoreTriggerTimer so the same contact cannot snap the player straight back.
 */
using UnityEngine;

public class ControlPlat : ControlBase {
    /// <summary>
    /// Height above the platform's origin at which a landing player is snapped; the jump path also
    /// reuses this value as a short trigger-ignore time.
    /// </summary>
    const float m_snapDeltaY = 0.1f;

    /// <summary>
    /// Player currently riding, or null when the platform is empty. Only OnTriggerEnter_Plat sets
    /// it; EnablePlat, DisablePlat and PlayerReleased clear it.
    /// </summary>
    private ControlPlayer m_ctrlPlayer;

    public Transform m_platLandFX;
    public Transform m_platDestroyFX;

    public AudioClip m_sndStep;
    public AudioClip m_sndLeave;
    public AudioClip m_sndOpen;

    public ParticleSystem[] m_visual;
    public Animation m_animCogs;
    public Animation m_animBody;
    public Animation m_animBase;

    /// <summary>
    /// m_forcePlayerOn scales every release impulse given to the player, m_forceAlone is the push
    /// applied to the platform each fixed step, and m_maxVel caps the speed along the axis and
    /// normalises the cog animation speed.
    /// </summary>
    public float m_forcePlayerOn = 100.0f;
    public float m_forceAlone = 50.0f;
    public float m_maxVel = 4.0f;

    /// <summary>
    /// Countdowns that drop by the fixed delta every FixedUpdate and may go negative; a value of
    /// zero or less counts as elapsed. This timer blocks re-snapping after a release,
    /// m_stopMoveTimer is the pause after bouncing off a blocker, and m_ignoreJumpOutTimer gates
    /// the sideways jump-off.
    /// </summary>
    private float m_ignoreTriggerTimer;
	private float m_ignoreJumpOutTimer;
	private float m_stopMoveTimer;

    /// <summary>
    /// After Start this is +1 or -1 along m_axis, and it flips each time the platform meets a
    /// blocker.
    /// </summary>
    private int m_dir;
    private PlatformAxis m_axis;

    public ControlPlat()
    {
    }

    void Start() {
        base.Start();

        // The tile code at the platform's grid cell picks the axis and direction. Row and column
        // are clamped, so a platform outside the layer reads an edge tile rather than indexing out
        // of range. Unlisted codes leave m_dir at 0 and m_axis at its default.
        if (m_world.m_grid != null && g_AllLevels.GetSelLevel() != null) {
            GridPos p = new GridPos(transform.position);
            LevelLayer z = g_AllLevels.GetSelLevel().GetIALayer();
            int type = z == null ? 0 : z.m_tiles[Mathf.Clamp(p.y, 0, z.m_tiles.GetLength(0) - 1),
                                    Mathf.Clamp(p.x, 0, z.m_tiles.GetLength(1) - 1)];
            switch (type) {
                case 47:
                    m_dir = 1;
                    m_axis = PlatformAxis.Horiz;
                    break;
                case 48:
                    m_dir = -1;
                    m_axis = PlatformAxis.Horiz;
                    break;
                case 55:
                    m_dir = 1;
                    m_axis = PlatformAxis.Vert;
                    break;
                case 56:
                    m_dir = -1;
                    m_axis = PlatformAxis.Vert;
                    break;
            }
        }

        // Zero here means no code matched or there was no grid or level, so a direction is picked
        // at random. The integer Random.Range excludes its upper bound and returns 0 or 1.
        if (m_dir == 0) {
            m_dir = Random.Range(0, 2) != 0 ? 1 : -1;
        }

        // Freezing the cross-axis position lets forces and collisions move the body only along its
        // own axis.
        if (m_axis == PlatformAxis.Vert) {
            GetComponent<Rigidbody>().constraints =
                GetComponent<Rigidbody>().constraints | RigidbodyConstraints.FreezePositionX;
        } else {
            GetComponent<Rigidbody>().constraints =
                GetComponent<Rigidbody>().constraints | RigidbodyConstraints.FreezePositionY;
        }
    }

    /// <summary>
    /// Re-arms the platform after it drops a rider. Looping visuals restart at normal speed, zeroed
    /// timers let it move and accept a rider at once, and any stale rider reference is dropped.
    /// </summary>
    public void EnablePlat() {
        enabled = true;

        foreach (ParticleSystem fx in m_visual) {
            fx.Stop();
            fx.loop = true;
            fx.playbackSpeed = 1.0f;
            fx.Play();
        }

        m_ignoreTriggerTimer = 0.0f;
        m_stopMoveTimer = 0.0f;

        m_ctrlPlayer = null;
    }

    /// <summary>
    /// The dig, jump and Wings releases call this with false, which only plays the effect and
    /// sound. True also makes the particles stop looping and run at 20x speed, and it disables the
    /// component so FixedUpdate stops.
    /// </summary>
    private void DisablePlat(bool forever) {
        m_ctrlPlayer = null;

        if (forever) {
            foreach (ParticleSystem fx in m_visual) {
                fx.loop = false;
                fx.playbackSpeed = 20.0f;
            }
        }

        CreatePlatDestroyFX();

        if (m_sndOpen) {
            SoundMan.Play(m_sndOpen, transform.position);
        }
        
        if (forever) {
            enabled = false;
        }
    }

    /// <summary>
    /// Snaps only when there is no rider, the post-release ignore time has run out, and the player
    /// isn't already snapped to something. A flying player is taken only while its upward speed is
    /// at most 0.5, so a player rising quickly through the trigger isn't caught.
    /// </summary>
    private void OnTriggerEnter_Plat(Collider other) {
        if (m_ignoreTriggerTimer <= 0.0f && m_ctrlPlayer == null) {
            ControlPlayer player = other.GetComponent<ControlPlayer>();
            if (player != null && player.IsSnappedToObject() == false) {
                if (player.m_isFlying == false || (player.m_isFlying && player.GetComponent<Rigidbody>().velocity.y <= 0.5f)) { 
                    m_ctrlPlayer = player;
                    m_ctrlPlayer.SnapToObject(transform, new Vector3(0, m_snapDeltaY, 0), 10, false);

                    // Zero lets the sideways jump-off check pass straight away.
                    m_ignoreJumpOutTimer = 0.0f;

                    CreatePlatLandFX();

                    if (m_sndStep != null) {
                        SoundMan.Play(m_sndStep, transform.position);
                    }
                }
            }
        }
    }

    private void OnTriggerExit_Plat(Collider other) {
    }

    private void PlayerReleased(ControlPlayer ctrlPlayer) {
        m_ctrlPlayer = null;
    }

    /// <summary>
    /// Spawns the world's landing effect half a unit below the platform and destroys the instance
    /// after 3 seconds.
    /// </summary>
    private void CreatePlatLandFX() {
        if (m_world.m_landFX != null) {
            Transform trans = (Transform)GameObject.Instantiate(m_world.m_landFX, transform.position + new Vector3(0, -0.5f, 0), m_world.m_landFX.transform.rotation);
            Destroy(trans.gameObject, 3.0f);
        }
    }

    private void CreatePlatDestroyFX() {
        if (m_world.m_landFX != null) {
            Transform trans = (Transform)GameObject.Instantiate(m_world.m_landFX, transform.position + new Vector3(0, -0.5f, 0), m_world.m_landFX.transform.rotation);
            Destroy(trans.gameObject, 3.0f);
        }
    }

    void FixedUpdate() 
    {
        float dt = Time.fixedDeltaTime;
        m_ignoreTriggerTimer -= dt;
        m_stopMoveTimer -= dt;
		m_ignoreJumpOutTimer -= dt;

        // Horizontal wrap: leaving the range -4..4 shifts the platform by 8 units, so x = -4.2
        // becomes 3.8.
        if (transform.position.x < -4) {
            transform.position = transform.position + new Vector3(8, 0, 0);
        }
        else if (transform.position.x > 4) {
            transform.position = transform.position - new Vector3(8, 0, 0);
        }

        // While not paused, the platform plays Closing, probes the cell past its leading edge and
        // pushes itself along its axis.
        if (m_stopMoveTimer <= 0.0f) {
            if (m_animBody != null && m_animBody.IsPlaying("Closing") == false) {
                m_animBody.Play("Closing");
            }

            bool stopPlat = false;

            // The probe sits 0.501 ahead in the travel direction, just past half a cell, so it
            // lands in the next cell. For example, x = 2.0 with m_dir = -1 probes x = 1.499.
            GridPos p = new GridPos(transform.position + 
                (m_axis == PlatformAxis.Horiz ? new Vector3(m_dir * 0.501f, 0.0f, 0.0f) : new Vector3(0.0f, m_dir * 0.501f, 0.0f)));
            GridTile tile = m_world.GetTile(p);
            // Ice in the path is exploded and then treated as empty, so it doesn't stop the
            // platform.
            if (tile != null && tile is GridTileIce) {
                tile.DoExplode();
                tile = null;
            }

            // Any other tile that isn't a GridTileTemp blocks. With no blocking tile, the layer
            // code at the probed cell can still stop the platform.
            if (tile != null && !(tile is GridTileTemp)) {
                stopPlat = true;
            }
            else {
                LevelLayer z = g_AllLevels.GetSelLevel().GetIALayer();
                int type = z == null ? 0 : z.m_tiles[Mathf.Clamp(p.y, 0, z.m_tiles.GetLength(0) - 1),
                                        Mathf.Clamp(p.x, 0, z.m_tiles.GetLength(1) - 1)];
                if (type == 80) {
                    stopPlat = true;
                }
            }

            // On a block the platform reverses, pauses for 0.5 s and drops its velocity to zero,
            // so leftover momentum doesn't carry it into the blocker. The force below is still
            // applied in this step, already in the new direction.
            if (stopPlat) {
                m_dir = -m_dir;
                m_stopMoveTimer = 0.5f;
                GetComponent<Rigidbody>().velocity = Vector3.zero;
            }

            if (m_axis == PlatformAxis.Horiz) {
                GetComponent<Rigidbody>().AddForce(m_dir * m_forceAlone, 0, 0);
            }
            else {
                GetComponent<Rigidbody>().AddForce(0, m_dir * m_forceAlone, 0); 
            }    
        }
        else {
            // During the pause Opening plays; the rider's dig or push and the sideways jump-off
            // below act only in this window.
            if (m_animBody != null && m_animBody.IsPlaying("Opening") == false) {
                m_animBody.Play("Opening");
            }
        }

        // Speed along the axis is clamped to m_maxVel and keeps its sign, and vel ends as the
        // capped axis speed. For example, an x velocity of -6 with m_maxVel 4 becomes -4, and vel
        // becomes 4.
        float vel = 0;
        if (m_axis == PlatformAxis.Horiz) {
            vel = Mathf.Abs(GetComponent<Rigidbody>().velocity.x);
            if (vel > m_maxVel) {
                if (GetComponent<Rigidbody>().velocity.x > 0) {
                    GetComponent<Rigidbody>().velocity = new Vector3(m_maxVel, GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
                }
                else {
                    GetComponent<Rigidbody>().velocity = new Vector3(-m_maxVel, GetComponent<Rigidbody>().velocity.y, GetComponent<Rigidbody>().velocity.z);
                }
                vel = m_maxVel;
            }
        }
        else {
            vel = Mathf.Abs(GetComponent<Rigidbody>().velocity.y);
            if (vel > m_maxVel) {
                if (GetComponent<Rigidbody>().velocity.y > 0) {
                    GetComponent<Rigidbody>().velocity = new Vector3(GetComponent<Rigidbody>().velocity.x, m_maxVel, GetComponent<Rigidbody>().velocity.z);
                }
                else {
                    GetComponent<Rigidbody>().velocity = new Vector3(GetComponent<Rigidbody>().velocity.x, -m_maxVel, GetComponent<Rigidbody>().velocity.z);
                }
                vel = m_maxVel;
            }
        }

        // The cogs run at 0 when the platform is still and at ±1 at full speed, with the sign
        // taken from m_dir.
        if (m_animCogs) {
            foreach (AnimationState a in m_animCogs.GetComponent<Animation>()) {
                a.speed = (vel / m_maxVel) * m_dir;
            }
        }

        // The rest of the step needs a rider whose snap has finished.
        if (m_ctrlPlayer == null) {
            return;
        }

        if (m_ctrlPlayer.m_snapFinished == false) {
            return;
        }

        // Facing is recorded before input is read. Left wins when both directions are held because
        // it is applied second. changedDir means an unblocked direction is held, even if the
        // facing stays the same.
        int tmp = m_ctrlPlayer.m_dir;
        bool changedDir = false;

        if (m_ctrlPlayer.m_currRight > 0 && !m_ctrlPlayer.m_blockRight) {
            m_ctrlPlayer.m_dir = 1;
            changedDir = true;
        }
        if (m_ctrlPlayer.m_currLeft > 0 && !m_ctrlPlayer.m_blockLeft) {
            m_ctrlPlayer.m_dir = -1;
            changedDir = true;
        }

        // During the pause a held direction casts 0.501 sideways from the player against the layer
        // mask; left overrides right here too.
        if (m_stopMoveTimer > 0.0f) {
            Transform target = null;
            TilePush push = TilePush.None;

            if (m_ctrlPlayer.m_currRight > 0) {
                Vector3 dir = new Vector3(1, 0, 0);
                RaycastHit hit;
                if (Physics.Raycast(m_ctrlPlayer.transform.position, dir, out hit, 0.501f, 6291713)) {
                    target = hit.transform;
                    push = TilePush.Right;
                }
            }
            if (m_ctrlPlayer.m_currLeft > 0) {
                Vector3 dir = new Vector3(-1, 0, 0);
                RaycastHit hit;
                if (Physics.Raycast(m_ctrlPlayer.transform.position, dir, out hit, 0.501f, 6291713)) {
                    target = hit.transform;
                    push = TilePush.Left;
                }
            }

            if (target != null) {
                GridTile tile = m_world.FindTile(target);
                if (tile != null) {

                    bool digCalled = false;
                    // A super timer of 0 or more explodes any tile that can die. Otherwise the
                    // tile is pushed if it can be, and digging is the fallback when the push
                    // result asks for it or when the tile can be dug.
                    if (m_ctrlPlayer.m_isSuperTimer >= 0 && tile.CanDie()) {
                        tile.DoExplode();

                        if (m_ctrlPlayer.m_visual && m_ctrlPlayer.m_visual.GetComponent<Animation>()) {
                            if (push == TilePush.None) {
                                m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigDown");
                            }
                            else {
                                m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigSide");
                            }
                        }
                    }
                    else if (push != TilePush.None && tile.CanPush()) {
                        TilePushResult res = tile.DoPush(push, true);
                        if (res == TilePushResult.Success) {
                            if (m_ctrlPlayer.m_visual && m_ctrlPlayer.m_visual.GetComponent<Animation>()) {
                                m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigSide");
                            }
                        }
                        else if (res == TilePushResult.TryDig) {
                            digCalled = true;
                        }
                    }
                    else if (tile.CanDig()) {
                        digCalled = true;
                    }

                    if (digCalled) {
                        if (tile.DoDig()) {
                            if (m_ctrlPlayer.m_visual && m_ctrlPlayer.m_visual.GetComponent<Animation>()) {
                                if (push == TilePush.None) {
                                    m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigDown");
                                }
                                else {
                                    m_ctrlPlayer.m_visual.GetComponent<Animation>().Play("DigSide");
                                }
                            }
                        }
                    }                    
                }
            }
        }


        // Sideways jump-off needs a held direction, the pause, and an elapsed jump-out timer.
        if (changedDir && m_ignoreJumpOutTimer <= 0.0f && m_stopMoveTimer > 0.0f) {
			
            // True when the player's |m_rot| exceeds 0.95 and the held input didn't turn the
            // player around.
            bool downward = Mathf.Abs(m_ctrlPlayer.m_rot) > 0.95f && m_ctrlPlayer.m_dir == tmp;

            if (downward) {
                Vector3 dir = new Vector3(m_ctrlPlayer.m_dir, 0, 0);
                RaycastHit hit;
                // Anything in the mask within 0.55 of the platform on that side keeps the player
                // on. Otherwise the player is released sideways and up with 5 × m_forcePlayerOn on
                // each axis, which is 500 and 500 with the default of 100.
                if (Physics.Raycast(gameObject.transform.position, dir, out hit, 0.55f, 6291457)) {
                    //dont jump off
                }
                else {
                    m_ctrlPlayer.ReleaseFromObject(new Vector3(m_forcePlayerOn * m_ctrlPlayer.m_dir * 5.0f, m_forcePlayerOn * 5.0f, 0));
                    // This release neither calls DisablePlat nor plays the open sound.
                    m_ignoreTriggerTimer = 0.5f;
                    CreatePlatLandFX();

                    if (m_sndLeave) {
                        SoundMan.Play(m_sndLeave, transform.position);
                    }
                    return;
                }
            }
        }

        // A fresh dig press (current on, previous off) drops the player off with an upward 5 ×
        // m_forcePlayerOn, plays the platform's release effects and starts the base animation.
        if (m_ctrlPlayer.m_currDig > 0.0f && m_ctrlPlayer.m_prevDig == 0.0f) {
            m_ignoreTriggerTimer = 0.5f;
            m_ctrlPlayer.ReleaseFromObject(new Vector3(0, m_forcePlayerOn * 5.0f, 0));

            DisablePlat(false);
            if (m_animBase != null)
                m_animBase.Play();

            return;
        }

        // A pending jump or a running jump timer triggers the gadget's jump. The player is then
        // released upward with 30 × m_forcePlayerOn from a platform moving up its vertical axis,
        // and with 20 × otherwise.
        if (m_ctrlPlayer.m_activateJump || m_ctrlPlayer.m_jumpTimer > 0.0f) {
            m_ignoreTriggerTimer = m_snapDeltaY;
            if (g_Globals.m_gadget == Gadget.None) {
                m_ctrlPlayer.DoNoneJump();
            }
            else if (g_Globals.m_gadget == Gadget.Hook) {
                m_ctrlPlayer.DoHookJump();
            }

            if (m_dir == 1 && m_axis == PlatformAxis.Vert) {
                m_ctrlPlayer.ReleaseFromObject(new Vector3(0, m_forcePlayerOn * 30.0f, 0));
            }
            else {
                m_ctrlPlayer.ReleaseFromObject(new Vector3(0, m_forcePlayerOn * 20.0f, 0));
            }

            DisablePlat(false);

            return;
        }

        // With Wings, any held action releases the player the same way as a dig press, but without
        // the base animation.
        if (g_Globals.m_gadget == Gadget.Wings && m_ctrlPlayer.m_currAction > 0.0f) {
            m_ignoreTriggerTimer = 0.5f;
            m_ctrlPlayer.ReleaseFromObject(new Vector3(0, m_forcePlayerOn * 5.0f, 0));

            DisablePlat(false);

            return;
        }
    }
}
