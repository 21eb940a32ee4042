// Stand-in for UnityEngine.PlayerPrefs: kept in a JSON file in the data folder, written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly object s_lock = new object();
		static Store s_store = new Store();
		static string s_file;

		internal static void Load(string file)
		{
			lock (s_lock)
			{
				s_file = file;
				s_store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
			}
		}

		public static void Save()
		{
			lock (s_lock)
				if (s_file != null) File.WriteAllText(s_file, JsonSerializer.Serialize(s_store));
		}

		public static bool HasKey(string key)
		{
			lock (s_lock) return s_store.ints.ContainsKey(key) || s_store.floats.ContainsKey(key) || s_store.strings.ContainsKey(key);
		}

		public static int GetInt(string key, int defaultValue = 0) { lock (s_lock) return s_store.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { lock (s_lock) return s_store.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { lock (s_lock) return s_store.strings.TryGetValue(key, out string v) ? v : defaultValue; }

		/// <summary>
		/// Each set, and each delete below, rewrites the whole file at once, while Unity keeps
		/// changes in memory and writes them to disk only on Save or when the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { lock (s_lock) { Remove(key); s_store.ints[key] = value; } Save(); }
		public static void SetFloat(string key, float value) { lock (s_lock) { Remove(key); s_store.floats[key] = value; } Save(); }
		public static void SetString(string key, string value) { lock (s_lock) { Remove(key); s_store.strings[key] = value; } Save(); }

		public static void DeleteKey(string key) { lock (s_lock) Remove(key); Save(); }
		public static void DeleteAll() { lock (s_lock) s_store = new Store(); Save(); }

		static void Remove(string key)
		{
			s_store.ints.Remove(key);
			s_store.floats.Remove(key);
			s_store.strings.Remove(key);
		}
	}
}
