/*
 * Controls a colored fruit pickup. On its first Update it is thrown upward if it uses gravity and
 * is discovered, or it loses its rigidbody if gravity is off. Every frame its visual wobbles and
 * spins. When a player comes within 0.25 units, it plays its feedback, destroys itself and reports
 * the fruit color to the world. FixedUpdate feeds the orb pull from the base class.
 */
using UnityEngine;

public class ControlBonusFruit : ControlBonus
{
    public MatchColor           m_color;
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
        // The orb movement is driven with the fixed step because it interacts with the rigidbody.
        OrbUpdate(Time.fixedDeltaTime);
    }

    void Update()
    {
        if (m_firstRun)
        {
            m_firstRun = false;

            // Throw out
            if (GetComponent<Rigidbody>().useGravity)
            {
                if (m_discovered)
                    GetComponent<Rigidbody>().AddForce(new Vector3(0, 100, 0));
            }
            else
                Destroy(GetComponent<Rigidbody>());
        }

        if (m_visual != null)
        {
            // The z tilt swings between -5 and +5 degrees with a 2 second period, since sin(t·π)
            // repeats every 2 s. The y spin adds 30π ≈ 94.2 degrees per second, about one turn
            // every 3.8 s, on top of the stored pivot.
            m_visual.transform.localRotation = m_visualPivotRot * 
                Quaternion.Euler(0, 0, 5 * Mathf.Sin(Time.time * Mathf.PI)) *
                Quaternion.Euler(0, Time.time * Mathf.PI * 30, 0);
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

                // Destroy takes effect at the end of the frame, so transform is still valid for
                // GiveFruit on the next line.
                Destroy(gameObject);
                m_world.GiveFruit(m_color, transform);
                
                // Returning stops after the first player, so the fruit is given once.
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
