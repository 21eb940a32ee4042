/*
 * A fireball projectile that explodes on its first collision. Die plays the hit sound and calls
 * the static BombExplosion, which damages tiles and ControlBase objects in the surrounding cross
 * of cells and spawns the explosion effect. Die then scales camera rumble by the returned count.
 * The launch sound is queued by a flag and played by Update or the first collision.
 */
using UnityEngine;

public class ControlFireball : ControlProjectile {

    //sound fx
    public AudioClip m_sndLaunch = null;
    public AudioClip m_sndHit = null;
    bool m_playLaunchSound = false;


    void Start()
    {
        base.Start();
        // The fireball's lifetime is set to 5 here, after base.Start runs.
        m_lifeTime = 5;
    }


    public override void Launch(int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        base.Launch(dirH, dirV, owner, world, initVel);

        //do underwater check
        bool isUnderwater = (m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position));

        GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0,0);
        // The horizontal push of 500 is halved underwater, and the visual is turned to face dirH.
        GetComponent<Rigidbody>().AddForce(new Vector3(dirH * 500 * (isUnderwater ? 0.5f:1f), 0,0));
        m_visual.rotation = Quaternion.Euler(0, -dirH * 90, -dirH * 90);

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
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }

        // The collision needs no target check; the fireball always explodes.
        Die(DieMode.Alone, this);

        if (collision.rigidbody != null && collision.rigidbody.gameObject!=null)
        {
            ControlPlayer player = collision.rigidbody.gameObject.GetComponent<ControlPlayer>();
        }
        

    }

    public static int BombExplosion(object caller, GridWorld world, Vector3 centerPos, bool explodePlayer, Collider fireballCollider)
    {



        // The count starts at 1 for the exploding object itself, then adds destroyed tiles and the
        // kills returned by each Die.
        int count = 1;

        // explode all around
        for (int i = 0; i < 5; i++)
        {
            GridPos pos = new GridPos(centerPos);

            Vector3 e_pos = Vector3.zero;

            bool doesHit = true;
            // Cases 0 to 3 cover the four neighbours. World +y is paired with grid y - 1, so grid
            // rows run opposite to world y. Pass 4 matches no case, so it checks the center cell
            // itself.
            switch (i)
            {
                case 0:
                    e_pos = new Vector3(1, 0, 0);
                    pos.x += 1;
                    break;
                case 1:
                    e_pos = new Vector3(-1, 0, 0);
                    pos.x -= 1;
                    break;
                case 2:
                    e_pos = new Vector3(0, 1, 0);
                    pos.y -= 1;
                    break;
                case 3:
                    e_pos = new Vector3(0, -1, 0);
                    pos.y += 1;
                    break;
            }

            Vector3 neighbourPos = centerPos + e_pos;

            GridTile tile = world.GetTile(pos);
            if (tile != null)
            {
                if (tile.CanDie())
                {
                    tile.DoExplode();
                    tile = null;

                    count += 1;
                }
                else
                {
                    // An intact tile blocks the bubble effect for this cell unless an enemy dies
                    // in it below.
                    doesHit = false;
                }
            }

            Collider[] detectedObj = Physics.OverlapSphere(neighbourPos, 0.4f);
            for (int j = 0; j < detectedObj.Length; j++)
            {
                if (detectedObj[j] == fireballCollider) continue;

                ControlBase enemy = detectedObj[j].gameObject.GetComponent<ControlBase>();
                if (enemy != null)
                {
                    //if not pushing then dont do it.
                    if (enemy is ControlPlayer && (!explodePlayer || Vector3.Distance(neighbourPos, enemy.transform.position) > 0.5f))
                    {
                        continue;
                    }
                    
                    int currentEnemies = enemy.Die(DieMode.Bomb, caller);
                    if (currentEnemies > 0)
                        doesHit = true;
                    count += currentEnemies;
                }

            }

            if (doesHit)
            {
                // Cells that were hit and lie in water also spawn a bubble effect, removed after 5
                // s.
                if (world.m_waterSim && world.m_waterSim.TestWaterAtPosition(neighbourPos))
                {
                    Transform bubbleFX = (Transform)Object.Instantiate(world.m_bubblesFX, neighbourPos, Quaternion.identity);
                    Destroy(bubbleFX.gameObject, 5);
                }
            }

        }

        //spawn the effect
        Transform effect = (Transform)Object.Instantiate(world.m_explosionFX, centerPos, Quaternion.identity);
        Destroy(effect.gameObject, 4);

        return count;
    }


    public override int Die(DieMode mode, object caller)
    {
        // Clearing enabled first makes repeated calls return 0. OnCollisionEnter checks the same
        // flag, so the fireball explodes only once.
        if (!enabled)
            return 0;
        enabled = false;

        SoundMan.Play(m_sndHit, transform.position);

        int count=0;

        count = BombExplosion (this, m_world, transform.position, false, gameObject.GetComponent<Collider>());

        Destroy(gameObject);

        // Rumble grows with the damage. For example, a count of 3 gives 1.05 unless the rumble is
        // already higher.
        m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, count * (0.35f));

        return count;
    }
}
