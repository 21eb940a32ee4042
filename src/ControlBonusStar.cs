/*
 * Runs a collectable star that spins, floats in water and is picked up by the player. FixedUpdate
 * handles buoyancy, where a floating star ignores gravity until water reaches it and then falls
 * and rises like a normal star. Update spins the visual, destroys stones touching a non-floating
 * star and, on player contact, plays feedback, destroys itself and reports points and its star
 * number to the world. OnDestroy removes the object from the world's optimizer.
 */
using UnityEngine;

public class ControlBonusStar : ControlBonus
{
	Transform m_visual;
	public Transform m_catchFX;
	public int		m_givePoints;
	public bool		m_isGolden;
	[HideInInspector]
	public int		m_starNum;
	[HideInInspector]
	public bool		m_isFloatingStar;

	
	public override void Start()
	{
		base.Start();
		
		m_visual = FindTransform("Visual", transform);
		if (m_visual && m_visual.GetComponent<Animation>())
			m_visual.GetComponent<Animation>().cullingType = AnimationCullingType.BasedOnRenderers;
	}
	
	void FixedUpdate()
	{
		OrbUpdate(Time.fixedDeltaTime);
		
		if (!m_isFloatingStar)
		{
			// Water is sampled a quarter unit below the centre; while it is there, gravity is off
			// and an upward acceleration of 20 is applied, so the star rises in water and falls
			// outside it.
			bool water = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position+new Vector3(0, -0.25f, 0));
			GetComponent<Rigidbody>().useGravity = !water;
		
			if (water)
			{
				GetComponent<Rigidbody>().AddForce(0, 20, 0, ForceMode.Acceleration);
			}
		}
		else
		{
			GetComponent<Rigidbody>().useGravity = false;
			// Once water reaches the sample point the flag is cleared and later steps take the
			// normal branch.
			bool water = m_world.m_waterSim && m_world.m_waterSim.TestWaterAtPosition(transform.position+new Vector3(0, -0.25f, 0));
			if (water)
				m_isFloatingStar = false;
		}
	}

	void Update()
	{
		if (m_visual != null)
		{
			m_visual.transform.localRotation = Quaternion.Euler(-90, 0, 0)*Quaternion.AngleAxis(Time.time*360*0.25f, Vector3.forward);
		}
		
		// The radius is fixed at 0.45, so changing m_damageHitRadius does not change the pickup
		// range.
		Collider[] collider = Physics.OverlapSphere(gameObject.transform.position, 0.45f, 6292481);
		for (int count = 0; count < collider.Length; count++)
		{
			ControlPlayer player = collider[count].gameObject.GetComponent<ControlPlayer>();
			if (!m_isFloatingStar)
			{
				ControlStone stone = collider[count].gameObject.GetComponent<ControlStone>();
				if (stone != null)
					stone.Die(DieMode.Telefrag, this);
			}
			
			if (player != null)
			{
				SoundMan.Play(m_sound.m_starCollect, transform.position);
				g_Misc.HapticFeedback(HapticFeedbackType.Success);
				
				if (m_catchFX != null)
				{
					Transform obj = (Transform)Instantiate(m_catchFX, transform.position+new Vector3(0, 0, -1), Quaternion.identity);
					Destroy(obj.gameObject, 3);
				}
				// Destroy takes effect at the end of the frame, so transform is still usable for
				// the reward calls, and break keeps the star from being collected twice.
				Destroy (gameObject);
				
				string localisedText = !m_isGolden ? Localization.Localize("Plume_Star") : Localization.Localize("Plume_GoldenStar");
				m_world.GiveRewards(PlumeType.Points, m_givePoints, transform, 1, localisedText);
				m_world.AddStar(m_starNum);
				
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
