/*
 * Shared base for thrown objects. Launch records the direction, owner and world. FixedUpdate
 * counts down the lifetime, makes the visual blink during the last 0.9 seconds and calls Die when
 * the time runs out. It also wraps the position across the 8-unit playfield and then turns
 * collisions with the owner back on.
 */
using UnityEngine;

public class ControlProjectile : ControlBase 
{
    [HideInInspector]
    public ControlBase m_owner;

    [HideInInspector]
    public int m_dirH;
    [HideInInspector]
    public int m_dirV;

    [HideInInspector]
    public float m_lifeTime = 1.5f;

    public Transform m_visual;

    public override void Start()
    {
        // Replaces the field default of 1.5 with 2.0 before base.Start runs; a subclass can set
        // its own value after calling this.
        m_lifeTime = 2.0f;

        base.Start();
    }

    public virtual void Launch (int dirH, int dirV, ControlBase owner, GridWorld world, Vector3 initVel)
    {
        m_dirH = dirH;
        m_dirV = dirV;
        m_owner = owner;
        m_world = world;
    }

    public virtual void FixedUpdate()
	{
        float fDeltaTime = Time.fixedDeltaTime;

        m_lifeTime -= fDeltaTime;

        if (m_lifeTime <= 0.9f && m_visual) 
        {
            Renderer rend = m_visual.GetComponent<Renderer>();
            if (rend) 
            {
                // Blinks by the parity of lifeTime × 16, switching every 1/16 s. For example, 0.75
                // gives 12 (even, shown) and 0.7 gives 11 (odd, hidden).
                rend.enabled = (((int)(m_lifeTime * 16.0f))&1) != 0 ? false : true;
            }

            foreach (Renderer rend2 in m_visual.GetComponentsInChildren<Renderer>()) 
            {
                rend2.enabled = (((int)(m_lifeTime * 16.0f))&1) != 0 ? false : true;
            }
        }

        if (m_lifeTime <= 0.0f)
        {
            // There is no return after Die, so the wrap below still runs in this step.
            Die(DieMode.Alone, this);
        }

        bool bWrappedAround = false;
        if (transform.position.x < -4.0f)
        {
            transform.position = transform.position + new Vector3(8.0f, 0.0f, 0.0f);
            bWrappedAround = true;
        }
        else if (transform.position.x > 4.0f)
        {
            transform.position = transform.position - new Vector3(8.0f, 0.0f, 0.0f);
            bWrappedAround = true;
        }

        // After a wrap, collisions between the projectile and its owner are enabled again. This
        // happens only when both colliders exist and are enabled.
        if (bWrappedAround && m_owner && GetComponent<Collider>() && m_owner.GetComponent<Collider>() && GetComponent<Collider>().enabled && m_owner.GetComponent<Collider>().enabled)
        {
            Physics.IgnoreCollision(GetComponent<Collider>(), m_owner.GetComponent<Collider>(), false);
        }
    }
}
