// Stand-in for UnityEngine.Input, Touch, TouchPhase and KeyCode: fed by the host through Engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		internal static Touch[] s_pendingTouches;
		static Touch[] s_touches = new Touch[0];
		internal static readonly bool[] s_mouseSet = new bool[3];
		static readonly bool[] s_mouse = new bool[3], s_mousePrev = new bool[3];

		public static bool multiTouchEnabled { get; set; } = true;

		// A pressed key is down (and held) for one frame and up the next.
		internal static void BeginFrame()
		{
			s_up.Clear();
			s_up.UnionWith(s_down);
			s_down.Clear();
			s_down.UnionWith(s_pressed);
			s_up.ExceptWith(s_down);
			s_pressed.Clear();
			s_touches = s_pendingTouches ?? new Touch[0];
			s_pendingTouches = null;
			Array.Copy(s_mouse, s_mousePrev, 3);
			Array.Copy(s_mouseSet, s_mouse, 3);
		}

		internal static void Reset()
		{
			s_pressed.Clear(); s_down.Clear(); s_up.Clear();
			s_pendingTouches = null;
			s_touches = new Touch[0];
			Array.Clear(s_mouseSet); Array.Clear(s_mouse); Array.Clear(s_mousePrev);
			multiTouchEnabled = true;
		}

		public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
		/// <summary>
		/// Gives the same answer as GetKeyDown; Unity's GetKey stays true for every frame the key
		/// is held down.
		/// </summary>
		public static bool GetKey(KeyCode key) => s_down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);

		public static Touch[] touches => (Touch[])s_touches.Clone();
		public static int touchCount => s_touches.Length;
		public static Touch GetTouch(int index) => s_touches[index];

		public static Vector3 mousePosition => Engine.MousePosition;
		public static bool GetMouseButton(int button) => s_mouse[button];
		public static bool GetMouseButtonDown(int button) => s_mouse[button] && !s_mousePrev[button];
		public static bool GetMouseButtonUp(int button) => !s_mouse[button] && s_mousePrev[button];
		/// <summary>
		/// Returns 0 for any name; Unity returns the axis value and throws for an axis not set up
		/// in the Input Manager.
		/// </summary>
		public static float GetAxis(string axisName) => 0f;
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Menu = 319,
	}
}
