/*
 * A boss projectile that is launched with the thrower's horizontal speed plus a push along its
 * local up axis, and that ends on the first player it overlaps or the first thing it collides
 * with. The launch sound is deferred to the first Update or collision, whichever comes first.
 * Update checks a small sphere for a player and kills both the player and the shot.
 * OnCollisionEnter damages a breakable stone tile, kills any other ControlBase, or only plays a
 * wall sound, and then destroys the shot. Die disables and destroys the object and spawns a hit
 * effect that is removed after three seconds.
 */
using UnityEngine;

class ControlBossW8Part2Shot : ControlProjectile
{
    public Transform m_hitFX = null;

    public float m_force = 500.0f;

    public AudioClip m_sndLaunch = null;
    public AudioClip m_sndHitEnemy = null;
    public AudioClip m_sndHitWall = null;

    bool m_playLaunchSound = false;

    public void Start()
    {
        base.Start();
        // Assigned after base.Start so this lifetime is the value that stays.
        m_lifeTime = 6;
    }

    public override void Launch(int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        base.Launch(dirH, dirV, owner, world, initVel);
        // Only the x part of initVel is kept; the vertical motion comes from the force added next.
        GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0.0f, 0.0f);
        GetComponent<Rigidbody>().AddForce(transform.up * m_force);
        // Both Update and OnCollisionEnter check and clear this flag, so the sound plays once.
        m_playLaunchSound = true;
    }

    void Update()
    {
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }

        // Kill player
        Collider[] hitColliders = Physics.OverlapSphere(gameObject.transform.position, 0.075f, (1 << 10));
        // The sphere has radius 0.075 and only looks at layer 10. The first collider with a
        // ControlPlayer ends the loop, because the shot has already died.
        foreach (Collider j in hitColliders)
        {
            ControlPlayer cp = j.gameObject.GetComponent<ControlPlayer>();
            if (cp != null)
            {
                SoundMan.Play(m_sound.m_beat, transform.position);
                cp.Die(DieMode.Shot, this);
                Die(DieMode.Alone, this);
                return;
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Die sets enabled to false and Unity destroys objects at the end of the frame, so this
        // stops further collisions in the same frame from hitting again.
        if (!enabled)
            return;

        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }

        ControlStone cst = collision.collider.GetComponent<ControlStone>();
        // A stone with no tile, or whose tile cannot die, goes to the ControlBase branch. When
        // DoHit returns true, no sound plays here.
        if (cst != null && cst.m_tile != null && cst.m_tile.CanDie() == true)
        {
            if (cst.m_tile.DoHit() == false)
            {
                SoundMan.Play(m_sndHitWall, transform.position);
            }            
        }
        else
        {
            ControlBase cb = collision.collider.GetComponent<ControlBase>();
            if (cb != null)
            {
                cb.Die(DieMode.Shot, this);
                SoundMan.Play(m_sndHitEnemy, transform.position);
            }
            else
            {
                SoundMan.Play(m_sndHitWall, transform.position);
            }
        }

        Die(DieMode.Alone, this);
    }


    public override int Die(DieMode mode, System.Object caller)
    {
        // Disabled first so the collision guard stops at once. Destroy is deferred, so
        // transform.position is still valid for placing the effect below.
        enabled = false;
        Destroy(gameObject);
        if (m_hitFX != null)
        {
            Transform fxtr = (Transform)Instantiate(m_hitFX, transform.position, Quaternion.identity);
            Destroy(fxtr.gameObject, 3.0f);
        }

        return 1;
    }
}
