/*
 * A trigger button on the boss. Colored buttons pass presses to ControlBossW6.Activate on their
 * parent, and Head or HeadHit buttons pass hits to the boss through Die. A press makes m_visual
 * dip toward m_initPos plus m_openDeltaPos and return. While disabled through Enabled, which the
 * boss calls on all buttons together, the visual sinks and stays at the pressed end.
 */
using UnityEngine;

public class ControlBossW6WeakPoint : ControlBase
{
    public Transform m_visual;
    public ControlBossW6.HitPointType m_type;

    private float m_pressAmount;
    private Vector3 m_initPos;
    private bool m_pressAnim;

    private bool m_hasInitPos;
    public Vector3 m_openDeltaPos = Vector3.zero;

    private float m_dir = 1;

    private bool m_isEnabled = true;

    private void Start()
    {
        if (m_visual != null)
        {
            m_initPos = m_visual.transform.position;
            m_hasInitPos = true;
        }
        else
        {
            m_hasInitPos = false;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!m_isEnabled)
        {
            return;
        }

        Console.Log("WEAK POINT ON TRIGGER ENTER: " + this.m_type.ToString());

        if (m_type == ControlBossW6.HitPointType.HeadHit)
        {
            // HeadHit buttons sit two levels below the boss; colored and Head buttons sit directly
            // under it.
            ControlBossW6 boss = this.transform.parent.parent.GetComponent<ControlBossW6>();
            if (boss == null || boss.m_bossState != ControlBossW6.BossState.ShowHead || boss.m_bossInvulnerableTime > 0f)
            {
                return;
            }

            ControlPlayer player = other.GetComponent<ControlPlayer>();
            if (player != null)
            {
                Vector3 playerPosition = player.transform.position;
                // The player's height plus its vertical velocity is compared with the trigger's
                // height. For example, with the trigger at 5 and the player at 4.5 falling at -2,
                // the result is 2.5, which is below 5, so the player is bounced up and the boss
                // takes the hit; a larger result kills the player.
                if (playerPosition.y + player.GetComponent<Rigidbody>().velocity.y > this.transform.position.y)
                {
                    player.Die(DieMode.SmashCharacter, this);
                }
                else
                {
                    player.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0f, 2400f, 0f));
                    Die(DieMode.SmashCharacter, this);
                }
            }

            return;
        }

        if (this.transform.parent.GetComponent<ControlBossW6>().Activate(m_type) > 0)
        {
            // play press animation
            if (m_visual && m_visual.GetComponent<Animation>())
            {
                m_visual.GetComponent<Animation>().Play("Activate");
            }
        }
        // The press animation starts whether or not Activate accepted the press.
        m_pressAnim = true;
    }

    private void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;

        // Caches the rest position later if m_visual was missing at Start.
        if (!m_hasInitPos && m_visual != null)
        {
            m_initPos = m_visual.transform.position;
            m_hasInitPos = true;
        }

        if (m_pressAnim)
        {
            // The amount climbs to 1, then m_dir flips and it falls back to 0; if the button was
            // disabled meanwhile, it stops at the peak.
            m_pressAmount += dt * m_dir;
            if (m_pressAmount >= 1f)
            {
                m_dir = -1;
                if (!m_isEnabled)
                {
                    m_pressAnim = false;
                }                
            }

            if (m_pressAmount <= 0f)
            {
                m_dir = 1;
                m_pressAnim = false;
                m_pressAmount = 0f;
            }

            // The fourth root moves the visual sharply: an amount of 0.0625 already gives half the
            // offset.
            m_visual.transform.position = Vector3.Lerp(m_initPos, m_initPos + m_openDeltaPos, Mathf.Pow(m_pressAmount, 0.25f));
        }
        else if (!m_isEnabled)
        {
            m_pressAmount += dt;
            if (m_pressAmount >= 1f)
            {
                m_pressAmount = 1f;
            }

            m_visual.transform.position = Vector3.Lerp(m_initPos, m_initPos + m_openDeltaPos, Mathf.Pow(m_pressAmount, 0.25f));
        }
    }

    public void Enabled(bool option)
    {
        m_isEnabled = option;
        if (option)
        {
            // Starting at 1 with the animation on makes the next tick flip direction, so the
            // button rises back from fully pressed.
            m_pressAmount = 1f;
            m_pressAnim = true;
        }
        else
        {
            m_pressAmount = 0f;
        }
    }

    /* forwards head hits to the boss
     */
    public override int Die(DieMode mode, System.Object caller)
    {
        Console.Log("WEAK POINT DIE: " + m_type.ToString());

        if (m_type == ControlBossW6.HitPointType.Head)
        {
            return this.transform.parent.GetComponent<ControlBossW6>().Die(mode, caller);
        }
        else if (m_type == ControlBossW6.HitPointType.HeadHit)
        {
            return this.transform.parent.parent.GetComponent<ControlBossW6>().Die(mode, caller);
        }

        // Colored buttons do not forward hits, so they report that nothing happened.
        return 0;
    }
}
