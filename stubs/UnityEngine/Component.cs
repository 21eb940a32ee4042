// Stand-in for UnityEngine.Component and UnityEngine.Behaviour.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal static GameObject s_attaching;
		internal GameObject m_gameObject;

		/// <summary>
		/// Binds to the GameObject that Engine.AddComponent is attaching; one made with new
		/// elsewhere gets none, so transform gives null and the forwarding members throw
		/// NullReferenceException.
		/// </summary>
		public Component() { m_gameObject = s_attaching; }

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.m_transform;
		public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }

		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
		public Component GetComponent(string type) => m_gameObject.GetComponent(type);
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);

		public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_gameObject.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName) => m_gameObject.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object parameter) => m_gameObject.BroadcastMessage(methodName, parameter);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => m_gameObject.BroadcastMessage(methodName, parameter, options);
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour mb) mb.EnabledChanged();
			}
		}
	}
}
