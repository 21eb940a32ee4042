// Stand-in for Unity's physics: box-shaped colliders, queries over them, rigidbodies stepped by velocity and gravity, contact messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public struct LayerMask
	{
		int m_Mask;

		public int value { get => m_Mask; set => m_Mask = value; }

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		// Unity's built-in layers plus the game's, deduced from its hard-coded masks:
		//  8 bombs (1<<8 "crushes only bombs"), 10 the player (1024; ControlBase.BIT_ControlPlayer), 22 stones (4195584 = 8|10|22 finds
		//  stones, bombs and the player), 20 gems (set by GridWorld), 23 "Boss": the W8 eye moves there to be hit by the player's weapons
		//  (15238913) and the electric suit (14713601) while staying out of the telefrag (6324993) and wall (6291457) masks.
		//  Unnamed here: 9 and 15 (enemies in the telefrag masks), 13 (snowballs), 16 (high walls), 19, 21 (wall-like, in 6291457).
		static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
			{ "Bomb", 8 }, { "Player", 10 }, { "Gem", 20 }, { "Stone", 22 }, { "Boss", 23 },
		};

		public static int NameToLayer(string layerName) => layerName != null && s_layers.TryGetValue(layerName, out int layer) ? layer : -1;
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		// The Rigidbody on this object or the nearest parent.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		// A plain Collider is a unit box.
		public virtual Bounds bounds => WorldBounds(transform, Vector3.zero, Vector3.one);

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			return enabled && Physics.RayBox(this, bounds, ray.origin, ray.direction.normalized, maxDistance, ref hitInfo);
		}

		// The world-aligned box around a local box (center, size) moved, scaled and turned by the transform.
		internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 scale = t.lossyScale;
			Quaternion rot = t.rotation;
			Vector3 half = Vector3.Scale(size, scale) * 0.5f;
			Vector3 ax = rot * new Vector3(half.x, 0f, 0f), ay = rot * new Vector3(0f, half.y, 0f), az = rot * new Vector3(0f, 0f, half.z);
			Vector3 extents = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(t.position + rot * Vector3.Scale(center, scale), extents * 2f);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds => WorldBounds(transform, center, size);
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
				return new Bounds(transform.position + transform.rotation * Vector3.Scale(center, s), new Vector3(2f * r, 2f * r, 2f * r));
			}
		}
	}

	// Upright along the local Y axis.
	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;

		public override Bounds bounds => WorldBounds(transform, center, new Vector3(2f * radius, Math.Max(height, 2f * radius), 2f * radius));
	}

	public class Rigidbody : Component
	{
		Vector3 m_acceleration, m_angularAcceleration;

		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool useGravity = true;
		public bool isKinematic;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public RigidbodyConstraints constraints;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: m_acceleration += force / mass; break;
				case ForceMode.Acceleration: m_acceleration += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
			}
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

		// The body is taken as a unit sphere of its mass.
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			Vector3 t = transform.rotation * torque;
			switch (mode)
			{
				case ForceMode.Force: m_angularAcceleration += t / mass; break;
				case ForceMode.Acceleration: m_angularAcceleration += t; break;
				case ForceMode.Impulse: angularVelocity += t / mass; break;
				case ForceMode.VelocityChange: angularVelocity += t; break;
			}
		}

		internal bool Frozen(int axis) => (constraints & (RigidbodyConstraints)(2 << axis)) != 0;

		internal void Integrate(float dt)
		{
			Vector3 acceleration = m_acceleration, angular = m_angularAcceleration;
			m_acceleration = m_angularAcceleration = Vector3.zero;
			if (isKinematic) return;
			Vector3 v = (velocity + (acceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt) * Mathf.Clamp01(1f - drag * dt);
			Vector3 w = (angularVelocity + angular * dt) * Mathf.Clamp01(1f - angularDrag * dt);
			for (int i = 0; i < 3; i++)
			{
				if (Frozen(i)) v[i] = 0f;
				if ((constraints & (RigidbodyConstraints)(16 << i)) != 0) w[i] = 0f;
			}
			velocity = v;
			angularVelocity = w;
			if (v.sqrMagnitude > 0f) transform.position += v * dt;
			float speed = w.magnitude;
			if (speed > 0f) transform.rotation = Quaternion.AngleAxis(speed * dt * 57.29578f, w / speed) * transform.rotation;
		}
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody => collider.attachedRigidbody;
		public GameObject gameObject => collider.gameObject;
		public Transform transform => collider.transform;
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Collider collider => m_Collider;
		public Transform transform => m_Collider != null ? m_Collider.transform : null;
		public Vector3 point;
		public Vector3 normal;
		public float distance;
	}

	public static class Physics
	{
		const int AllLayers = -1, DefaultRaycastLayers = ~(1 << 2);

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();
		// Overlapping pairs of the last fixed step, ordered by instance id, with whether the pair is a trigger contact.
		static Dictionary<(Collider, Collider), bool> s_contacts = new Dictionary<(Collider, Collider), bool>();

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore) { s_ignored.Add((collider1, collider2)); s_ignored.Add((collider2, collider1)); }
			else { s_ignored.Remove((collider1, collider2)); s_ignored.Remove((collider2, collider1)); }
		}

		// The project's layer collision matrix (set by the host): pairs of layers whose colliders pass through each other.
		static readonly HashSet<(int, int)> s_ignoredLayers = new HashSet<(int, int)>();

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) { s_ignoredLayers.Add((layer1, layer2)); s_ignoredLayers.Add((layer2, layer1)); }
			else { s_ignoredLayers.Remove((layer1, layer2)); s_ignoredLayers.Remove((layer2, layer1)); }
		}

		// Enabled colliders of active scene objects on the layers of the mask.
		static List<Collider> Live(int layerMask)
		{
			var list = new List<Collider>();
			foreach (Collider c in Engine.LiveComponents<Collider>())
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy) list.Add(c);
			return list;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			var hits = new List<Collider>();
			foreach (Collider c in Live(layerMask))
			{
				Bounds b = c.bounds;
				Vector3 min = b.center - b.extents, max = b.center + b.extents;
				float d2 = 0f;
				for (int i = 0; i < 3; i++)
				{
					float p = position[i], q = p < min[i] ? min[i] : p > max[i] ? max[i] : p;
					d2 += (p - q) * (p - q);
				}
				if (d2 <= radius * radius) hits.Add(c);
			}
			return hits.ToArray();
		}

		// The nearest collider box the ray enters within maxDistance; as in Unity, a box around the origin is not hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			Vector3 dir = direction.normalized;
			if (dir.sqrMagnitude == 0f) return false;
			bool found = false;
			foreach (Collider c in Live(layerMask))
				if (RayBox(c, c.bounds, origin, dir, found ? hitInfo.distance : maxDistance, ref hitInfo)) found = true;
			return found;
		}

		internal static bool RayBox(Collider c, Bounds b, Vector3 origin, Vector3 dir, float maxDistance, ref RaycastHit hit)
		{
			Vector3 min = b.center - b.extents, max = b.center + b.extents;
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			int axis = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dir[i]) < 1e-8f)
				{
					if (origin[i] < min[i] || origin[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > enter) { enter = t1; axis = i; }
				if (t2 < exit) exit = t2;
				if (enter > exit) return false;
			}
			if (enter < 0f || enter > maxDistance) return false;
			Vector3 normal = Vector3.zero;
			normal[axis] = dir[axis] > 0f ? -1f : 1f;
			hit = new RaycastHit { m_Collider = c, point = origin + dir * enter, normal = normal, distance = enter };
			return true;
		}

		static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

		static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

		// Called by the frame loop after FixedUpdate: moves the rigidbodies, then reports the overlaps as Unity's contact messages.
		// A trigger contact needs a Rigidbody on one side, a collision a non-kinematic one; solid overlaps are pushed apart along
		// the axis of least overlap so bodies rest on what they land on.
		internal static void InternalFixedStep(float dt)
		{
			foreach (Rigidbody rb in new List<Rigidbody>(Engine.LiveComponents<Rigidbody>()))
				if (rb.gameObject.activeInHierarchy) rb.Integrate(dt);

			List<Collider> cols = Live(AllLayers);
			var live = new HashSet<Collider>(cols);
			Bounds[] bounds = cols.ConvertAll(c => c.bounds).ToArray();
			Rigidbody[] bodies = cols.ConvertAll(c => c.attachedRigidbody).ToArray();
			var now = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < cols.Count; i++)
			{
				for (int j = i + 1; j < cols.Count; j++)
				{
					Rigidbody ri = bodies[i], rj = bodies[j];
					if ((ri == null && rj == null) || ReferenceEquals(ri, rj)) continue;
					bool trigger = cols[i].isTrigger || cols[j].isTrigger;
					if (!trigger && !Dynamic(ri) && !Dynamic(rj)) continue;
					if (!Overlap(bounds[i], bounds[j]) || s_ignored.Contains((cols[i], cols[j])) || s_ignoredLayers.Contains((cols[i].gameObject.layer, cols[j].gameObject.layer))) continue;
					now[Key(cols[i], cols[j])] = trigger;
					if (!trigger) Separate(bounds[i], ri, bounds[j], rj);
				}
			}

			var events = new List<((Collider, Collider) pair, bool trigger, string what)>();
			foreach (var contact in now) events.Add((contact.Key, contact.Value, s_contacts.ContainsKey(contact.Key) ? "Stay" : "Enter"));
			foreach (var contact in s_contacts)
				if (!now.ContainsKey(contact.Key) && live.Contains(contact.Key.Item1) && live.Contains(contact.Key.Item2))
					events.Add((contact.Key, contact.Value, "Exit"));
			s_contacts = now;

			foreach (var e in events)
			{
				Send(e.pair.Item1, e.pair.Item2, e.trigger, e.what);
				Send(e.pair.Item2, e.pair.Item1, e.trigger, e.what);
			}
		}

		static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 d = a.center - b.center, e = a.extents + b.extents;
			return Math.Abs(d.x) < e.x && Math.Abs(d.y) < e.y && Math.Abs(d.z) < e.z;
		}

		static void Separate(Bounds a, Rigidbody ra, Bounds b, Rigidbody rb)
		{
			Vector3 d = b.center - a.center, e = a.extents + b.extents;
			int axis = 0;
			for (int i = 1; i < 3; i++) if (e[i] - Math.Abs(d[i]) < e[axis] - Math.Abs(d[axis])) axis = i;
			float depth = e[axis] - Math.Abs(d[axis]), side = d[axis] >= 0f ? 1f : -1f;
			bool da = Dynamic(ra), db = Dynamic(rb);
			float share = da && db ? 0.5f : 1f;
			if (da) Push(ra, axis, -side * depth * share);
			if (db) Push(rb, axis, side * depth * share);
		}

		static void Push(Rigidbody body, int axis, float amount)
		{
			if (body.Frozen(axis)) return;
			Vector3 p = body.transform.position;
			p[axis] += amount;
			body.transform.position = p;
			Vector3 v = body.velocity;
			if (v[axis] * amount < 0f) { v[axis] = 0f; body.velocity = v; }
		}

		// To the collider's object and, when it is elsewhere, to its Rigidbody's object; whoever was destroyed meanwhile is skipped.
		static void Send(Collider self, Collider other, bool trigger, string what)
		{
			if (self == null || other == null) return;
			object arg = trigger ? other : new Collision { collider = other };
			string message = (trigger ? "OnTrigger" : "OnCollision") + what;
			self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && self != null && rb.gameObject != self.gameObject)
				rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
