using UnityEngine;

namespace App.Util
{
	public static class GameObjectExtensions
	{
		/// <summary>
		/// Whether the object is shown: active itself and under active parents.
		/// </summary>
		public static bool GetActive(this GameObject gameObject)
		{
			return gameObject.activeInHierarchy;
		}
	}
}
