// Stand-in for UnityEngine.Transform: hierarchy and local/world pose.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		protected Transform() { }

		public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
		public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
		public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

		public Vector3 position
		{
			get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
			set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
			set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}

		/// <summary>
		/// Scales are multiplied per axis here and parent rotations are ignored, while Unity
		/// derives this from the full matrix, so a turned parent with uneven scale gives other
		/// values.
		/// </summary>
		public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

		// A point in this transform's local space to world space, and back.
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent == null ? v : m_parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null) p = m_parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
			return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
		}

		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public Transform parent
		{
			get => m_parent;
			set
			{
				Transform p = Alive(value) ? value : null;
				if (ReferenceEquals(p, m_parent)) return;
				for (Transform t = p; t != null; t = t.m_parent)
					if (t == this) { Debug.LogError("Can't make a transform a child of itself or of its own child."); return; }
				Vector3 wp = position, ws = lossyScale;
				Quaternion wr = rotation;
				bool wasActive = m_gameObject.activeInHierarchy;
				m_parent?.m_children.Remove(this);
				m_parent = p;
				p?.m_children.Add(this);
				position = wp;
				rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				// The same per-axis division sets the local scale, so it holds Unity's result only
				// while the parents are not turned or are scaled evenly.
				m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				bool nowActive = m_gameObject.activeInHierarchy;
				if (nowActive && !wasActive) m_gameObject.Activate();
				else if (wasActive && !nowActive) m_gameObject.Deactivate();
			}
		}

		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];
		public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

		// Finds a child by name, or a descendant by path "a/b/c" (inactive ones included).
		public Transform Find(string name)
		{
			Transform cur = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in cur.m_children)
					if (!c.m_destroyed && c.m_gameObject.m_name == part) { next = c; break; }
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}

		public Transform FindChild(string name) => Find(name);

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
		}

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);
		public void Translate(Vector3 translation, Space relativeTo) =>
			position += relativeTo == Space.World ? translation : rotation * translation;

		public void Rotate(Vector3 eulerAngles) => m_localRotation = m_localRotation * Quaternion.Euler(eulerAngles);
	}
}
