using System.Collections.Generic;
using UnityEngine;

namespace App.View.Common
{
	/// <summary>
	/// Makes the avatar's textures: Stain dyes a part's texture with its colours, Combine puts the
	/// parts' textures together into one atlas.
	/// </summary>
	public static class AvatarAtlasMaker
	{
		/// <summary>
		/// The part's base texture ("_cl") from its texture list, dyed through its masks ("_m1" to
		/// "_m3", "_sm" for the skin).
		/// </summary>
		public static Texture2D Stain(AvatarStainTextureComponent component)
		{
			var list = component.textureList;
			var name = component.texturePath;
			return ColoringAvatarTexture.StainTexture(
				ColoringAvatarTexture.ReadTexture(list, name + "_cl"),
				ColoringAvatarTexture.ReadTexture(list, name + "_m1"),
				ColoringAvatarTexture.ReadTexture(list, name + "_m2"),
				ColoringAvatarTexture.ReadTexture(list, name + "_m3"),
				ColoringAvatarTexture.ReadTexture(list, name + "_sm"),
				component.dyeColor1, component.dyeColor2, component.dyeColor3, component.skinColor);
		}

		/// <summary>
		/// A width x height atlas split into a square grid of cells, one for each texture, each
		/// texture scaled to fit its cell.
		/// </summary>
		public static AvatarAtlas Combine(Dictionary<string, Texture2D> textures, int width, int height)
		{
			var atlas = new AvatarAtlas();
			atlas.texture = new Texture2D(width, height, TextureFormat.RGBA32, false);

			int columns = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(textures.Count)));
			int rows = Mathf.Max(1, Mathf.CeilToInt((float)textures.Count / columns));
			int cellWidth = width / columns;
			int cellHeight = height / rows;
			int index = 0;
			foreach (var pair in textures)
			{
				int left = (index % columns) * cellWidth;
				int bottom = (index / columns) * cellHeight;
				for (int y = 0; y < cellHeight; y++)
				{
					for (int x = 0; x < cellWidth; x++)
					{
						atlas.texture.SetPixel(left + x, bottom + y, pair.Value.GetPixelBilinear((x + 0.5f) / cellWidth, (y + 0.5f) / cellHeight));
					}
				}
				atlas.rects.Add(pair.Key, new Rect((float)left / width, (float)bottom / height, (float)cellWidth / width, (float)cellHeight / height));
				index++;
			}
			atlas.texture.Apply();
			return atlas;
		}
	}
}
