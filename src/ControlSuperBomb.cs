/*
 * A spinning bomb pushed sideways that explodes the first time it collides or dies. Die guards
 * against running twice, plays the hit sound and calls BombExplosion on the bomb's own cell and
 * its four neighbours. It then destroys the bomb and raises the camera rumble in proportion to the
 * score BombExplosion returns. BombExplosion blows up breakable tiles, calls Die with Bomb on
 * characters, adds bubbles in water and spawns the explosion effect.
 */
using UnityEngine;

public class ControlSuperBomb : ControlProjectile 
{
    public AudioClip m_sndLaunch;
    public AudioClip m_sndHit;

    /// <summary>
    /// Number of spin turns so far; m_shootRotationVelocity is the number of turns per second.
    /// </summary>
    private float m_shootRotation = 0.0f;
    public float m_shootRotationVelocity = 3.0f;
    /// <summary>
    /// Launch direction as a sign, used to spin the visual the matching way.
    /// </summary>
    private float m_shotDir = 0.0f;

    private bool m_playLaunchSound;

    void Start()
    {
        base.Start();

        // Set after base.Start so that it overrides the 2.0 seconds set there.
        m_lifeTime = 5.0f;
    }

    public override void Launch(int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        base.Launch(dirH, dirV, owner, world, initVel);

        bool bInWater = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position);

        GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0.0f, 0.0f);
        // The push acts along x only, and is halved in water; for example, dirH = -1 in water
        // gives a force of -250.
        GetComponent<Rigidbody>().AddForce(new Vector3(dirH * 500.0f * (bInWater ? 0.5f : 1.0f), 0.0f, 0.0f));

        m_visual.rotation = Quaternion.Euler(0.0f, dirH * 90.0f, dirH * 90.0f);

        m_playLaunchSound = true;
        m_shotDir = dirH;
    }

    void Update()
    {
        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }

        m_shootRotation += Time.deltaTime * m_shootRotationVelocity;

        // With the default 3 turns per second the visual spins 1080 degrees per second, with the
        // sign taken from the launch direction.
        m_visual.transform.rotation = Quaternion.Euler(0.0f, 180.0f, m_shotDir * m_shootRotation * 360.0f);
    }

	void OnCollisionEnter(Collision collision)
	{
        if (!enabled)
        {
            return;
        }

        if (m_playLaunchSound)
        {
            m_playLaunchSound = false;
            SoundMan.Play(m_sndLaunch, transform.position);
        }

        if (collision.rigidbody != null && collision.rigidbody.gameObject != null)
        {
            ControlPlayer ctrlPlayer = collision.rigidbody.gameObject.GetComponent<ControlPlayer>();
        }

        
        // The bomb explodes on any collision.
        Die(DieMode.Alone, this);
    }


    public int BombExplosion(object caller, GridWorld world, Vector3 centerPos, bool explodePlayer, Collider fireballCollider, bool doStomp = false)
    {
        int iRes = 1;

        // Passes 0 to 3 check the right, left, up and down neighbours. Pass 4 matches no case, so
        // dirC stays zero and the bomb's own cell is checked.
        for (int i = 0; i < 5; i++)
        {
            GridPos centerTile = new GridPos(centerPos);
            Vector3 dirC = Vector3.zero;

            bool bTileWillDie = true;

            switch (i)
            {
                case 0:
                    dirC = new Vector3(1, 0, 0);
                    centerTile.x++;
                    break;
                case 1:
                    dirC = new Vector3(-1, 0, 0);
                    centerTile.x--;
                    break;
                case 2:
                    dirC = new Vector3(0, 1, 0);
                    // In the up and down cases the tile y index moves opposite to the world
                    // offset.
                    centerTile.y--;
                    break;
                case 3:
                    dirC = new Vector3(0, -1, 0);
                    centerTile.y++;
                    break;
            }
            Vector3 auxPos = centerPos + dirC;
            GridTile tile = world.GetTile(centerTile);
            // A breakable tile explodes and adds 1 to the score. An unbreakable one marks the cell
            // as blocked, unless a character dies there.
            if (tile != null)
            {
                if (tile.CanDie())
                {
                    tile.DoExplode();
                    tile = null;
                    iRes++;
                }
                else
                {
                    bTileWillDie = false;
                }
            }
            // Characters within 0.4 of each checked point are hit, except the collider passed in
            // as fireballCollider.
            Collider[] hitColliders = Physics.OverlapSphere(auxPos, 0.4f);
            int j = 0;
            while (j < hitColliders.Length)
            {
                if (hitColliders[j] == fireballCollider)
                {
                    j++;
                    continue;
                }
                ControlBase ctrlBase = hitColliders[j].gameObject.GetComponent<ControlBase>();
                if (ctrlBase != null)
                {
                    if (ctrlBase is ControlPlayer)
                    {
                        // A player is skipped unless explodePlayer is set and the player is within
                        // 0.5 of the point. Die passes false, so its explosions never kill
                        // players.
                        if (!explodePlayer || Vector3.Distance(auxPos, ctrlBase.transform.position) > 0.5f)
                        {
                            if (doStomp)
                            {
                                ControlPlayer cP = (ControlPlayer)ctrlBase;

                                Vector3 vP = (cP.transform.position - centerPos).normalized;
                                vP.y = Mathf.Max(vP.y, 0.15f);
                            }

                            j++;
                            continue;
                        }
                    }

                    // The score adds each Die result. A positive result also lets bubbles appear
                    // in a cell blocked by an unbreakable tile.
                    int priorPoints = ctrlBase.Die(DieMode.Bomb, caller);
                    if (priorPoints > 0)
                    {
                        bTileWillDie = true;
                    }
                    iRes += priorPoints;
                }
                j++;
            }
            // Bubbles appear only in water and only where the cell is not blocked.
            if (bTileWillDie && world.m_waterSim && world.m_waterSim.TestWaterAtPosition(auxPos))
            {
                Transform trNewBubbles = Transform.Instantiate(world.m_bubblesFX, auxPos, Quaternion.identity) as Transform;
                Destroy(trNewBubbles.gameObject, 5.0f);
            }
        }

        Transform trNewExpl = Transform.Instantiate(world.m_explosionFX, centerPos, Quaternion.identity) as Transform;
        Destroy(trNewExpl.gameObject, 4.0f);

        // The score starts at 1; for example, two exploded tiles plus one enemy whose Die returns
        // 1 give a score of 4.
        return iRes;
    }

    public override int Die(DieMode mode, object caller)
    {
        // The enabled flag prevents a second explosion, and clearing it also makes
        // OnCollisionEnter ignore any later collisions.
        if (!enabled)
        {
            return 0;
        }

        enabled = false;

        SoundMan.Play(m_sndHit, transform.position);

        int iRes = 0;
        iRes = BombExplosion(this, m_world, transform.position, false, gameObject.GetComponent<Collider>(), true);



        Destroy(gameObject);

        // The rumble is raised to at least 0.35 per point of score (a score of 4 gives 1.4), and
        // an already stronger rumble is kept.
        m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, iRes * 0.35f);

        return iRes;
    }

}
