// Stand-in for UnityEngine.MonoBehaviour: life-cycle messages found by reflection, coroutines, SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_live; // m_live: OnEnable called and no OnDisable since
		Messages.TypeMessages m_info;
		internal Messages.TypeMessages Info => m_info ??= Messages.For(GetType());

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_gameObject == null || !m_gameObject.activeInHierarchy || m_destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			Engine.s_coroutines.Add(co);
			co.Advance();
			return co;
		}

		internal void AwakeAndEnable()
		{
			if (!m_awoken)
			{
				m_awoken = true;
				Messages.Call(this, Info.Awake);
			}
			if (m_enabled && !m_live && !m_destroyed && m_gameObject.activeInHierarchy)
			{
				m_live = true;
				Messages.Call(this, Info.OnEnable);
			}
		}

		internal void Disable()
		{
			if (!m_live) return;
			m_live = false;
			Messages.Call(this, Info.OnDisable);
		}

		internal void EnabledChanged()
		{
			if (!m_awoken || m_destroyed || m_gameObject == null || m_gameObject.m_isAsset || !m_gameObject.activeInHierarchy) return;
			if (m_enabled) AwakeAndEnable(); else Disable();
		}
	}

	public sealed class Coroutine
	{
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal readonly MonoBehaviour m_owner;
		internal object m_wait;
		internal bool m_done;
		internal int m_frame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_stack.Push(routine);
		}

		internal bool Ready => m_wait switch
		{
			WWW w => w.WaitDone(),
			AsyncOperation op => op.isDone,
			Coroutine c => c.m_done,
			_ => true,
		};

		// Runs the routine up to its next yield; a yielded IEnumerator runs nested.
		internal void Advance()
		{
			m_frame = Time.frameCount;
			m_wait = null;
			while (m_stack.Count > 0 && !m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); break; }
				if (!moved) { m_stack.Pop(); continue; }
				if (top.Current is IEnumerator nested) { m_stack.Push(nested); continue; }
				m_wait = top.Current;
				return;
			}
			m_done = true;
		}
	}

	// Message lookup by reflection: any access, most derived implementation, cached per type.
	internal static class Messages
	{
		internal sealed class TypeMessages
		{
			public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
		}

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, TypeMessages> s_types = new Dictionary<Type, TypeMessages>();
		static readonly Dictionary<(Type, string), MethodInfo[]> s_named = new Dictionary<(Type, string), MethodInfo[]>();

		internal static TypeMessages For(Type type)
		{
			if (!s_types.TryGetValue(type, out TypeMessages m))
				s_types[type] = m = new TypeMessages
				{
					Awake = NoArg(type, "Awake"), OnEnable = NoArg(type, "OnEnable"), Start = NoArg(type, "Start"),
					Update = NoArg(type, "Update"), FixedUpdate = NoArg(type, "FixedUpdate"), LateUpdate = NoArg(type, "LateUpdate"),
					OnDisable = NoArg(type, "OnDisable"), OnDestroy = NoArg(type, "OnDestroy"),
				};
			return m;
		}

		static MethodInfo NoArg(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}

		// The methods called name with 0 or 1 parameter, most derived first, one per signature.
		static MethodInfo[] Named(Type type, string name)
		{
			if (s_named.TryGetValue((type, name), out MethodInfo[] found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] p = m.GetParameters();
					if (p.Length > 1) continue;
					if (!list.Exists(x => x.GetParameters().Length == p.Length && (p.Length == 0 || x.GetParameters()[0].ParameterType == p[0].ParameterType)))
						list.Add(m);
				}
			return s_named[(type, name)] = list.ToArray();
		}

		internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args = null)
		{
			if (m == null) return;
			try
			{
				object r = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
				// Any method run here that returns an IEnumerator becomes a coroutine, Awake and
				// OnEnable included; Unity runs only some messages, such as Start, as coroutines.
				if (r is IEnumerator routine && mb.m_gameObject.activeInHierarchy) mb.StartCoroutine(routine);
			}
			catch (Exception e) { Debug.LogException(e); }
		}

		// Calls name on every MonoBehaviour of go that has it; true if any had it.
		internal static bool Send(GameObject go, string name, object value, bool hasValue)
		{
			bool handled = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
				MethodInfo[] candidates = Named(mb.GetType(), name);
				MethodInfo pick = null;
				if (hasValue)
					pick = Array.Find(candidates, m => m.GetParameters().Length == 1 && Accepts(m.GetParameters()[0].ParameterType, value));
				pick ??= Array.Find(candidates, m => m.GetParameters().Length == 0) ?? Array.Find(candidates, m => true);
				if (pick == null) continue;
				handled = true;
				object[] args = null;
				if (pick.GetParameters().Length == 1)
				{
					ParameterInfo p = pick.GetParameters()[0];
					Type pt = p.ParameterType;
					args = new[] { hasValue && Accepts(pt, value) ? value : p.HasDefaultValue ? p.DefaultValue : pt.IsValueType ? Activator.CreateInstance(pt) : null };
				}
				Call(mb, pick, args);
			}
			return handled;
		}

		static bool Accepts(Type t, object value) => value == null ? !t.IsValueType || Nullable.GetUnderlyingType(t) != null : t.IsInstanceOfType(value);
	}
}
