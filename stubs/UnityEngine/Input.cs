// Stand-in for the Unity engine: Input, holding the state that the host or a test sets. The Set* members are not Unity
// API: they are how a host or a test does the engine's part. Key edges are worked out once a frame, as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

	public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static partial class Input
	{
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_HeldLastFrame = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static string[] s_JoystickNames = new string[0];
		static Touch[] s_Touches = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }
		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool anyKey { get { return s_Held.Count > 0; } }
		public static bool anyKeyDown { get { return s_Down.Count > 0; } }

		// ---- Host-facing -------------------------------------------------------------------

		/// <summary>Holds or releases a key (a joystick button, a mouse button) from the next frame on.</summary>
		public static void SetKey(KeyCode key, bool held)
		{
			if (held) s_Held.Add(key);
			else s_Held.Remove(key);
		}

		/// <summary>Sets an axis by its Input Manager name, e.g. "Horizontal" or "Joy1 Axis 3".</summary>
		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

		public static void SetJoystickNames(params string[] names) { s_JoystickNames = names ?? new string[0]; }

		public static void SetTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }

		internal static void NewFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			foreach (KeyCode k in s_Held)
			{
				if (!s_HeldLastFrame.Contains(k)) s_Down.Add(k);
			}
			foreach (KeyCode k in s_HeldLastFrame)
			{
				if (!s_Held.Contains(k)) s_Up.Add(k);
			}
			s_HeldLastFrame.Clear();
			s_HeldLastFrame.UnionWith(s_Held);
		}

		internal static void Reset()
		{
			s_Held.Clear();
			s_HeldLastFrame.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_Axes.Clear();
			s_JoystickNames = new string[0];
			s_Touches = new Touch[0];
			mousePosition = acceleration = Vector3.zero;
			deviceOrientation = DeviceOrientation.LandscapeLeft;
			AndroidInput.SetSecondaryTouches();
		}

		// ---- Unity API ---------------------------------------------------------------------

		/// <summary>True in a set; JoystickButtonN also answers for that button of any joystick.</summary>
		static bool In(HashSet<KeyCode> set, KeyCode key)
		{
			if (set.Contains(key)) return true;
			if (key < KeyCode.JoystickButton0 || key > KeyCode.JoystickButton19) return false;
			for (int j = 1; j <= 4; j++)
			{
				if (set.Contains(key + 20 * j)) return true;
			}
			return false;
		}

		public static bool GetKey(KeyCode key) { return In(s_Held, key); }
		public static bool GetKeyDown(KeyCode key) { return In(s_Down, key); }
		public static bool GetKeyUp(KeyCode key) { return In(s_Up, key); }

		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		/// <summary>An axis's value; an axis nobody set is at rest.</summary>
		public static float GetAxis(string axisName) { return s_Axes.TryGetValue(axisName, out float v) ? v : 0f; }

		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

		public static string[] GetJoystickNames() { return (string[])s_JoystickNames.Clone(); }

		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

		public static int touchCount { get { return s_Touches.Length; } }

		public static Touch GetTouch(int index) { return s_Touches[index]; }
	}

	/// <summary>The Xperia Play's touch pad, set by the host or a test through SetSecondaryTouches.</summary>
	public static class AndroidInput
	{
		static Touch[] s_Touches = new Touch[0];

		public static float secondaryTouchWidth { get; set; } = 966f;
		public static float secondaryTouchHeight { get; set; } = 360f;
		public static bool secondaryTouchEnabled { get { return true; } }
		public static int touchCountSecondary { get { return s_Touches.Length; } }

		public static Touch GetSecondaryTouch(int index) { return s_Touches[index]; }

		public static void SetSecondaryTouches(params Touch[] touches) { s_Touches = touches ?? new Touch[0]; }
	}
}
