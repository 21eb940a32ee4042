// Stand-in for UnityEngine.Object: instance ids, fake null for destroyed objects, Instantiate (deep clone), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal int m_instanceId;
		internal bool m_destroyed;
		internal string m_name = "";

		public Object() { m_instanceId = Interlocked.Increment(ref s_nextId); }

		public string name
		{
			get => this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name;
			set { if (this is Component c && c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
		}

		public int GetInstanceID() => m_instanceId;
		public override int GetHashCode() => m_instanceId;
		public override bool Equals(object other) { Object o = other as Object; return (o != null || other == null) && this == o; }
		public override string ToString() => name + " (" + GetType().FullName + ")";

		internal static bool Alive(Object o) => (object)o != null && !o.m_destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b)
		{
			bool la = Alive(a), lb = Alive(b);
			return la && lb ? ReferenceEquals(a, b) : la == lb;
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static Object Instantiate(Object original) => Clone(original, false, default, default);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, false, default, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, true, position, rotation);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!Alive(obj)) return;
			if (IsAsset(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
			Engine.s_destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_time + t));
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!Alive(obj)) return;
			if (IsAsset(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
			DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.m_gameObject;
			if (go == null) return;
			if (go.m_transform.m_parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.m_dontDestroy = true;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				foreach (GameObject go in Engine.s_gameObjects)
					if (!go.m_destroyed && go.activeInHierarchy) found.Add(go);
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				foreach (Component c in Engine.Live(type))
					if (c.m_gameObject.activeInHierarchy) found.Add(c);
			}
			// Types that are neither GameObject nor a kind of Component give an empty array here;
			// Unity also finds other loaded objects, such as ScriptableObjects.
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		static bool IsAsset(Object o) => (o as GameObject ?? (o as Component)?.m_gameObject)?.m_isAsset == true && Engine.s_assetMode == 0;

		// ---- destruction ----

		internal static void DestroyNow(Object obj)
		{
			if (!Alive(obj)) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) go.Deactivate();
				go.CallOnDestroy();
				go.m_transform.m_parent?.m_children.Remove(go.m_transform);
				go.m_transform.m_parent = null;
				go.MarkDestroyed();
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					mb.Disable();
					Engine.StopCoroutines(mb);
					if (mb.m_awoken) Messages.Call(mb, mb.Info.OnDestroy);
				}
				c.m_destroyed = true;
				c.m_gameObject.m_components.Remove(c);
				Engine.s_dirty = true;
			}
			else
				obj.m_destroyed = true;
		}

		// ---- Instantiate: deep clone of the hierarchy, references inside it remapped to the clone ----

		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.m_gameObject;
			if (src == null)
			{
				// A shallow copy, so reference fields such as lists stay shared with the original;
				// Unity's Instantiate of a ScriptableObject copies its serialized data instead.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_instanceId = Interlocked.Increment(ref s_nextId);
				copy.m_name = original.m_name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root;
			Engine.s_suspend++;
			try
			{
				root = CloneTree(src, null, map);
				var pairs = new List<KeyValuePair<object, object>>(map);
				foreach (var kv in pairs)
					if (kv.Key is Component sc && !(sc is Transform))
						CopyFields(sc, (Component)kv.Value, map);
			}
			finally { Engine.s_suspend--; }
			root.m_name = src.m_name + "(Clone)";
			if (place) { root.m_transform.m_localPosition = position; root.m_transform.m_localRotation = rotation; }
			root.Activate();
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.m_name) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
			go.m_activeSelf = src.m_activeSelf;
			Transform st = src.m_transform, t = go.m_transform;
			map[src] = go;
			map[st] = t;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
			foreach (Component c in src.m_components.ToArray())
				if (!(c is Transform) && !c.m_destroyed)
					map[c] = Engine.AddComponent(go, c.GetType());
			foreach (Transform child in st.m_children.ToArray())
				CloneTree(child.m_gameObject, t, map);
			return go;
		}

		static FieldInfo[] FieldsOf(Type t)
		{
			if (!s_fields.TryGetValue(t, out FieldInfo[] f))
				s_fields[t] = f = Array.FindAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly), x => !x.IsLiteral);
			return f;
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			// Every declared instance field of the component's own classes is copied, private and
			// [NonSerialized] ones included; Unity's Instantiate carries over only serialized
			// fields and leaves the rest at the clone's initial values.
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != null; t = t.BaseType)
				foreach (FieldInfo f in FieldsOf(t))
					f.SetValue(dst, CopyValue(f.GetValue(src), f.GetValue(dst), map));
			if (src is Behaviour sb) ((Behaviour)dst).m_enabled = sb.m_enabled;
		}

		// Objects inside the clone are remapped, others shared; arrays, lists and dictionaries are copied; plain
		// [Serializable] classes and the engine's own data classes are deep copied; other references keep the
		// clone's own initial value when it has one (like Unity, which does not serialize them).
		static object CopyValue(object v, object current, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (map.TryGetValue(v, out object mapped)) return mapped;
			Type vt = v.GetType();
			if (v is Object || v is string || vt.IsValueType) return v;
			if (v is Delegate) return current;
			if (v is Array a)
			{
				Array na = (Array)a.Clone();
				map[v] = na;
				if (a.Rank == 1 && !vt.GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), null, map), i);
				return na;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(vt);
				map[v] = nl;
				foreach (object x in (IList)v) nl.Add(CopyValue(x, null, map));
				return nl;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var nd = (IDictionary)Activator.CreateInstance(vt, vt.GetProperty("Comparer").GetValue(v));
				map[v] = nd;
				foreach (DictionaryEntry e in (IDictionary)v) nd[CopyValue(e.Key, null, map)] = CopyValue(e.Value, null, map);
				return nd;
			}
			if (vt.Assembly == typeof(Object).Assembly || (vt.IsSerializable && vt.Assembly != typeof(object).Assembly))
			{
				object n = RuntimeHelpers.GetUninitializedObject(vt);
				map[v] = n;
				for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in FieldsOf(t))
						f.SetValue(n, CopyValue(f.GetValue(v), null, map));
				return n;
			}
			return current ?? v;
		}
	}
}
