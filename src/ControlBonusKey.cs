/*
 * Controls a key pickup. Its first Update throws it upward or removes its rigidbody. Its visual
 * rocks by ±5 degrees around its stored pivot rotation. When a player comes within 0.25 units, it
 * plays sound, haptics and a catch effect, destroys itself and calls m_world.GiveKey. FixedUpdate
 * runs the base class orb pull.
 */
using UnityEngine;

public class ControlBonusKey : ControlBonus
{
    public Transform            m_visual;
    public Transform            m_catchFX;
    public AudioClip            m_collectSound;

    [HideInInspector]
    public bool                 m_discovered = true;

    private Quaternion          m_visualPivotRot;
    private bool                m_firstRun = true;

    public override void Start()
    {
        base.Start();
        if (m_visual && m_visual.GetComponent<Animation>())
        {
            m_visual.GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;
        }
        if (m_visual)
            m_visualPivotRot = m_visual.localRotation;
    }


    void FixedUpdate()
    {
        OrbUpdate(Time.fixedDeltaTime);
    }

    void Update()
    {
        // Clearing the flag first makes the throw-out happen exactly once, on the first rendered
        // frame.
        if (m_firstRun)
        {
            m_firstRun = false;

            // Throw out
            if (GetComponent<Rigidbody>().useGravity)
            {
                // Undiscovered keys keep their gravity but get no upward push.
                if (m_discovered)
                    GetComponent<Rigidbody>().AddForce(new Vector3(0, 100, 0));
            }
            else
                Destroy(GetComponent<Rigidbody>());
        }

        if (m_visual != null)
        {
            // sin(t·π) gives a tilt from -5° to +5° and back every 2 seconds, with no spin, unlike
            // the fruit.
            m_visual.transform.localRotation = m_visualPivotRot *
                Quaternion.Euler(0, 0, 5 * Mathf.Sin(Time.time * Mathf.PI));
        }

        Collider[] hits = Physics.OverlapSphere(gameObject.transform.position, 0.25f, ControlBase.BIT_ControlPlayer);
        foreach (var h in hits)
        {
            ControlPlayer player = h.gameObject.GetComponent<ControlPlayer>();
            if (player != null)
            {
                SoundMan.Play(m_collectSound, transform.position);
                g_Misc.HapticFeedback(HapticFeedbackType.Strong);

                if (m_catchFX != null)
                {
                    Transform fx = (Transform)Instantiate(m_catchFX, transform.position + new Vector3(0, 0, -1), Quaternion.identity);
                    Destroy(fx.gameObject, 3);
                }

                // Destroy is deferred to the end of the frame, so GiveKey still receives a live
                // transform.
                Destroy(gameObject);
                m_world.GiveKey(transform);

                // The return keeps a second player collider from granting the key again in the
                // same frame.
                return;
            }
        }
    }

    void OnDestroy()
    {
        if (m_world)
            m_world.OptimizerDel(gameObject);
    }
}
