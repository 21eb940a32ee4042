using UnityEngine;

/// <summary>
/// Floating bubble that drifts inside a rectangle, bounces off its edges and pops when tapped; the
/// caller polls m_showDialog to react to the pop.
/// </summary>
public class UIBubble : MonoBehaviour
{
	public Transform	m_visual;
	public Transform	m_visualBubble;
	public Transform	m_particles;

	public AudioClip	m_sndPop;
	public AudioClip	m_sndShow;

	public Vector2	m_maxScreenPoints;
	public Vector2	m_minScreenPoints;

	private Vector2	m_velocity;
	private bool		m_isClicked;

	private float		m_scale;
	private float		m_targetScale;
	private float		m_speed = 0.1f;

	[HideInInspector]
	public bool		m_showDialog;

	private bool	m_firstStart = true;
	private bool	m_boundsScaled = false;

	// Use this for initialization
	private void Start ()
	{	
		// Set Up our object
		restart();
	}

	public void restart()
	{
		// Set Up our object
		m_velocity = new Vector2(1,1);
		// Widens the horizontal limits by the screen's aspect relative to 4:3. On 16:9 a bound of
		// 300 becomes 300 * 4/3 * 16/9 ≈ 711. The scaling is applied only once, so later restarts
		// keep the same limits.
		if(!m_boundsScaled)
		{
			m_boundsScaled = true;
			m_maxScreenPoints.x *= 4.0f / 3.0f;
			m_maxScreenPoints.x /= Screen.height / (float)Screen.width;
			m_minScreenPoints.x *= 4.0f / 3.0f;
			m_minScreenPoints.x /= Screen.height / (float)Screen.width;
		}

		// Sto the effects
		m_particles.GetComponent<ParticleSystem>().Stop();

		// Reset our scale
		transform.localScale = Vector3.zero;

		GetComponent<Collider>().enabled = false;
		m_isClicked			= false;
		m_showDialog		= false;
	}

	public void SpawnBubble()
	{
		// The first spawn skips restart because Start already ran it.
		if(!m_firstStart) restart();
		else m_firstStart = false;

		m_scale			= 0;
		m_targetScale	= 0.35f;
		m_visualBubble.GetComponent<Renderer>().enabled	= true;
		m_visual.GetComponent<Renderer>().enabled	= true;
		GetComponent<Collider>().enabled				= true;

		SoundMan.PlayClipAtPoint(m_sndShow, Vector3.zero);

	}

	// Update is called once per frame
	private void Update ()
	{
		// Get DeltaTime and multiply it by our speed
		float diffScale = Time.deltaTime*m_speed;
		// Growth uses raw deltaTime rather than diffScale, so the bubble reaches its target scale
		// of 0.35 in about 0.35 seconds.
		m_scale += Time.deltaTime;

		if(m_scale >= m_targetScale){
			m_scale = m_targetScale;
		}
		transform.localScale = Vector3.one*m_scale;

		// If we are already burst, then do nothing
		if(!m_isClicked)
		{
			// Move the bubble
			transform.localPosition	= new Vector3(transform.localPosition.x+(diffScale*m_velocity.x),
										transform.localPosition.y+(diffScale*m_velocity.y),
										transform.localPosition.z);

			// Check for TAP input
			if(Input.touchCount == 1)
			{
				// Only a single-finger touch in its Began phase counts as a tap; holding or
				// dragging does not pop the bubble again.
				Touch firstTouch = Input.GetTouch(0);

				if(firstTouch.phase == TouchPhase.Began)
				{
					// Ray Trace
					Ray ray		= Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
					RaycastHit	hit;

					// The raycast is against this collider only, so other objects in front of it
					// do not block the tap.
					if(GetComponent<Collider>().Raycast(ray, out hit, 100))
					{
						if(hit.collider == GetComponent<Collider>())
						{
							PlayAnimBubble();
						}
					}
				}
			}
			else m_isClicked = false;
		}

		//Check For Boundaries
		if(transform.localPosition.x >= m_maxScreenPoints.x)
		{
			// Velocity only changes sign at the bounds, so movement stays diagonal at a fixed
			// speed.
			m_velocity.x = -1.0f;
		}
		else if(transform.localPosition.x <= m_minScreenPoints.x)
		{
			m_velocity.x = 1.0f;
		}

		if(transform.localPosition.y >= m_maxScreenPoints.y)
		{
			m_velocity.y = -1.0f;
		}
		else if(transform.localPosition.y <= m_minScreenPoints.y)
		{
			m_velocity.y = 1.0f;
		}
	}

	private void FixedUpdate()
	{
		// The offset of 10 keeps the spin from starting at the identity rotation; each axis turns
		// at its own rate so the motion does not look periodic.
		float time = Time.fixedTime + 10;
		m_visual.transform.localRotation = Quaternion.Euler(time*46.4f, time*33.3f, time*-1.4f);
	}

	private void PlayAnimBubble()
	{
		GetComponent<Collider>().enabled = false;

		// Set our flag to true
		m_isClicked = true;

		// Particle Effect
		m_particles.GetComponent<ParticleSystem>().Play();

		// Hide Our Bubble
		m_visualBubble.GetComponent<Renderer>().enabled = false;
		m_visual.GetComponent<Renderer>().enabled = false;

		// Pop Sound
		SoundMan.Play(m_sndPop, transform.localPosition);
		m_showDialog	= true;
	}

	/// <summary>
	/// Returns true only if the bubble was still poppable, that is visible and not yet popped, so
	/// the caller can tell whether it hid anything.
	/// </summary>
	public bool HideBubble()
	{
		if(GetComponent<Collider>().enabled){
			GetComponent<Collider>().enabled = false;
			// Hide Our Bubble
			m_visualBubble.GetComponent<Renderer>().enabled = false;
			m_visual.GetComponent<Renderer>().enabled = false;
			return true;
		}

		return false;
	}
}
