/*
 * A door segment that slides between its start position and that position plus m_openDeltaPos,
 * following the m_opened flag set by ControlBossW6. During a boss fight it kills the player on
 * contact.
 */
using UnityEngine;

public class ControlBossW6Attack : ControlBase
{
    public GameObject m_visual;

    public bool m_opened;
    private float m_openAmount;
    public Vector3 m_openDeltaPos = Vector3.zero;

    public ControlBossW6.HitPointType m_type;

    private float m_timer;

    private Vector3 m_initPos;

    private void Start()
    {
        m_initPos = this.transform.position;
        m_openAmount = m_opened ? 1f : 0f;
        // A door that starts open is given the full two-second delay before it may move back.
        m_timer = m_opened ? 2f : 0f;
    }

    void OnTriggerEnter(Collider other)
    {
        if (m_world.m_inBossFight)
        {
            Console.Log("ATTACK ON TRIGGER ENTER: " + gameObject.name);
            ControlPlayer player = other.GetComponent<ControlPlayer>();
            if (player)
            {
                player.Die(DieMode.SqueezeTile, this);
            }
        }
    }

    void FixedUpdate()
    {
        NGUITools.SetActive(m_visual, m_world.m_inBossFight);

        float dt = Time.fixedDeltaTime;

        if (m_opened)
        {
            m_timer = 2f;
            m_openAmount += dt;
            if (m_openAmount > 1f)
            {
                m_openAmount = 1f;
            }
        }
        else
        {
            // Once m_opened is false, the door holds for two seconds, then returns over one
            // second.
            m_timer -= dt;
            if (m_timer <= 0f)
            {
                m_timer = 0f;
                m_openAmount -= dt;
                if (m_openAmount < 0f)
                {
                    m_openAmount = 0f;
                }
            }
        }

        // The square root makes it move fast at first: an amount of 0.25 gives half the offset.
        this.transform.position = Vector3.Lerp(m_initPos, m_initPos + m_openDeltaPos, Mathf.Pow(m_openAmount, 0.5f));
    }
}
