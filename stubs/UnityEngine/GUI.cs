// Stands in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUIStyle). The engine calls OnGUI once a frame
// (Engine.Frame); nothing is drawn, but each pass keeps the text of its labels, boxes, buttons and fields (Engine.GuiShown).
// A press the host asks for (Engine.GuiPress) makes the first button, toggle or grid cell with that text answer in the
// next pass; text the host types (Engine.GuiType) is what the Nth text field of the next pass gives back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUILayoutOption { }

	public class GUIStyle
	{
		public GUIStyle() { }
		/// <summary>
		/// Only fontSize and wordWrap are copied, and name stays empty, unlike Unity, whose copy
		/// constructor copies all of the other style's settings.
		/// </summary>
		public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; wordWrap = other.wordWrap; } }
		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
		public string name { get; set; } = "";
		/// <summary>
		/// A string becomes a new style that carries that name and default settings; Unity instead
		/// looks the name up in the current GUI skin and uses the style it finds there.
		/// </summary>
		public static implicit operator GUIStyle(string str) { return new GUIStyle { name = str }; }
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void Label(Rect position, string text) { Pass.Show(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Pass.Show(text); }
		public static void Label(Rect position, Texture image) { }
		public static bool Button(Rect position, string text) { return Pass.Button(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Pass.Button(text); }
		public static bool Button(Rect position, Texture image) { return false; }
		public static void Box(Rect position, string text) { Pass.Show(text); }
		public static void Box(Rect position, string text, GUIStyle style) { Pass.Show(text); }
		public static void Box(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static string TextArea(Rect position, string text) { return Pass.Field(text); }
		public static string TextArea(Rect position, string text, GUIStyle style) { return Pass.Field(text); }
		public static string TextField(Rect position, string text) { return Pass.Field(text); }
		public static bool Toggle(Rect position, bool value, string text) { return Pass.Button(text) != value; }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return Pass.Grid(selected, texts); }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return Pass.Grid(selected, texts); }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void EndScrollView(bool handleScrollWheel) { }
		public static void BeginGroup(Rect position) { }
		public static void BeginGroup(Rect position, string text) { }
		public static void BeginGroup(Rect position, GUIStyle style) { }
		public static void EndGroup() { }
	}


	public static class GUILayout
	{
		/// <summary>
		/// Width, Height and the other option makers ignore their argument and all return this one
		/// shared object, whereas Unity makes a new option that holds the value passed.
		/// </summary>
		static readonly GUILayoutOption option = new GUILayoutOption();
		public static GUILayoutOption Width(float width) { return option; }
		public static GUILayoutOption Height(float height) { return option; }
		public static GUILayoutOption MinWidth(float minWidth) { return option; }
		public static GUILayoutOption MinHeight(float minHeight) { return option; }
		public static GUILayoutOption MaxWidth(float maxWidth) { return option; }
		public static GUILayoutOption MaxHeight(float maxHeight) { return option; }
		public static GUILayoutOption ExpandWidth(bool expand) { return option; }
		public static GUILayoutOption ExpandHeight(bool expand) { return option; }
		public static void Label(string text, params GUILayoutOption[] options) { Pass.Show(text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Pass.Show(text); }
		public static void Label(Texture image, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return Pass.Button(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Pass.Button(text); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return false; }
		public static void Box(string text, params GUILayoutOption[] options) { Pass.Show(text); }
		public static string TextField(string text, params GUILayoutOption[] options) { return Pass.Field(text); }
		/// <summary>
		/// maxLength is ignored, so text of any length comes back whole; Unity cuts text longer
		/// than maxLength down to that length.
		/// </summary>
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return Pass.Field(text); }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return Pass.Field(text); }
		public static string TextArea(string text, params GUILayoutOption[] options) { return Pass.Field(text); }
		/// <summary>
		/// As with TextField, maxLength is ignored here.
		/// </summary>
		public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return Pass.Field(text); }
		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return Pass.Field(text); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Pass.Button(text) != value; }
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return Pass.Grid(selected, texts); }
		public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) { return Pass.Grid(selected, texts); }
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return Pass.Grid(selected, texts); }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static float HorizontalScrollbar(float value, float size, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, string text) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	/// <summary>One OnGUI pass: what it shows, and the press and typed text the host asked for.</summary>
	internal static class Pass
	{
		internal static readonly List<string> pressed = new List<string>();
		internal static readonly Dictionary<int, string> typed = new Dictionary<int, string>();
		internal static List<string> shown = new List<string>(), last = new List<string>();
		static string pressing;
		static Dictionary<int, string> typing = new Dictionary<int, string>();
		static int fields;

		internal static void Begin()
		{
			shown = new List<string>();
			fields = 0;
			pressing = pressed.Count > 0 ? pressed[0] : null;
			if (pressing != null) pressed.RemoveAt(0);
			typing = new Dictionary<int, string>(typed);
			typed.Clear();
		}

		internal static void End() { last = shown; }

		internal static void Show(string text) { if (!string.IsNullOrEmpty(text)) shown.Add("label " + text); }

		internal static bool Button(string text)
		{
			shown.Add("button " + text);
			if (pressing == null || pressing != text) return false;
			pressing = null;
			return true;
		}

		internal static int Grid(int selected, string[] texts)
		{
			for (int i = 0; i < texts.Length; i++) if (Button(texts[i])) selected = i;
			return selected;
		}

		internal static string Field(string text)
		{
			int n = fields++;
			if (typing.TryGetValue(n, out string t)) { typing.Remove(n); text = t; }
			shown.Add("field " + n + " = " + text);
			return text;
		}
	}
}
