/*
 * Electric attack built on ControlSuit's shock helpers. PrepareForAction switches between the
 * "Action" and "Action2" clips using the parity of m_actionCount. PerformAction fires either a
 * single shock from the player's position or the super, which is an inner circle shock plus ten
 * outer bolts. Whether anything was hit then decides the rumble, the long or short sound and the
 * action timer. Finally it spawns a shock FX and increments the global shock counter.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlSuitElectric : ControlSuit
{
    public override bool PrepareForAction(bool isSuper = false)
    {
        m_controlPlayer.m_actionTrigger = 0.0f;
        
        // Play animation
        if (m_controlPlayer.m_visual && m_controlPlayer.m_visual.GetComponent<Animation>()) {
            // Odd counts play "Action2", so counts 0, 1 and 2 give Action, Action2 and Action.
            m_controlPlayer.m_visual.GetComponent<Animation>().Play((m_actionCount % 2) == 1 ? "Action2" : "Action");
        }
        m_actionCount = m_actionCount + 1;

        return true;
    }

    public override bool PerformAction(bool isSuper = false)
    {
        // Electricity shoot
        List<Vector3> electricPoints = new List<Vector3>();

        // Wrap-around?
        m_electricWrap = true;

        int numHit = 0;

        if (isSuper)
        {
            // Super electric shock: perform many mini shocks around the player
            numHit = DoSuperElectric();
        }
        else
        {
            numHit = DoElectricityShoot(m_controlPlayer.GetComponent<Collider>(), transform.position);
        }

        // Rumble?
        m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, numHit * 0.35f);

        // Sounds
        if (numHit > 0)
        {
            if (m_controlPlayer.m_sndShockLong)
            {
                SoundMan.Play(m_controlPlayer.m_sndShockLong, transform.position);
            }
            // A hit locks actions for 0.5 seconds, and a miss locks them for only 0.25.
            m_controlPlayer.m_actionTimer = 0.5f;
        }
        else
        {
            if (m_controlPlayer.m_sndShockShort)
            {
                SoundMan.Play(m_controlPlayer.m_sndShockShort, transform.position);
            }
            m_controlPlayer.m_actionTimer = 0.25f;
        }

        // Spawn shock FX
        if (m_controlPlayer.m_prefabShockFX)
        {
            // The FX is shifted by -1 on Z, parented to the player so it moves with them, and
            // destroyed after 3 seconds.
            Transform shockFX = (Transform)Instantiate(m_controlPlayer.m_prefabShockFX, transform.position + new Vector3(0.0f, 0.0f, -1), m_controlPlayer.m_prefabShockFX.transform.rotation);
            shockFX.parent = transform;
            Destroy(shockFX.gameObject, 3.0f);
        }

        ControlSuit.m_globalShockCounter++;

        return true;
    }

    public int DoSuperElectric()
    {
        // Inner shock
        int numHit = DoElectricityCircle(m_controlPlayer.GetComponent<Collider>(), 7, 7, true);

        // Out shocks
        for (int angDeg = 0; angDeg < 360; angDeg += 36)
        {
            float angRad = Mathf.Deg2Rad * angDeg;

            float cos = Mathf.Cos(angRad);
            float sin = Mathf.Sin(angRad);

            float radiusX = 15.0f;
            float radiusY = 15.0f;

            Vector3 posOff = new Vector3(cos * radiusX, sin * radiusY, -2);

            Vector3 pos = transform.position + posOff;

            CreateElectricBolt(m_controlPlayer.GetComponent<Collider>(), transform.position, null, pos, true);
        }

        // Hide range FX
        m_controlPlayer.m_electricRangeFXScale = 0.0f;

        // Play sound for this special action
        if (m_controlPlayer.m_sndShockLong)
        {
            SoundMan.Play(m_controlPlayer.m_sndShockLong, transform.position);
        }

        // Only the inner circle's hits are counted, because the outer bolts' results are not
        // added.
        return numHit;
    }
}
