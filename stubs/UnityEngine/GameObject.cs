// Stand-in for UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable), messages, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true, m_isAsset, m_dontDestroy;

		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
		/// in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool isStatic { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			m_name = name;
			m_isAsset = Engine.s_assetMode > 0;
			if (!m_isAsset) Engine.s_gameObjects.Add(this);
			m_transform = (Transform)Engine.AddComponent(this, typeof(Transform));
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;

		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (m_destroyed || was == activeInHierarchy) return;
			if (value) Activate(); else Deactivate();
		}

		// ---- components ----

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (c is T t) return t;
			return default;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
				for (Type t = c.GetType(); t != null; t = t.BaseType)
					if (t.Name == type) return c;
			return null;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy) return default;
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in m_transform.m_children)
			{
				found = child.m_gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			if (includeInactive || activeInHierarchy) Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			foreach (Component c in m_components)
				if (c is T t) list.Add(t);
			foreach (Transform child in m_transform.m_children)
				if (includeInactive || child.m_gameObject.m_activeSelf) child.m_gameObject.Collect(list, includeInactive);
		}

		public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));

		// ---- messages ----

		public void SendMessage(string methodName) => Send(methodName, null, false, SendMessageOptions.RequireReceiver, false);
		public void SendMessage(string methodName, object value) => Send(methodName, value, true, SendMessageOptions.RequireReceiver, false);
		public void SendMessage(string methodName, SendMessageOptions options) => Send(methodName, null, false, options, false);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => Send(methodName, value, true, options, false);
		public void BroadcastMessage(string methodName) => Send(methodName, null, false, SendMessageOptions.RequireReceiver, true);
		public void BroadcastMessage(string methodName, object parameter) => Send(methodName, parameter, true, SendMessageOptions.RequireReceiver, true);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => Send(methodName, null, false, options, true);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Send(methodName, parameter, true, options, true);

		void Send(string methodName, object value, bool hasValue, SendMessageOptions options, bool broadcast)
		{
			bool handled = broadcast ? Broadcast(methodName, value, hasValue) : Messages.Send(this, methodName, value, hasValue);
			if (!handled && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		bool Broadcast(string methodName, object value, bool hasValue)
		{
			bool handled = Messages.Send(this, methodName, value, hasValue);
			foreach (Transform child in m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf && !child.m_destroyed)
					handled |= child.m_gameObject.Broadcast(methodName, value, hasValue);
			return handled;
		}

		// ---- Find (active scene objects only; a name or a path "a/b/c") ----

		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/', 2);
			var all = Engine.s_gameObjects;
			for (int i = 0; i < all.Count; i++)
			{
				GameObject go = all[i];
				if (go.m_destroyed || go.m_name != parts[0] || (rooted && go.m_transform.m_parent != null) || !go.activeInHierarchy) continue;
				Transform t = parts.Length == 1 ? go.m_transform : go.m_transform.Find(parts[1]);
				if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
			}
			return null;
		}

		// ---- life cycle ----

		internal void Activate()
		{
			if (m_isAsset || Engine.s_suspend > 0 || m_destroyed || !activeInHierarchy) return;
			ActivateTree();
		}

		void ActivateTree()
		{
			if (m_destroyed) return;
			foreach (Component c in m_components.ToArray())
			{
				if (!activeInHierarchy) return;
				if (c is MonoBehaviour mb && !mb.m_destroyed) mb.AwakeAndEnable();
			}
			foreach (Transform child in m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf && activeInHierarchy) child.m_gameObject.ActivateTree();
		}

		internal void Deactivate()
		{
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb)
				{
					Engine.StopCoroutines(mb);
					mb.Disable();
				}
			foreach (Transform child in m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf) child.m_gameObject.Deactivate();
		}

		internal void CallOnDestroy()
		{
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_destroyed)
				{
					Engine.StopCoroutines(mb);
					if (mb.m_awoken) Messages.Call(mb, mb.Info.OnDestroy);
				}
			foreach (Transform child in m_transform.m_children.ToArray())
				child.m_gameObject.CallOnDestroy();
		}

		internal void MarkDestroyed()
		{
			m_destroyed = true;
			foreach (Component c in m_components) c.m_destroyed = true;
			foreach (Transform child in m_transform.m_children) child.m_gameObject.MarkDestroyed();
			Engine.s_dirty = true;
		}
	}
}
