/*
 * Controls a physics projectile thrown by the boss. It kills players it overlaps, is shattered by
 * snowballs and dies on impact under the conditions in OnCollisionEnter. Freezing turns it into an
 * ice tile that it follows until the tile goes away; the tile is released again when it dies or is
 * destroyed.
 */
using UnityEngine;

public class ControlBossW2Antler : ControlProjectile
{
	public float m_killRadius = 0.175f;
	public float m_playerHitForceUp = 200.0f;
	public float m_levelLimitY = -90.0f;
	public AudioClip m_sndHit = default(AudioClip);
	private float m_hitSndTimer = 0.0f;
	private bool m_isFrozen = false;
	private GridTile m_moveTempTile = null;
	private float m_bouncingTimeOut = 7.0f;

	void OnCollisionEnter(Collision collision) {
		// The impact sound and rumble are throttled to once per 0.25 s.
		if(m_hitSndTimer <= 0.0f)
		{
			m_hitSndTimer = 0.25f;
			SoundMan.Play(m_sndHit, transform.position);
			m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
		}
		
		if(collision.collider.GetComponent<ControlProjectile>() == null)
		{
			// Hitting other projectiles never kills it; any other collision does when above
			// m_levelLimitY or after the 7 s bounce time has run out.
			if(transform.position.y > m_levelLimitY || m_bouncingTimeOut <= 0.0f)
			{
				Die(DieMode.Alone, this);
			}
		}
	}
	
	void Update()
	{
		m_bouncingTimeOut -= Time.deltaTime;
		m_hitSndTimer -= Time.deltaTime;
		if(!m_isFrozen)
		{
			Collider[] colliders = Physics.OverlapSphere(gameObject.transform.position, m_killRadius, (1 << 10) | (1 << 13));
			for (int p=0; p<colliders.Length; ++p) 
			{
				ControlPlayer player = colliders[p].gameObject.GetComponent<ControlPlayer> ();
				if (player != null) 
				{
					SoundMan.Play(m_sound.m_beat, transform.position);
					player.Die (DieMode.SmashCharacter, this);
				}
				ControlSnowball snowball = colliders[p].gameObject.GetComponent<ControlSnowball>();
				if(snowball != null)
				{
					SoundMan.Play(snowball.m_sndHitEnemy, transform.position);
					// A snowball destroys both objects, and the death mode records whether the
					// snowball's owner was a player.
					Die(snowball.m_owner is ControlPlayer ? DieMode.UnfrozenByPlayer : DieMode.UnfrozenByEnemy, this);
					snowball.Die(DieMode.Alone, this);
				}
			}
		}
	}
	
	void LateUpdate()
	{
		Vector3 velocity = GetComponent<Rigidbody>().velocity;
		// Near-zero velocities are skipped because the direction would be undefined.
		if(velocity.magnitude > 0.01f)
		{
			Vector3 dir = GetComponent<Rigidbody>().velocity.normalized;
			// The extra 90° pitch points the model's up axis along the flight direction.
			transform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(90.0f, 0.0f, 0.0f);
		}
	}
	
	void FixedUpdate()
	{
		if(m_isFrozen)
		{
			if(m_moveTempTile != null && m_moveTempTile.m_cube != null)
			{
				transform.position = m_moveTempTile.m_cube.transform.position;
			}
			else
			{
				// If the ice tile or its cube is gone, the frozen antler dies with it.
				Die(DieMode.Alone, this);
			}
			return;
		}
	}
	
	void OnDestroy()
	{
		if(m_moveTempTile != null)
		{
			m_moveTempTile.Destroy();
			m_moveTempTile = null;
		}
	}
	
	public override int Die(DieMode mode, System.Object caller)
	{
		if(mode == DieMode.Frozen || mode == DieMode.FrozenPlayer)
		{
			// The first freeze turns the antler into a kinematic ice tile and returns 0. A freeze
			// on an already frozen antler falls through and kills it.
			if(!m_isFrozen)
			{
				GridPos pos = new GridPos(transform.position);
				m_moveTempTile = new GridTileIce(m_world, pos, false);
				m_world.SetTile(m_moveTempTile, m_moveTempTile.m_gridPos, SetTileFX.None);
				GetComponent<Rigidbody>().useGravity = false;
				GetComponent<Rigidbody>().isKinematic = true;
				GetComponent<Rigidbody>().GetComponent<Collider>().enabled = false;
				if(m_visual && m_visual.GetComponent<Animation>())
				{
					m_visual.GetComponent<Animation>().Stop();
				}
				m_isFrozen = true;
				return 0;
			}
		}
		
		AnimDeath objectToEnable = gameObject.GetComponent<AnimDeath>();
		if(objectToEnable != null)
		{
			// OnDestroy is called by hand here because the object survives for the death
			// animation, and the tile must still be released.
			OnDestroy();
			this.enabled = false;
			objectToEnable.enabled = true;
		}
		else
		{
			Destroy(gameObject);
		}
		return 1;
	}
}
