// Stands in for the Unity engine's Input: no touch screen, keyboard or mouse here, so there are no touches and no
// keys are down; the location service is off.
using System;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;
		public static Touch[] touches { get { return new Touch[0]; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool anyKey { get { return false; } }
		public static bool anyKeyDown { get { return false; } }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		/// <summary>
		/// Any key name gives false here; Unity throws an ArgumentException for a name it does not
		/// know.
		/// </summary>
		public static bool GetKey(string name) { return false; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		/// <summary>
		/// Unity throws for an axis name that is not set up; here any name gives 0.
		/// </summary>
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static LocationService location { get; } = new LocationService();
		public static Vector3 acceleration { get { return Vector3.zero; } }
	}
}
