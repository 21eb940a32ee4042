/*
 * Runs a grid-bound boss that steps from tile to tile toward the player and drags a chain of
 * segment objects behind its head. A small state machine drives it: SceneStart waits for the
 * cutscene, Running moves and steers, and GotHit stuns the boss before it grows its tail and
 * dashes. FixedUpdate moves the head and writes each step's position into the ring buffer m_trail.
 * LateUpdate reads older samples from that buffer to place the segments. m_bossInvulnerableTime is
 * shared by Die, the contact checks, PlayerHit and the renderer blinking in Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControlBossW4 : ControlBoss {
	enum BossState
	{
		Null,
		SceneStart,
		Running,
		GotHit
	}
	
	/// <summary>
	/// Changed only through EnterBossState, so the leave and enter side effects always run as a
	/// pair.
	/// </summary>
	BossState m_bossState;
	
	public AudioClip m_sndLaugh;
	public AudioClip m_sndTurn;
	
	/// <summary>
	/// Seconds until the next laugh while Running; each laugh and each hit resets it to a random 5
	/// to 10.
	/// </summary>
	private float m_laughTimer = 4.0f;
	float m_stateTimer = 0.0f;
	/// <summary>
	/// Counts down every physics tick and may go negative. While it is above zero, Die ignores
	/// hits, the overlap contact checks are skipped and Update blinks the renderers.
	/// </summary>
	float m_bossInvulnerableTime = 0.0f;
	/// <summary>
	/// m_curPos is the tile the head last fully reached, and m_tgtPos is the neighbouring tile it
	/// is moving into. A new direction is only chosen when the two are equal.
	/// </summary>
	GridPos m_curPos = new GridPos();
	GridPos m_tgtPos = new GridPos();
	/// <summary>
	/// While above zero, FixedUpdate runs the movement step twice per tick.
	/// </summary>
	private float m_doubleSpeedTimer = 0.0f;
	
	public float m_speed = 2.0f;
	enum BossDir
	{
		Left,
		Right,
		Up,
		Down,
		Max
	}
	BossDir m_dir = BossDir.Up;
	/// <summary>
	/// Null until the first Running tick, which uses null to trigger setup. After that it holds the
	/// last set of open directions, and the boss only picks a new heading when this set changes.
	/// </summary>
	List<BossDir> m_possibleDir = null;
	
	public Transform m_trailPrefab;
	public Transform m_trailFxPrefab;
	const int m_trailSegments = 10;
	const int m_trailDistance = 30;
	/// <summary>
	/// The buffer holds 10*30+1 = 301 samples, which is enough for the last segment to read 300
	/// steps back.
	/// </summary>
	const int m_trailMax = m_trailSegments*m_trailDistance+1;
	/// <summary>
	/// At startup the tail grows to this many segments, one per second.
	/// </summary>
	int m_trailInitialActiveSegments = 4;
	/// <summary>
	/// Segments with a lower index show as body, the segment at this index shows as the tail end,
	/// and the rest are hidden.
	/// </summary>
	int m_trailActiveSegments = 0;
	float m_trailInitialActiveSegmentsTimer = 0.0f;
	Vector3[] m_trail = new Vector3[m_trailMax];
	List<Transform> m_trailObjects = new List<Transform>();
	/// <summary>
	/// Counts the hits taken and selects how long the dash after each stun lasts.
	/// </summary>
	int m_difficulty = 1;
	/// <summary>
	/// Total samples written so far; it is reduced modulo the buffer length when indexing.
	/// </summary>
	int m_trailPos = 0;
	float m_scaleTime = 0.0f;
    /// <summary>
    /// World position of the current tail-end segment, where IncreaseTail spawns its effect.
    /// </summary>
    Vector3 m_tailPosition;
	
	public override void Start ()
	{
		base.Start ();
		
		// Starting from Null means LeaveBossState has nothing to undo on the first transition.
		m_bossState = BossState.Null;
		EnterBossState(BossState.SceneStart);
		
		// Init Trail
		for(int i=0;i<m_trailSegments;i++)
		{
			Transform newSegment = (Transform)Object.Instantiate(m_trailPrefab);
			// The segments are parented to the boss, so the localRotation and localScale set in
			// LateUpdate are relative to it.
			newSegment.parent = transform;			
			newSegment.gameObject.SetActive(true);
			m_trailObjects.Add(newSegment);
		}

        // Add an extra health point in challenge mode - difficulty spike
        if (m_isChallenge)
        {
            m_maxEnergy += 1;
            m_curEnergy = m_maxEnergy;
        }
    }
	
	void EnterBossState(BossState newState)
	{
		LeaveBossState(m_bossState);
		
		m_bossState = newState;
		
		switch(m_bossState)
		{
		case BossState.SceneStart:
			PlayAnim("Walk", false);
			m_difficulty = 1;
			m_trailInitialActiveSegmentsTimer = 1.0f;
			break;
		case BossState.Running:
			PlayAnim("Walk", false);
			SetVunerableFX(true);
			break;
		case BossState.GotHit:
			PlayAnim("Hit", false);
			PlayAnim("Walk", true);
			m_stateTimer = 2.0f;
			// Die has already set 2.0 seconds, and this raises it to 2.5, so the boss stays
			// untouchable for half a second after the 2-second stun ends.
			m_bossInvulnerableTime = Mathf.Max(m_bossInvulnerableTime, m_stateTimer+0.5f);
			
			m_laughTimer = Random.Range(5.0f, 10.0f);
			
			break;
		}
	}
	
	void LeaveBossState(BossState newState)
	{
		// This switches on m_bossState, which still holds the outgoing state at this point.
		switch(m_bossState)
		{
		case BossState.Running:
			SetVunerableFX(false);
			break;
			
		case BossState.GotHit:
			break;
        }
	}
	
	/// <summary>
	/// The comparison depends on order. GetPossibleDirections always builds its list in Left,
	/// Right, Up, Down order, so equal sets compare equal.
	/// </summary>
	bool AreSameDirections(List<BossDir> test)
	{
		if(test.Count == m_possibleDir.Count)
		{
			for(int i=0;i<test.Count;i++)
			{
				if(test[i] != m_possibleDir[i])
				{
					return false;
				}
			}
		}
		else
		{
			return false;
		}
		
		return true;
	}
	
	bool TestTailAtPos(Vector3 p)
	{
		foreach(Transform t in m_trailObjects)
		{
			// Every segment in the list is tested, whether it is shown or hidden.
			if(Vector3.Distance(p, t.position)<0.5f)
			{
				return true;
			}
		}
		
		return false;
	}
	
	bool TryDir(BossDir t)
	{
		foreach(BossDir dir in m_possibleDir)
		{
			if(dir==t)
			{
				return true;
			}
		}
		
		return false;
	}
	
	bool CheckValidTile(GridPos p, bool checkTail)
	{
		LevelData level = g_AllLevels.GetSelLevel();
        LevelLayer entitiesLayer = level.GetEntitiesLayer();

        GridTile tile = m_world.GetTile(p);
		
		// A tile is passable if it is empty or a bomb, temp or ice tile, holds no tail segment
		// (when checkTail is set), and is not marked BOSS4_WALL. The entities layer is indexed [y,
		// x] and clamped, so an off-grid position reads the nearest edge cell.
		return 
			(tile == null || tile is GridTileBomb || tile is GridTileTemp || tile is GridTileIce)
			&& (!checkTail || (checkTail && !TestTailAtPos(p.GridToVector3())))
			&& entitiesLayer.m_tiles[Mathf.Clamp(p.y, 0, entitiesLayer.m_tiles.GetLength(0) - 1), Mathf.Clamp(p.x, 0, entitiesLayer.m_tiles.GetLength(1) - 1)] != (int)ChangeableTileType.BOSS4_WALL;
	}
	
	List<BossDir> GetPossibleDirections()
	{
		List<BossDir> ret = new List<BossDir>();
		
		// Two passes: the first avoids the boss's own tail, and the second ignores the tail but
		// runs only if the first found nothing. Reversing is never allowed; for example, when
		// heading Up, Down is never offered. If both passes fail, the list is empty.
		for(int i=0;i<2;i++)
		{
			for(int it=0;it<(int)BossDir.Max;it++)
			{
				switch((BossDir)it)
				{
				case BossDir.Left:
					if(m_dir != BossDir.Right && CheckValidTile(new GridPos(m_curPos.x-1, m_curPos.y), i==0))
					{
						ret.Add(BossDir.Left);
					}
					break;
				case BossDir.Right:
					if(m_dir != BossDir.Left && CheckValidTile(new GridPos(m_curPos.x+1, m_curPos.y), i==0))
					{
						ret.Add(BossDir.Right);
					}
					break;
				case BossDir.Up:
					if(m_dir != BossDir.Down && CheckValidTile(new GridPos(m_curPos.x, m_curPos.y-1), i==0))
					{
						ret.Add(BossDir.Up);
					}
					break;
				case BossDir.Down:
					if(m_dir != BossDir.Up && CheckValidTile(new GridPos(m_curPos.x, m_curPos.y+1), i==0))
					{
						ret.Add(BossDir.Down);
					}
					break;
				}
			}
			
			if(ret.Count>0)
			{
				break;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Queued uses PlayQueued so the clip follows the current one. The clip is applied to the head
	/// and to every segment's body and tail, including hidden ones.
	/// </summary>
	void PlayAnim(string anim, bool queued)
	{
		Transform head = m_visual.Find("W04_Boss_Head");
		Animation headAnimation = head.GetComponentInChildren<Animation>();
		if(headAnimation)
		{
			if(queued)
			{
				headAnimation.PlayQueued(anim);
			}
			else
			{
				headAnimation.Play(anim);
			}
		}
		
		for(int i=0;i<m_trailObjects.Count;i++)
		{
			Transform body = m_trailObjects[i].Find("W04_Boss_Body");
			Transform tail = m_trailObjects[i].Find("W04_Boss_Tail");
			
			Animation bodyAnimation = body.GetComponentInChildren<Animation>();
			if(bodyAnimation)
			{
				if(queued)
				{
					bodyAnimation.PlayQueued(anim);
				}
				else
				{
					bodyAnimation.Play(anim);
				}
			}
			
			Animation tailAnimation = tail.GetComponentInChildren<Animation>();
			if(tailAnimation)
			{
				if(queued)
				{
					tailAnimation.PlayQueued(anim);
				}
				else
				{
					tailAnimation.Play(anim);
				}
			}
		}
	}
	
	void IncreaseTail()
	{
		m_trailActiveSegments ++;
		UpdateActiveTrailSegments();

        // m_tailPosition was just refreshed by UpdateActiveTrailSegments. The effect is offset by
        // -1 on z and destroyed after 5 seconds.
        Transform lengtheningEffect = Object.Instantiate(m_trailFxPrefab, m_tailPosition + new Vector3(0, 0, -1), Quaternion.identity) as Transform;
        Object.Destroy(lengtheningEffect.gameObject, 5);
    }
	
	/// <summary>
	/// Walks the segments with a countdown. For example, with m_trailActiveSegments = 2, segments 0
	/// and 1 show their body, segment 2 shows its tail, and segments 3 to 9 are hidden. Each toggle
	/// first checks activeSelf, so the per-tick calls leave objects that are already correct
	/// untouched.
	/// </summary>
	void UpdateActiveTrailSegments()
	{
		int segment = 0;
		int curActiveSegment = m_trailActiveSegments;
		
		while(segment < m_trailObjects.Count)
		{
			Transform body = m_trailObjects[segment].Find("W04_Boss_Body");
			Transform tail = m_trailObjects[segment].Find("W04_Boss_Tail");
			
			if(curActiveSegment >= 0)
			{
                if (!m_trailObjects[segment].gameObject.activeSelf)
                {
                    NGUITools.SetActive(m_trailObjects[segment].gameObject, true);
                }
				
				if(curActiveSegment == 0)
				{
					if(body.gameObject.activeSelf)
					{
                        NGUITools.SetActive(body.gameObject, false);
                    }
					
					if(!tail.gameObject.activeSelf)
					{
                        NGUITools.SetActive(tail.gameObject, true);
                    }

                    m_tailPosition = m_trailObjects[segment].transform.position;
                }
				else
				{
					if(!body.gameObject.activeSelf)
					{
                        NGUITools.SetActive(body.gameObject, true);
                    }
					
					if(tail.gameObject.activeSelf)
					{
                        NGUITools.SetActive(tail.gameObject, false);
                    }
				}
			}
			else
			{
				if(m_trailObjects[segment].gameObject.activeSelf)
				{
                    NGUITools.SetActive(m_trailObjects[segment].gameObject, false);
                }
			}
			
			segment++;
			curActiveSegment--;
		}
	}

	void FixedUpdate()
	{
		float delta = Time.fixedDeltaTime;

		UpdateActiveTrailSegments();
		
		switch(m_bossState)
		{
		case BossState.Running:
			
			m_laughTimer -= delta;
			if(m_laughTimer <= 0.0f)
			{
				SoundMan.Play(m_sndLaugh, transform.position);
				m_laughTimer = Random.Range(5.0f, 10.0f);
			}
			
			if(m_possibleDir != null)
			{
				// Steering decisions happen only when the head sits exactly on a tile.
				if(m_curPos.x == m_tgtPos.x && m_curPos.y == m_tgtPos.y)
				{
					List<BossDir> all = GetPossibleDirections();
					if(all.Count>0)
					{
						// If the open directions are unchanged, m_dir is kept and the boss carries
						// on straight.
						if(!AreSameDirections(all))
						{
							m_possibleDir = all;
							
							BossDir prev = m_dir;
							
							// Max marks "no heading chosen yet" for the fallback check below.
							m_dir = BossDir.Max;
							
							if(m_world.m_playerInstance)
							{
								// The boss steers along the axis where the player is farther away,
								// using rounded positions. It tries the other axis only when the
								// rounded coordinates match on the main one. For example, with the
								// boss at (2,5) and the player at (7,4), |dx| = 5 beats |dy| = 1
								// and 2 < 7, so Right is tried; if Right is not open, the heading
								// is picked at random below.
								if(Mathf.Abs(transform.position.x - m_world.m_playerInstance.transform.position.x) > Mathf.Abs(transform.position.y - m_world.m_playerInstance.transform.position.y))
								{
									if((int)Mathf.Round(transform.position.x) < (int)Mathf.Round(m_world.m_playerInstance.transform.position.x))
									{
										if(TryDir(BossDir.Right))
										{
											m_dir = BossDir.Right;
										}
									}
									else if((int)Mathf.Round(transform.position.x) > (int)Mathf.Round(m_world.m_playerInstance.transform.position.x))
									{
										if(TryDir(BossDir.Left))
										{
											m_dir = BossDir.Left;
										}
									}
									else if((int)Mathf.Round(transform.position.y) < (int)Mathf.Round(m_world.m_playerInstance.transform.position.y))
									{
										if(TryDir(BossDir.Up))
										{
											m_dir = BossDir.Up;
										}
									}
									else if((int)Mathf.Round(transform.position.y) > (int)Mathf.Round(m_world.m_playerInstance.transform.position.y))
									{
										if(TryDir(BossDir.Down))
										{
											m_dir = BossDir.Down;
										}
									}
								}
								else
								{
									if((int)Mathf.Round(transform.position.y) < (int)Mathf.Round(m_world.m_playerInstance.transform.position.y))
									{
										if(TryDir(BossDir.Up))
										{
											m_dir = BossDir.Up;
										}
									}
									else if((int)Mathf.Round(transform.position.y) > (int)Mathf.Round(m_world.m_playerInstance.transform.position.y))
									{
										if(TryDir(BossDir.Down))
										{
											m_dir = BossDir.Down;
										}
									}
									else if((int)Mathf.Round(transform.position.x) < (int)Mathf.Round(m_world.m_playerInstance.transform.position.x))
									{
										if(TryDir(BossDir.Right))
										{
											m_dir = BossDir.Right;
										}
									}
									else if((int)Mathf.Round(transform.position.x) > (int)Mathf.Round(m_world.m_playerInstance.transform.position.x))
									{
										if(TryDir(BossDir.Left))
										{
											m_dir = BossDir.Left;
										}
									}
								}
							}

							if(m_dir == BossDir.Max)
							{
								m_dir = m_possibleDir[Random.Range(0, m_possibleDir.Count)];
							}
							
							if(prev != m_dir)
							{
								SoundMan.Play(m_sndTurn, transform.position);
							}
						}
					}
					else
					{
						Console.LogWarning("Boss04 without moves!");
					}
					
					// This runs even when no move was found, so the boss then steps toward
					// whatever tile lies in its old direction.
					m_tgtPos = new GridPos(m_curPos.x, m_curPos.y);
					switch(m_dir)
					{
					case BossDir.Left:m_tgtPos.x-=1;break;
					case BossDir.Right:m_tgtPos.x+=1;break;
					case BossDir.Up:m_tgtPos.y-=1;break;
					case BossDir.Down:m_tgtPos.y+=1;break;
					}
				}
			}
			else
			{
				m_possibleDir = GetPossibleDirections();
				m_dir = BossDir.Up;
				// The first Running tick starts the boss heading Up from its current tile. Filling
				// the buffer with the current position stacks the segments on the head instead of
				// leaving them at zero.
				m_curPos = new GridPos(transform.position);
				m_tgtPos = new GridPos(m_curPos.x, m_curPos.y-1);
				
				for(int i=0;i<m_trail.Length;i++)
				{
					m_trail[i] = transform.position;					
				}
			}

            // Double speed runs the step twice, and each step stores a sample. The segments
            // therefore stay 30 movement steps apart along the path, whatever the speed.
            int times = m_doubleSpeedTimer > 0.0f? 2: 1;

            for (int t = 0; t < times; t++)
            {
                Vector3 tgtPoint = m_tgtPos.GridToVector3();
                // Targets differ from the current tile on one axis only. Each axis is clamped to
                // the target to avoid overshooting, and m_curPos takes that component when it is
                // reached.
                if (transform.position.x < tgtPoint.x)
                {
                    transform.position = new Vector3(transform.position.x + m_speed * delta, transform.position.y, transform.position.z);
                    if (transform.position.x >= tgtPoint.x)
                    {
                        transform.position = new Vector3(tgtPoint.x, transform.position.y, transform.position.z);
                        m_curPos.x = m_tgtPos.x;
                    }
                }
                else if (transform.position.x > tgtPoint.x)
                {
                    transform.position = new Vector3(transform.position.x - m_speed * delta, transform.position.y, transform.position.z);
                    if (transform.position.x <= tgtPoint.x)
                    {
                        transform.position = new Vector3(tgtPoint.x, transform.position.y, transform.position.z);
                        m_curPos.x = m_tgtPos.x;
                    }
                }

                if (transform.position.y < tgtPoint.y)
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y + m_speed * delta, transform.position.z);
                    if (transform.position.y >= tgtPoint.y)
                    {
                        transform.position = new Vector3(transform.position.x, tgtPoint.y, transform.position.z);
                        m_curPos.y = m_tgtPos.y;
                    }
                }
                else if (transform.position.y > tgtPoint.y)
                {
                    transform.position = new Vector3(transform.position.x, transform.position.y - m_speed * delta, transform.position.z);
                    if (transform.position.y <= tgtPoint.y)
                    {
                        transform.position = new Vector3(transform.position.x, tgtPoint.y, transform.position.z);
                        m_curPos.y = m_tgtPos.y;
                    }
                }
                
                m_trail[m_trailPos%m_trail.Length] = transform.position;
                m_trailPos++;
            }
			
			if(m_doubleSpeedTimer > 0.0f)
			{
				m_doubleSpeedTimer -= delta;
				if(m_doubleSpeedTimer <= 0.0f)
				{
					// When the dash ends, the Dash clip is replaced with Walk.
					PlayAnim("Walk", false);
				}
			}
			
			break;
			
		case BossState.GotHit:
			
			m_world.m_camRumbleAmountLF = Mathf.Max(m_world.m_camRumbleAmountLF, 1.0f);
			m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 1.0f);
			
			m_stateTimer -= delta;
			// The stun ends here: the tail grows by one, the state returns to Running, and Dash
			// overrides the Walk clip that EnterBossState started.
			if(m_stateTimer <= 0.0f)
			{
				IncreaseTail();
				EnterBossState(BossState.Running);
				PlayAnim("Dash", false);

				// Once per hit, as the stun ends: each hit makes the dash that follows longer.
				if (m_difficulty == 1)
				{
					m_doubleSpeedTimer = 1.0f;
				}
				else if (m_difficulty == 2)
				{
					m_doubleSpeedTimer = 1.5f;
				}
				else if (m_difficulty == 3)
				{
					m_doubleSpeedTimer = 2.0f;
				}
				else
				{
					m_doubleSpeedTimer = 2.5f;
				}
				m_difficulty++;
			}
			break;
		}
		
		
		// This runs in every state. Each growth resets the timer to 1 second, and segments added
		// by hits count toward the limit of 4. Once the limit is reached, the timer stays at 1 and
		// is no longer used.
		if(m_trailActiveSegments < m_trailInitialActiveSegments && m_trailInitialActiveSegmentsTimer > 0)
		{
			m_trailInitialActiveSegmentsTimer -= delta;
			
			if(m_trailInitialActiveSegmentsTimer <= 0f)
			{
				m_trailInitialActiveSegmentsTimer = 1.0f;
				IncreaseTail();
			}
		}
		
		if(m_bossInvulnerableTime <= 0.0f)
		{
			// Checks everything within 0.45 units of the head: stones are telefragged, bombs are
			// squeezed, and the player either damages the boss or dies.
			Collider[] all = Physics.OverlapSphere(gameObject.transform.position, 0.45f, 4195584);
			
			for(int i = 0; i < all.Length; i++)
			{
				ControlStone stone = all[i].gameObject.GetComponent<ControlStone>();
				
				if(stone)
				{
					stone.Die(DieMode.Telefrag, this);
				}
				
				ControlBomb bomb = all[i].gameObject.GetComponent<ControlBomb>();
				
				if(bomb)
				{
					bomb.Die(DieMode.SqueezeTile, this);
				}

				ControlPlayer player = all[i].gameObject.GetComponent<ControlPlayer>();
				if (player != null)
				{					
					// Player jumped on the boss head
					if (player.m_onGround == false && player.transform.position.y > transform.position.y + 0.5f)
					{
						SoundMan.Play(m_sound.m_beat, transform.position);
						g_Misc.HapticFeedback(HapticFeedbackType.Strong);
						player.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(0, 1200, 0));

						Die(DieMode.Bomb, this);
					}
					else
					{
						// Player hit by the boss
						SoundMan.Play(m_sound.m_beat, transform.position);
						player.Die(DieMode.SmashCharacter, this);
					}
				}
			}
		}
		
		// This decrements every tick in every state, so the timer drifts below zero when idle.
		m_bossInvulnerableTime -= delta;
	}

	void Update()
	{
		Renderer[] all = GetComponentsInChildren<Renderer>(true);
		
		foreach(Renderer r in all)
		{
			if(r != null)
			{
				if(m_bossInvulnerableTime <= 0.0f || m_curEnergy == 0)
				{
					r.enabled = true;
				}
				else
				{						
					// Blinks 16 times per second. For example, 1.9 s gives (int)30.4 = 30, which
					// is even, so visible; 1.85 s gives 29, which is odd, so hidden. A defeated
					// boss (energy 0) always stays visible.
					r.enabled = ((((int)(m_bossInvulnerableTime*16))%2)==0);
				}
			}
		}
	}
	
	/// <summary>
	/// Contact kills the player unless the boss is invulnerable.
	/// </summary>
	void PlayerHit(ControlPlayer ctrlPlayer)
	{
		if(m_bossInvulnerableTime <= 0.0f)
		{
			ctrlPlayer.Die(DieMode.SmashCharacter, this);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		ControlPlayer ctrlPlayer = other.GetComponent<ControlPlayer>();
		if(ctrlPlayer)
		{
			PlayerHit(ctrlPlayer);
		}
	}
	
	/// <summary>
	/// This applies the same contact handling as OnTriggerEnter.
	/// </summary>
	void OnTriggerEnter_PlayerHit(Collider other)
	{
		ControlPlayer ctrlPlayer = other.GetComponent<ControlPlayer>();
		if(ctrlPlayer)
		{
			PlayerHit(ctrlPlayer);
		}
	}
	
	void LateUpdate()
	{
		float delta = Time.deltaTime;
		
		m_scaleTime += delta;
		
		// SceneStart switches to Running once the cutscene reaches its boss focus step, playing
		// the cutscene sound if one is set.
		if(m_bossState == BossState.SceneStart && m_world.m_cutsceneState == CutsceneState.C4_FocusBoss)
		{
			if(m_sndCutscene)
			{
				SoundMan.Play(m_sndCutscene, transform.position);
			}
			
			EnterBossState(BossState.Running);
		}
		
		if(m_bossState == BossState.Running)
		{
			
			for(int i=0;i<m_trailObjects.Count;i++)
			{
				// Segment i reads the sample (i+1)*30 steps back. For example, with m_trailPos =
				// 45 and i = 1, 45-60 = -15, and the C# remainder stays -15, so 301 is added to
				// give slot 286. That slot still holds the fill position from setup.
				int trailItemPos = (m_trailPos - (i+1) * m_trailDistance) % m_trail.Length;
								
				if(trailItemPos < 0)
				{
					trailItemPos += m_trail.Length;
				}
				
				m_trailObjects[i].transform.position = m_trail[trailItemPos];
			}
			
			for(int i=0;i<m_trailObjects.Count;i++)
			{
				// Each segment turns toward the one ahead of it, and segment 0 turns toward the
				// head.
				Vector3 gazedAt = i>0? m_trailObjects[i-1].position: transform.position;
                Vector3 delta2 = gazedAt - m_trailObjects[i].position;
				if(delta2.magnitude > 0.001f)
				{
					m_trailObjects[i].localRotation = g_Misc.InterpolQuaternionWithTime(m_trailObjects[i].localRotation, Quaternion.LookRotation(delta2), 4.0f);
				}
			}
			
			// The head faces along its grid step rather than its actual motion, so it turns before
			// leaving a tile.
			Vector3 visualDir = m_tgtPos.GridToVector3() - m_curPos.GridToVector3();
			if(visualDir.magnitude > 0.001f)
			{
				m_visual.localRotation = g_Misc.InterpolQuaternionWithTime(m_visual.localRotation, Quaternion.LookRotation(visualDir), 4.0f);
			}
			
			for(int i=0;i<m_trailObjects.Count;i++)
			{
				// The scale pulses between 0.9 and 1.0 once per second, and each segment lags the
				// one before by 0.15 seconds, which makes a wave along the body.
				m_trailObjects[i].localScale = Vector3.one*(0.95f+0.05f*Mathf.Sin(3.1415927f*(m_scaleTime + i*0.15f)*2.0f));
			}
		}
	}
	
	public override  int Die(DieMode mode, object caller)
	{
		// Returns 0 while invulnerable or already defeated, so repeated contacts in one window
		// cost only one energy point.
		if(m_bossInvulnerableTime > 0.0f || m_curEnergy == 0)
		{
			return 0;
		}
		
		// Each accepted hit makes the boss invulnerable for 2 seconds; entering GotHit below
		// extends this to 2.5.
		m_bossInvulnerableTime = 2.0f;
		
		if(m_curEnergy > 0)
		{
			m_curEnergy--;
		}
		
		if(mode == DieMode.Shock)
		{
			SoundMan.Play(m_sound.m_shockHit, transform.position);
		}
		
		if(m_curEnergy == 0)
		{
			SoundMan.Play(m_sndDeath, transform.position);
			m_world.GiveRewards(PlumeType.Points, 4000, transform, 1, Localization.Localize("Plume_Victory"));
			m_world.WinBossFight(m_world.m_bossFight.m_giveStarPosition.transform.position);			
			
			PlayAnim("Die", false);
			
			// With AnimDeath present, disabling this script stops its Update, FixedUpdate and
			// LateUpdate and hands over to the death animation; otherwise the boss is destroyed at
			// once.
			AnimDeath animDeath = gameObject.GetComponent<AnimDeath>();
			if(animDeath != null)
			{
				enabled = false;
				animDeath.enabled = true;
			}
			else
			{
				Destroy(gameObject);
			}
		}
		else
		{
			if(m_visual.GetComponent<Animation>())
			{
				m_visual.GetComponent<Animation>().Play("Hit");
			}
		
			SoundMan.Play(m_sndHit, transform.position);
			
		
			EnterBossState(BossState.GotHit);
		}
		
		return 1;
	}
}
