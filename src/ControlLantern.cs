/*
 * A thrown trap projectile that acts on its first collision and then destroys itself. On a
 * breakable stone tile it registers one hit; on a character that is not frozen it calls Die with
 * Trapped and picks a capture or hit sound; on anything else it plays a wall sound. The launch
 * sound is deferred to whichever comes first, the next Update or the first collision, so it plays
 * exactly once.
 */
using UnityEngine;

public class ControlLantern : ControlTrap 
{
    public Transform m_hitFX;
    public AudioClip m_sndLaunch;
    public AudioClip m_sndHitEnemy;
    public AudioClip m_sndHitWall;
    public AudioClip m_sndCapture;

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

        // Keeps only the horizontal part of initVel, then adds a fixed upward push of 500.
        GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0.0f, 0.0f);
        GetComponent<Rigidbody>().AddForce(transform.up * 500.0f);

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
        // A disabled component ignores collisions entirely.
        if (!enabled)
        {
            return;
        }

        // Covers a collision that happens before the first Update, so the launch sound still plays
        // once.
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

                // Frozen characters are not trapped; they only produce the hit sound.
                if (!ctrlBase.IsFrozen())
                {
                    ctrlBase.Die (DieMode.Trapped, this);

                    // InBubble is checked after Die, so the capture sound follows from what the
                    // trap call did.
                    if (ctrlBase.InBubble ()) 
                    {
                        SoundMan.Play (m_sndCapture, transform.position);
                    } 
                    else 
                    {
                        SoundMan.Play (m_sndHitEnemy, transform.position);
                    }
                }
                else
                {
                    SoundMan.Play(m_sndHitEnemy, transform.position);
                }
            }
            else
            {
                SoundMan.Play(m_sndHitWall, transform.position);
            }
        }

        // The lantern dies on every collision, whatever it hit.
        Die(DieMode.Alone, this);
	}

    public override int Die(DieMode mode, object caller)
    {
        // Unity's Destroy takes effect at the end of the frame, so transform.position is still
        // valid for placing the effect below, which removes itself after 3 seconds. Die always
        // returns 1.
        Destroy(gameObject);

        if (m_hitFX != null)
        {
            Transform trHit = Transform.Instantiate(m_hitFX, transform.position, Quaternion.identity) as Transform;
            Destroy(trHit.gameObject, 3.0f);
        }
        return 1;
    }
}
