/*
 * Shows a record marker placed at the world height of a previous best distance and centred
 * horizontally in the target camera's space. When the shared distance counter passes the record,
 * it plays a sound once and spawns optional fanfare particles. It then fades out over about a
 * second and destroys itself. Config sets the anchor, record value, cameras and labels, and has to
 * run before Update.
 */
using UnityEngine;

public class AnimRecordTab : MonoBehaviour
{
	// Members /////////////////////////////////////////////////////////////
	public UIPanel m_panel;
	public UITexture m_recordPortrait;
	public UILabel m_recordPlaceLabel;
	public UILabel m_recordNameLabel;
	public UILabel m_recordDistanceLabel;
	public UILabel m_statsLabel;
	public AudioClip m_sndPlumeActivated;

	public Transform m_particlesFanfarra;

	private float m_anim;
	private Vector3 m_anchor;
	private Camera m_camSrc;
	private Camera m_camTgt;
	private bool m_plumeActivated = false;

	private float m_dist = 1.1f;
	private float m_speed = 1.0f;
	/// <summary>
	/// Until Config runs, -1 means any non-negative counter already beats the record.
	/// </summary>
	private int m_recordValue = -1;


	// Methods /////////////////////////////////////////////////////////////
	private void UpdatePos()
	{
		transform.position = m_camTgt.ViewportToWorldPoint(
			m_camSrc.WorldToViewportPoint(m_anchor + new Vector3(0, m_dist * Mathf.Pow(m_anim, 0.2f), 0)) );
		// World x and z are cleared, then local x is cleared again so the tab stays centred within
		// its parent whatever the parent's offset.
		transform.position = new Vector3(0, transform.position.y, 0);

		transform.localPosition = new Vector3(0f, transform.localPosition.y, transform.localPosition.z);
	}


	public void Config( RecordTabType type, int pos, float worldPosY, int recordValue,
	                   PlayerSaveData psd, Camera camSrc, Camera camTgt)
	{
		Vector3 worldPos = new Vector3(0, worldPosY, 0);

		m_anchor = worldPos;
		m_recordValue = recordValue;
		m_camSrc = camSrc;
		m_camTgt = camTgt;

		// With player data, the portrait component on this object gets that data and is enabled;
		// it must be present then.
		if (psd != null)
		{
			UIFBPortrait fbPortrait = transform.GetComponent<UIFBPortrait>();
			fbPortrait.m_psd = psd;
			fbPortrait.m_enable = true;
		}

		// Without player data the tab shows place 1 and an offline greeting; otherwise it shows
		// the given place and the profile name.
		m_recordPlaceLabel.text = psd != null ? pos.ToString() : "1";
		m_recordNameLabel.text = psd == null ? Localization.Localize("XPBar_WelcomeBack_Offline") : psd.GetFacebook().GetName();
		m_recordDistanceLabel.text = g_Misc.PointsToString(recordValue);
	}


	void Update()
	{
		UpdatePos();

		if (m_plumeActivated)
		{
			m_panel.alpha = 1.0f - m_anim;
			
			m_anim += Time.deltaTime * m_speed;
			if (m_anim >= 1) 
			{
				m_anim = 1;
				Destroy(gameObject);
				return;
			}
		}
		else
		{
			// Check if it's busted!
			if (GridWorld.m_distanceCounter > m_recordValue)
			{
				// The flag latches, so the sound and particles fire only on the first crossing and
				// later frames run the fade.
				m_plumeActivated = true;
				
				// Play sound
				SoundMan.PlayClipAtPoint(m_sndPlumeActivated, Vector3.zero, 1.0f, 0);

				if (m_particlesFanfarra != null)
				{
					// Particles spawn at the tab's height and depth with x 0. They are parented so
					// they follow the tab, and removed after 3 s in case the tab is still alive.
					Transform recordFX = (Transform)Instantiate(m_particlesFanfarra, new Vector3(0, transform.position.y, transform.position.z),
					                                            Quaternion.identity);
					recordFX.transform.parent = transform;
					Destroy(recordFX.gameObject, 3.0f);
				}
			}
		}
	}
}
