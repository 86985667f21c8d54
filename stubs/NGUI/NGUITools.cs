// Stand-in for NGUI's NGUITools, NGUIMath, NGUIText and RealTime (NGUI is not available here): helpers
// that act on the engine's objects; text printing adds no geometry.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

	public static T FindInParents<T> (GameObject go) where T : Component
	{
		return go != null ? FindInParents<T>(go.transform) : null;
	}

	public static T FindInParents<T> (Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static bool GetActive (GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive (Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveChildren (GameObject go, bool state)
	{
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i)
			t.GetChild(i).gameObject.SetActive(state);
	}

	// A new empty object under the parent, on the parent's layer.
	public static GameObject AddChild (GameObject parent)
	{
		GameObject go = new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// A copy of the prefab under the parent, at the parent's origin, on the parent's layer.
	public static GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static void Destroy (Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		// Detached at once, so the parent's children no longer count it this frame.
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static void MarkParentAsChanged (GameObject go) { }

	// The camera that draws the given layer.
	public static Camera FindCameraForLayer (int layer)
	{
		int mask = 1 << layer;
		foreach (Camera cam in Object.FindObjectsOfType<Camera>())
			if (cam != null && cam.enabled && (cam.cullingMask & mask) != 0) return cam;
		return null;
	}

	public static T[] FindActive<T> () where T : Component
	{
		return Object.FindObjectsOfType<T>();
	}

	public static Color ApplyPMA (Color c)
	{
		if (c.a != 1f)
		{
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		return c;
	}
}

public static class NGUIMath
{
	// The offset of a pivot inside a rectangle, from the bottom-left (0, 0) to the top-right (1, 1).
	public static Vector2 GetPivotOffset (UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	// The bounds of the widgets at and below trans, in trans's local space.
	public static Bounds CalculateRelativeWidgetBounds (Transform trans)
	{
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (Vector3 corner in w.worldCorners)
			{
				Vector3 v = trans.InverseTransformPoint(corner);
				if (!any)
				{
					b = new Bounds(v, Vector3.zero);
					any = true;
				}
				else b.Encapsulate(v);
			}
		}
		return b;
	}
}

public static class NGUIText
{
	public static UIFont bitmapFont;
	public static Color tint = Color.white;

	// Nothing is printed here, so no vertices are added.
	public static void Print (string text, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols) { }
}

public static class RealTime
{
	public static float time { get { return Time.realtimeSinceStartup; } }

	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
