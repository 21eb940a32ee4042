/*
 * Controls a stamps pickup whose visual is found by the child name "Visual". Its first Update
 * throws it upward or removes a gravity-less rigidbody. The visual then keeps a fixed -90 degree x
 * rotation while rocking ±5 degrees around z. When a player is within 0.25 units, it plays
 * feedback, destroys itself and calls m_world.GiveStamps. FixedUpdate drives the base class orb
 * pull.
 */
using UnityEngine;

public class ControlBonusStamps : ControlBonus
{
    private Transform           m_visual;
    public Transform            m_catchFX;
    public AudioClip            m_collectSound;

    [HideInInspector]
    public bool                 m_discovered = true;

    private bool                m_firstRun = true;

    public override void Start()
    {
        base.Start();
        // If no child named "Visual" exists, m_visual stays null and the rotation step is skipped.
        m_visual = FindTransform("Visual", transform);
        if (m_visual && m_visual.GetComponent<Animation>())
            m_visual.GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;
    }


    void FixedUpdate()
    {
        OrbUpdate(Time.fixedDeltaTime);
    }
    void Update()
    {
        if (m_firstRun)
        {
            // Cleared before the throw so the push is applied only once.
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

        // Rotate visual
        if (m_visual != null)
        {
            // The rotation is absolute, not relative to a stored pivot. It rocks between -5° and
            // +5° on z with a 2 second period, while x stays at -90°.
            m_visual.transform.localRotation = Quaternion.Euler(-90, 0, 5 * Mathf.Sin(Time.time * Mathf.PI));
        }

        // Check for player near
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

                // Destroy runs at the end of the frame, so GiveStamps can still read the
                // transform.
                Destroy(gameObject);
                m_world.GiveStamps(transform);

                // Leaving after the first player means at most one reward per pickup.
                return;
            }
        }
    }


    void OnDestroy()
    {
        // Guarded because the world may be destroyed before this object.
        if (m_world)
            m_world.OptimizerDel(gameObject);
    }

}
