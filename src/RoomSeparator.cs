/*
 * Holds a world position; the constructor leaves both delta fields at zero.
 */
using UnityEngine;

public class RoomSeparator
{
    public Vector3 m_worldPos;
	public int m_deltaLines;
	public int m_deltaZoom;

	public RoomSeparator(Vector3 worldPos)
    {
        m_worldPos = worldPos;
    }
}
