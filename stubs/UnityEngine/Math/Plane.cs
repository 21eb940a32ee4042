// Stand-in for UnityEngine.Plane.
using System;

namespace UnityEngine
{
	public struct Plane
	{
		Vector3 m_normal;
		float m_distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { m_normal = inNormal.normalized; m_distance = -Vector3.Dot(m_normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { m_normal = inNormal.normalized; m_distance = d; }

		public Vector3 normal { get => m_normal; set => m_normal = value; }
		public float distance { get => m_distance; set => m_distance = value; }

		public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_normal, point) + m_distance;

		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_normal);
			float ndot = -Vector3.Dot(ray.origin, m_normal) - m_distance;
			if (Math.Abs(vdot) < 1e-6f) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}

		public override string ToString() => $"(normal:{m_normal}, distance:{m_distance:F1})";
	}
}
