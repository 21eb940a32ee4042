/*
 * A timed bomb that ticks for three seconds and explodes once the timer has run out and it is on
 * the ground. While it is loose, FixedUpdate registers a GridTileBomb at its rounded cell, and
 * that tile's move state then drives the push and land sounds and the ground test. A super bomb
 * can be shot with LaunchBomb: it slides sideways and wraps at x ±4. It then either explodes on
 * contact or stops at the next solid tile and places its deferred tile. The static BombExplosion
 * hits the centre and its four neighbours and returns a count used for camera rumble. OnDestroy
 * releases the tile and the owner's floating-bomb count.
 */
using UnityEngine;

public class ControlBomb : ControlBase
{
	public AudioClip m_sndExplode;
	public AudioClip	m_sndTic;
	public AudioClip	m_sndTac;
	public AudioClip	m_sndLand;
	public AudioClip	m_sndPush;

	bool m_exploded;
	
	public float m_force = 250f;

	float m_countdown = 3f;
	int m_auxCountdown = -1;
	public bool m_bombExplodeOnTouch;

	[HideInInspector]
	public GridTileBomb m_tileBomb = null;
	TileMove m_prevTileMove = TileMove.None;
	bool m_onGround = true;
	public Transform m_visual;
	Vector3 m_visualLocalPos;
	Vector3 m_visualLocalScale;
	/// <summary>
	/// Start shrinks the visual to this fraction, and Update eases it up to 0.75 while loose or 1
	/// once on the grid.
	/// </summary>
	float m_visualScale = 0.5f;

	[HideInInspector]
	public ControlPlayer m_ownerPlayer = null;

	[HideInInspector]
	public bool m_isFloatingBomb = false;
	public bool m_isSuperBomb = false;

	bool m_shooting = false;
	float m_shotDir = 0f;
	GridTileBomb m_tempTile;

	public float m_shootRotationVelocity = 3f;
	float m_shootRotation = 0f;

	/// <summary>
	/// While this is still non-negative, players do not count as a hit for explode-on-touch. It
	/// only counts down during those checks, so it spares the thrower for about the first half
	/// second of a shot.
	/// </summary>
	float m_sparePlayerTimer = 0.5f;

	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		if(m_visual)
		{
			m_visualLocalScale = m_visual.transform.localScale;
			m_visualLocalPos= m_visual.transform.localPosition;
			m_visual.transform.localScale = m_visual.transform.localScale * m_visualScale;
			m_visual.transform.localPosition = m_visual.transform.localPosition * m_visualScale;
		}
	}
	public void LaunchBomb(Vector3 initVel, float direction)
	{
		// Only super bombs can be shot; for the rest this call does nothing.
		if(!m_isSuperBomb)
		{
			return;
		}
		m_shooting = true;
		GetComponent<Rigidbody>().velocity = new Vector3(initVel.x, 0f, 0f);
		GetComponent<Rigidbody>().AddForce(new Vector3(550f * direction, 0, 0f)); 
		m_shotDir = direction;
		// Seeded with the current time; Update then adds deltaTime times m_shootRotationVelocity
		// and turns it into a spin angle signed by m_shotDir.
		m_shootRotation = Time.time;
	}
	void Update ()
	{
		if(m_visual != null)
		{
			if(m_isSuperBomb)
			{
				m_shootRotation += Time.deltaTime * m_shootRotationVelocity;
				m_visual.transform.rotation = Quaternion.Euler(0f, 180f, (m_shotDir * m_shootRotation * 360f) );
			}

			// Handle visual pos & scale
			if(m_tileBomb == null)
			{
				// A loose bomb bobs by up to 0.1 units on a sine with a two-thirds-second period
				// and sits 0.5 units forward on z.
				m_visualScale = g_Misc.InterpolRealWithTime(m_visualScale, 0.75f, 8f);
				m_visual.transform.localPosition = m_visualLocalPos * m_visualScale 
					+ new Vector3( 0f, Mathf.Sin(Time.time * Mathf.PI * 3f) * 0.1f, -0.5f );
			}
			else
			{
				m_visualScale = g_Misc.InterpolRealWithTime(m_visualScale, 1f, 8f);
				float interpolT;
				m_visual.transform.localPosition = g_Misc.InterpolVector3WithTime(m_visual.transform.localPosition, m_visualLocalPos, 3f, out interpolT);
			}
			m_visual.transform.localScale = m_visualLocalScale * m_visualScale;
		}
	}
	void FixedUpdate()
	{
		float dt = Time.fixedDeltaTime;
		if(m_tileBomb != null)
		{
			// The bomb counts as grounded unless its tile is falling; a bomb without a tile always
			// counts as grounded.
			m_onGround = m_tileBomb.m_move != TileMove.Fall;
			if(m_prevTileMove != m_tileBomb.m_move)
			{
				if(m_tileBomb.m_move == TileMove.Left || m_tileBomb.m_move == TileMove.Right)
				{
					SoundMan.Play(m_sndPush, transform.position);
				}
				else if(m_tileBomb.m_move == TileMove.None
				        && m_prevTileMove == TileMove.Fall)
				{
					SoundMan.Play(m_sndLand, transform.position);
					if(m_world.m_landFX != null)
					{
						Transform cloned = Instantiate(m_world.m_landFX, transform.position, Quaternion.identity) as Transform;
						Destroy(cloned.gameObject, 3.0f);
					}
				}
			}
			m_prevTileMove = m_tileBomb.m_move;
		}
		else
		{
			m_onGround = true;
		}

		int prevAux = m_auxCountdown;
		// Rounds the remaining time up to whole seconds: 2.5 gives (int)3.49 = 3, 2.0 gives 2, and
		// 0.005 gives 0. The first step turns -1 into 3, so the sounds run tic, tac, tic, tac, one
		// per second.
		m_auxCountdown = (int)(Mathf.Max(m_countdown, 0f) + 0.99f);
		if(m_auxCountdown != prevAux)
		{
			prevAux = m_auxCountdown;
			if((m_auxCountdown & 1) != 0)
			{
				SoundMan.Play(m_sndTic, transform.position);
			}
			else
			{
				SoundMan.Play(m_sndTac, transform.position);
			}
		}
		m_countdown -= dt;
		// An expired timer waits while the bomb falls, so it explodes only after landing.
		if(m_countdown <= 0f && m_onGround)
		{
			Die(DieMode.Alone, this);
		}
		if(m_tileBomb == null)
		{
			if(m_shooting)
			{
				bool doDie = false;
				Vector3 myPos = transform.position;
				if(myPos.x < -4f)
				{
					transform.position += new Vector3(8f, 0f, 0f);
				}
				else if(myPos.x > 4f)
				{
					transform.position -= new Vector3(8f, 0f, 0f);
				}
				if(m_bombExplodeOnTouch)
				{
					bool hitSomething = false;
					// dying mask
					int mask = 15238913;
					
					Collider[] hitColliders = Physics.OverlapSphere(transform.position, 0.34f, mask);
					for (int i = 0; i < hitColliders.Length; i++) 
					{
						ControlStone cS = hitColliders[i].GetComponent<ControlStone>();
						if(cS != null && cS.m_tile != null)
						{
							// Breakable stone tiles and boulders count as a hit with no distance
							// test.
							if(cS.m_tile.CanDie() || cS.m_tile is GridTileBoulder)
							{
								hitSomething = true;
								continue;
							}
						}
						ControlBase otherControlBase = hitColliders[i].gameObject.GetComponent<ControlBase>();
						if(otherControlBase != null && otherControlBase != this) 
						{
							// Other units count only when within 0.25 plus their own hit radius of
							// the bomb centre.
							if(Vector3.Distance(transform.position, hitColliders[i].bounds.center) <= 0.25f + otherControlBase.m_damageHitRadius)
							{
								if(otherControlBase is ControlPlayer && m_sparePlayerTimer >= 0f)
								{
									continue;
								}
								hitSomething = true;
							}
						}
					}

					if(hitSomething)
					{
						doDie = true;
					}

					m_sparePlayerTimer -= dt;
				}

				// Probes 0.56 units ahead in the shot direction for a solid, non-temporary tile.
				GridTile nextTile = m_world.GetTile(new GridPos(transform.position + new Vector3(m_shotDir * 0.56f, 0f, 0f)));
				if(nextTile != null && !(nextTile is GridTileTemp))
				{
					if(m_bombExplodeOnTouch)
					{
						doDie = true;
					}
					else
					{
						// Without explode-on-touch the bomb stops, turns kinematic and tries to
						// place the tile it kept while moving, taking the same steps as the
						// stationary branch below.
						m_shooting = false;
						GetComponent<Rigidbody>().velocity = Vector3.zero;
						GetComponent<Rigidbody>().isKinematic = true;
						if(m_tempTile != null)
						{
							if(m_world.SetTile(m_tempTile, m_tempTile.m_gridPos)) 
							{
								m_tileBomb = m_tempTile;
								GetComponent<Collider>().enabled = true;
								if(m_isFloatingBomb && m_ownerPlayer != null)
								{
									m_isFloatingBomb = false;
									((ControlSuitBomb)m_ownerPlayer.m_controlSuit).m_floatingBombs--;
								}
							}
						}
					}
				}
				if(doDie)
				{
					Die(DieMode.Alone, this);
					m_shooting = false;
					return;
				}
			}
			// Uses the rounded cell under the bomb, and only an empty cell gets a new tile.
			GridPos pos = new GridPos(new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y)));
			GridTile prevTile = m_world.GetTile(pos);
			if(prevTile == null)
			{
				GridTileBomb tileBomb = new GridTileBomb(m_world, pos, gameObject.transform);
				// While shooting, the tile is only remembered, not placed, so the moving bomb does
				// not occupy cells it passes through.
				if(m_shooting)
				{
					m_tempTile = tileBomb;
				}
				else
				{
					if(m_world.SetTile(tileBomb, tileBomb.m_gridPos)) 
					{
						m_tileBomb = tileBomb;
						GetComponent<Collider>().enabled = true;
						// Once on the grid the bomb no longer counts toward the owner's floating
						// bombs, and the flag keeps the count from dropping twice.
						if(m_isFloatingBomb && m_ownerPlayer != null)
						{
							m_isFloatingBomb = false;
							((ControlSuitBomb)m_ownerPlayer.m_controlSuit).m_floatingBombs--;
						}
					}
				}
			}
		}
		// A missing or dead owner disarms the bomb instead of letting it explode.
		if(m_ownerPlayer == null || m_ownerPlayer.m_isDead) // disarm bombs if player died
		{
			Disarm();
		}

	}
	/// <summary>
	/// Five passes: 0 is right, 1 left, 2 up, 3 down and 4 the centre. Grid y runs opposite to
	/// world y, so an upward offset lowers gPos.y. For a shot, one side is skipped: with shotDir =
	/// 1, pass 1 keeps a zero offset and hits the centre again instead of the left cell.
	/// </summary>
	public static int BombExplosion(object caller, GridWorld world, Vector3 centerPos, bool explodePlayer, bool isShot = false, float shotDir = 0f, bool doStomp = false)
	{
		// Starts at one so the bomb itself is counted.
		int levelStatAmount = 1; // count at least the bomb

		
		for(int i = 0; i < 5; ++i)
		{
			GridPos gPos = new GridPos(centerPos);
			Vector3 offset = Vector3.zero;
			bool doParticleFX = true;
			switch(i)
			{
			case 0:
				if(isShot && shotDir <= 0f) break;
				offset = new Vector3(1f, 0f, 0f);
				gPos.x += 1;
				break;
			case 1:
				if(isShot && shotDir >= 0f) break;
				offset = new Vector3(-1f, 0f, 0f);
				gPos.x -= 1;
				break;
			case 2:
				offset = new Vector3(0f, 1f, 0f);
				gPos.y -= 1;
				break;
			case 3:
				offset = new Vector3(0f, -1f, 0f);
				gPos.y += 1;
				break;
			default:
				break;
			}
			Vector3 centerTilePos = centerPos + offset;
			
			GridTile curTile = world.GetTile(gPos);
			if(curTile != null)
			{
				// Breakable tiles explode and add to the count. An unbreakable tile suppresses the
				// bubble effect for that cell unless a unit dies there.
				if(curTile.CanDie())
				{
					curTile.DoExplode();
					curTile = null;
					levelStatAmount++;
				}
				else
				{
					doParticleFX = false;
				}
			}
			
			Collider[] hitColliders = Physics.OverlapSphere(centerTilePos, 0.4f);
			for (int i2 = 0; i2 < hitColliders.Length; i2++) 
			{
				ControlBase otherControlBase = hitColliders[i2].gameObject.GetComponent<ControlBase>();
				if(otherControlBase != null) 
				{
					if(otherControlBase is ControlPlayer)
					{
						// Players are spared when explodePlayer is false or they are over 0.5 from
						// the cell centre. With doStomp they are pushed away with force 1500, and
						// the direction's upward part is raised to at least 0.15 so they are
						// lifted.
						if(!explodePlayer || Vector3.Distance(centerTilePos, otherControlBase.transform.position) > 0.5f)
						{
							if(doStomp)
							{
								ControlPlayer player = (ControlPlayer)otherControlBase;
								Vector3 dir = (player.transform.position - centerPos).normalized;
								dir.y = Mathf.Max(dir.y, 0.15f);
								player.GetComponent<Rigidbody>().AddForce(dir * 1500f);
							}
							continue;
						}
					}
					
					// Each unit adds its Die result to the count, and any positive result brings
					// back the bubble effect.
					int di = otherControlBase.Die(DieMode.Bomb, caller);
					if(di > 0)
					{
						doParticleFX = true;
					}
					levelStatAmount += di;
				}
			}
			
			if(doParticleFX && world.m_waterSim && world.m_waterSim.TestWaterAtPosition(centerTilePos))
			{
				Transform cloned = Instantiate(world.m_bubblesFX, centerTilePos, Quaternion.identity) as Transform;
				Destroy(cloned.gameObject, 5.0f);
			}
			
		}
		

		Transform cloned2 = Instantiate(world.m_explosionFX, centerPos, Quaternion.identity) as Transform;
		Destroy(cloned2.gameObject, 4.0f);

		return levelStatAmount;
	}
	public override int Die(DieMode mode, object caller)
	{
		// Returns 0 without exploding when disabled, already exploded, frozen or shot.
		if(!enabled)
		{
			return 0;
		}
		if(m_exploded)
			return 0;
		if(mode == DieMode.Frozen
		   || mode == DieMode.FrozenPlayer)
			return 0;
		if(mode == DieMode.Shot)
			return 0;
		// In Bomb mode the explosion sound is skipped, so a chain of bombs does not play it once
		// for each bomb.
		if(mode != DieMode.Bomb)
		{
			SoundMan.Play(m_sndExplode, transform.position);
		}
		// Set before BombExplosion, whose overlap spheres can find this bomb and call Die on it
		// again; the flag makes that nested call return 0.
		m_exploded = true;

		int levelStatAmount = BombExplosion(this, m_world, transform.position, false, false, 0f, true);
	
		if(m_tileBomb != null)
		{
			m_tileBomb.Destroy();
			m_tileBomb = null;
		}

		Destroy(gameObject);
		// Rumble grows with the count: a blast that counts 3 raises it to at least 1.05.
		m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, levelStatAmount * 0.35f);
		return levelStatAmount;
	}
	public void Disarm()
	{
		if(m_tileBomb != null)
		{
			// Clears the tile's m_cube before this object goes away.
			m_tileBomb.m_cube = null;
		}
		SoundMan.Play(m_sndPush, transform.position);
		AnimDeath settings = gameObject.GetComponent<AnimDeath>();
		if(settings != null) // transition to death anim settings if exists
		{
			// With an AnimDeath the object is not destroyed yet, so OnDestroy is called by hand to
			// release the tile and the owner's floating count now.
			OnDestroy();
			enabled = false;
			settings.enabled = true;
		}
		else
		{
			Destroy(gameObject);
		}
	}
	void OnDestroy()
	{
		if(m_tileBomb != null)
		{
			m_tileBomb.Destroy();
			m_tileBomb = null;
		}
		if(m_isFloatingBomb && m_ownerPlayer != null)
		{
			m_isFloatingBomb = false;
			((ControlSuitBomb)m_ownerPlayer.m_controlSuit).m_floatingBombs--;
			// Clearing the owner keeps a later OnDestroy from decrementing the count a second
			// time.
			m_ownerPlayer = null;
		}
	}
}
