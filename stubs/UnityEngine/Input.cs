// Stand-in for the Unity engine (UnityEngine): Input, fed by the player program (keys, mouse, touches, axes) and read by the scripts during a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Comma = 44,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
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

	public sealed class Input
	{
		private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		private static readonly List<Touch> s_touches = new List<Touch>();

		public static Vector3 mousePosition { get; private set; }

		public static bool multiTouchEnabled { get; set; } = true;

		public static int touchCount
		{
			get { return s_touches.Count; }
		}

		public static Touch[] touches
		{
			get { return s_touches.ToArray(); }
		}

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}

		public static bool GetKey(KeyCode key)
		{
			return s_held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_up.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return GetKeyUp(KeyCode.Mouse0 + button);
		}

		public static float GetAxis(string axisName)
		{
			float v;
			// An axis that was never set gives 0 here, whereas Unity throws for an axis not
			// defined in its input settings. GetAxisRaw below returns this same value, since there
			// is no smoothing to leave out.
			return s_axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		// ---- fed by the player program ----

		public static void PressKey(KeyCode key)
		{
			if (s_held.Add(key))
			{
				s_down.Add(key);
			}
		}

		public static void ReleaseKey(KeyCode key)
		{
			if (s_held.Remove(key))
			{
				s_up.Add(key);
			}
		}

		public static void SetMousePosition(Vector3 position)
		{
			mousePosition = position;
		}

		public static void SetAxis(string axisName, float value)
		{
			s_axes[axisName] = value;
		}

		public static void SetTouches(params Touch[] touches)
		{
			s_touches.Clear();
			s_touches.AddRange(touches);
		}

		// Called by the frame loop after each frame: key presses last one frame.
		internal static void EndFrame()
		{
			s_down.Clear();
			s_up.Clear();
		}
	}
}
