/*
 * Default suit. The normal action only sets m_activateJump. The super throws a boomerang in the
 * facing direction without colliding with the player and locks actions for 0.5 seconds. The
 * "Action" clip plays only for the super.
 */
using UnityEngine;

public class ControlSuitNone : ControlSuit
{
    public Transform m_boomerangPrefab;

    public override bool PrepareForAction(bool isSuper = false)
    {
        m_controlPlayer.m_actionTrigger = 0.0f;
        if(m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>()) {
            if(isSuper) {
                m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
            }
        }
        return true;
    }
    
    public override bool PerformAction(bool isSuper = false)
    {
        if(isSuper) {
            // Boomerang
            Vector3 createPos2 = transform.position;
            Quaternion rot2 = m_boomerangPrefab.transform.rotation;
            if (m_controlPlayer.m_dir == -1) {
                rot2 *= Quaternion.Euler(0, 0, 180);
            }
            Transform boomerang = (Transform) Instantiate(m_boomerangPrefab, createPos2, rot2);
            boomerang.parent = m_world.m_entitiesRoot.transform;
            Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), boomerang.GetComponent<Collider>(), true);
            boomerang.GetComponent<ControlBoomerang>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
            m_controlPlayer.m_actionTimer = 0.5f;
        } else {
            // No action timer is set here, so the normal action leaves the controls unlocked.
            m_controlPlayer.m_activateJump = true;
        }
        
        return true;
    }
}
