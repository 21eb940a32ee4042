/*
 * Keeps a linked mummy inside a sarcophagus built from separate front and back pieces cloned from
 * m_prefab, and hides the mummy's renderers until it wakes. Start builds the pieces, registers
 * them with m_world's optimizer and links the mummy back to this object. FixedUpdate polls the
 * mummy and calls ExplodeSarcophagus once it is awake. The explosion hands the pieces to their
 * death animations, spawns dust, reveals the mummy and disables this component. OnDestroy removes
 * any pieces that never exploded.
 */
using UnityEngine;

public class ControlSarcophagus : ControlBase
{
	public ControlEnemy m_mummy;
	public Transform m_prefab;
	public Quaternion m_initRot = Quaternion.identity;
	public Vector3 m_deltaPos = Vector3.zero;
	
	private Transform m_visualFront;
	private Transform m_visualBack;
	private Transform m_particles;
	
	Vector3 m_initialPos = Vector3.zero;
	
	public override void Start() {
		base.Start();
		// Captured before CreatePieces, which places the pieces relative to this position.
		m_initialPos = transform.position;
		CreatePieces();
		m_world.OptimizerAdd(m_visualFront.gameObject);
		m_world.OptimizerAdd(m_visualBack.gameObject);
		
		EnableMummyRender(false);
		m_mummy.m_sarcophagus = this;
		// The pieces are turned to match the mummy's direction; for example, m_zombieDir 1 gives a
		// z angle of 160 degrees and −1 gives −160.
		float dir = 160f * m_mummy.m_zombieDir;
		m_visualFront.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, dir));
		m_visualBack.transform.rotation = Quaternion.Euler(new Vector3(-90f, 0f, dir));
		
		DisableCollisions();
	}
	
	void CreatePieces() {
		Transform front = FindTransform("Enemy_MangoMummy_SarcFront", m_prefab);
		Transform back = FindTransform("Enemy_MangoMummy_SarcBack", m_prefab);
		
		// The pieces are parented to the entities root rather than to this object, so OnDestroy
		// has to remove them explicitly.
		m_visualFront = (Transform) Instantiate(front, m_initialPos + m_deltaPos, m_initRot);
		m_visualFront.transform.parent = m_world.m_entitiesRoot.transform;
		m_visualBack = (Transform) Instantiate(back, m_initialPos + m_deltaPos, m_initRot);
		m_visualBack.transform.parent = m_world.m_entitiesRoot.transform;
	}
	
	void DisableCollisions() {
		// Collision avoidance with mummy and player
		m_visualFront.GetComponent<Collider>().enabled = true;
		// Stops this object's collider from colliding with the front piece's collider.
		Physics.IgnoreCollision(GetComponent<Collider>(), m_visualFront.GetComponent<Collider>(), true);
		
		transform.position = m_initialPos;
	}
	
	void EnableMummyRender(bool isRendered) {
		if(m_mummy.m_visual) {
			Renderer[] mummyRenderers = m_mummy.m_visual.GetComponentsInChildren<Renderer>();
			foreach(Renderer r in mummyRenderers)
				r.enabled = isRendered;
		}
	}
	
	void FixedUpdate() {
		if(!enabled) return;
		if (m_mummy.m_isZombieAwake) {
			ExplodeSarcophagus();
		}
	}
	
	public void ExplodeSarcophagus() {
		// The references are cleared at the end of this block, so a repeat call skips it but still
		// runs the dust block below.
		if (m_visualFront != null) {
			AnimDeath deathAnimFront = m_visualFront.gameObject.GetComponent<AnimDeath>();
			deathAnimFront.enabled = true;
			
			AnimDeath deathAnimBack = m_visualBack.gameObject.GetComponent<AnimDeath>();
			deathAnimBack.enabled = true;
			
			// Block Z-fighting
			m_visualBack.transform.localPosition = new Vector3(m_visualBack.transform.localPosition.x, m_visualBack.transform.localPosition.y, m_visualBack.transform.localPosition.z + 1f);
			
			// The pieces are unregistered here because this object stops tracking them once the
			// references are cleared.
			m_world.OptimizerDel(m_visualFront.gameObject);
			m_world.OptimizerDel(m_visualBack.gameObject);
			
			m_visualFront = null;
			m_visualBack = null;
		}
		
		{		
			Transform particles = FindTransform("Particle_DustSarcophagus", m_prefab);
			Transform dustExplode = (Transform)Instantiate(particles, transform.position + m_deltaPos + new Vector3(0f, 0.4f, 0f), m_initRot);
			Destroy(dustExplode.gameObject, 4f);
			
			EnableMummyRender(true);
			// Disabling the component stops FixedUpdate, so the mummy's wake triggers the
			// explosion only once.
			enabled = false;
		}
	}
	
	void OnDestroy() {
		// Only pieces still held here, meaning not yet exploded, are unregistered and destroyed.
		if(m_world && m_visualFront != null) {
			m_world.OptimizerDel(m_visualFront.gameObject);
			Destroy(m_visualFront.gameObject);
			m_visualFront = null;
			
		}
		
		if(m_world && m_visualBack != null) {
			m_world.OptimizerDel(m_visualBack.gameObject);
			Destroy(m_visualBack.gameObject);
			m_visualBack = null;
		}
	}
}
