/*
 * Ties a movable grid tile to sounds, effects and destruction. FixedUpdate looks the tile up from
 * the transform until it is found, then reacts only to changes in its move state. A sideways move
 * plays the push sound, and a fall that ends at rest plays the landing sound, spawns the land
 * effect and raises the camera rumble. A stone set to explode in deadly water tests one point
 * around itself per step. Die handles telefrag and tile-smash requests and returns 1 when it
 * destroyed the stone.
 */
using UnityEngine;

public class ControlStone : ControlBase {

    [HideInInspector]
    public GridTileMovable m_tile;

    /// <summary>
    /// Last move state seen, so each sound fires once per change rather than every step.
    /// </summary>
    private TileMove m_prevTileMove;

    public AudioClip m_pushSound;

    public bool m_canBeSmashedByTile;
    public bool m_explodeOnDeadlyWater;

    private int m_frameCount;

    public ControlStone()
    {
    }

    public override void Start() {
        base.Start();
    }

	void FixedUpdate () {
        float dt = Time.fixedDeltaTime;

        if (m_tile == null) {
            m_tile = (GridTileMovable)m_world.FindTile(transform);
        }

        if (m_tile != null) {
            if (m_prevTileMove != m_tile.m_move) {

                if (m_tile.m_move == TileMove.Left || m_tile.m_move == TileMove.Right) {
                    SoundMan.Play(m_pushSound, transform.position);
                }
                else if (m_tile.m_move == TileMove.None && m_prevTileMove == TileMove.Fall) {
                    SoundMan.Play(m_sound.m_landStone, transform.position);

                    if (m_world.m_landFX != null) {
                        Transform trans = (Transform)GameObject.Instantiate(m_world.m_landFX, transform.position + new Vector3(0, -0.5f, 0), m_world.m_landFX.transform.rotation);
                        Destroy(trans.gameObject, 3.0f);
                    }

                    // Rumble only rises; a larger value already set is kept.
                    m_world.m_camRumbleAmountHF = Mathf.Max(m_world.m_camRumbleAmountHF, 0.5f);
                }

                m_prevTileMove = m_tile.m_move;
            }

            // Deadly water at the centre gates the check. Each step then tests one of five points
            // in rotation (up, down, right and left at 0.55, then the centre), and water at that
            // point explodes the tile. m_frameCount advances only during this check.
            if (m_world.m_waterSim && m_world.m_waterSim.TestDeadlyAtPosition(transform.position) && m_explodeOnDeadlyWater) {
                switch (m_frameCount % 5) {
                    case 0:
                        if (m_world.m_waterSim.TestWaterAtPosition(transform.position + new Vector3(0,0.55f,0))) {
                            m_tile.DoExplode();
                        }
                        break;
                    case 1:
                        if (m_world.m_waterSim.TestWaterAtPosition(transform.position + new Vector3(0,-0.55f,0))) {
                            m_tile.DoExplode();
                        }
                        break;
                    case 2:
                        if (m_world.m_waterSim.TestWaterAtPosition(transform.position + new Vector3(0.55f,0,0))) {
                            m_tile.DoExplode();
                        }
                        break;
                    case 3:
                        if (m_world.m_waterSim.TestWaterAtPosition(transform.position + new Vector3(-0.55f,0,0))) {
                            m_tile.DoExplode();
                        }
                        break;
                    case 4:
                        if (m_world.m_waterSim.TestWaterAtPosition(transform.position + new Vector3(0,0,0))) {
                            m_tile.DoExplode();
                        }
                        break;
                }

                m_frameCount++;
            }
        }
	}

    /// <summary>
    /// Telefrag always destroys the stone, digging it if it can be dug and exploding it otherwise.
    /// A tile smash does so only when m_canBeSmashedByTile is set. Any other mode, or no tile found
    /// yet, returns 0; the teleport sums these returns as kills.
    /// </summary>
    public override int Die(DieMode mode, object caller) {
        if (m_tile != null) {
            if (mode == DieMode.Telefrag) {
                Debug.Log("Telefrag!");

                if (m_tile.CanDig()) {
                    m_tile.DoDig();
                }
                else {
                    m_tile.DoExplode();
                }

                return 1;
            }
            else if (mode == DieMode.SmashTile && m_canBeSmashedByTile) {
                m_tile.DoExplode();
                return 1;
            }
        }
        return 0;
    }
}
