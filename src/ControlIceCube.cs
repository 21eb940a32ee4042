/*
 * A launched ice cube that flies to a drop point. Launch places a hidden super-ice tile there at
 * once. FixedUpdate then grows and moves the visual toward the drop point and, within 0.1, reveals
 * the tile, plays the landing sound and destroys itself. Nothing happens until Launch is called.
 */
using UnityEngine;

public class ControlIceCube : ControlBase
{
	public AudioClip m_sndLaunch;

	public AudioClip m_sndLand;

	public Transform m_visual;

	private bool m_superAnim;

	private float m_visualScale;

	private Vector3 m_visualLocalScale = Vector3.one;

	private Vector3 m_dropPos = Vector3.zero;

	private GridTileIce m_tileIce;

	protected new void Start()
	{
		base.Start();
	}

	public void Launch(Vector3 dropPos)
	{
		m_superAnim = true;
		m_dropPos = dropPos;
		// The visual grows from zero toward m_visualLocalScale as m_visualScale approaches 1.
		m_visual.transform.localScale = Vector3.zero;
		m_tileIce = new GridTileIcePlayer(m_world, new GridPos(m_dropPos), isSuperIce: true);
		m_world.SetTile(m_tileIce, m_tileIce.m_gridPos, SetTileFX.None);
		SoundMan.Play(m_sndLaunch, base.transform.position);
		m_world.OptimizerAdd(m_tileIce.m_cube.gameObject);
		// The tile's renderer stays hidden until the flying visual arrives, so the ice appears to
		// land.
		m_tileIce.m_cube.transform.parent = m_world.m_sceneryRoot.transform;
		m_tileIce.m_tile.GetComponent<Renderer>().enabled = false;
	}

	private void FixedUpdate()
	{
		if (!m_superAnim)
		{
			return;
		}
		m_visualScale = g_Misc.InterpolRealWithFixedTime(m_visualScale, 1f, 15f);
		m_visual.transform.position = g_Misc.InterpolVector3WithFixedTime(m_visual.transform.position, m_dropPos, 15f, out var distRemain);
		m_visual.transform.localScale = m_visualLocalScale * m_visualScale;
		if (!(distRemain <= 0.1))
		{
			return;
		}
		if (m_tileIce != null && m_tileIce.m_tile != null)
		{
			m_tileIce.m_tile.GetComponent<Renderer>().enabled = true;
		}
		SoundMan.Play(m_sndLand, base.transform.position);
		Die(DieMode.Alone, this);
	}

	/// <summary>
	/// Mode and caller are ignored; the cube is always destroyed.
	/// </summary>
	public override int Die(DieMode mode, object caller)
	{
		UnityEngine.Object.Destroy(base.gameObject);
		return 1;
	}
}
