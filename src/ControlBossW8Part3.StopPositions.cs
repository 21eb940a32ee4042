using UnityEngine;

/// <summary>
/// Second half of ControlBossW8Part3: the stop positions where the eye may open its guard.
/// </summary>
partial class ControlBossW8Part3
{
    /// <summary>
    /// Finds the stop position nearest the eye (columns measured the short way round the 8-unit
    /// wrap) and returns true when it lies within tolerance.
    /// </summary>
    bool getNearestStopPos(float tolerance, out GridPos pos)
    {
        pos = m_startPosition;
        if (m_stopPositions == null || m_eye == null)
            return false;

        float best = float.MaxValue;
        Vector3 eye = m_eye.transform.position;
        foreach (GridPos stop in m_stopPositions)
        {
            Vector3 p = stop.GridToVector3();
            float dx = Mathf.Abs(eye.x - p.x);
            dx = Mathf.Min(dx, Mathf.Abs(8.0f - dx));
            float dist = new Vector2(dx, eye.y - p.y).magnitude;
            if (dist < best)
            {
                best = dist;
                pos = stop;
            }
        }

        return best <= tolerance;
    }
}
