using UnityEngine;

namespace App.View.Common.Animation
{
	/// <summary>
	/// Position tween of a grid item. Callers describe the tween in a ControllerRequest whose keys and
	/// values are named here: which position is tweened, where it starts and ends, how long, after what
	/// delay, whether the end is relative to the start, whether the object is destroyed at the end, and
	/// the loop style.
	/// </summary>
	public class PositionTweenAnimation : MonoBehaviour
	{
		public const string ON_GRID_REPOSITION_END_CALLBACK = "OnGridRepositionEndCallback";
		public const string GRID_CALLBACK_TWEEN = "GridCallbackTween";
		public const string GRID_CALLBACK_START_POSITION = "GridCallbackStartPosition";
		public const string GRID_CALLBACK_CUSTOM_START_POSITION = "GridCallbackCustomStartPosition";
		public const string GRID_CALLBACK_END_POSITION = "GridCallbackEndPosition";
		public const string GRID_CALLBACK_DURATION = "GridCallbackDuration";
		public const string GRID_CALLBACK_DELAY = "GridCallbackDelay";
		public const string GRID_CALLBACK_DESTROY_OBJECT = "GridCallbackDestroyObject";
		public const string GRID_CALLBACK_IS_RELATIVE = "GridCallbackIsRelative";
		public const string GRID_CALLBACK_STYLE = "GridCallbackStyle";

		public enum TweenType
		{
			Position,
			Localposition,
		}

		public enum StartPositionType
		{
			Current,
			Custom,
		}

		public enum StyleType
		{
			Once,
			Loop,
			PingPong,
		}
	}
}
