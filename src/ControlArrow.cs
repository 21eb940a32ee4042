/*
 * A projectile that flies horizontally after an upward kick, killing or breaking what it meets.
 * Normal arrows react through OnCollisionEnter: a breakable stone tile takes one hit, a
 * ControlBase is killed, and the arrow then ends through Die. Super arrows switch their capsule
 * collider off in Start and instead probe an overlap sphere every FixedUpdate. They wrap across
 * the horizontal edges and break tiles and kill units as they pass, until a solid tile ahead, a
 * boss or a player stops them.
 */
using UnityEngine;

public class ControlArrow : ControlProjectile
{
	public AudioClip	m_sndLaunch;
	public AudioClip	m_sndHitEnemy;
	public AudioClip	m_sndHitWall;
	public bool m_isSuper;
	public Transform m_arrowTip;

	bool m_wrappedAround;
	Vector3 m_lastPos;
	/// <summary>
	/// Set by Launch and cleared by whichever of Update or OnCollisionEnter runs first, so the
	/// launch sound plays once even if the arrow collides before its first Update.
	/// </summary>
	bool m_playLaunchSound;

	// Use this for initialization
	public void Start ()
	{
		base.Start();
		if(m_isSuper)
		{
			GetComponent<CapsuleCollider>().enabled = false;
		}
	}
	public override void Launch(int dirH, int dirV,  ControlBase owner, GridWorld world, Vector3 initVel)
	{
		base.Launch(dirH, dirV,  owner,  world,  initVel);
		
		bool inWater = false;
		if(m_world.m_waterSim)
		{
			inWater = m_world.m_waterSim.TestWaterAtPosition(transform.position);
		}
		// Any incoming vertical velocity is dropped before the kick, so the arc depends only on
		// the force: 750 upward, or 375 when the launch point is underwater.
		GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0f, 0f);
		GetComponent<Rigidbody>().AddForce(transform.up * ((inWater)?375:750)); 
		m_playLaunchSound = true;
	}

	// Update is called once per frame
	void Update ()
	{
		if(m_playLaunchSound)
		{
			m_playLaunchSound = false;
			SoundMan.Play(m_sndLaunch, transform.position);
		}
	}
	void FixedUpdate()
	{
		if(m_isSuper)
		{
			bool doWall = false;
			Vector3 myPos = transform.position;
			if(m_arrowTip != null)
			{
				myPos = m_arrowTip.position;
			}
			// Wraps around a horizontal range of 8 units: a tip at x = 4.3 moves the arrow by -8,
			// putting the tip at -3.7.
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
				// After the first wrap the owner becomes a valid target (see the owner test
				// below), so a super arrow can circle round and hit whoever fired it.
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
							// Bosses and players end the arrow, while other units are killed and
							// the arrow keeps flying.
							if(otherControlBase is ControlBoss || otherControlBase is ControlPlayer)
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

			// Looks one unit ahead in the flight direction: any non-temporary tile plays the wall
			// sound, and only non-crystal tiles stop the arrow.
			GridTile nextTile = m_world.GetTile(new GridPos(transform.position + new Vector3(m_dirH, 0,0)));
			if(nextTile != null && !(nextTile is GridTileTemp))
			{
				SoundMan.Play(m_sndHitWall, transform.position);
				if(!(nextTile is GridTileCrystal)) // can't die with crystals
				{
					doDie = true;
				}
			}

			if(doDie)
			{
				Die(DieMode.Alone, this);
			}
		}
		else
		{
			base.FixedUpdate();
		}

	}
	void OnCollisionEnter(Collision collision)
	{
		// Die disables this component when an AnimDeath takes over, so collisions during the death
		// animation are ignored.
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
			// A DoHit that returns true plays no sound here; only a false result plays the wall
			// sound.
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
			if(otherControlBase != null) 
			{
				otherControlBase.Die(DieMode.Arrow, this);
				SoundMan.Play(m_sndHitEnemy, transform.position);
			}
			else
			{
				SoundMan.Play(m_sndHitWall, transform.position);
			}
		}


		Die(DieMode.Alone, this);
	}
	public override int Die(DieMode mode, object caller)
	{
		if(m_isSuper)
		{
			// Only super arrows shake the camera, raising the rumble to at least 0.5 without
			// lowering a stronger one.
			m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
		}
		AnimDeath settings = gameObject.GetComponent<AnimDeath>();
		if(settings != null) // transition to death anim settings if exists
		{
			enabled = false;
			settings.enabled = true;
		}
		else
		{
			Destroy(gameObject);
		}
		return 1;
	}
}
