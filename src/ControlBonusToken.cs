/*
Project Mayhem - BONUS - TOKEN
game logic class for the bonus token
*/
using UnityEngine;

public class ControlBonusToken : ControlBonus
{
    private Transform m_visual; //visual object
    public Transform m_catchFX; //visual object
    public AudioClip m_sndCollect;
    
    /// <summary>
    /// Static count of tokens that are started and not yet collected or destroyed (a token left in
    /// a scene that unloads no longer counts).
    /// </summary>
    public static int m_totalTokens;
    [HideInInspector]
    public int m_giveTokens = 1;
    /// <summary>
    /// True while this token is counted in m_totalTokens; it is cleared on collection so OnDestroy
    /// does not subtract the same token again.
    /// </summary>
    private bool m_started;
    [HideInInspector]
    public bool m_canCollect;
	/// <summary>
	/// Phase offset of up to one second; at a quarter turn per second this shifts the spin by up to
	/// 90 degrees, so tokens do not turn in step.
	/// </summary>
	private float m_uniqueness;
	
	public override void Start()
	{
		// The guard keeps a token from being counted twice if Start runs more than once.
		if (!m_started)
		{
			m_totalTokens++;
			m_started = true;
		}
		
		base.Start();
		
		m_visual = FindTransform("Visual", transform);
		if (m_visual && m_visual.GetComponent<Animation>())
			m_visual.GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;
		
		m_uniqueness = Random.Range(0.0f, 1.0f);
	}

    // ApplyForce - Applies force to the bonus token
    public void ApplyForce(Vector3 vec)
    {
        GetComponent<Rigidbody>().AddForce(vec);
    }

	void OnDestroy()
	{
		if (m_started)
			m_totalTokens--;
		if (m_world)
			m_world.OptimizerDel(gameObject);
	}
	
    void FixedUpdate()
    {
        OrbUpdate(Time.fixedDeltaTime);
    }

    void Update()
    {
        //visual effect (spinning coin)
        if (m_visual != null)
        {
            m_visual.transform.localRotation = Quaternion.Euler(-90, 0, 0) * Quaternion.AngleAxis((Time.time + m_uniqueness) * 360 * 0.25f, Vector3.forward);
        }

        //standard
        if (m_canCollect)
        {
            Collider[] collider = Physics.OverlapSphere(gameObject.transform.position, 0.45f, 6292481);
            for (int count = 0; count < collider.Length; count++)
            {
                ControlPlayer player = collider[count].gameObject.GetComponent<ControlPlayer>();
                if (player != null)
                {
                    SoundMan.Play(m_sndCollect, this.transform.position);
                    if (m_catchFX != null)
                    {
                        Transform obj = (Transform)Instantiate(m_catchFX, transform.position + new Vector3(0, 0, -1), Quaternion.identity);
                        Destroy(obj.gameObject, 3);
                    }
					
                    // The reward is given only while the token is still counted, and the counter
                    // is lowered here rather than in OnDestroy.
                    if (m_started)
                    {
                        m_totalTokens--;
                        m_started = false;
                        m_world.GiveRewards(PlumeType.Token, m_giveTokens, transform, 1, Localization.Localize("Plume_Token"));
                    }

                    Destroy(gameObject);
                    // Returning skips the settle check for a token that is already being
                    // destroyed.
                    return;
                }
            }
        }

        if (m_started && !m_canCollect)
        {
			Vector3 velocity = GetComponent<Rigidbody>().velocity;
            // For example, a vertical speed of -0.05 passes both tests and enables collection,
            // while -0.5 or 0.3 does not.
            if (velocity.y < 0.1f)
            {
                if (GetComponent<Rigidbody>().velocity.y > -0.1f)
                    m_canCollect = true;
            }
        }
    }
}
