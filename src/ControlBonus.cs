/*
 * Pulls a bonus toward the player once m_isOrb is set. After a quarter second of orb time, it
 * makes the rigidbody kinematic, removes the collider, and eases the position toward the player on
 * every step.
 */
using UnityEngine;

public class ControlBonus : ControlBase
{
    [HideInInspector]
    public bool             m_isOrb;
    private float           m_orbTime;

    protected void OrbUpdate(float dt)
    {
        if (m_isOrb && GetComponent<Rigidbody>())
        {
            if (m_orbTime > 0.25f)
            {
                // The isKinematic check makes the physics switch happen only once; later calls
                // just keep moving the object.
                if (!GetComponent<Rigidbody>().isKinematic)
                {
                    GetComponent<Rigidbody>().isKinematic = true;
                    Destroy(GetComponent<Collider>());
                }
                transform.position = g_Misc.InterpolVector3(transform.position, m_world.m_playerInstance.transform.position, 10f, dt, 0.1f);
            }
            m_orbTime += dt;
        }
    }
}
