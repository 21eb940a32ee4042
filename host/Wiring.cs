// What a scene file does for the host's scenes: named object trees, inspector fields wired to blank stand-ins, buttons for handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Wiring
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
	static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

	// The component type (game, engine or NGUI) with this class name.
	public static Type TypeNamed(string name)
	{
		if (s_types.Count == 0)
			foreach (Type t in typeof(GameObject).Assembly.GetTypes().Concat(typeof(UIManagerMain).Assembly.GetTypes()))
				if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) s_types.TryAdd(t.Name, t);
		return s_types.TryGetValue(name, out Type type) ? type : throw new ArgumentException("No component type " + name);
	}

	public static Component Add(GameObject go, Type type)
	{
		if (type.IsAbstract) type = type.Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract);
		Component c = (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
		// NGUI's buttons and checkboxes take their clicks through a collider.
		if ((c is UIButton || c is UICheckbox || c is UIButtonMessage) && go.GetComponent<Collider>() == null) go.AddComponent<BoxCollider>();
		return c;
	}

	// The component of this type on go, added when missing; a new game component gets its own fields wired (Fill).
	public static Component Need(GameObject go, Type type, int depth = 0, params (string field, int length)[] lengths)
	{
		if (type == typeof(Transform)) return go.transform;
		Component c = go.GetComponent(type);
		if (c != null) return c;
		c = Add(go, type);
		if (depth < 3 && IsGame(type)) Fields(c, type, go.transform, go.transform, depth + 1, lengths);
		return c;
	}

	public static GameObject Child(Transform parent, string name, params Type[] components)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		foreach (Type t in components) Need(go, t);
		return go;
	}

	// The descendant of root (itself included, inactive ones too) with this name, or null.
	public static Transform Find(Transform root, string name)
	{
		if (root.name == name) return root;
		foreach (Transform c in root)
		{
			Transform found = Find(c, name);
			if (found != null) return found;
		}
		return null;
	}

	// Builds named objects under parent from a spec such as "-Screen:UIPanel+FadeUI{Title:UILabel, Button:UIButton}":
	// nodes separated by commas, children in braces, components after ':' joined by '+', a leading '-' starts the object
	// inactive. A node that already exists under parent is reused.
	public static Transform Tree(Transform parent, string spec)
	{
		int i = 0;
		Nodes(parent, spec, ref i);
		return parent;
	}

	static void Nodes(Transform parent, string spec, ref int i)
	{
		while (i < spec.Length && spec[i] != '}')
		{
			int start = i;
			while (i < spec.Length && ",{}".IndexOf(spec[i]) < 0) i++;
			string node = spec.Substring(start, i - start).Trim();
			GameObject go = null;
			string[] parts = node.TrimStart('-').Split(':');
			if (node.Length > 0)
			{
				string name = parts[0].Trim();
				go = parent.Find(name)?.gameObject ?? Child(parent, name);
			}
			if (i < spec.Length && spec[i] == '{')
			{
				i++;
				Nodes(go.transform, spec, ref i);
				i++;
			}
			// Components come after the children, so the fields they wire find the children named after them.
			if (parts.Length > 1)
				foreach (string t in parts[1].Split('+')) Need(go, TypeNamed(t.Trim()));
			if (node.StartsWith("-")) go.SetActive(false);
			if (i < spec.Length && spec[i] == ',') i++;
		}
	}

	// Wires every still-null inspector field of c (public or [SerializeField], not [HideInInspector]) the way a scene
	// file leaves it: a component or GameObject field gets the descendant named after the field, else a new child of
	// that name, carrying the component; art (textures, clips, materials) gets a blank placeholder; an array of those
	// gets elements named m_field0, m_field1... (as many as `lengths` says, else as many numbered descendants exist, at
	// least 1); other arrays, lists and strings are empty rather than null, as Unity's serializer leaves them, and a
	// [Serializable] class gets an instance whose fields are wired under a child of its name.
	public static T Fill<T>(T c, params (string field, int length)[] lengths) where T : Component => FillUnder(c, c.transform, lengths);

	// Fill, with the new children made under `under` (the descendants of c are still searched first).
	public static T FillUnder<T>(T c, Transform under, params (string field, int length)[] lengths) where T : Component
	{
		Fields(c, c.GetType(), c.transform, under, 0, lengths);
		return c;
	}

	static void Fields(object target, Type type, Transform root, Transform under, int depth, (string field, int length)[] lengths)
	{
		for (Type t = type; t != null && IsGame(t); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Members))
			{
				if (f.IsStatic || f.IsInitOnly || f.IsLiteral || !Serialized(f)) continue;
				Type ft = f.FieldType;
				object value = f.GetValue(target);
				bool group = ft.IsClass && !IsObject(ft) && ft.GetConstructor(Type.EmptyTypes) != null
					&& (ft.IsDefined(typeof(SerializableAttribute), false) || ft.Namespace == "UnityEngine");
				if (value != null && !(group && IsGame(ft))) continue;
				if (ft.IsArray)
				{
					Type et = ft.GetElementType();
					int n = 0;
					if (lengths.Any(l => l.field == f.Name)) n = lengths.First(l => l.field == f.Name).length;
					else if (IsObject(et)) while (n == 0 || Find(root, f.Name + n) != null) n++;
					Array a = Array.CreateInstance(et, IsObject(et) ? n : 0);
					for (int k = 0; k < a.Length; k++) a.SetValue(Make(root, under, f.Name + k, et, depth, lengths), k);
					f.SetValue(target, a);
				}
				else if (IsObject(ft)) f.SetValue(target, Make(root, under, f.Name, ft, depth, lengths));
				else if (ft == typeof(string)) f.SetValue(target, "");
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
				else if (group && depth < 3)
				{
					f.SetValue(target, value ??= Activator.CreateInstance(ft));
					if (!IsGame(ft)) continue;
					Transform node = Find(root, f.Name) ?? Child(under, f.Name).transform;
					Fields(value, ft, node, node, depth + 1, lengths);
				}
			}
	}

	// The descendant of root named after the field, else (for a game component) the one on root's object itself, else
	// a new child of `under`; for art, a blank placeholder (null when the type has no public parameterless constructor).
	static object Make(Transform root, Transform under, string name, Type type, int depth, (string, int)[] lengths)
	{
		if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
		{
			GameObject go = Find(root, name)?.gameObject;
			if (go == null && IsGame(type) && root.GetComponent(type) != null) return root.GetComponent(type);
			go ??= Child(under, name);
			return type == typeof(GameObject) ? go : Need(go, type, depth, lengths);
		}
		if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
		var art = (UnityEngine.Object)Activator.CreateInstance(type);
		art.name = name;
		return art;
	}

	// NGUI's UILocalize with its key on each label "path:Key" below root (a path), the text a scene file gives a label.
	public static void Localize(Transform root, params string[] labels)
	{
		foreach (string l in labels)
			((UILocalize)Need(root.Find(l.Split(':')[0]).gameObject, typeof(UILocalize))).key = l.Split(':')[1];
	}

	static bool IsObject(Type t) => typeof(UnityEngine.Object).IsAssignableFrom(t);

	static bool IsGame(Type t) => t.Assembly == typeof(UIManagerMain).Assembly;

	static bool Serialized(FieldInfo f) =>
		(f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField"))
		&& !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(HideInInspector));

	// For every handler Button*() or Button*(GameObject) of c's class and its bases: a UIButtonMessage that calls it on c's
	// object, on every descendant of parent named after it (the scene's buttons, inside what the game shows and hides for
	// them). A handler with no such node goes to the inactive holder "Unplaced" below parent, which no screen shows.
	// Handlers that already have a button under c's object or parent are skipped.
	public static void Buttons(Component c, Transform parent)
	{
		var wired = new HashSet<string>(c.GetComponentsInChildren<UIButtonMessage>(true).Concat(parent.GetComponentsInChildren<UIButtonMessage>(true))
			.Where(b => b.target == c.gameObject).Select(b => b.functionName));
		ILookup<string, Transform> named = parent.GetComponentsInChildren<Transform>(true).ToLookup(n => n.name);
		for (Type t = c.GetType(); t != null && IsGame(t); t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(Members))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (!m.Name.StartsWith("Button") || ps.Length > 1 || (ps.Length == 1 && ps[0].ParameterType != typeof(GameObject)) || !wired.Add(m.Name))
					continue;
				List<Transform> nodes = named[m.Name].ToList();
				if (nodes.Count == 0)
				{
					Transform holder = parent.Find("Unplaced") ?? Child(parent, "Unplaced").transform;
					holder.gameObject.SetActive(false);
					nodes.Add(Child(holder, m.Name).transform);
				}
				foreach (Transform node in nodes)
				{
					UIButtonMessage bm = node.GetComponent<UIButtonMessage>() ?? (UIButtonMessage)Add(node.gameObject, typeof(UIButtonMessage));
					bm.target = c.gameObject;
					bm.functionName = m.Name;
				}
			}
	}
}
