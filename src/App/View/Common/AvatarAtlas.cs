using System.Collections.Generic;
using UnityEngine;

namespace App.View.Common
{
	/// <summary>
	/// A texture made of several textures, with each one's place in it keyed by its name, in UV
	/// units (0 to 1).
	/// </summary>
	public class AvatarAtlas
	{
		public Texture2D texture;
		public Dictionary<string, Rect> rects = new Dictionary<string, Rect>();
	}
}
