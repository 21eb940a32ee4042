/*
 * Gives the player a bubble attack. The normal action fires a bubble prefab in the facing
 * direction without colliding with the player. The super calls CreateSuperBubble instead, which
 * wraps the player in a bubble: it turns gravity off, shrinks the visual to 75%, reparents the
 * visual under the capture FX and sets m_inBubble. PrepareForAction plays the same "Action" clip
 * for both.
 */
using UnityEngine;

public class ControlSuitDiving : ControlSuit
{
    public Transform m_bubble;

    public Transform m_bubbleSuperFX;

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
        if(isSuper) {
            // The super's result is passed straight through, so it is false when the player is
            // already in a bubble.
            return CreateSuperBubble();
        }
        
        // Normal bubble
        Vector3 createPos = transform.position;
        Quaternion rot = m_bubble.transform.rotation;
        if (m_controlPlayer.m_dir == -1) {
            rot *= Quaternion.Euler(0, 0, 180);
        }
        Transform bubble = (Transform) Instantiate(m_bubble, createPos, rot);
        bubble.parent = m_world.m_entitiesRoot.transform;
        Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), bubble.GetComponent<Collider>(), true);
        bubble.GetComponent<ControlBubble>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
        m_controlPlayer.m_actionTimer = 0.25f;
        return true;
    }

    public bool CreateSuperBubble() {
        // This guard stops stacking, since a second call would spawn another FX and shrink the
        // visual again.
        if(m_controlPlayer.m_inBubble == true) {
            return false;
        }
        m_controlPlayer.m_actionTimer = 0.25f;
        m_controlPlayer.GetComponent<Rigidbody>().useGravity = false;
        m_controlPlayer.m_bubbleCapturedFX = (Transform) Instantiate(m_bubbleSuperFX, transform.position, Quaternion.identity);
        // The capture FX follows the player because it is parented to the player's transform.
        m_controlPlayer.m_bubbleCapturedFX.parent = transform;
        
        if (m_controlPlayer.m_visual) {
            // Scale and local position both shrink by 0.75, so an offset of (0, 2, 0) becomes (0,
            // 1.5, 0) and the visual stays proportionally placed.
            m_controlPlayer.m_visual.localScale = 0.75f * m_controlPlayer.m_visual.localScale;
            m_controlPlayer.m_visual.localPosition = 0.75f * m_controlPlayer.m_visual.localPosition;
            m_controlPlayer.m_visual.parent = m_controlPlayer.m_bubbleCapturedFX;
        }

        m_controlPlayer.m_inBubble = true;
        
        // Sound
        if (m_controlPlayer.m_soundCreateBubble) {
            SoundMan.Play(m_controlPlayer.m_soundCreateBubble, transform.position);
        }
        return true;
    }
}
