/*
 * Endless-mode checkpoint that counts as reached once the living player's grid row is at or above
 * its own. It plays no animation, sound or reward and only registers itself as the last
 * checkpoint.
 */
using UnityEngine;

public class ControlCheckpointEndless : ControlCheckpoint
{
	public override void Start() {
		base.Start();
		m_checkpointReached = false;
	}
	
	/// <summary>
	/// Left empty so that enabling the object again does not replay the base class's
	/// ActiveCheckpoint animation.
	/// </summary>
	protected override void OnEnable() {
	}
	
	public override void CheckpointSpawn() {
		int points = 0;
		Collider[] overlappingColliders = Physics.OverlapSphere(gameObject.transform.position, 0.5f, 6324993);
		for(int i=0; i<overlappingColliders.Length; i++){
			ControlBase cb = overlappingColliders[i].GetComponent<ControlBase>();
			if(cb) {
				points += cb.Die(DieMode.Telefrag, this);
			}
		}
	}
	
	protected override void Update() {
		if (!m_checkpointReached) {
			bool spawned = false;
			if (m_world.m_playerInstance != null && !m_world.m_playerInstance.GetComponent<ControlPlayer>().m_isDead) {
				GridPos checkpointPos = new GridPos(transform.position);
				GridPos playerPos = new GridPos(m_world.m_playerInstance.transform.position);
				// Only grid y is compared and x is ignored; for example, checkpoint row 5 with
				// player row 6 marks the checkpoint reached.
				if (checkpointPos.y <= playerPos.y) spawned = true;
			}
			
			if (spawned) {
				m_checkpointReached = true;
				m_world.SetLastCheckpoint(this);
			}
		}
	}
}
