/*
 * Moves a fireball up and back down along a half sine from m_startY, killing the first player it
 * overlaps and removing itself when the arc ends. A frozen hit turns it into an ice tile placed in
 * the world grid. The fireball then stops its arc, follows that tile's cube until the tile is
 * gone, and deletes the tile when it is destroyed.
 */
using UnityEngine;

public class ControlBossW7Fireball : ControlProjectile
{
	// -------- //
	// VARIABLE //
	
	public float m_killRadius = 0.175f;
	public float m_playerHitForceUp = 200;
	public float m_startY = -98.5f;
	public float m_height = 10.0f;
	public float m_speed = 0.2f;
	private float m_jumpAmount = 0;
	private ControlBossW7 m_boss = null;
	private bool m_isFrozen = false;
	GridTile m_moveTempTile;
	
    void Update()
    {
		float deltaTime = Time.deltaTime;

		if (!m_isFrozen)
		{
			// Uses m_killRadius and layer mask 1024. The first player found ends the fireball, and
			// return skips this frame's movement.
			Collider[] outColliders = Physics.OverlapSphere(gameObject.transform.position, m_killRadius, 1024);
			for (int i = 0; i < outColliders.Length; ++i)
			{
				Collider collider = outColliders[i];
				ControlPlayer playerScript = collider.gameObject.GetComponent<ControlPlayer>();
				if (playerScript != null)
				{
					SoundMan.Play(m_sound.m_beat, transform.position);
                    playerScript.Die(DieMode.Fire, this);
					Die(DieMode.Alone, this);
                    if (m_boss)
                    {
                        m_boss.PlayerHit();
                    }
					return;
				}
			}

            // Progress runs from 0 to 1 at m_speed per second, so 0.2 gives a 5 s arc.
            m_jumpAmount += deltaTime * m_speed;
			if (m_jumpAmount <= 1.0f)
			{
				// Rotation changes only in the falling half: a sine tilt between 0.5 and 0.75,
				// then a fixed 280 degrees.
				if (m_jumpAmount > 0.5f)
				{
					if (m_jumpAmount < 0.75f)
					{
						m_visual.transform.rotation = Quaternion.Euler(90.0f + (190f * Mathf.Sin(m_jumpAmount * 2 * Mathf.PI)), 0, 0); // Rotate up
					}
					else
					{
						m_visual.transform.rotation = Quaternion.Euler(280, 0, 0); // Dont track sine by track middle
					}
				}

				// Move up/down
				float newYValue = m_startY + (m_height * Mathf.Sin(m_jumpAmount * Mathf.PI));
				transform.position = new Vector3(transform.position.x, newYValue, transform.position.z);
			}
			else
			{
				Die(DieMode.Alone, this);
			}
		}
    }

	void FixedUpdate()
	{
		if (m_isFrozen)
		{
			// A frozen fireball follows its ice tile and dies once the tile or its cube is gone.
			if (m_moveTempTile != null && m_moveTempTile.m_cube != null)
			{
				transform.position = m_moveTempTile.m_cube.transform.position;
			}
			else
			{
				Die(DieMode.Alone, this);
			}
		}
	}
    
	// ------------ //
	// FREEZE & DIE //

	void OnDestroy()
	{
		// Die calls this directly on the AnimDeath path, because the object isn't destroyed there.
		if (m_moveTempTile != null) { m_moveTempTile.Destroy(); m_moveTempTile = null; }
	}

	public override int Die(DieMode mode, object caller)
	{
		GridPos gridPos;
		// The first freeze returns 0 and keeps the fireball. A later freeze or any other mode
		// falls through to the death path.
		if (mode == DieMode.Frozen || mode == DieMode.FrozenPlayer)
		{
			if (!m_isFrozen)
			{
				// calculate new position to cancel oscillation
				gridPos = new GridPos(transform.position);
				m_moveTempTile = new GridTileIce(m_world, gridPos, false);
				m_world.SetTile(m_moveTempTile, m_moveTempTile.m_gridPos, SetTileFX.None);
				
				GetComponent<Rigidbody>().useGravity = false;
				GetComponent<Rigidbody>().isKinematic = true;
				// The collider is off and the body is kinematic, so the frozen fireball only
				// follows the tile.
				GetComponent<Collider>().enabled = false;
				if (m_visual && m_visual.GetComponent<Animation>())
				{
					m_visual.GetComponent<Animation>().Stop();
				}
				
				m_isFrozen = true;
				return 0;
			}
		}

		AnimDeath deathAnim = gameObject.GetComponent<AnimDeath>();
		if (deathAnim != null)
		{
			OnDestroy();
			this.enabled = false;
			deathAnim.enabled = true;
		}
		else
		{
			Destroy(gameObject);
		}

		return 1;
	}
}
