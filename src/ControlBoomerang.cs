/*
 * A spinning projectile that, after a hit, returns toward the player instead of dying. Launch
 * works like the arrow's. A collision or a super-mode hit sets m_goBack and records the hit
 * position. From then on FixedUpdate moves the boomerang from that point to the current player
 * position while swinging it out on z, and destroys it when the trip ends or when there is no
 * player. Super boomerangs disable their capsule collider and probe an overlap sphere at
 * m_superSensor while flying out, wrapping at x ±4. Players never take damage from it.
 */
using UnityEngine;

public class ControlBoomerang : ControlProjectile
{
	public AudioClip m_sndLaunch;
	public AudioClip	m_sndHitEnemy;
	public AudioClip	m_sndHitWall;

	public float m_rotationSpeed = 3f;
	public Vector3 m_originalRotation = Vector3.zero;
	public Vector3 m_rotationAxis = Vector3.zero;

	bool m_playLaunchSound;
	bool m_goBack = false;
	float m_rotationAmount = 0f;
	float m_returnAmount = 0f;
	Vector3 m_hitPos = Vector3.zero;
	bool m_collideWithPlayer = false;

	public bool m_isSuper;
	public Transform m_superSensor;
	Vector3 m_lastPos;
	bool m_wrappedAround = false;
	
	public override void Launch(int dirH, int dirV,  ControlBase owner, GridWorld world, Vector3 initVel)
	{
		base.Launch(dirH, dirV,  owner,  world,  initVel);

		bool inWater = false;
		if(m_world.m_waterSim)
		{
			inWater = m_world.m_waterSim.TestWaterAtPosition(transform.position);
		}
		GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0f, 0f);
		GetComponent<Rigidbody>().AddForce(transform.up * ((inWater)?375:750)); 
		if(m_isSuper)
		{
			GetComponent<CapsuleCollider>().enabled = false;
		}
		m_playLaunchSound = true;
	}
	void Start ()
	{
		base.Start();
	}

	void Update ()
	{
		if(m_playLaunchSound)
		{
			m_playLaunchSound = false;
			SoundMan.Play(m_sndLaunch, transform.position);
		}
	}
	void FixedUpdate ()
	{
		float dt = Time.fixedDeltaTime;

		// The super probe runs only on the outward flight and stops once the return has begun.
		if(m_isSuper && !m_goBack)
		{
			bool doWall = false;
			Vector3 myPos = transform.position;
			if(m_superSensor != null)
			{
				myPos = m_superSensor.position;
			}
			if(myPos.x < -4f)
			{
				m_lastPos.x += 8f;
				transform.position += new Vector3(8f, 0f, 0f);
				doWall = true;
			}
			else if(myPos.x > 4f)
			{
				m_lastPos.x -= 8f;
				transform.position -= new Vector3(8f, 0f, 0f);
				doWall = true;
			}
			if(doWall)
			{
				// After the first wrap the owner becomes a valid target, as with the super arrow.
				if(!m_wrappedAround) {
					m_wrappedAround = true;
				}
			}
			
			bool doDie = false;
			// dying mask
			int mask = 15238913;
			
			Collider[] hitColliders = Physics.OverlapSphere(myPos, 0.25f, mask);
			for (int i = 0; i < hitColliders.Length; i++) 
			{
				ControlStone cS = hitColliders[i].GetComponent<ControlStone>();
				if(cS != null && cS.m_tile != null && cS.m_tile.CanDie())
				{
					while(cS.m_tile.DoHit()); 
					continue;
				}
				
				ControlBase otherControlBase = hitColliders[i].gameObject.GetComponent<ControlBase>();
				if(otherControlBase != null) 
				{
					if(m_wrappedAround || (!m_wrappedAround && otherControlBase != m_owner))
					{
						if(otherControlBase != this)
						{
							// Touching a player only starts the return; a boss is hit and also
							// starts the return, and other units are hit while the flight
							// continues.
							if(otherControlBase is ControlPlayer)
							{
								doDie = true;
							}
							else
							{
								if(otherControlBase is ControlBoss)
								{
									doDie = true;
								}
								if(otherControlBase.Die(DieMode.Arrow, this) > 0)
								{
									SoundMan.Play(m_sndHitEnemy, transform.position);
								}
							}
						}
					}
				}
			}
			
			GridTile nextTile = m_world.GetTile(new GridPos(transform.position + new Vector3(m_dirH, 0,0)));
			if(nextTile != null && !(nextTile is GridTileTemp))
			{
				SoundMan.Play(m_sndHitWall, transform.position);
				// Crystal tiles play the wall sound but do not turn the boomerang back.
				if(!(nextTile is GridTileCrystal)) // can't die with crystals
				{
					doDie = true;
				}
			}
			
			if(doDie)
			{
				m_goBack = true;
				m_hitPos = transform.position;
			}
		}

		if(m_goBack)
		{
			if(m_world.m_playerInstance)
			{
				// The path is re-aimed at the player's current position each step, so the
				// boomerang follows a moving player.
				float newX = Mathf.Lerp(m_hitPos.x, m_world.m_playerInstance.transform.position.x, m_returnAmount);
				float newY = Mathf.Lerp(m_hitPos.y, m_world.m_playerInstance.transform.position.y, m_returnAmount);
				// Lerp clamps its t, so z reaches -6 when sin peaks at a return amount of about
				// 0.39. It drops back to 0 once the sine turns negative after about 0.79.
				float newZ = Mathf.Lerp(0f, -6f, Mathf.Sin(m_returnAmount * 4f));
				transform.position = new Vector3(newX, newY, newZ);
				// Grows at twice the frame time, so the return takes about half a second.
				m_returnAmount += dt * 2f;
				if(m_returnAmount > 1f)
				{
					Die(DieMode.Alone, this);
				}
			}
			else
			{
				Die(DieMode.Alone, this);
			}
		}
		m_rotationAmount += dt * m_rotationSpeed;
		// Multiplied by m_dirH so the spin direction follows the direction of flight.
		Vector3 rotation = m_rotationAxis * m_rotationAmount * 360f * m_dirH;
		m_visual.transform.localRotation = Quaternion.Euler(
				m_originalRotation.x + rotation.x,
				m_originalRotation.y + rotation.y,
				m_originalRotation.z + rotation.z);
		base.FixedUpdate();
	}
	void OnCollisionEnter(Collision collision)
	{
		if(!enabled)
		{
			return;
		}
		if(m_playLaunchSound)
		{
			m_playLaunchSound = false;
			SoundMan.Play(m_sndLaunch, transform.position);
		}

		ControlStone cS = collision.collider.GetComponent<ControlStone>();
		if(cS != null && cS.m_tile != null && cS.m_tile.CanDie())
		{
			if(cS.m_tile.DoHit()) 
			{
			}
			else
			{
				SoundMan.Play(m_sndHitWall, transform.position);
			}
		}
		else
		{
			ControlBase otherControlBase = collision.collider.GetComponent<ControlBase>();
			// A player hit here is not killed and only plays the wall sound.
			if(otherControlBase != null && !(otherControlBase is ControlPlayer)) 
			{
				otherControlBase.Die(DieMode.Arrow, this);
				SoundMan.Play(m_sndHitEnemy, transform.position);
			}
			else
			{
				SoundMan.Play(m_sndHitWall, transform.position);
			}
		}

		// The collider is switched off so the return flight passes through everything.
		GetComponent<Collider>().enabled = false;
		m_goBack = true;
		m_hitPos = transform.position;
	}
	public override int Die(DieMode mode, object caller)
	{
		// Returns 1 in every mode.
		Destroy(gameObject);

		return 1;
	}
}
