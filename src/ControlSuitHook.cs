/*
 * Hook attack. The normal action ends any long jump in progress, stops the hook super particles
 * and launches a chain hook, which it keeps in m_currHook so CancelAction can later call
 * CancelAttack on it. The super only sets m_activateJump and a short 0.1-second action lock.
 * PrepareForAction plays "ActionStart" and then queues "ActionCycle", and it does this only for
 * the normal action.
 */
using UnityEngine;

public class ControlSuitHook : ControlSuit
{
    public Transform m_hookPrefab;
    
    [HideInInspector]
    public Transform m_currHook = null;

    public override bool PrepareForAction(bool isSuper = false)
    {
        m_controlPlayer.m_actionTrigger = 0.0f;
        if(m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>()) {
            if(isSuper == false) {
                m_controlPlayer.m_visual.GetComponent<Animation>().Play("ActionStart");
                m_controlPlayer.m_visual.GetComponent<Animation>().PlayQueued("ActionCycle");
            }
        }
        return true;
    }

    public override void CancelAction()
    {
        if(m_currHook != null)
        {
            m_currHook.GetComponent<ControlHook>().CancelAttack();
        }
    }

    public override bool PerformAction(bool isSuper = false)
    {
        if (isSuper)
        {
            m_controlPlayer.m_activateJump = true;
            
            // Lock controls for super duration
            m_controlPlayer.m_actionTimer = 0.1f;
        }
        else
        {
            // Stop jump long
            if (m_controlPlayer.m_jumpTimer >= 0.0f)
            {
                m_controlPlayer.m_hookJumpKillTimer = -1.0f;
                m_controlPlayer.m_jumpTimer = -1.0f;

                // The particles are stopped and cleared only when they exist and are playing.
                if (m_controlPlayer.m_hookSuperParticles != null && m_controlPlayer.m_hookSuperParticles.isPlaying)
                {
                    m_controlPlayer.m_hookSuperParticles.Stop();
                    m_controlPlayer.m_hookSuperParticles.Clear();
                }
            }

            // Chain hook
            Vector3 createPos = transform.position;
            // Spawn height is rounded to a whole unit, so 5.6 becomes 6.
            createPos.y = Mathf.Round(createPos.y);
            Quaternion rot = m_hookPrefab.transform.rotation;
            if (m_controlPlayer.m_dir == -1)
            {
                rot *= Quaternion.Euler(0, 0, 180);
            }
            Transform hook = (Transform)Instantiate(m_hookPrefab, createPos, rot);
            hook.parent = m_world.m_entitiesRoot.transform;
            hook.GetComponent<ControlHook>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
            
            // Lock horizontal controls for a while
            m_controlPlayer.m_actionTimer = 1.0f;

            // Each new hook overwrites this field, so CancelAction only reaches the most recent
            // hook.
            m_currHook = hook;
        }

        return true;
    }
}
