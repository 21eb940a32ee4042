/*
 * Sets up and tears down a boss fight. The boss root is either a prefab instantiated at the init
 * position or an object already in the scene. Its ControlBoss, found on the root or a child, is
 * initialised and finished along with the fight. Extra objects are shown only while the fight
 * runs. InitBossFight calls FinishBossFight first, so repeating it replaces the boss instead of
 * stacking one.
 */
using UnityEngine;

public class BossFightMan : ControlBase 
{
	// Members /////////////////////////////////////////////////////////////
	public Transform m_bossPrefab;
	public bool m_bossPrefabInScene;
	public Transform m_bossInitPosition;
	public Transform[] m_bossPartPosition;
	public Vector3 m_bossFocusDeltaPos;
	public Transform m_giveStarPosition;
	public Transform[] m_bossExtraGameObjects;

	[HideInInspector] public ControlBoss m_bossCharacter;
	[HideInInspector] public Transform m_bossRoot;

	// Methods /////////////////////////////////////////////////////////////
	public void  Start() 
	{
		// A scene-placed boss is switched on at start only in boss levels; extra objects always
		// start hidden.
		if (m_world.m_isBossLevel && m_bossPrefabInScene && m_bossPrefab)
		{
			NGUITools.SetActive(m_bossPrefab.gameObject, true);
		}

		
		// Disable all extra objects initially:
		if (m_bossExtraGameObjects != null)
		{
			foreach (Transform t in m_bossExtraGameObjects)
			{
				NGUITools.SetActive(t.gameObject, false);
			}
		}
	}
	
	public void  InitBossFight() 
	{
		FinishBossFight();
		
		if (m_bossPrefab) 
		{
			if (!m_bossPrefabInScene)
			{
				m_bossRoot = (Transform)Instantiate( m_bossPrefab, m_bossInitPosition.transform.position, m_bossInitPosition.transform.rotation );
			}
			else
			{
				// A scene boss is reused as is, and FinishBossFight then leaves it alive instead
				// of destroying it.
				m_bossRoot = m_bossPrefab;
			}
		}

		if (m_bossRoot)
		{
			m_bossCharacter = m_bossRoot.GetComponent<ControlBoss>();
			if (m_bossCharacter == null)
			{
				// Falls back to children when the root has none; without any ControlBoss the root
				// is still kept and cleaned up later.
				m_bossCharacter = m_bossRoot.GetComponentInChildren<ControlBoss>();
			}
			
			if (m_bossCharacter != null)
			{
				m_bossCharacter.InitBoss();
			}
		}

		if (m_bossExtraGameObjects != null)
		{
			foreach (Transform t in m_bossExtraGameObjects)
			{
				NGUITools.SetActive(t.gameObject, true);
			}
		}
	}
	
	
	public void  FinishBossFight() 
	{
		if (m_bossRoot != null)
		{
			if (m_bossCharacter != null)
			{
				m_bossCharacter.FinishBoss();
			}
			m_bossCharacter = null;
			
			if (!m_bossPrefabInScene)
			{
				Destroy(m_bossRoot.gameObject);
			}
			m_bossRoot = null;
		}

		// Disable all extra objects:
		if (m_bossExtraGameObjects != null)
		{
			foreach (Transform t in m_bossExtraGameObjects)
			{
				NGUITools.SetActive(t.gameObject, false);
			}
		}
	}
	
	public void ContinueBossFight()
	{
		if (m_bossCharacter != null)
		{
			// Forwards the continue, with a true argument, to every receiver on the boss's object;
			// with DontRequireReceiver, a missing handler raises no error.
			m_bossCharacter.SendMessage("ContinueBossFight", true, SendMessageOptions.DontRequireReceiver);
		}
	}
}
