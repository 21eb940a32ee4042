using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

// The tests run many games in one process; each GameRun starts as a new process would: every static field of the game
// and its stand-ins is put back to the value it had before the first run (a .NET static initializer runs only once).
static class FreshProcess
{
	static List<(FieldInfo field, object value)> s_snapshot;

	public static void Snapshot()
	{
		var asms = new[] { typeof(g_SaveData).Assembly, typeof(UnityEngine.Engine).Assembly };
		// Each class constructor is forced to run first so the fields hold their initialized
		// values. Generic type definitions are skipped because their statics exist only per
		// constructed type. Constants have no storage to set.
		var fields = asms.SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition)
			.SelectMany(t => { RuntimeHelpers.RunClassConstructor(t.TypeHandle); return t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); })
			.Where(f => !f.IsLiteral && !f.FieldType.IsPointer);
		s_snapshot = fields.Select(f => (f, Copy(f.GetValue(null), new Dictionary<object, object>(ReferenceEqualityComparer.Instance)))).ToList();
	}

	public static void Restore()
	{
		// One map serves the whole pass, so an object reached from several snapshot values is
		// copied once and stays shared among them.
		var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		foreach (var (field, value) in s_snapshot)
		{
			object copy = Copy(value, seen);
			// A readonly field can't be reassigned, so its current array, list or dictionary is
			// refilled in place from the copy; a readonly field of any other kind keeps its
			// present value.
			if (!field.IsInitOnly) field.SetValue(null, copy);
			else if (field.GetValue(null) is Array arr && copy is Array c) Array.Copy(c, arr, arr.Length);
			else if (field.GetValue(null) is IList list && copy is IList l) { list.Clear(); foreach (object o in l) list.Add(o); }
			else if (field.GetValue(null) is IDictionary dict && copy is IDictionary d) { dict.Clear(); foreach (DictionaryEntry e in d) dict[e.Key] = e.Value; }
		}
	}

	// Collections and the game's own data objects are copied; anything else is shared.
	static object Copy(object v, Dictionary<object, object> seen)
	{
		if (v == null || v is string || v is Delegate || v is UnityEngine.Object) return v;
		Type t = v.GetType();
		if (t.IsPrimitive || t.IsEnum) return v;
		if (seen.TryGetValue(v, out object done)) return done;
		if (v is Array a)
		{
			var arr = (Array)a.Clone();
			seen[v] = arr;
			// Clone already copied value-type elements; reference elements are copied one by one.
			if (!t.GetElementType().IsValueType) for (int i = 0; i < arr.Length; i++) arr.SetValue(Copy(a.GetValue(i), seen), i);
			return arr;
		}
		bool own = t.Assembly == typeof(g_SaveData).Assembly;
		if (t.IsGenericType && (v is IList || v is IDictionary || t.GetGenericTypeDefinition() == typeof(HashSet<>)) || v is ArrayList || v is Hashtable)
		{
			object c = Activator.CreateInstance(t);
			seen[v] = c;
			if (v is IDictionary d) foreach (DictionaryEntry e in d) ((IDictionary)c)[Copy(e.Key, seen)] = Copy(e.Value, seen);
			else if (v is IList l) foreach (object o in l) ((IList)c).Add(Copy(o, seen));
			else foreach (object o in (IEnumerable)v) t.GetMethod("Add").Invoke(c, new[] { Copy(o, seen) });
			return c;
		}
		// Structs and objects from outside the game's assembly are shared as they are, not copied.
		if (!own || t.IsValueType) return v;
		// No constructor runs. The clone is put in seen before its fields are copied, so a
		// reference cycle back to it stops there.
		object clone = RuntimeHelpers.GetUninitializedObject(t);
		seen[v] = clone;
		for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
			foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				f.SetValue(clone, Copy(f.GetValue(v), seen));
		return clone;
	}
}
