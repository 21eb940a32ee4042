// The host's text commands: a stand-in for the touch screen and keys (see the README for the list).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class HostCommands
{
	// The objects held by press/hold, each kept under a touch (finger id, whether it began) until released.
	static readonly List<(GameObject go, int finger, bool began)> s_held = new List<(GameObject, int, bool)>();
	static readonly List<Touch> s_ended = new List<Touch>();
	// Out of focus (in the background) no frames run: a wait lets its real time pass instead.
	static bool s_unfocused;

	// Resets the engine on dataPath, registers the scenes, reports each scene change to output and loads scene 0.
	public static void Start(string dataPath, TextWriter output)
	{
		s_held.Clear();
		s_ended.Clear();
		s_unfocused = false;
		Engine.Reset(dataPath);
		if (Program.Seed.HasValue) Engine.SeedRandom(Program.Seed.Value);
		ServerOption.Apply(dataPath);
		Scenes.RegisterAll();
		Engine.OnSceneLoaded = index => output.WriteLine("[scene] " + index);
		Engine.LoadScene(g_Globals.m_sceneBoot);
	}

	// Runs one command; false when the host should stop (quit, or the game called Application.Quit).
	public static bool Execute(string line, TextWriter output)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#")) return true;
		output.WriteLine("> " + line);
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (command)
		{
			case "quit":
				return false;
			case "wait":
				Run(int.TryParse(arg, out int frames) ? frames : 1);
				break;
			case "tap":
				if (Send(arg, "OnClick", null, output)) Step();
				break;
			case "press":
			case "release":
			{
				// Several names ("release left right") change together, in one frame.
				bool any = false;
				foreach (string name in arg.IndexOf(' ') < 0 || Resolve(arg) != null ? new[] { arg } : arg.Split(' ', StringSplitOptions.RemoveEmptyEntries))
					any |= Press(name, command == "press", output);
				if (any) Step();
				break;
			}
			case "hold":
			{
				int cut = arg.LastIndexOf(' ');
				string name = cut < 0 ? arg : arg.Substring(0, cut);
				if (cut < 0 || !int.TryParse(arg.Substring(cut + 1), out int n)) n = 1;
				if (!Press(name, true, output)) break;
				Run(n);
				Press(name, false, output);
				Step();
				break;
			}
			case "touch":
			{
				string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				var pos = new Vector2(xy.Length > 0 ? float.Parse(xy[0]) : 0f, xy.Length > 1 ? float.Parse(xy[1]) : 0f);
				Engine.MousePosition = pos;
				Step(new Touch { fingerId = 9, position = pos, phase = TouchPhase.Began, tapCount = 1 });
				Step(new Touch { fingerId = 9, position = pos, phase = TouchPhase.Ended, tapCount = 1 });
				break;
			}
			case "swipe":
			{
				// A finger down at the screen's centre, moved by DX, DY pixels in one frame, then lifted: three frames.
				string[] d = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				float dy = 0f;
				if (d.Length < 1 || !float.TryParse(d[0], out float dx) || (d.Length > 1 && !float.TryParse(d[1], out dy)))
				{
					output.WriteLine("[host] usage: swipe DX [DY]");
					break;
				}
				var from = new Vector2(Screen.width / 2f, Screen.height / 2f);
				var delta = new Vector2(dx, dy);
				Step(new Touch { fingerId = 9, position = from, phase = TouchPhase.Began, tapCount = 1 });
				Step(new Touch { fingerId = 9, position = from + delta, deltaPosition = delta, phase = TouchPhase.Moved, tapCount = 1 });
				Step(new Touch { fingerId = 9, position = from + delta, phase = TouchPhase.Ended, tapCount = 1 });
				break;
			}
			case "drop":
			{
				// NAME dragged and released over TARGET, as NGUI sends it: OnPress(true) to NAME; on release OnPress(false)
				// to it and OnDrop(NAME) to TARGET.
				string[] a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				GameObject dragged = a.Length == 2 ? GameObject.Find(a[0]) : null;
				if (dragged == null)
				{
					output.WriteLine(a.Length == 2 ? "[host] not found: " + a[0] : "[host] usage: drop NAME TARGET");
					break;
				}
				dragged.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
				Step();
				dragged.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				Send(a[1], "OnDrop", dragged, output);
				Step();
				break;
			}
			case "key":
				if (!Enum.TryParse(arg, true, out KeyCode key)) { output.WriteLine("[host] unknown key: " + arg); break; }
				Engine.PressKey(key);
				Step();
				break;
			case "focus":
				if (arg != "on" && arg != "off") { output.WriteLine("[host] usage: focus on|off"); break; }
				s_unfocused = arg == "off";
				// What the engine sends every active object when the app loses or regains focus.
				foreach (GameObject go in Engine.LiveComponents<MonoBehaviour>().Select(b => b.gameObject).Distinct().Where(g => g.activeInHierarchy).ToList())
					go.SendMessage("OnApplicationFocus", !s_unfocused, SendMessageOptions.DontRequireReceiver);
				if (!s_unfocused) Step();
				break;
			case "screen":
				PrintScreen(output);
				break;
			case "scene":
				output.WriteLine("scene " + Application.loadedLevel);
				break;
			default:
				output.WriteLine("[host] unknown command: " + command);
				break;
		}
		return !Engine.QuitRequested;
	}

	static void Run(int frames)
	{
		if (s_unfocused) System.Threading.Thread.Sleep((int)(frames * Engine.FrameDelta * 1000f));
		else for (int i = 0; i < frames; i++) Step();
	}

	// One frame, with a touch on every held object (at its screen point now) plus the given ones.
	static void Step(params Touch[] extra)
	{
		var touches = new List<Touch>(s_ended);
		s_ended.Clear();
		for (int i = 0; i < s_held.Count; i++)
		{
			var h = s_held[i];
			if (h.go == null) continue;
			touches.Add(new Touch { fingerId = h.finger, position = ScreenPoint(h.go), phase = h.began ? TouchPhase.Stationary : TouchPhase.Began, tapCount = 1 });
			s_held[i] = (h.go, h.finger, true);
		}
		touches.AddRange(extra);
		if (touches.Count > 0) Engine.SetTouches(touches.ToArray());
		Engine.Step();
	}

	// press/release: OnPress to the object, and while it is pressed a touch on its collider (if it has one), as the
	// touch screen would give. The names left, right, dig and action stand for the HUD's buttons.
	static bool Press(string target, bool down, TextWriter output)
	{
		GameObject go = Resolve(target);
		if (go == null)
		{
			output.WriteLine("[host] not found: " + target);
			return false;
		}
		go.SendMessage("OnPress", down, SendMessageOptions.DontRequireReceiver);
		int held = s_held.FindIndex(h => h.go == go);
		if (down && held < 0 && Collider(go) != null)
			s_held.Add((go, s_held.Count == 0 ? 0 : s_held.Max(h => h.finger) + 1, false));
		else if (!down && held >= 0)
		{
			s_ended.Add(new Touch { fingerId = s_held[held].finger, position = ScreenPoint(go), phase = TouchPhase.Ended, tapCount = 1 });
			s_held.RemoveAt(held);
		}
		return true;
	}

	// The active object named (or at path) target, or the HUD button an alias names (UIManagerHUD.m_button<Alias>Collider,
	// else m_button<Alias>).
	static GameObject Resolve(string target)
	{
		GameObject go = GameObject.Find(target);
		if (go != null || target.Length == 0 || target.Contains('/')) return go;
		string field = "m_button" + char.ToUpperInvariant(target[0]) + target.Substring(1).ToLowerInvariant();
		foreach (UIManagerHUD hud in Engine.LiveComponents<UIManagerHUD>().Where(c => c.gameObject.activeInHierarchy))
			foreach (string name in new[] { field + "Collider", field })
				if (hud.GetType().GetField(name)?.GetValue(hud) is GameObject button && button != null) return button;
		return null;
	}

	static Collider Collider(GameObject go) => go.GetComponent<Collider>() ?? go.GetComponentInChildren<Collider>();

	// Where the object's collider appears on the screen, through the camera above it in the hierarchy (the UI's), else
	// the main camera.
	static Vector2 ScreenPoint(GameObject go)
	{
		Camera cam = null;
		for (Transform t = go.transform; t != null && cam == null; t = t.parent) cam = t.GetComponent<Camera>();
		cam ??= Camera.main;
		Collider col = Collider(go);
		Vector3 v = cam != null ? cam.WorldToViewportPoint(col != null ? col.bounds.center : go.transform.position) : new Vector3(0.5f, 0.5f, 0f);
		return new Vector2(v.x * Screen.width, v.y * Screen.height);
	}

	// Delivers what a button's UIButtonMessage / NGUI's UICamera would send to the active object named (or at path) target,
	// else to the active button whose UIButtonMessage calls the function target (a button named after its field).
	static bool Send(string target, string message, object value, TextWriter output)
	{
		GameObject go = GameObject.Find(target) ?? Engine.LiveComponents<UIButtonMessage>()
			.FirstOrDefault(b => b.functionName == target && b.gameObject.activeInHierarchy)?.gameObject;
		if (go == null)
		{
			output.WriteLine("[host] not found: " + target);
			return false;
		}
		Collider hit = go.GetComponent<Collider>();
		if (hit != null && !hit.enabled)
		{
			output.WriteLine("[host] not tappable: " + target); // NGUI only reaches enabled colliders
			return false;
		}
		if (value == null) go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	// Every active, enabled UILabel with its text and UICheckbox with its state.
	static void PrintScreen(TextWriter output)
	{
		foreach (Component c in Engine.LiveComponents<Component>().ToList())
		{
			if (!c.gameObject.activeInHierarchy || (c is Behaviour b && !b.enabled)) continue;
			if (c is UILabel label) output.WriteLine("[label] " + c.name + ": " + (label.text ?? "").Replace("\n", "\\n"));
			else if (c is UICheckbox box) output.WriteLine("[checkbox] " + c.name + ": " + (box.isChecked ? "on" : "off"));
		}
	}
}
