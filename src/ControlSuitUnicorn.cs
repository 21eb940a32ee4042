/*
 * Unicorn attack. FixedUpdate raises m_flyAmount by 2 per second of physics time, and the super
 * resets it to 0 when it puts the player in a bubble with gravity off. The normal action first
 * calls DestroyBubble and then launches a dash unless one is already running. It keeps that dash
 * in m_currDash so CancelAction can stop it.
 */
using UnityEngine;

public class ControlSuitUnicorn : ControlSuit
{
    public Transform m_dashPrefab = null;

    public Transform m_hookPrefab = null;

    [HideInInspector]
    public Transform m_currDash = null;

    public float m_flyAmount = 0.0f;
    
    void FixedUpdate(){
        // A 0.02 fixed step adds 0.04 per tick; only the super resets the value.
        m_flyAmount = m_flyAmount + Time.fixedDeltaTime * 2.0f;
    }

    public override bool PrepareForAction(bool isSuper = false)
    {
        m_controlPlayer.m_actionTrigger = 0.0f;
        if(m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>())
        {
            if(isSuper == false) {
                m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
            }
        }
        return true;
    }

    public override void CancelAction()
    {
        if(m_currDash != null)
        {
            m_currDash.GetComponent<ControlDash>().CancelDash();
        }
    }

    public override bool PerformAction(bool isSuper = false)
    {              
        // Bubble super
        if (isSuper)
        {
            // When the player is already bubbled, the super returns false and changes nothing.
            if (m_controlPlayer.m_inBubble == true)
            {
                return false;
            }
            m_controlPlayer.m_actionTimer = 0.25f;
            m_controlPlayer.GetComponent<Rigidbody>().useGravity = false;
            m_controlPlayer.m_inBubble = true;
            m_flyAmount = 0.0f;

            return true;
        }
        else
        {
            // Destroy bubble (if we are in one that is)
            m_controlPlayer.DestroyBubble();

            // Dash?
            if (m_controlPlayer.m_isDashing && m_currDash != null)
            {
            }
            else
            {
                Vector3 createPos = transform.position;
                createPos.y = Mathf.Round(createPos.y);
                // The dash's base rotation is fixed here instead of taken from the prefab, and
                // facing left adds 180 degrees about Z.
                Quaternion rot = Quaternion.Euler(0, -180, 90);
                if (m_controlPlayer.m_dir == -1)
                {
                    rot *= Quaternion.Euler(0, 0, 180);
                }
                Transform dash = (Transform)Instantiate(m_dashPrefab, createPos, rot);
                dash.parent = m_world.m_entitiesRoot.transform;
                dash.GetComponent<ControlDash>().m_owner = m_controlPlayer;
                dash.GetComponent<ControlDash>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
                
                // Lock controls for a while
                m_controlPlayer.m_actionTimer = 0.25f;

                // Each new dash overwrites this field, so CancelAction only reaches the latest
                // dash.
                m_currDash = dash;
            }
        }

        return true;
    }
}
