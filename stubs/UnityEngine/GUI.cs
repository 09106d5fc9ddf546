// Stand-in for the Unity engine: immediate-mode GUI. Nothing is drawn: each label, box and button records its text for
// the frame, and a click that the host or a test queued with EngineHost.ClickGUIButton makes the next button drawn with
// that text return true once.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A layout size; nothing is laid out here.</summary>
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUI
	{
		internal static readonly List<string> s_Drawn = new List<string>();
		internal static readonly List<string> s_Clicks = new List<string>();

		public static bool enabled { get; set; } = true;

		internal static void Record(string text) { s_Drawn.Add(text ?? ""); }

		internal static bool Clicked(string text)
		{
			Record(text);
			return enabled && s_Clicks.Remove(text ?? "");
		}

		public static void Label(Rect position, string text) { Record(text); }

		public static void Box(Rect position, string text) { Record(text); }

		public static bool Button(Rect position, string text) { return Clicked(text); }
	}

	public static class GUILayout
	{
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.Record(text); }

		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(text); }

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			GUI.Record(text);
			return text;
		}

		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
	}
}
