/*
 * A thrown bag that launches like the arrow but with a weaker kick: 650, or 325 underwater. Start
 * gives it one of five random orientations. Its FixedUpdate only defers to the base projectile, so
 * all hits come through OnCollisionEnter. That method breaks stone tiles or kills units and then
 * ends the bag. Die removes the bag and leaves a hit effect for three seconds.
 */
using UnityEngine;

public class ControlBag : ControlProjectile
{
	public Transform m_hitFX;
	public AudioClip	m_sndLaunch;
	public AudioClip	m_sndHitEnemy;
	public AudioClip	m_sndHitWall;
	public bool m_isSuper;
	public Transform m_arrowTip;

	bool m_wrappedAround;
	Vector3 m_lastPos;
	bool m_playLaunchSound;

	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		if(m_isSuper)
		{
			GetComponent<CapsuleCollider>().enabled = false;
		}

		// Range with integer bounds excludes the upper bound, so rndRot is 0 to 4 and each case
		// below is equally likely.
		int rndRot = UnityEngine.Random.Range(0, 5);
		
		switch(rndRot) 
		{ 
			case 0: 
				transform.rotation = Quaternion.Euler(0,0,0); 
				break; 

			case 1: 
				transform.rotation = Quaternion.Euler(0,90,0); 
				break; 

			case 2: 
				transform.rotation = Quaternion.Euler(0,180,0); 
				break; 

			case 3: 
				transform.rotation = Quaternion.Euler(0,270,0); 
				break; 

			case 4: 
				transform.rotation = Quaternion.Euler(0,0,90); 
				break; 

			default: 
				break; 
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
		GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0f, 0f);
		GetComponent<Rigidbody>().AddForce(transform.up * ((inWater)?325:650f)); 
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

	public override void FixedUpdate()
	{
		base.FixedUpdate();
	}
	void OnCollisionEnter(Collision collision)
	{
		if(!enabled)
		{
			return;
		}
		// Plays the launch sound here too, so it still plays once if the collision comes before
		// the first Update.
		if(m_playLaunchSound)
		{
			m_playLaunchSound = false;
			SoundMan.Play(m_sndLaunch, transform.position);
		}
		Console.Log("Collider " + collision.collider.name);
		ControlStone cS = collision.collider.GetComponent<ControlStone>();
		if(cS != null && cS.m_tile != null && cS.m_tile.CanDie())
		{
			// A DoHit that returns true plays no sound; only a false result plays the wall sound.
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
				// Any ControlBase is killed here, including players.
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
		// Destroy takes effect at the end of the frame, so transform.position is still valid for
		// placing the effect below.
		Destroy(gameObject);
		if(m_hitFX != null)
		{
			// attack
			Transform cloned = Instantiate(m_hitFX, transform.position, Quaternion.identity) as Transform;
			
			// destroy it in X seconds
			Destroy(cloned.gameObject, 3.0f);
		}
		return 1;
	}
}
