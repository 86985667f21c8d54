// The finger's and the keyboard's part: a tap, typed text and a drag on one object by its path, as NGUI's camera
// sends them, and the screen's text with the paths to tap.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Controller;
using UnityEngine;

namespace Host
{
	public static partial class Player
	{
		static GameObject selected;

		/// <summary>`tap PATH`, `type PATH = TEXT`, `drag PATH > PATH`, `swipe PATH up|down|left|right`, `gui TEXT`, `guitype N = TEXT`, `screen`; null when the
		/// line is none of these.</summary>
		static bool? Line(string line)
		{
			string[] words = line.Split(' ', 2);
			string rest = words.Length > 1 ? words[1] : "";
			switch (words[0])
			{
				case "screen":
					Console.Write(Screen());
					return true;
				case "tap":
					return Find(rest) is GameObject go && Press(go);
				case "type":
					int eq = rest.IndexOf(" =", StringComparison.Ordinal);
					if (eq < 0 || !(Find(rest.Substring(0, eq)) is GameObject field) || !(field.GetComponent<UIInput>() is UIInput input)) return false;
					Press(field);
					string typed = rest.Substring(eq + 2);
					input.value = typed.StartsWith(" ") ? typed.Substring(1) : typed;
					input.Submit();
					Select(null);
					return true;
				case "gui":
					// The button's text as drawn (a typed line loses its trailing spaces; its line breaks are typed as \n).
					string button = Engine.GuiShown.FirstOrDefault(g => g.StartsWith("button ") && g.Substring(7).Replace("\n", "\\n").Trim() == rest.Trim());
					if (button == null) return false;
					Engine.GuiPress(button.Substring(7));
					return true;
				case "guitype":
					int at = rest.IndexOf(" =", StringComparison.Ordinal);
					if (at < 0 || !int.TryParse(rest.Substring(0, at), out int n) || !Engine.GuiShown.Any(g => g.StartsWith("field " + n + " = "))) return false;
					string text = rest.Substring(at + 2);
					Engine.GuiType(n, text.StartsWith(" ") ? text.Substring(1) : text);
					return true;
				case "drag":
					string[] ends = rest.Split(" > ", 2, StringSplitOptions.None);
					return ends.Length == 2 && Find(ends[0]) is GameObject item && Find(ends[1]) is GameObject surface && Drag(item, surface);
				case "swipe":
					int way = rest.LastIndexOf(' ');
					return way > 0 && Find(rest.Substring(0, way)) is GameObject swiped && Swipe(swiped, rest.Substring(way + 1));
				default:
					return null;
			}
		}

		/// <summary>A finger's press and release on go: OnPress(true), the selection moves to go, OnPress(false), OnClick.</summary>
		static bool Press(GameObject go)
		{
			Touch(go);
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			Select(go);
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			UICamera.hoveredObject = null;
			return true;
		}

		/// <summary>A press on item, a move along the axis it may be dragged on, then over surface and a release there.</summary>
		static bool Drag(GameObject item, GameObject surface)
		{
			if (item.GetComponent<UIDragDropItem>() is not UIDragDropItem drag) return false;
			Touch(item);
			item.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			Select(item);
			UICamera.currentTouch.dragged = item;
			item.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
			item.SendMessage("OnDrag", drag.restriction == UIDragDropItem.Restriction.Vertical ? new Vector2(0f, 20f) : new Vector2(20f, 0f), SendMessageOptions.DontRequireReceiver);
			UICamera.hoveredObject = surface;
			UICamera.lastWorldPosition = surface.transform.position;
			surface.SendMessage("OnDragOver", item, SendMessageOptions.DontRequireReceiver);
			item.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
			item.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			surface.SendMessage("OnDrop", item, SendMessageOptions.DontRequireReceiver);
			UICamera.currentTouch.dragged = null;
			UICamera.hoveredObject = null;
			return true;
		}

		/// <summary>A finger pressed on go, moved one way and lifted: OnPress(true), OnDragStart, OnDrag, OnDragEnd, OnPress(false).</summary>
		static bool Swipe(GameObject go, string way)
		{
			Vector2 delta = way switch { "up" => new Vector2(0f, 20f), "down" => new Vector2(0f, -20f), "left" => new Vector2(-20f, 0f), "right" => new Vector2(20f, 0f), _ => Vector2.zero };
			if (delta == Vector2.zero) return false;
			Touch(go);
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			Select(go);
			UICamera.currentTouch.dragged = go;
			go.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			UICamera.currentTouch.dragged = null;
			UICamera.hoveredObject = null;
			return true;
		}

		static void Touch(GameObject go)
		{
			UICamera.currentTouchID = 0;
			UICamera.currentTouch = UICamera.GetTouch(0);
			UICamera.hoveredObject = go;
			UICamera.lastWorldPosition = go.transform.position;
		}

		/// <summary>The selection moves to go: OnSelect(false) to the one before, OnSelect(true) to go.</summary>
		static void Select(GameObject go)
		{
			if (selected == go) return;
			if (selected) selected.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			selected = go;
			if (go) go.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>The one active object whose path from its root is path, or else the one whose path ends with it.</summary>
		static GameObject Find(string path)
		{
			var found = Matches(path);
			var whole = found.Where(m => m.whole).ToList();
			if (whole.Count == 1 || found.Count == 1) return (whole.Count == 1 ? whole[0] : found[0]).go;
			Console.WriteLine(found.Count == 0 ? "host: no object at " + path : "host: " + found.Count + " objects at " + path);
			return null;
		}

		static List<(GameObject go, bool whole)> Matches(string path)
		{
			string[] names = path.Trim().Trim('/').Split('/');
			var found = new List<(GameObject, bool)>();
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				Transform at = t;
				int i = names.Length - 1;
				while (i >= 0 && at != null && Is(at, names[i])) { at = at.parent; i--; }
				if (i < 0) found.Add((t.gameObject, at == null));
			}
			return found;
		}

		// name, or name[N]: the Nth child of that name under its parent (roots count among the roots).
		static bool Is(Transform t, string segment)
		{
			int open = segment.LastIndexOf('[');
			if (open < 0 || !segment.EndsWith("]")) return t.name == segment;
			string name = segment.Substring(0, open);
			return t.name == name && int.TryParse(segment.Substring(open + 1, segment.Length - open - 2), out int n) && Siblings(t).Where(s => s.name == name).ElementAtOrDefault(n) == t;
		}

		static IEnumerable<Transform> Siblings(Transform t)
		{
			if (t.parent == null) return UnityEngine.Object.FindObjectsOfType<Transform>().Where(r => r.parent == null);
			return Enumerable.Range(0, t.parent.childCount).Select(t.parent.GetChild);
		}

		/// <summary>The open scene, then each panel and dialog (and the scene's other objects) with its active labels (UILabel, UI Text),
		/// buttons, inputs and drag items, each with the shortest path that finds it.</summary>
		public static string Screen()
		{
			var text = new StringBuilder("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "\n");
			foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
				Show(root, root, text, new HashSet<UILabel>());
			if (Engine.GuiShown.Count > 0) text.Append("gui (the last OnGUI pass)\n");
			foreach (string g in Engine.GuiShown)
				text.Append("  ").Append((g.StartsWith("button ") ? "gui " + g.Substring(7) : g.StartsWith("field ") ? "guitype " + g.Substring(6) : "\"" + g.Substring(6) + "\"").Replace("\n", "\\n")).Append('\n');
			return text.ToString();
		}

		static void Show(Transform t, Transform from, StringBuilder text, HashSet<UILabel> shown)
		{
			bool screenRoot = t.GetComponent<ControllerBase>() is ControllerBase c && (c is PanelController || c is DialogController);
			if (screenRoot)
			{
				text.Append(t.GetComponent<PanelController>() ? "panel " : "dialog ").Append(t.name).Append(" (").Append(t.GetComponent<ControllerBase>().GetType().Name).Append(")\n");
				from = t;
			}
			string line = null;
			UILabel label = t.GetComponent<UILabel>();
			if (t.GetComponent<UIInput>() is UIInput input) line = "type " + PathOf(t, from) + " = " + input.value;
			else if (t.GetComponent<UIDragDropItem>()) line = "drag " + PathOf(t, from) + " > ";
			else if (t.GetComponent<UIDragDropContainer>()) line = "(drop on) " + PathOf(t, from);
			else if (Tappable(t))
			{
				// A button's text: the first label below it that is no other button's (a panel or dialog: its own).
				if (!screenRoot) label = t.GetComponentsInChildren<UILabel>().FirstOrDefault(l => !Above(l.transform, t).Any(Tappable));
				line = "tap " + PathOf(t, from);
			}
			string said = label != null && !string.IsNullOrEmpty(label.text) && shown.Add(label) ? label.text : t.GetComponent<UnityEngine.UI.Text>()?.text;
			if (line != null || !string.IsNullOrEmpty(said))
				text.Append("  ").Append(line ?? PathOf(t, from)).Append(!string.IsNullOrEmpty(said) ? "  \"" + said + "\"" : "").Append('\n');
			for (int i = 0; i < t.childCount; i++)
				if (t.GetChild(i).gameObject.activeInHierarchy) Show(t.GetChild(i), from, text, shown);
		}

		// From t up to (not including) top.
		static IEnumerable<Transform> Above(Transform t, Transform top)
		{
			for (; t != null && t != top; t = t.parent) yield return t;
		}

		// An object with a behaviour that takes a click.
		static bool Tappable(Transform t) { return t.GetComponents<MonoBehaviour>().Any(b => b.enabled && Answers(b.GetType())); }

		static bool Answers(Type type)
		{
			for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
				if (type.GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null) return true;
			return false;
		}

		// The path from `from` down to t ([N] where siblings share a name), or from the root when that finds more than t.
		static string PathOf(Transform t, Transform from)
		{
			var names = new List<string>();
			int fromAt = 0;
			for (Transform at = t; at != null; at = at.parent)
			{
				var same = Siblings(at).Where(s => s.name == at.name).ToList();
				names.Insert(0, same.Count > 1 ? at.name + "[" + same.IndexOf(at) + "]" : at.name);
				if (at == from) fromAt = names.Count;
			}
			string path = string.Join("/", names.Skip(names.Count - fromAt));
			return Matches(path).Count == 1 ? path : string.Join("/", names);
		}
	}
}
