// The host's text commands: a stand-in for the touch screen and keys (see the README for the list).
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class HostCommands
{
	// Resets the engine on dataPath, registers the scenes, reports each scene change to output and loads scene 0.
	public static void Start(string dataPath, TextWriter output)
	{
		Engine.Reset(dataPath);
		ServerOption.Apply(dataPath);
		Scenes.RegisterAll();
		Engine.OnSceneLoaded = index => output.WriteLine("[scene] " + index);
		Engine.LoadScene(0);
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
				Engine.Run(int.TryParse(arg, out int frames) ? frames : 1);
				break;
			case "tap":
				if (Send(arg, "OnClick", null, output)) Engine.Step();
				break;
			case "press":
			case "release":
				if (Send(arg, "OnPress", command == "press", output)) Engine.Step();
				break;
			case "hold":
			{
				int cut = arg.LastIndexOf(' ');
				string name = cut < 0 ? arg : arg.Substring(0, cut);
				if (cut < 0 || !int.TryParse(arg.Substring(cut + 1), out int n)) n = 1;
				if (!Send(name, "OnPress", true, output)) break;
				Engine.Run(n);
				Send(name, "OnPress", false, output);
				Engine.Step();
				break;
			}
			case "touch":
			{
				string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				var pos = new Vector2(xy.Length > 0 ? float.Parse(xy[0]) : 0f, xy.Length > 1 ? float.Parse(xy[1]) : 0f);
				Engine.MousePosition = pos;
				Engine.SetTouches(new Touch { position = pos, phase = TouchPhase.Began, tapCount = 1 });
				Engine.Step();
				Engine.SetTouches(new Touch { position = pos, phase = TouchPhase.Ended, tapCount = 1 });
				Engine.Step();
				break;
			}
			case "key":
				if (!Enum.TryParse(arg, true, out KeyCode key)) { output.WriteLine("[host] unknown key: " + arg); break; }
				Engine.PressKey(key);
				Engine.Step();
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

	// Delivers what a button's UIButtonMessage / NGUI's UICamera would send to the active object named (or at path) target.
	static bool Send(string target, string message, object value, TextWriter output)
	{
		GameObject go = GameObject.Find(target);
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

	// Every active, enabled UILabel with its text (read by reflection, so the host needs no NGUI type).
	static void PrintScreen(TextWriter output)
	{
		foreach (Component c in Engine.LiveComponents<Component>().ToList())
		{
			if (!IsLabel(c.GetType()) || !c.gameObject.activeInHierarchy || (c is Behaviour b && !b.enabled)) continue;
			object text = c.GetType().GetProperty("text")?.GetValue(c);
			output.WriteLine("[label] " + c.name + ": " + (text as string ?? "").Replace("\n", "\\n"));
		}
	}

	static bool IsLabel(Type t)
	{
		for (; t != null; t = t.BaseType)
			if (t.Name == "UILabel") return true;
		return false;
	}
}
