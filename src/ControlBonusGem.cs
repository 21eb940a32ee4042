/*
 * Controls a gem pickup worth m_givePoints gems. The first Update throws it upward or drops its
 * rigidbody, as the other bonuses do. Each gem spins with a phase offset taken from a static
 * counter. A player within 0.25 units collects it once the first frame is over and the gem is slow
 * or has no rigidbody. Collection plays the configured haptic, spawns the effect, destroys the gem
 * and grants the reward through GiveRewards.
 */
using UnityEngine;

public class ControlBonusGem : ControlBonus
{
    public int                  m_givePoints = 1;
    private Transform           m_visual;
    public Transform            m_catchFX;
    public AudioClip            m_collectSound;
    public HapticFeedbackType   m_hapticFeedbackType;

    [HideInInspector]
    public bool                 m_discovered = true;

    private int                 m_myGemNumber;
    static int                  m_gemCounter = 0;

    private bool                m_firstRun = true;

    public override void Start()
    {
        base.Start();
        // The visual is looked up by the child name "Visual" rather than assigned in the
        // inspector.
        m_visual = FindTransform("Visual", transform);
        if (m_visual && m_visual.GetComponent<Animation>())
            m_visual.GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;

        // Each started gem takes the next number from the shared static counter: the first gets 0,
        // the second 1, and so on.
        m_myGemNumber = m_gemCounter;
        m_gemCounter++;
    }

    void FixedUpdate()
    {
        OrbUpdate(Time.fixedDeltaTime);
    }

    void Update()
    {
        // Unlike the other bonuses, m_firstRun is cleared only at the end of Update. This keeps it
        // true while the pickup check below runs on the first frame.
        if (m_firstRun)
        {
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
            // World rotation of number·10 + t·90 degrees: at t = 2, gem 0 faces 180° and gem 3
            // faces 210°, so neighbouring gems do not spin in step.
            m_visual.transform.rotation = Quaternion.AngleAxis(m_myGemNumber * 10 + Time.time * 360 * 0.25f, Vector3.up);
        }

        bool hit = false;
        bool dash = false;

        Collider[] hits = Physics.OverlapSphere(gameObject.transform.position, 0.25f, ControlBase.BIT_ControlPlayer);
        foreach (var h in hits)
        {
            ControlPlayer player = h.gameObject.GetComponent<ControlPlayer>();
            if (player != null)
            {
                hit = true;
                dash = player.m_isDashing;
                break;
            }
        }
        // Get
        if (hit && !m_firstRun)
        {
            // A thrown gem moving at 1 unit per second or faster cannot be taken yet; for example,
            // 0.8 passes and 1.2 waits.
            if (!GetComponent<Rigidbody>() || (GetComponent<Rigidbody>() && GetComponent<Rigidbody>().velocity.magnitude < 1.0f))
            {
                SoundMan.Play(m_collectSound, transform.position);

                g_Misc.HapticFeedback(m_hapticFeedbackType);

                if (m_catchFX != null)
                {
                    Transform fx = (Transform)Instantiate(m_catchFX, transform.position + new Vector3(0, 0, -1), Quaternion.identity);
                    Destroy(fx.gameObject, 3);
                }

                // The destroy is deferred, so transform remains usable in the GiveRewards call.
                Destroy(gameObject);

                m_world.GiveRewards(PlumeType.Gems, m_givePoints, transform, 1, string.Empty);
                return;
            }
        }

        // Reached only when nothing was collected, because collection returns early.
        m_firstRun = false;
    }

    void OnDestroy()
    {
        if (m_world)
            m_world.OptimizerDel(gameObject);
    }
}
