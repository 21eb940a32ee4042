/*
 * Moves a boss projectile that is pushed along its own up axis on launch and destroys itself on
 * its first player overlap or collision. The launch sound waits for the first Update or collision,
 * whichever comes first. Die removes the object and spawns an optional hit effect.
 */
using UnityEngine;

public class ControlBossW5Shot : ControlProjectile
{
    public float m_force = 150f;

	public Transform m_hitFX;

    public AudioClip m_sndLaunch;
    public AudioClip m_sndHitEnemy;
    public AudioClip m_sndHitWall;

    private bool m_playLaunchSound;

	public void Start()
    {
		base.Start();
	}

	public override void Launch(int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        base.Launch(dirH, dirV, owner, world, initVel);

		// Only the X of initVel is kept. The force along transform.up gives the direction set by
		// the rotation the shot was spawned with.
		GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0f, 0f);
		GetComponent<Rigidbody>().AddForce(this.transform.up * m_force);

        m_playLaunchSound = true;
	}

    private void Update()
    {
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, this.transform.position);
        }

		// Kills a player on layer 10 within 0.15 units and then the shot itself, returning at once
		// so only one player is hit.
		foreach (Collider hit in Physics.OverlapSphere(this.gameObject.transform.position, 0.15f, 1 << 10))
		{
			ControlPlayer player = hit.gameObject.GetComponent<ControlPlayer>();
			if (player != null)
			{
				SoundMan.Play(m_sound.m_beat, this.transform.position);
				player.Die(DieMode.Shot, this);
				Die(DieMode.Alone, this);
				return;
			}
		}
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Ignores collisions after Die has disabled the script, since Unity only destroys the
        // object at the end of the frame.
        if (!this.enabled)
            return;

        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, this.transform.position);
        }

        ControlStone stone = collision.collider.GetComponent<ControlStone>();
        // Breakable stone tiles take a hit, and the wall sound plays when DoHit returns false.
        // Anything else with a ControlBase is shot instead.
        if (stone != null && stone.m_tile != null && stone.m_tile.CanDie())
        {
            if (!stone.m_tile.DoHit())
            {
                SoundMan.Play(m_sndHitWall, this.transform.position);
            }
        }
        else
        {
            ControlBase target = collision.collider.GetComponent<ControlBase>();
            if (target != null)
            {
                target.Die(DieMode.Shot, this);
                SoundMan.Play(m_sndHitEnemy, this.transform.position);
            }
            else
            {
                SoundMan.Play(m_sndHitWall, this.transform.position);
            }
        }
        // Every collision ends the shot, whatever it struck.
        Die(DieMode.Alone, this);
    }

    public override int Die(DieMode mode, object caller)
	{
		this.enabled = false;
		Destroy(gameObject);

        if (m_hitFX != null)
        {
            Transform fx = (Transform)Instantiate(m_hitFX, this.transform.position, Quaternion.identity);
            // The hit effect removes itself after 3 seconds.
            Destroy(fx.gameObject, 3f);
        }

		return 1;
	}
}
