/*
 * A spit projectile that deals a Shot hit on its first collision and then destroys itself. On a
 * breakable stone tile it registers a hit, on a character it calls Die with Shot, and on anything
 * else it plays a wall sound. The launch sound plays once, on the next Update or on the first
 * collision, whichever comes first.
 */
using UnityEngine;

public class ControlMucus : ControlProjectile 
{
    public Transform m_hitFX;
    public AudioClip m_sndLaunch;
    public AudioClip m_sndHitEnemy;
    public AudioClip m_sndHitWall;

    private bool m_playLaunchSound;

	// Use this for initialization
	public void Start () 
    {
        base.Start();
	}

    public override void Launch (int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        base.Launch (dirH, dirV, owner, world, initVel);

        bool bInWater = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position);

        GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0.0f, 0.0f);
        // The upward push depends on where the projectile is launched: 500 in air and 250 if the
        // launch point is in water.
        GetComponent<Rigidbody>().AddForce(transform.up * 500.0f * (bInWater?0.5f:1.0f));

        m_playLaunchSound = true;
    }

    void Update()
    {
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }
    }

	void OnCollisionEnter(Collision collision)
	{
        // A disabled component ignores collisions.
        if (!enabled)
        {
            return;
        }

        // Plays the launch sound if a collision comes before the first Update.
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }

        ControlStone ctrlStone = collision.collider.GetComponent<ControlStone>();
        if (ctrlStone != null && ctrlStone.m_tile != null && ctrlStone.m_tile.CanDie())
        {
            // The wall sound plays only when DoHit returns false.
            if (!ctrlStone.m_tile.DoHit())
            {
                SoundMan.Play(m_sndHitWall, transform.position);
            }
        }
        else
        {
            ControlBase ctrlBase = collision.collider.GetComponent<ControlBase>();
            if (ctrlBase != null)
            {
                ctrlBase.Die(DieMode.Shot, this);

                // The hit sound plays whatever Die returns.
                SoundMan.Play(m_sndHitEnemy, transform.position);
            }
            else
            {
                SoundMan.Play(m_sndHitWall, transform.position);
            }
        }

        Die(DieMode.Alone, this);
	}

    public override int Die(DieMode mode, object caller)
    {
        // Unity's Destroy is deferred to the end of the frame, so the position is still usable for
        // the 3-second hit effect. Die always returns 1.
        Destroy(gameObject);

        if (m_hitFX != null)
        {
            Transform trHit = Transform.Instantiate(m_hitFX, transform.position, Quaternion.identity) as Transform;
            Destroy(trHit.gameObject, 3.0f);
        }
        return 1;
    }
}
