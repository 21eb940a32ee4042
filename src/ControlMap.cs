using UnityEngine;

/// <summary>
/// Pans and zooms the main camera from touch input, and keeps the pan offset and field-of-view
/// change moving after the fingers stop.
/// </summary>
public class ControlMap : MonoBehaviour {
	public Vector2 m_panScale = new Vector2 (0.125f, 0.125f);
	public float m_zoomScale = 0.0075f;

	private float m_defaultFOV;
	/// <summary>
	/// Translation applied to the camera every Update. It is set while dragging and then shrunk in
	/// FixedUpdate, so the camera glides to a stop after release.
	/// </summary>
	private Vector3 m_panAmount = Vector3.zero;
	private bool m_isDragging = false;
	private bool m_isZoomming = false;
	private Vector2 m_lastMovePos;
	/// <summary>
	/// A pan step is computed only when the finger count matches the previous frame. This keeps the
	/// averaged position from jumping when a finger is added or lifted.
	/// </summary>
	private int m_lastTouchCount = 0;
	private float m_lastMoveDist;
	private float m_zoomAmount = 0f;

	private void Start() {
		m_defaultFOV = Camera.main.fieldOfView;
	}

	private void Update() {
		TouchMovement ();
	}

	private void MouseMovement() {
		// 줌 체크
		if (Input.GetAxis ("Mouse ScrollWheel") > 0) {
			Camera.main.fieldOfView -= 1;
			// The field of view stays within 1 to 20.
			if (Camera.main.fieldOfView < 1) {
				Camera.main.fieldOfView = 1;
			}
		} else if (Input.GetAxis ("Mouse ScrollWheel") < 0) {
			Camera.main.fieldOfView += 1;
			if (Camera.main.fieldOfView > 20) {
				Camera.main.fieldOfView = 20;
			}
		}

		if(Input.GetMouseButton(0)) {
			if(m_isDragging) {
				float rateAspect = (float)Screen.width / (float)Screen.height;

				// The screen delta is scaled by the current field of view, so panning is slower
				// when zoomed in.
				Vector3 p2 = new Vector3 ((Input.mousePosition.x - m_lastMovePos.x) * m_panScale.x * Camera.main.fieldOfView, (Input.mousePosition.y - m_lastMovePos.y) * m_panScale.y * Camera.main.fieldOfView, 100);

				Vector3 viewPoint = Camera.main.ScreenToViewportPoint(p2);

				m_panAmount = new Vector3(-viewPoint.x * rateAspect, -viewPoint.y, 0) * 10;
			}

			m_lastMovePos = Input.mousePosition;
			
			m_isDragging = true;
		} else {
			m_isDragging = false;
		}

		Camera.main.transform.Translate (m_panAmount, Space.Self);
	}

	private void FixedUpdate() {
		// Each physics step keeps 75 percent. After four steps, 0.75^4 leaves about 0.32 of the
		// original.
		m_panAmount = 0.75f * m_panAmount;
		m_zoomAmount = 0.75f * m_zoomAmount;
	}

	private void TouchMovement() {
		if (Input.touches.Length > 0) {
			bool isAllSameMove = true;

			// Neighbouring fingers are compared. A dot product below 0.5 means their directions
			// differ by more than 60 degrees, which is treated as a pinch. A finger that has not
			// moved has a zero delta, so it also counts as a pinch. A single touch skips this loop
			// and always pans.
			for(int i=1; i<Input.touches.Length; ++i) {
				Vector2 p1 = Input.touches[i-1].deltaPosition;
				float rD = Vector2.Dot (p1.normalized, Input.touches[i].deltaPosition.normalized);

				if(rD < 0.5f) {
					isAllSameMove = false;
					break;
				}
			}

			if(isAllSameMove) {
				Vector2 mousePos = Input.touches[0].position;
				for(int i=1; i<Input.touches.Length; ++i) {
					mousePos += Input.touches[i].position;
				}
				mousePos = mousePos / Input.touches.Length;

				if(m_isDragging && m_lastTouchCount == Input.touches.Length) {
					float rateAspect = (float)Screen.width / (float)Screen.height;

					Vector3 p2 = new Vector3 ((mousePos.x - m_lastMovePos.x) * m_panScale.x * Camera.main.fieldOfView, (mousePos.y - m_lastMovePos.y) * m_panScale.y * Camera.main.fieldOfView, 100);

					Vector3 viewPoint = Camera.main.ScreenToViewportPoint(p2);

					m_panAmount = new Vector3(-viewPoint.x * rateAspect, -viewPoint.y, 0) * 10;
				}

				m_lastMovePos = mousePos;
				m_lastTouchCount = Input.touches.Length;

				m_isDragging = true;
				m_isZoomming = false;
			} else {
				Vector2 centerPos = Input.touches[0].position;
				for(int i=1; i<Input.touches.Length; ++i) {
					centerPos += Input.touches[i].position;
				}
				centerPos = centerPos / Input.touches.Length;

				// The spread is the distance from the centroid to the farthest finger.
				float maxDistance = 0;
				for(int i=0; i<Input.touches.Length; ++i) {
					maxDistance = Mathf.Max(maxDistance, Vector2.Distance(centerPos, Input.touches[i].position));
				}

				if(m_isZoomming) {
					// The first pinch frame only records the spread. Spreading the fingers gives a
					// negative amount, which zooms in. For example, a spread going from 200 to 210
					// with a field of view of 10 gives -10 * 0.0075 * 10 = -0.75.
					m_zoomAmount = (m_lastMoveDist - maxDistance) * m_zoomScale * Camera.main.fieldOfView;
				}

				m_lastMoveDist = maxDistance;

				m_isDragging = false;
				m_isZoomming = true;
			}
		}
		else {
			m_isDragging = false;
			m_isZoomming = false;
		}

		// This runs even with no touches, so the decaying pan and zoom still apply.
		Camera.main.transform.Translate (m_panAmount, Space.Self);
		Camera.main.fieldOfView += m_zoomAmount;
		if (Camera.main.fieldOfView < 1) {
			Camera.main.fieldOfView = 1;
		} else if (Camera.main.fieldOfView > 20) {
			Camera.main.fieldOfView = 20;
		}
	}
}
