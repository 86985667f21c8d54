using UnityEngine;

namespace App.View.Common
{
	/// <summary>
	/// The root of the avatar model prefab (Resources InBuild/Avatar/AvatarModel) that the avatar
	/// cache instantiates for each user; the type writer's motion tag names it.
	/// </summary>
	public class AvatarModel : MonoBehaviour
	{
	}
}
