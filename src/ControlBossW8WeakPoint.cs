/*
 * Runs one weak point of a boss, owned by the ControlBossW8Main found two parents up. Every frame
 * its renderers fade toward the deadly or vulnerable colors. While deadly, FixedUpdate kills
 * stones, bombs and the player inside 0.25 units and fades a looping sound in; otherwise the sound
 * fades out. SetFire switches the deadly mode together with the particles. Hits from triggers or
 * Die calls are passed to the main boss as shots, Die only while the boss is vulnerable.
 * SetVunerableFX starts or stops the extra effects only on a real change.
 */
using UnityEngine;

internal class ControlBossW8WeakPoint : ControlBase
{
    public ControlBossW8Main	m_main;
    public Transform				m_particles;
    public Color					m_colorDeadly;
    public Color					m_colorVulnerable;
    public Color					m_colorRimDeadly;
    public Color					m_colorRimVulnerable;
    public ParticleSystem[]			m_vulnerableFX;
    bool							m_vulnerableFXState;

    [HideInInspector]
    public bool						m_isDeadly;

    private Color					m_colorCurrent;
    private Color					m_colorRimCurrent;
    private float					m_soundVolume;

    public override void Start()
    {
	    base.Start();

        // When the object has a parent, this lookup replaces any inspector value of m_main with
        // the grandparent's component.
        if (transform.parent != null)
		    m_main = transform.parent.parent.GetComponent<ControlBossW8Main>();

        // "Off" on the start
	    m_isDeadly = false;
	    // Starting the colors at the vulnerable targets means no fade is visible at start.
	    m_colorCurrent = m_colorVulnerable;
        m_colorRimCurrent = m_colorRimVulnerable;
    }

    public void SetVisible(bool option)
    {
        foreach (var r in GetComponentsInChildren<Renderer>())
            r.enabled = option;
    }

	void Update ()
    {
        // Lerp colors
        m_colorCurrent = g_Misc.InterpolColorWithTime(m_colorCurrent, (m_isDeadly) ? m_colorDeadly : m_colorVulnerable, 3f);
        m_colorRimCurrent = g_Misc.InterpolColorWithTime(m_colorRimCurrent, (m_isDeadly) ? m_colorRimDeadly : m_colorRimVulnerable, 2f);

        // Apply colors
        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            r.material.SetColor("_Color", m_colorCurrent);
            r.material.SetColor("_RimColor", m_colorRimCurrent);
        }
	}

    // Check if something is inside area
    void FixedUpdate()
    {
        float fdt = Time.fixedDeltaTime;

        if (m_isDeadly)
        {
            // The layer mask is a fixed number, so it selects layers by bit value and not by name.
            Collider[] hits = Physics.OverlapSphere(transform.position, 0.25f, 4195584);
            foreach (var h in hits)
            {
                // Telefrag stone
                ControlStone s = h.gameObject.GetComponent<ControlStone>();
                if (s)
                    s.Die(DieMode.Telefrag, this);

                // Explode bomb
                ControlBomb b = h.gameObject.GetComponent<ControlBomb>();
                if (b)
                    b.Die(DieMode.SqueezeTile, this);

                // Kill player
                ControlPlayer p = h.gameObject.GetComponent<ControlPlayer>();
                if (p != null)
                {
                    p.Die(DieMode.Fire, this);
                    // Killing the player ends the step at once, which also skips the sound update
                    // for that step.
                    return;
                }
            }

            // The volume rises by one per second while deadly: with a 0.02 s fixed step it reaches
            // 1 after 50 steps.
            if (m_soundVolume < 1f)
                m_soundVolume += fdt;
        }
        else
        {
            if (m_soundVolume > 0f)
                m_soundVolume -= fdt;
        }

        // Sound fx
        GetComponent<AudioSource>().volume = Mathf.Max(0f, Mathf.Min(m_soundVolume, 1f));
        // A spatial blend of 0 plays the sound fully 2D, so its loudness does not depend on
        // distance.
        GetComponent<AudioSource>().spatialBlend = 0f;
    }

    public void SetFire(bool option)
    {
		// Without m_particles the call does nothing, and m_isDeadly keeps its old value.
		if (m_particles != null)
		{
	        m_isDeadly = option;
            m_particles.GetComponent<ParticleSystem>().GetComponent<Renderer>().enabled = option;

            if (!option)
                m_particles.GetComponent<ParticleSystem>().Stop();
            else
                m_particles.GetComponent<ParticleSystem>().Play();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Any trigger entering counts as a shot on the main boss; nothing filters by layer or
        // type.
        if (m_main)
            m_main.Die(DieMode.Shot, this);
        else
            Console.Log("BossW8 Eye - m_main = null!");
    }

    public override int Die(DieMode mode, object caller)
    {
        Console.Log("WEAK POINT DIE: " + mode.ToString());

        if (!m_main)
        {
            Console.Log("BossW8 Eye - m_main = null!");
            return 0;
        }

        // Tile smashing never harms the weak point.
        if (mode == DieMode.SmashTile)
            return 0;

        // Crack eye
        if (m_main.m_isVulnerable)
            return m_main.Die(DieMode.Shot, this);

        return 0;
    }

    public virtual void SetVunerableFX(bool state)
    {
        // Comparing with the stored state keeps effects from restarting when the same value is set
        // again.
        if (state != m_vulnerableFXState)
        {
            m_vulnerableFXState = state;
            if (state)
            {
                if (m_vulnerableFX != null)
                {
                    foreach (var fx in m_vulnerableFX)
                        fx.Play();
                }
            }
            else
            {
                if (m_vulnerableFX != null)
                {
                    foreach (var fx in m_vulnerableFX)
                        fx.Stop();
                }
            }
        }
    }
}
