/*
 * Runs a chest that opens when the player touches it while the world's key counter is above zero.
 * On opening it plays the collect sound, haptics and catch effect, and hands the chest to
 * m_world.OpenChest. It then plays the "Open" animation and stops checking. OnEnable replays
 * "Opened" or "Idle" to match the stored state, and OnDestroy unregisters the object from the
 * world optimizer.
 */
using UnityEngine;

public class ControlBonusChest : ControlBonus
{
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

    /// <summary>
    /// Re-enabling the object does not restore the animation state, so the pose is picked again
    /// from m_opened.
    /// </summary>
    void OnEnable()
    {
        if (m_opened)
            m_visual.GetComponent<Animation>().Play("Opened");
        else
            m_visual.GetComponent<Animation>().Play("Idle");

    }

	void Update ()
    {
        // While no key is held, the chest never queries physics, so touching it does nothing.
        if (!m_opened && GridWorld.m_keysCounter > 0)
        {
            // Only colliders on the player layer within 0.25 units are returned; the ControlPlayer
            // check below still filters them.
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

                    m_world.OpenChest(gameObject);

                    // Setting m_opened stops any further overlap checks, so one chest opens at
                    // most once.
                    m_opened = true;
                    if (m_visual && m_visual.GetComponent<Animation>())
                    {
                        m_visual.GetComponent<Animation>().Play("Open");
                    }
                    
                    // Returning after the first player found keeps the reward from being given
                    // twice in one frame.
                    return;
                }
            }
        }
    }

    void OnDestroy()
    {
        // m_world can already be gone during scene teardown, hence the check.
        if (m_world)
            m_world.OptimizerDel(gameObject);
    }
}
