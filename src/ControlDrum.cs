/*
 * A bounce pad that launches a grounded or swimming player standing on it. It plays sounds and its
 * Jump animation, flags the player's m_isDrumJump (which cloud snapping reads) and applies an
 * upward impulse every fixed step for m_jumpTime seconds.
 */
using UnityEngine;

public class ControlDrum : ControlBase
{
	public AudioClip m_sndJump;

	public float m_jumpForce = 15f;

	public float m_jumpTime = 0.25f;

	[HideInInspector]
	public GridTile m_tile;

	private Transform m_visualDrum;

	private ControlPlayer m_ctrlPlayer;

	private float m_forceTimer;

	private void FixedUpdate()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		// Once the tile is found, its animation is stopped so it idles until a bounce plays
		// "Jump".
		if (m_tile == null)
		{
			m_tile = m_world.FindTile(base.transform);
			if (m_tile != null && m_tile.m_tile != null && m_tile.m_tile.GetComponent<Animation>() != null)
			{
				m_tile.m_tile.GetComponent<Animation>().Stop();
			}
		}
		// A new bounce starts only after the previous impulse window ends.
		if (m_forceTimer <= 0f)
		{
			Vector3 position = base.transform.position + new Vector3(0f, 0.501f, 0f);
			bool inWater = (bool)m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(position);
			Vector3 position2 = base.transform.position + new Vector3(0f, 0.475f, 0f);
			// The sphere sits just under the top face, with its radius doubled to 0.1 when water
			// is present. Only the first qualifying player is taken, because the loop breaks after
			// it.
			Collider[] colliders = Physics.OverlapSphere(position2, inWater ? 0.1f : 0.05f, 1024);
			foreach (Collider collider in colliders)
			{
				ControlPlayer player = collider.gameObject.GetComponent<ControlPlayer>();
				if (!(player != null) || (!player.m_onGround && !player.m_onWater))
				{
					continue;
				}
				if (player.m_onWater)
				{
					Transform bubbles = UnityEngine.Object.Instantiate(m_world.m_bubblesFX, player.transform.position, Quaternion.identity);
					UnityEngine.Object.Destroy(bubbles.gameObject, 5f);
					SoundMan.Play(m_sound.m_waterDig, base.transform.position);
				}
				SoundMan.Play(m_sndJump, base.transform.position);
				m_ctrlPlayer = player;
				m_ctrlPlayer.m_isDrumJump = true;
				m_forceTimer = m_jumpTime;
				if (m_tile != null && m_tile.m_tile != null && m_tile.m_tile.GetComponent<Animation>() != null)
				{
					m_tile.m_tile.GetComponent<Animation>().Play("Jump");
				}
				break;
			}
		}
		// The impulse repeats each step: with defaults and a 0.02 s fixed step that is about 13
		// impulses of 15.
		if (m_forceTimer > 0f)
		{
			m_forceTimer -= fixedDeltaTime;
			if (m_ctrlPlayer != null)
			{
				m_ctrlPlayer.GetComponent<Rigidbody>().AddForce(new Vector3(0f, m_jumpForce, 0f), ForceMode.Impulse);
			}
		}
		else
		{
			// The player reference is dropped, but m_isDrumJump is not reset here.
			m_ctrlPlayer = null;
		}
	}
}
