/*
 * Gives the player a two-mode attack. PrepareForAction clears the action trigger and, when the
 * visual has an Animation, plays "Action" for the normal action or "ActionAlt" for the super.
 * PerformAction then spawns the projectile. The super launches a dash prefab under the world's
 * entities root and raises the high-frequency camera rumble, while the normal action throws a bone
 * through ControlBoomerang. Both branches set a 0.25-second action timer.
 */
using UnityEngine;

public class ControlSuitDino : ControlSuit
{
    public Transform m_bonePrefab;
    
    public Transform m_dashPrefab;

    public override bool PrepareForAction(bool isSuper = false)
    {
        m_controlPlayer.m_actionTrigger = 0.0f;
        if(!isSuper && m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>()) {
            m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
        } else if (isSuper && m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>()) {
            m_controlPlayer.m_visual.GetComponent<Animation>().Play("ActionAlt");
        }
        return true;
    }
    
    public override bool PerformAction(bool isSuper = false)
    {
        // Dash
        if (isSuper) {
            Vector3 createPos = transform.position;
            // Rounds the spawn height to the nearest whole unit, so y 3.4 becomes 3.
            createPos.y = Mathf.Round(createPos.y);
            Quaternion rot = Quaternion.Euler(0, -180, 90);
            // Facing left (m_dir == -1) adds a 180-degree turn about Z, which mirrors the dash's
            // base rotation.
            if (m_controlPlayer.m_dir == -1) {
                rot *= Quaternion.Euler(0, 0, 180);
            }
            Transform dash = (Transform) Instantiate(m_dashPrefab, createPos, rot);
            dash.parent = m_world.m_entitiesRoot.transform;
            dash.GetComponent<ControlDash>().m_owner = m_controlPlayer;
            dash.GetComponent<ControlDash>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
            m_controlPlayer.m_actionTimer = 0.25f;
            
            // Rumble
            m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
            return true;
        }
        
        // Boomerang
        Vector3 createPos2 = transform.position;
        Quaternion rot2 = m_bonePrefab.transform.rotation;
        if (m_controlPlayer.m_dir == -1) {
            rot2 *= Quaternion.Euler(0, 0, 180);
        }
        Transform bone = (Transform) Instantiate(m_bonePrefab, createPos2, rot2);
        bone.parent = m_world.m_entitiesRoot.transform;
        // The bone spawns at the thrower's position, so collision between the two is switched off
        // before it launches.
        Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), bone.GetComponent<Collider>(), true);
        bone.GetComponent<ControlBoomerang>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
        m_controlPlayer.m_actionTimer = 0.25f;
        return true;
    }
}
