/*
 * Stone variant that drains water from the cells above it and to either side, and animates while
 * doing so. FixedUpdate finds the grid tile from the transform and then the sponge visual inside
 * its cube. Update drains one neighbour per frame in rotation and keeps a short timer alive while
 * drains return more than 0.5; that timer drives the Start, Loop, End and Idle clips.
 */
using UnityEngine;

public class ControlSponge : ControlStone {
    private int m_frameCountDrain;
    [HideInInspector]
    public Transform m_visualSponge;
    private bool m_animStarted;
    /// <summary>
    /// Seconds of draining look left; each drain above 0.5 resets it to 0.25.
    /// </summary>
    private float m_drained;

    public ControlSponge() {
    }

	void FixedUpdate () {
        // The tile lookup repeats every fixed step until it succeeds.
        if (m_tile == null) {
            m_tile = (GridTileMovable)m_world.FindTile(transform);
        }

        if (m_visualSponge == null && m_tile.m_cube != null) {
            m_visualSponge = FindTransform("LavaSponge", m_tile.m_cube);
        }
	}    

    private void Update() {
        if (m_drained > 0) {
            m_drained -= Time.fixedDeltaTime;
        }


        if (m_world.m_waterSim) {
            // One side per frame, in the order above, right, left, so each neighbour is drained
            // every third frame.
            switch (m_frameCountDrain % 3) {
                case 0:
                    if(m_world.m_waterSim.DrainWater(transform.position + new Vector3(0, 1, 0)) > 0.5f) {
                        m_drained = 0.25f;
                    }
                    break;
                case 1:
                    if(m_world.m_waterSim.DrainWater(transform.position + new Vector3(1, 0, 0)) > 0.5f) {
                        m_drained = 0.25f;
                    }
                    break;
                case 2:
                    if(m_world.m_waterSim.DrainWater(transform.position + new Vector3(-1, 0, 0)) > 0.5f) {
                        m_drained = 0.25f;
                    }
                    break;
            }

            // Start plays once when draining begins, and Loop plays whenever nothing else is
            // playing. If draining stops while Loop is playing, End plays; otherwise Idle fills
            // any gap.
            if (m_visualSponge != null) {
                if (m_drained > 0) {
                    if (m_animStarted == false) {
                        m_visualSponge.GetComponent<Animation>().Play("Start");
                        m_animStarted = true;
                    }
                    if(m_animStarted && !m_visualSponge.GetComponent<Animation>().isPlaying) {
                        m_visualSponge.GetComponent<Animation>().Play("Loop");
                    }
                }
                else if(m_animStarted && m_visualSponge.GetComponent<Animation>().IsPlaying("Loop")) {
                    m_animStarted = false;
                    m_visualSponge.GetComponent<Animation>().Play("End");
                }
                else if(!m_visualSponge.GetComponent<Animation>().isPlaying) {
                    m_visualSponge.GetComponent<Animation>().Play("Idle");
                }
            }

            m_frameCountDrain++;
        }
    }
}
