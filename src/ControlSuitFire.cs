/*
 * Fire attack. The super launches a fireball. The normal action sets off a bomb explosion at the
 * player's position through ControlBomb.BombExplosion, raises camera rumble according to the hit
 * count and plays the explode sound. Both branches lock actions for 1.0 seconds.
 */
using UnityEngine;

public class ControlSuitFire : ControlSuit
{
    public Transform m_fireball;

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
        if (isSuper)
        {
            Vector3 createPos = transform.position;
            // The prefab rotation is used unchanged; unlike the other throws, it is not flipped
            // when facing left.
            Quaternion rot = m_fireball.transform.rotation;
            Transform fireball = (Transform)Instantiate(m_fireball, createPos, rot);
            fireball.parent = m_world.m_entitiesRoot.transform;
            Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), fireball.GetComponent<Collider>(), true);
            // Launched with m_dir, so the fireball goes in the facing direction.
            fireball.GetComponent<ControlFireball>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
            m_controlPlayer.m_actionTimer = 1.0f;
            return true;
        }

        // Big bomb
        int numHit = ControlBomb.BombExplosion(this, m_world, transform.position, false, false, 0f, false);

        // Rumble
        m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, numHit * 0.35f);

        // Explode sfx
        if (m_controlPlayer.m_sndExplode)
        {
            SoundMan.Play(m_controlPlayer.m_sndExplode, transform.position);
        }
        
        m_controlPlayer.m_actionTimer = 1.0f;
        return true;
    }
}
