// The host-facing side of the engine stand-in: scenes, prefabs, the frame loop and input feeding.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly Dictionary<Type, List<Component>> s_byType = new Dictionary<Type, List<Component>>();
		static readonly Dictionary<Type, List<Component>[]> s_matches = new Dictionary<Type, List<Component>[]>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
		internal static readonly List<AsyncOperation> s_asyncOps = new List<AsyncOperation>();
		static readonly Dictionary<int, Action> s_scenes = new Dictionary<int, Action>();
		static readonly Dictionary<string, Func<GameObject>> s_prefabBuilders = new Dictionary<string, Func<GameObject>>();
		static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
		internal static int s_suspend, s_assetMode, s_loadedLevel = -1, s_pendingLevel = -1;
		internal static bool s_dirty;

		public static string DataPath { get; private set; }
		public static float FrameDelta { get; set; } = 1f / 60f;
		public static Action<int> OnSceneLoaded;
		public static bool QuitRequested { get; internal set; }
		public static Vector3 MousePosition { get; set; }
		// The project's script execution order (Unity's Project Settings): a type with a higher number gets its messages after the others.
		public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();
		static bool s_reorder;

		// Clears every engine object and all engine state; PlayerPrefs are read from dataPath.
		public static void Reset(string dataPath)
		{
			foreach (GameObject go in s_gameObjects) go.MarkDestroyed();
			foreach (GameObject go in s_prefabs.Values) go?.MarkDestroyed();
			s_gameObjects.Clear(); s_behaviours.Clear(); s_byType.Clear(); s_matches.Clear(); s_coroutines.Clear();
			s_destroyQueue.Clear(); s_asyncOps.Clear(); s_scenes.Clear(); s_prefabBuilders.Clear(); s_prefabs.Clear();
			s_suspend = s_assetMode = 0;
			s_loadedLevel = s_pendingLevel = -1;
			s_dirty = false;
			FrameDelta = 1f / 60f;
			OnSceneLoaded = null;
			QuitRequested = false;
			MousePosition = Vector3.zero;
			Time.Reset();
			Input.Reset();
			Resources.Reset();
			QualitySettings.s_level = 0;
			DataPath = Path.GetFullPath(dataPath);
			Directory.CreateDirectory(DataPath);
			PlayerPrefs.Load(Path.Combine(DataPath, "PlayerPrefs.json"));
		}

		// The builder creates the scene's objects and wires their fields; Awake/OnEnable run when it returns.
		public static void RegisterScene(int buildIndex, Action build) => s_scenes[buildIndex] = build;

		// Built lazily in asset mode (no life cycle, not found by Find), cached; Resources.Load(path) returns it.
		public static void RegisterPrefab(string path, Func<GameObject> build) => s_prefabBuilders[path] = build;

		public static GameObject Prefab(string path)
		{
			if (s_prefabs.TryGetValue(path, out GameObject go)) return go;
			if (!s_prefabBuilders.TryGetValue(path, out Func<GameObject> build)) throw new ArgumentException("No prefab registered at " + path);
			s_assetMode++;
			try { go = build(); }
			finally { s_assetMode--; }
			return s_prefabs[path] = go;
		}

		internal static bool HasPrefab(string path) => s_prefabBuilders.ContainsKey(path);

		public static void LoadScene(int buildIndex)
		{
			s_pendingLevel = -1;
			s_asyncOps.Clear();
			foreach (GameObject go in s_gameObjects.ToArray())
				if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroy)
					Object.DestroyNow(go);
			Compact();
			s_loadedLevel = buildIndex;
			if (s_scenes.TryGetValue(buildIndex, out Action build))
			{
				s_suspend++;
				try { build(); }
				finally { s_suspend--; }
			}
			else
				Debug.LogError("Scene " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
			foreach (GameObject go in s_gameObjects.ToArray())
				if (!go.m_destroyed && go.m_transform.m_parent == null) go.Activate();
			OnSceneLoaded?.Invoke(buildIndex);
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		// One frame: Start, FixedUpdate steps (+physics), Update, animation, coroutines, LateUpdate,
		// the destroy flush, then a pending scene load.
		public static void Step()
		{
			Time.BeginFrame(FrameDelta);
			Input.BeginFrame();
			if (s_reorder)
			{
				s_reorder = false;
				// A type missing from ExecutionOrder counts as 0, and OrderBy is stable, so equal
				// orders keep the order they were added in; Unity sets no order among scripts with
				// equal times.
				List<MonoBehaviour> sorted = s_behaviours.OrderBy(b => ExecutionOrder.TryGetValue(b.GetType(), out int o) ? o : 0).ToList();
				s_behaviours.Clear();
				s_behaviours.AddRange(sorted);
			}
			for (int i = 0; i < s_behaviours.Count; i++)
			{
				MonoBehaviour mb = s_behaviours[i];
				if (mb.m_live && !mb.m_started && !mb.m_destroyed) Start(mb);
			}
			float fdt = Time.fixedDeltaTime;
			// Every fixed step that the frame covers runs here, with no cap; Unity stops catching
			// up at Time.maximumDeltaTime, so a large FrameDelta runs more FixedUpdate and physics
			// steps here than in Unity.
			while (Time.s_fixedTime + fdt <= Time.s_time + 1e-6)
			{
				Time.s_fixedTime += fdt;
				Time.s_inFixed = true;
				try
				{
					RunPhase(m => m.FixedUpdate);
					try { Physics.InternalFixedStep(fdt); } catch (Exception e) { Debug.LogException(e); }
				}
				finally { Time.s_inFixed = false; }
			}
			RunPhase(m => m.Update);
			// Animation moves on before coroutines run, whereas Unity resumes coroutines waiting
			// on yield null before its animation update, so a coroutine here already sees this
			// frame's animation time.
			try { Animation.InternalAdvance(Time.deltaTime); } catch (Exception e) { Debug.LogException(e); }
			RunCoroutines();
			Time.AdvanceReal(FrameDelta / 2f);
			RunPhase(m => m.LateUpdate);
			FlushDestroys();
			AsyncOperation ready = null;
			// A scene waiting to load often waits on the game's worker thread: frames here run faster than real time, so give it some.
			if (s_asyncOps.Count > 0) System.Threading.Thread.Sleep(2);
			foreach (AsyncOperation op in s_asyncOps)
			{
				if (op.m_progress < 0.9f) op.m_progress = Math.Min(0.9f, op.m_progress + 0.3f);
				else if (op.allowSceneActivation && ready == null) ready = op;
			}
			if (s_pendingLevel >= 0) LoadScene(s_pendingLevel);
			else if (ready != null)
			{
				LoadScene(ready.m_level);
				ready.m_progress = 1f;
				ready.m_done = true;
			}
			Compact();
		}

		static void Start(MonoBehaviour mb)
		{
			mb.m_started = true;
			Messages.Call(mb, mb.Info.Start);
		}

		static void RunPhase(Func<Messages.TypeMessages, System.Reflection.MethodInfo> message)
		{
			int n = s_behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = s_behaviours[i];
				if (!mb.m_live || mb.m_destroyed) continue;
				if (!mb.m_started) Start(mb);
				System.Reflection.MethodInfo m = message(mb.Info);
				if (m != null && mb.m_live && !mb.m_destroyed) Messages.Call(mb, m);
			}
		}

		static void RunCoroutines()
		{
			int n = s_coroutines.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine co = s_coroutines[i];
				if (co.m_done) continue;
				if (co.m_owner.m_destroyed) { co.m_done = true; continue; }
				if (co.m_frame != Time.frameCount && co.Ready) co.Advance();
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in s_coroutines)
				if (co.m_owner == (object)mb) co.m_done = true;
		}

		static void FlushDestroys()
		{
			for (int round = 0; round < 16; round++)
			{
				var due = s_destroyQueue.FindAll(e => e.Value <= Time.s_time + 1e-9);
				if (due.Count == 0) return;
				s_destroyQueue.RemoveAll(e => e.Value <= Time.s_time + 1e-9);
				foreach (var e in due) Object.DestroyNow(e.Key);
			}
		}

		static void Compact()
		{
			if (!s_dirty) return;
			s_dirty = false;
			s_gameObjects.RemoveAll(g => g.m_destroyed);
			s_behaviours.RemoveAll(b => b.m_destroyed);
			foreach (List<Component> list in s_byType.Values) list.RemoveAll(c => c.m_destroyed);
		}

		// ---- object registry ----

		internal static Component AddComponent(GameObject go, Type type)
		{
			GameObject prev = Component.s_attaching;
			Component.s_attaching = go;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			finally { Component.s_attaching = prev; }
			c.m_gameObject = go;
			go.m_components.Add(c);
			if (go.m_isAsset) return c;
			if (!s_byType.TryGetValue(type, out List<Component> list))
			{
				s_byType[type] = list = new List<Component>();
				s_matches.Clear();
			}
			list.Add(c);
			if (c is MonoBehaviour mb)
			{
				s_behaviours.Add(mb);
				s_reorder |= ExecutionOrder.Count > 0;
				if (s_suspend == 0 && go.activeInHierarchy) mb.AwakeAndEnable();
			}
			return c;
		}

		internal static IEnumerable<Component> Live(Type type)
		{
			if (!s_matches.TryGetValue(type, out List<Component>[] lists))
			{
				var found = new List<List<Component>>();
				foreach (var kv in s_byType)
					if (type.IsAssignableFrom(kv.Key)) found.Add(kv.Value);
				s_matches[type] = lists = found.ToArray();
			}
			foreach (List<Component> list in lists)
				for (int i = 0; i < list.Count; i++)
					if (!list[i].m_destroyed) yield return list[i];
		}

		// Live scene components (not assets, not destroyed), active or not.
		public static IEnumerable<T> LiveComponents<T>()
		{
			foreach (Component c in Live(typeof(T))) yield return (T)(object)c;
		}

		// ---- input ----

		public static void SeedRandom(int seed) => Random.Seed = seed;
		public static void PressKey(KeyCode key) => Input.s_pressed.Add(key);
		public static void SetTouches(params Touch[] touches) => Input.s_pendingTouches = touches;
		public static void SetMouseButton(int button, bool down) => Input.s_mouseSet[button] = down;
	}
}
