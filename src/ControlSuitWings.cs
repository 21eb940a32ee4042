/*
 * Wings suit whose only action is the super, an arrow launched in the facing direction. For a
 * normal action, PrepareForAction returns true without touching the trigger or the animation, and
 * PerformAction returns false.
 */
using UnityEngine;

public class ControlSuitWings : ControlSuit
{

    public Transform m_arrowSuperPrefab;
    
    public override bool PrepareForAction(bool isSuper = false)
    {
        if (!isSuper)
            return true;

        // The action trigger is cleared only on the super path.
        m_controlPlayer.m_actionTrigger = 0.0f;
        if(m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>())
        {
            m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
        }
        
        return true;
    }
    
    public override bool PerformAction(bool isSuper = false)
    {
        if (!isSuper)
            return false;
        
        // Arrow
        Vector3 createPos = transform.position;
        Quaternion rot = m_arrowSuperPrefab.transform.rotation;
        if (m_controlPlayer.m_dir == -1)
        {
            rot *= Quaternion.Euler(0, 0, 180);
        }
        Transform arrow = (Transform)Instantiate(m_arrowSuperPrefab, createPos, rot);
        arrow.parent = m_world.m_entitiesRoot.transform;

        // The arrow spawns at the player's position, so collision between the two is switched off
        // before launch.
        Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), arrow.GetComponent<Collider>(), true);
        arrow.GetComponent<ControlArrow>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);

        // The arrow locks actions for 0.5 seconds.
        m_controlPlayer.m_actionTimer = 0.5f;

        return true;
    }
}
