/*
 * Places bombs next to the player in two steps. PrepareForAction chooses the grid cell one step
 * ahead and either reserves it with a temporary tile or, when something occupies it, sets up a
 * floating bomb limited to one at a time through m_floatingBombs. PerformAction then clears the
 * reservation, spawns the bomb and, unless it floats, registers a GridTileBomb for it. The super
 * variant skips all grid handling and launches a super bomb from the player's position.
 */
using UnityEngine;

public class ControlSuitBomb : ControlSuit
{
	public Transform m_bombPrefab;
    public Transform m_bombSuperPrefab;

	public override bool PrepareForAction(bool isSuper = false)
	{
		// The super path accepts without ground, cell or reservation checks.
		if (isSuper)
		{
			m_controlPlayer.m_visual.GetComponent<Animation>().Play("DigSide");
			m_controlPlayer.m_actionTrigger = 0;

            SoundMan.Play(m_sound.m_bombDrop, transform.position);
			return true;
		}

		// Normal bombs need the player on ground or water.
		if (!m_controlPlayer.m_onGround && !m_controlPlayer.m_onWater)
			return false;

		if (m_bombTempTile != null)
			return false;

		Vector3 t;
		// The cell is the rounded position one step ahead with z forced to 0; for example, x 3.4
		// facing right (m_dir 1) rounds 4.4 to 4.
		t = new Vector3(Mathf.Round(transform.position.x + m_controlPlayer.m_dir * 1), Mathf.Round(transform.position.y), 0);

		GridPos gridPos = new GridPos (t);
		GridTile tile = m_world.GetTile (gridPos);
		Collider[] otherCols = Physics.OverlapSphere(t, 0.45f, 6324993);
		// A cell with no tile and no collider within 0.45 is reserved with a temporary tile so
		// nothing else claims it before PerformAction.
		if (tile == null && otherCols.Length == 0 || isSuper)
		{
			m_bombDropOverPlayer = false;
			m_bombTempTile = new GridTileTemp (m_world, gridPos, false, null);
			m_world.SetTile (m_bombTempTile, m_bombTempTile.m_gridPos, SetTileFX.None);

			m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
		}
		else
		{
			// An overlapping bomb cancels the action; overlapping enemies are told to flee from
			// the player.
			foreach (Collider col in otherCols)
            {
                ControlBomb otherBomb = col.GetComponent<ControlBomb>();
				if (otherBomb)
				{
					return false;
				}
				else {
                    /// jump away
                    ControlEnemy otherEnemy = col.GetComponent<ControlEnemy>();
                    if (otherEnemy)
                    {
                        otherEnemy.EscapeFrom(transform.position);
                    }
                }
			}

			if (tile is GridTileBomb)
			{
				return false;
			}
			else
			{
				/// flying bomb stuff
				if (m_floatingBombs > 0)
				{
					/// another floating bomb active
					return false;
				}
				
				// The count rises here and is lowered in PerformAction if the player has left the
				// ground by then.
				m_floatingBombs++;

				// A temp tile, or an empty cell with overlapping colliders, makes the bomb float
				// in that cell. Any other tile makes it drop in the player's own cell instead.
				if ((tile != null && tile is GridTileTemp) || (tile == null && otherCols.Length > 0))
				{
					/// floating bomb
					m_bombDropOverPlayer = false;
					m_controlPlayer.m_visual.GetComponent<Animation>().Play("Action");
				}
				else
				{
					/// floating bomb dropped over player
					m_bombDropOverPlayer = true;
					m_controlPlayer.m_visual.GetComponent<Animation>().Play("ActionAlt");
				}
			}
		}

		SoundMan.Play(m_sound.m_bombDrop, transform.position);
		m_controlPlayer.m_actionTrigger = 0.25f;

		return true;
	}
	
	/// func parameters: isSuper
	public override bool PerformAction(bool isSuper = false)
	{
		if (isSuper)
		{
			Vector3 pos = transform.position;

			Quaternion rot = m_bombSuperPrefab.transform.rotation;
			Transform theBomb = (Transform)GameObject.Instantiate(m_bombSuperPrefab, pos, rot);

			theBomb.parent = m_world.m_entitiesRoot.transform;
			
			/// collider with player
			Physics.IgnoreCollision(m_controlPlayer.GetComponent<Collider>(), theBomb.GetComponent<Collider>(), true);

			/// start per rocket clunker
			theBomb.GetComponent<ControlSuperBomb>().Launch(m_controlPlayer.m_dir, 0, m_controlPlayer, m_world, m_controlPlayer.GetComponent<Rigidbody>().velocity);
			
			/// set action
			m_controlPlayer.m_actionTimer = 1.0f;

			return true;
		}

		bool floating = false;
		Vector3 stand;

		// The placeholder is removed from the grid and destroyed before placement so the cell is
		// free. The bomb still floats if something now overlaps the cell.
		if (m_bombTempTile != null)
		{
			stand = m_bombTempTile.m_gridPos.GridToVector3();

			m_world.SetTile (null, m_bombTempTile.m_gridPos, SetTileFX.None);
			m_bombTempTile.Destroy ();
			m_bombTempTile = null;

			/// collider check
			Collider[] otherCols = Physics.OverlapSphere(stand, 0.45f, 6324993);
			if (otherCols.Length > 0)
				floating = true;
		}
		else
		{
			// With no reservation, this is the floating case set up in PrepareForAction: the
			// player's own cell when m_bombDropOverPlayer is set, otherwise the cell one step
			// ahead.
			stand = new Vector3(Mathf.Round(transform.position.x + (m_bombDropOverPlayer ? 0 : m_controlPlayer.m_dir * 1)), Mathf.Round(transform.position.y), 0);
			floating = true;
		}

		// If the player left the ground between the two calls, the drop is abandoned and the
		// floating count is undone.
		if (!m_controlPlayer.m_onGround && !m_controlPlayer.m_onWater && !isSuper)
		{
			if (floating)
				m_floatingBombs--;

			return false;
		}

		ControlBomb ctrBomb = ((Transform)GameObject.Instantiate (m_bombPrefab, stand, Quaternion.identity)).GetComponent<ControlBomb>();
		ctrBomb.m_isFloatingBomb = floating;

		ctrBomb.m_ownerPlayer = m_controlPlayer;
		if (floating)
		{
			// A floating bomb gets no grid tile and a disabled collider.
			ctrBomb.GetComponent<Collider>().enabled = false;
		} 
		else
		{
			/// put it to the world
			GridTileBomb bombTile = new GridTileBomb (m_world, new GridPos (stand), ctrBomb.transform);
			m_world.SetTile (bombTile, bombTile.m_gridPos, SetTileFX.None);

			// The bomb keeps a link to its grid tile.
			ctrBomb.m_tileBomb = bombTile;
		}

		return true;
	}
}
