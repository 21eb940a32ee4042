/*
 * Drives a flower bonus through the states Idle, Growing, Ready and Taken, one switch per Update.
 * In Idle it waits until the water simulation drains more than 0.25 at its position. It then
 * spends one Growing frame spawning a splash, sound and effect before becoming Ready. In Ready a
 * player within 0.45 units gets the super mode and points, and the visual is destroyed. Taken only
 * winds down the particle effects. Ready and Taken keep draining water at the flower's position.
 */
using UnityEngine;

public class ControlBonusFlower : ControlBonus
{
    public Transform            m_visual;
    public Transform            m_catchFX;
    public Transform            m_colorFX;
    public Transform            m_lightFX;
    public AudioClip            m_readySound;
    public AudioClip            m_collectSound;
    public int                  m_givePoints;

    [HideInInspector]
    public bool                 m_startActive;

    private FlowerState         m_state;

    private float               m_waterSplashTimer;
    private float               m_waterDrainTime;

    private bool                m_firstUpdate = true;

    public override void Start()
    {
        base.Start();
        if (m_visual)
            m_visual.GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;

        // A flower whose state is already Ready before Start gets its looping animation here.
        if (m_state == FlowerState.Ready)
          MakeFlowerReady();
    }

    void OnEnable()
    {
        // Re-enabling a Ready flower restarts the loop, which would otherwise not be playing.
        if (m_state == FlowerState.Ready)
            MakeFlowerReady();
    }

    /// <summary>
    /// Sets the Ready state and starts the loop. The IsPlaying check keeps repeated calls from
    /// restarting the loop from its first frame.
    /// </summary>
    public void MakeFlowerReady()
    {
        m_state = FlowerState.Ready;
        if (m_visual && !m_visual.GetComponent<Animation>().IsPlaying("FlowerReadyLoop"))
        {
            m_visual.GetComponent<Animation>().Play("FlowerReadyLoop", PlayMode.StopAll);
        }
    }

    void Update()
    {
        switch (m_state)
        {
            case FlowerState.Idle:
                // DrainWater's return value decides growth: for example, 0.3 starts growing, while
                // 0.2 leaves the flower idle and it tries again next frame.
                if (m_world.m_waterSim && m_world.m_waterSim.DrainWater(transform.position) > 0.25f)
                {
                    // Play anim
                    m_state = FlowerState.Growing;
                    SoundMan.Play(m_sound.m_bonusDiscover, transform.position);
                    if (m_visual)
                    {
                        m_visual.GetComponent<Animation>().Play("FlowerGrow", PlayMode.StopAll);
                        // The grow animation plays once, and the loop is queued to follow it
                        // without a gap.
                        m_visual.GetComponent<Animation>().PlayQueued("FlowerGrowLoop");
                    }
                }
                break;
            // This state lasts one frame, because MakeFlowerReady at its end switches to Ready.
            case FlowerState.Growing:
                {
                    Transform waterSplash = m_world.m_waterSim.GetWaterSplashTransform(transform.position);
                    if (waterSplash)
                    {
                        Transform fx = (Transform)Instantiate(waterSplash, transform.position, Quaternion.identity);
                        Destroy(fx.gameObject, 3);
                    }

                    // The flag is set on the world; this class does not reset it.
                    m_world.m_waterFlowSound = true;
                    SoundMan.Play(m_readySound, transform.position);

                    if (m_catchFX != null)
                    {
                        // Flower is ready - particle
                        Transform fx = (Transform)Instantiate(m_catchFX, transform.position + new Vector3(0, 0, -1), Quaternion.identity);
                        Destroy(fx.gameObject, 5);
                    }
                    MakeFlowerReady();
                }
                break;
            case FlowerState.Ready:
                // On the very first Update the ready loop is forced with StopAll, in case a flower
                // starting Ready had other clips playing.
                if (m_firstUpdate && m_visual)
                    m_visual.GetComponent<Animation>().Play("FlowerReadyLoop", PlayMode.StopAll);

                // The return value is ignored here; the call only keeps removing water at the
                // flower.
                if (m_world.m_waterSim)
                    m_world.m_waterSim.DrainWater(transform.position);

                // Check for player near
                Collider[] hits = Physics.OverlapSphere(gameObject.transform.position, 0.45f, ControlBase.BIT_ControlPlayer);
                foreach (var h in hits)
                {
                    ControlPlayer player = h.gameObject.GetComponent<ControlPlayer>();
                    if (player != null)
                    {
                        player.StartSuper();

                        SoundMan.Play(m_collectSound, transform.position);
                        g_Misc.HapticFeedback(HapticFeedbackType.Strong);

                        if (m_catchFX != null)
                        {
                            Transform fx = (Transform)Instantiate(m_catchFX, transform.position + new Vector3(0, 0, -1), Quaternion.identity);
                            Destroy(fx.gameObject, 5);
                        }

                        // The state change makes the next Update run the Taken branch instead of
                        // checking for players again.
                        m_state = FlowerState.Taken;

                        m_world.GiveRewards(PlumeType.Points, m_givePoints, transform, 1, Localization.Localize("Plume_Flower"));
                        
                        if (m_visual)
                        {
                            // Setting m_visual to null afterwards keeps the other branches and
                            // Start from touching a destroyed transform.
                            Destroy(m_visual.gameObject);
                            m_visual = null;
                        }
                    }
                }
                break;
            case FlowerState.Taken:
                // Turning looping off lets the particles finish their current cycle, and the
                // objects are removed ten seconds later.
                if (m_colorFX)
                {
                    m_colorFX.GetComponent<ParticleSystem>().loop = false;
                    Destroy(m_colorFX.gameObject, 10);
                }

                if (m_lightFX)
                {
                    m_lightFX.GetComponent<ParticleSystem>().loop = false;
                    Destroy(m_lightFX.gameObject, 10);
                }

                if (m_world.m_waterSim)
                    m_world.m_waterSim.DrainWater(transform.position);
                break;
        }

        // Cleared after the switch whatever the state, so the first-update replay in Ready happens
        // at most once.
        m_firstUpdate = false;
    }

    void OnDestroy()
    {
        if (m_world)
            m_world.OptimizerDel(gameObject);
    }
}
