/*
 * Runs a suit pickup that shows its gadget's icon, floats or sinks like a star, and on player
 * contact switches the player's suit in an endless world. Stones touching a non-floating pickup
 * are destroyed.
 */
using UnityEngine;

public class ControlSuitsPower : ControlBonus
{
	[HideInInspector] public Gadget	m_suit;
	public Transform m_visual;
	[HideInInspector] public Renderer m_visualSkin;
	[HideInInspector] public bool	m_isFloating;
	public Transform m_catchFX; //visual object
	
	public override void Start()
	{
		base.Start();

		m_visualSkin = m_visual.GetComponent<Renderer>();
		SuitType suitType = g_SaveData.m_curPlayer.GetSuitType(m_suit);
		// Setting the texture through material gives this renderer its own material instance.
		m_visualSkin.material.mainTexture = SuitsAssets.GetSuitIcon(m_suit);
	}
	
	void FixedUpdate()
	{
		OrbUpdate(Time.fixedDeltaTime);
		
		if (!m_isFloating)
		{
			bool water = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position+new Vector3(0, -0.25f, 0));
			GetComponent<Rigidbody>().useGravity = !water;
		
			if (water)
			{
				// VelocityChange adds 20 units per second of upward speed on every physics step
				// that finds water, much stronger than the star's acceleration.
				GetComponent<Rigidbody>().AddForce(0, 20, 0, ForceMode.VelocityChange);
			}
		}
		else
		{
			GetComponent<Rigidbody>().useGravity = false;
			bool water = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position+new Vector3(0, -0.25f, 0));
			if (water)
				m_isFloating = false;
		}
	}

	void Update()
	{
		if (m_visual != null)
		{
			m_visual.transform.localRotation = Quaternion.Euler(-90, 0, 0)*Quaternion.AngleAxis(Time.time*360*0.25f, Vector3.forward);
		}
		
		// With a radius of 0.05, the player must reach almost the pickup's centre.
		Collider[] collider = Physics.OverlapSphere(gameObject.transform.position, 0.05f, 6292481);
		for (int count = 0; count < collider.Length; count++)
		{
			ControlPlayer player = collider[count].gameObject.GetComponent<ControlPlayer>();
			if (!m_isFloating)
			{
				ControlStone stone = collider[count].gameObject.GetComponent<ControlStone>();
				if (stone != null)
					stone.Die(DieMode.Telefrag, this);
			}
			
			if (player != null)
			{
				SoundMan.Play(m_sound.m_starCollect, transform.position);
				g_Misc.HapticFeedback(HapticFeedbackType.Strong);
				if (m_catchFX != null)
				{
					Transform obj = (Transform)Instantiate(m_catchFX, transform.position+new Vector3(0, 0, -1), Quaternion.identity);
					Destroy(obj.gameObject, 3);
				}
				Destroy (gameObject);
				// In other world types, a pickup only plays feedback and destroys itself.
				if(m_world is GridWorldEndless)
					(m_world as GridWorldEndless).ChangePlayerSuit(m_suit, transform.position);
				break;
			}
		}
	}
	
	void OnDestroy()
	{
		if (m_world)
			m_world.OptimizerDel(gameObject);
	}
}
