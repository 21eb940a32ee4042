/*
 * A bubble projectile: Launch sets it moving, OnCollisionEnter decides what the first contact
 * does, and Die removes it with an optional hit effect. The launch sound is queued by a flag and
 * played by whichever of Update or OnCollisionEnter runs first.
 */
using UnityEngine;

public class ControlBubble : ControlTrap
{
    public Transform m_hitFX = null;

    //sound fx
    public AudioClip m_sndLaunch = null;
    public AudioClip m_sndHitEnemy = null;
    public AudioClip m_sndHitWall = null;
    public AudioClip m_sndBubble = null;
    /// <summary>
    /// Set by Launch and cleared the first time the sound is played, so the launch sound plays
    /// once.
    /// </summary>
    bool m_playLaunchSound = false;

    public void Start()
    {
        base.Start();
    }


    public override void Launch(int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        base.Launch(dirH, dirV, owner, world, initVel);

        //do underwater check
        bool isUnderwater = (m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position));

        // Keeps only the horizontal part of the owner's velocity, then pushes along the bubble's
        // own up axis with a fixed force of 500.
        GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0,0);
        GetComponent<Rigidbody>().AddForce(transform.up * 500);

        m_playLaunchSound = true;
    }

    void Update()
    {
        //yeah yeah, this is stupid. But since u can only play on main thread, we can't
        //call the sound in launch.
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!enabled)
            return;

        // A collision can arrive before Update runs, so the queued launch sound is played here as
        // well, before Die removes the object.
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }

        //test for a break
        ControlStone stone = collision.collider.GetComponent<ControlStone>();
        // A breakable stone takes one hit per bubble; the wall sound plays only when DoHit returns
        // false.
        if (stone != null && stone.m_tile!=null && stone.m_tile.CanDie())
        {
            if (!stone.m_tile.DoHit())
            {
                SoundMan.Play(m_sndHitWall, transform.position);
            }
        }
        else
        {
            ControlBase otherEnemy = collision.collider.GetComponent<ControlBase>();
            ControlPlayer otherPlayer = collision.collider.GetComponent<ControlPlayer>();
            // Any ControlBase that is not a player counts as an enemy. A frozen enemy only gets
            // the hit sound and is not trapped.
            if (otherPlayer == null && otherEnemy != null)
            {
                if (!otherEnemy.IsFrozen())
                {
                    otherEnemy.Die(DieMode.Trapped, this);
                    // InBubble is checked after Die, so the sound reflects the state Die left the
                    // enemy in.
                    if (otherEnemy.InBubble())
                    {
                        SoundMan.Play(m_sndBubble, transform.position);
                    }
                    else
                    {
                        SoundMan.Play(m_sndHitEnemy, transform.position);
                    }
                }
                else
                {
                    SoundMan.Play(m_sndHitEnemy, transform.position);
                }
            }
            else if (otherPlayer && !otherPlayer.m_inBubble && otherPlayer.m_controlSuit is ControlSuitDiving)
            {
                ((ControlSuitDiving)otherPlayer.m_controlSuit).CreateSuperBubble();
            }
            else
            {
                SoundMan.Play(m_sndHitWall, transform.position);
            }
        }

        // Every contact that passes the enabled check ends the bubble, whatever it hit.
        Die(DieMode.Alone, this);
    }

    public override int Die(DieMode mode, object caller)
    {
        // Unity defers the actual destruction to the end of the frame, so transform.position is
        // still valid for the effect below.
        Destroy(gameObject);

        if (m_hitFX != null)
        {
            Transform effect = (Transform)Object.Instantiate(m_hitFX, transform.position, Quaternion.identity);
            Destroy(effect.gameObject, 3);
        }
        // Always reports one kill: its own.
        return 1;
    }
}
