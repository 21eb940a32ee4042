/*
 * Serves as a stomp target that must be a child of a ControlBossW7. While the parent is
 * vulnerable, an airborne player more than 0.5 above it is bounced and the boss takes a hit, while
 * players at or below that height die. Die forwards to the parent, so hits on this object count as
 * boss hits.
 */
using UnityEngine;

public class ControlBossW7WeakPoint : ControlBase
{	
	public Transform m_visual;

	void FixedUpdate()	
	{
		float fixedDeltaTime = Time.fixedDeltaTime;

        // Hit players when jumping on-top
        if (!transform.parent.GetComponent<ControlBossW7>().m_bossInvulnerable && transform.parent.GetComponent<ControlBossW7>().m_bossInvulnerableTime <= 0)
        {
            // Only layer mask 1024 within 0.25 of this point is checked.
            Collider[] outColliders = Physics.OverlapSphere(transform.position, 0.25f, 1024);
            for (int i = 0; i < outColliders.Length; ++i)
            {
                Collider collider = outColliders[i];
                ControlPlayer player = collider.gameObject.GetComponent<ControlPlayer>();
                if (player != null)
                {
                    if (!player.m_onGround) // Ok if on ground
                    {
                        Vector3 playerPos = player.transform.position;
                        // With this point at y = 2, an airborne player at 2.6 stomps; one at 2.4
                        // falls through to the side check.
                        if (playerPos.y > (transform.position.y + 0.5f))
                        {
                            player.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0, 2500, 0));
                            transform.parent.GetComponent<ControlBossW7>().Die(DieMode.SmashCharacter, this);
                            continue;
                        }
                    }

                    // Grounded players above the threshold are left unharmed.
                    if (player.transform.position.y <= (transform.position.y + 0.5f)) // Only hurt player if the hit the sides
                    {
                        player.Die(DieMode.Alone, this);
                    }
                }
            }
        }
	}
	
	void OnTriggerEnter(Collider other)
	{
        Console.Log("WEAK POINT ON TRIGGER ENTER");
	}

	public override int Die(DieMode mode, object caller)
	{
        Console.Log("WEAK POINT DIE");
        // Returns the boss's result: 0 if the hit was ignored, 1 if accepted.
        return transform.parent.GetComponent<ControlBossW7>().Die(mode, caller);
	}
}
