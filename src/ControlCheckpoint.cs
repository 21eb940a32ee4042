/*
 * Turns the object into a checkpoint that arms while the player stands on it and activates once
 * the player steps off again. On activation it plays its animations, sound and effect, gives the
 * reward, and registers itself with m_world as the last checkpoint. Update runs this detection
 * every frame until m_checkpointReached is set, and then stops checking. CheckpointSpawn is a
 * separate entry point that plays the spawn animation and clears the spot.
 */
using UnityEngine;

public class ControlCheckpoint : ControlBase {
	public Transform m_visual;
	public Transform m_catchFX;
	public int m_givePoints = 0;	
	
	protected bool m_checkpointReached = false;
	/// <summary>
	/// Set while the player overlaps the checkpoint; activation waits for a later frame that finds
	/// no player while this is still set.
	/// </summary>
	protected bool m_activateOnLeave = false;
	
	public override void Start() {
		base.Start();
		m_checkpointReached = false;
	}
	
	protected virtual void OnEnable() {
		// Restores the ActiveCheckpoint animation when a checkpoint that was already reached is
		// enabled again.
		if (m_checkpointReached) {
			m_visual.GetComponent<Animation>().Play("ActiveCheckpoint");
		}
	}
	
	protected virtual void ActivateCheckpoint() {
		m_checkpointReached = true;
		
		if (m_visual && m_visual.GetComponent<Animation>()) {
			// StopAll cuts off any running "Get" clip, so StepOff plays first and ActiveCheckpoint
			// is queued to follow it.
			m_visual.GetComponent<Animation>().Play("StepOff", PlayMode.StopAll);
			m_visual.GetComponent<Animation>().PlayQueued("ActiveCheckpoint");
		}
		
		SoundMan.Play(m_sound.m_checkpointActivate, transform.position);
		if (m_catchFX != null) {
			// The effect is placed one unit back on z (−1) and removed after five seconds.
			Transform checkpointFX = (Transform)Instantiate(m_catchFX, transform.position + new Vector3(0f, 0f, -1f), Quaternion.identity);
			Destroy(checkpointFX.gameObject, 5f);
		}
		
		m_world.GiveRewards(PlumeType.Points, m_givePoints, transform, 1, Localization.Localize("Plume_Checkpoint"));
		
		m_world.SetLastCheckpoint(this);
	}
	
	public virtual void CheckpointSpawn() {
		if (m_visual && m_visual.GetComponent<Animation>()) {
			m_visual.GetComponent<Animation>().Play("Spawn", PlayMode.StopAll);
			m_visual.GetComponent<Animation>().PlayQueued("ActiveCheckpoint");
		}
		
		int points = 0;
		// Anything with a ControlBase inside a 0.5 radius around the visual, on the masked layers,
		// is killed with Telefrag, which clears the spawn spot.
		Collider[] overlappingColliders = Physics.OverlapSphere(m_visual.position, 0.5f, 6324993);
		for(int i=0; i<overlappingColliders.Length; i++){
			ControlBase cb = overlappingColliders[i].GetComponent<ControlBase>();
			if(cb) {
				points += cb.Die(DieMode.Telefrag, this);
			}
		}
	}
	
	protected virtual void Update() {
		if (!m_checkpointReached) {
			bool spawned = false;
			// Only a 0.45 radius on the given layer mask is checked, and the first ControlPlayer
			// found is enough.
			Collider[] overlappingColliders = Physics.OverlapSphere(gameObject.transform.position, 0.45f, 1024);
			for(int i=0; i<overlappingColliders.Length; i++){
				GameObject item = overlappingColliders[i].gameObject;
				ControlPlayer player = item.GetComponent<ControlPlayer>();
				if (player != null) {
					spawned = true;
					break;
				}
			}
			
			if (spawned) {
				m_activateOnLeave = true;	
				if (m_visual && m_visual.GetComponent<Animation>() && !m_visual.GetComponent<Animation>().IsPlaying("Get")) {
					m_visual.GetComponent<Animation>().Play("Get", PlayMode.StopAll);
				}
			}
			
			// Fires on the first frame after the player leaves, so standing on the checkpoint
			// keeps it armed without activating it.
			if (!spawned && m_activateOnLeave) {
				ActivateCheckpoint();
			}
		}
	}
}
