/*
 * Two projectile attacks. The super launches a fireball and locks actions for 1.0 seconds, and the
 * normal action throws a lantern and locks them for 0.25. Both spawn at the player's position
 * under the world's entities root, ignore collision with the player, and launch with the player's
 * direction and current Rigidbody velocity.
 */
using UnityEngine;

public class ControlSuitDragon : ControlSuit
{
    public Transform m_fireball;

    public Transform m_lantern;

    public override bool PrepareForAction(bool isSuper = false)
    {
        m_controlPlayer.m_actionTrigger = 0.0f;
        if(m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>()) {
            m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
        }
        return true;
    }
    
    public override bool PerformAction(bool isSuper = false)
    {
        // Fireball
        if(isSuper) {
            Vector3 createPos = transform.position;
            // The fireball keeps the prefab rotation for either facing; only its Launch call
            // receives the direction.
            Quaternion rot = m_fireball.transform.rotation;
            Transform fireball = (Transform) Instantiate(m_fireball, createPos, rot);
            fireball.parent = m_world.m_entitiesRoot.transform;
            Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), fireball.GetComponent<Collider>(), true);
            fireball.GetComponent<ControlFireball>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
            m_controlPlayer.m_actionTimer = 1.0f;
            return true;
        }
        
        // Lantern
        Vector3 createPos2 = transform.position;
        Quaternion rot2 = m_lantern.transform.rotation;
        // Facing left flips the lantern 180 degrees about Z so it points the way it is thrown.
        if (m_controlPlayer.m_dir == -1) {
            rot2 *= Quaternion.Euler(0, 0, 180);
        }
        Transform lantern = (Transform) Instantiate(m_lantern, createPos2, rot2);
        lantern.parent = m_world.m_entitiesRoot.transform;
        Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), lantern.GetComponent<Collider>(), true);
        lantern.GetComponent<ControlLantern>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
        m_controlPlayer.m_actionTimer = 0.25f;
        return true;
    }
}
