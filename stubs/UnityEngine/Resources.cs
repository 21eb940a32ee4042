// Stand-in for UnityEngine.Resources and TextAsset: the host's prefabs, text assets from <app>/Resources, blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> s_placeholders = new Dictionary<(string, Type), Object>();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (Engine.HasPrefab(path))
			{
				GameObject go = Engine.Prefab(path);
				if (type.IsAssignableFrom(typeof(GameObject))) return go;
				if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			}
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindFile(path);
				if (file != null) return new TextAsset { name = Path.GetFileName(path), m_bytes = File.ReadAllBytes(file) };
			}
			if (type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset) || type.IsAbstract || typeof(Component).IsAssignableFrom(type))
				return null;
			// Unity returns null for a path with no asset behind it, while here any other concrete
			// type gets a blank instance, made once per path and type and made again after it is
			// destroyed.
			if (!s_placeholders.TryGetValue((path, type), out Object asset) || !asset)
			{
				asset = (Object)Activator.CreateInstance(type);
				asset.name = Path.GetFileName(path);
				s_placeholders[(path, type)] = asset;
			}
			return asset;
		}

		public static void UnloadAsset(Object assetToUnload) { }

		static string FindFile(string path)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, name + ".*"))
				if (Path.GetFileNameWithoutExtension(f) == name) return f;
			return null;
		}

		internal static void Reset() => s_placeholders.Clear();
	}

	public class TextAsset : Object
	{
		internal byte[] m_bytes = new byte[0];

		public byte[] bytes => m_bytes;
		public string text => new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF');
		public override string ToString() => text;
	}
}
