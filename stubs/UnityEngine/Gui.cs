// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle, GUIStyleState,
// GUILayoutOption, TextAnchor), written from the callers in this repository. Nothing is laid out or drawn:
// the texts of labels and buttons drawn in a frame are recorded, and a host can click a button by its text.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState
	{
		public Color textColor = Color.white;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle { name = "label" };
		// The skin's own named styles, found by GetStyle.
		public GUIStyle[] customStyles = new GUIStyle[0];

		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle s in customStyles)
				if (s != null && s.name == styleName)
					return s;
			if (styleName == label.name) return label;
			Debug.LogError("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle();
		}
	}

	public class GUILayoutOption
	{
		internal float width;
	}

	public static class GUI
	{
		static GUISkin defaultSkin = new GUISkin();
		static GUISkin current = defaultSkin;
		// Labels and buttons drawn since the frame began.
		internal static List<string> drawn = new List<string>();
		// Clicks the host asked for, and those being offered to this frame's buttons.
		static List<string> queued = new List<string>(), clicks = new List<string>();

		// Setting null brings back the default skin.
		public static GUISkin skin { get => current; set => current = value ?? defaultSkin; }

		internal static void BeginFrame()
		{
			drawn.Clear();
			clicks = queued;
			queued = new List<string>();
		}

		// The first button of this text drawn in the next frame returns true.
		internal static void Click(string text) => queued.Add(text);

		internal static void Reset()
		{
			defaultSkin = new GUISkin();
			current = defaultSkin;
			drawn.Clear();
			queued.Clear();
			clicks.Clear();
		}

		internal static bool DoButton(string text)
		{
			drawn.Add(text);
			return clicks.Remove(text);
		}

		public static bool Button(Rect position, string text) => DoButton(text);

		// A picture label; it has no text to record.
		public static void Label(Rect position, Texture image) { }
	}

	// Areas, groups and spaces only arrange things on screen, so they do nothing here.
	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginVertical() { }
		public static void EndVertical() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }

		public static GUILayoutOption Width(float width) => new GUILayoutOption { width = width };

		public static void Label(string text, params GUILayoutOption[] options) => GUI.drawn.Add(text);
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.drawn.Add(text);
		public static void Label(Texture image, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options) => GUI.DoButton(text);
	}
}
