// Stand-in for NGUI's UICamera (NGUI is not available here): the touch state that event handlers read.
// Nothing raycasts here; whoever delivers a tap sets hoveredObject, currentTouchID and the touch first.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public class MouseOrTouch
	{
		public GameObject dragged;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

	public static GameObject hoveredObject;
	public static Vector3 lastWorldPosition = Vector3.zero;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = 0;
	public static ControlScheme currentScheme = ControlScheme.Touch;

	public static bool IsHighlighted (GameObject go)
	{
		return go != null && hoveredObject == go;
	}

	// The touch with this id, made on first use.
	public static MouseOrTouch GetTouch (int id)
	{
		MouseOrTouch touch;
		if (!mTouches.TryGetValue(id, out touch))
		{
			touch = new MouseOrTouch();
			mTouches[id] = touch;
		}
		return touch;
	}
}
