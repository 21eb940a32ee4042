using UnityEngine;

/// <summary>
/// One shot of AnimCameraTakes: from m_seconds on, the camera sits at m_pivot with field of view
/// m_FOV.
/// </summary>
[System.Serializable]
public class CameraTake
{
	public Transform m_pivot;
	public float m_seconds;
	public float m_FOV = 60f;
}
