/*
 * Runs a monkey that accepts a fruit of its own color. It reacts only while the world's counter
 * for m_color is above zero and it has not been fed yet. On contact within 0.25 units it plays
 * feedback, hands itself to m_world.FeedMonkey, and plays "Open" followed by the queued "Opened".
 * OnEnable restores the matching animation, and OnDestroy unregisters it from the optimizer.
 */
using UnityEngine;

public class ControlBonusMonkey : ControlBonus
{
    public MatchColor           m_color;
    public Transform            m_visual;
    public Transform            m_catchFX;
    public AudioClip            m_collectSound;

    [HideInInspector]
    public bool                 m_discovered = true;

    private bool                m_opened;
    private Quaternion          m_visualPivotRot;

    public override void Start()
    {
        base.Start();
        if (m_visual && m_visual.GetComponent<Animation>())
        {
            m_visual.GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;
            m_visual.GetComponent<Animation>().Play("Idle");
        }

        if (m_visual)
            m_visualPivotRot = m_visual.localRotation;
    }

    void OnEnable()
    {
        // Re-enabling restarts animation, so the pose is chosen from m_opened to keep a fed monkey
        // open.
        if (m_opened)
            m_visual.GetComponent<Animation>().Play("Opened");
        else
            m_visual.GetComponent<Animation>().Play("Idle");

    }

    void Update()
    {
        // The counter is read per color, so a monkey ignores fruits of other colors.
        if (!m_opened && GridWorld.FruitsCounter(m_color) > 0)
        {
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

                    // The world receives the color and the monkey object; what it consumes is
                    // decided there.
                    m_world.FeedMonkey(m_color, gameObject);

                    // m_opened blocks every later check, so one monkey is fed at most once.
                    m_opened = true;
                    if (m_visual && m_visual.GetComponent<Animation>())
                    {
                        m_visual.GetComponent<Animation>().Play("Open");
                        // Queuing "Opened" after "Open" leaves the monkey in its open pose once
                        // the opening clip ends.
                        m_visual.GetComponent<Animation>().PlayQueued("Opened");
                    }

                    return;
                }
            }
        }
    }

    void OnDestroy()
    {
        if (m_world)
            m_world.OptimizerDel(gameObject);
    }
}
