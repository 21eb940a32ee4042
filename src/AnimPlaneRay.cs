/*
 * Draws a short-lived beam as a plane stretched between a source and a target. Each point is a
 * collider's bounds centre when one is set, otherwise a stored position. LateUpdate re-places the
 * plane every frame so it follows moving colliders. Update scrolls and tiles the texture, fades
 * the colour, and destroys the object once it has faded.
 */
using UnityEngine;

public class AnimPlaneRay : MonoBehaviour 
{
	// Members ///////////////////////////////////////////////////////////////
	[HideInInspector] public float m_frame;
	[HideInInspector] public Collider m_srcCollider;
	[HideInInspector] public Vector3 m_srcPos;
	[HideInInspector] public Collider m_tgtCollider;
	[HideInInspector] public Vector3 m_tgtPos;
	[HideInInspector] public float m_speed = 0.25f;

	private float m_alpha = 1.0f;


	// Methods ///////////////////////////////////////////////////////////////
	public void ConfigurePlane()
	{
		Vector3 _src = m_srcCollider ? m_srcCollider.bounds.center : m_srcPos;
		Vector3 _tgt = m_tgtCollider ? m_tgtCollider.bounds.center : m_tgtPos;
		Vector3 _dir = _tgt - _src;

		// At 0.01 or closer the plane shrinks to near-zero scale instead of aiming along an
		// almost-zero direction.
		if (_dir.magnitude > 0.01f)
		{
			// The plane sits at the midpoint, 1 unit toward negative z, and its z scale is a tenth
			// of the length, e.g. endpoints 6 apart give 0.6.
			transform.position = (_tgt + _src) * 0.5f + new Vector3(0, 0, -1);
			transform.localScale = new Vector3(0.1f, 0.1f, _dir.magnitude * 0.1f);
			transform.forward = _dir;
			// Using the camera direction as the up vector turns the flat face toward the viewer
			// while keeping the beam axis along _dir.
			transform.rotation = Quaternion.LookRotation( _dir, Camera.main.transform.position - transform.position);
		}
		else
		{
			transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
		}
	}


	private void LateUpdate()
	{
		ConfigurePlane();
	}


	private void Update()
	{
		float dt = Time.deltaTime;
		Vector2 offset = new Vector2( 0, m_frame % 1);

		GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset );
		// Vertical tiling follows length: a z scale of 0.6 gives 3 repeats.
		GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2( 1, 5.0f * transform.localScale.z ) );

		m_frame += dt * m_speed;
		
		GetComponent<Renderer>().material.SetColor( "_Color", 
		                                           new Color( 
			Mathf.Pow( m_alpha, 2.0f ),
			m_alpha,
			Mathf.Pow( m_alpha, 0.5f ),
			Mathf.Pow( m_alpha, 1.5f ) ) );
		// Alpha falls by 6 per second, so the beam lasts about 0.165 s. Red (alpha squared) fades
		// fastest and blue (square root) slowest, tinting the beam toward blue as it dies.
		m_alpha -= dt * 6.0f;

		if (m_alpha < 0.01f)
		{
			Destroy(gameObject);
		}
	}
}
