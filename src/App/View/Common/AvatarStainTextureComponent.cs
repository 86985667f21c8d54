using UnityEngine;

namespace App.View.Common
{
	/// <summary>
	/// What AvatarAtlasMaker.Stain dyes: an artifact's texture list and texture path, its three dye
	/// colours and the skin (or fourth) colour.
	/// </summary>
	public class AvatarStainTextureComponent
	{
		public ArtifactTextureListObject textureList;
		public string texturePath;
		public Color dyeColor1;
		public Color dyeColor2;
		public Color dyeColor3;
		public Color skinColor;

		public AvatarStainTextureComponent(ArtifactTextureListObject textureList, string texturePath,
			Color dyeColor1, Color dyeColor2, Color dyeColor3, Color skinColor)
		{
			this.textureList = textureList;
			this.texturePath = texturePath;
			this.dyeColor1 = dyeColor1;
			this.dyeColor2 = dyeColor2;
			this.dyeColor3 = dyeColor3;
			this.skinColor = skinColor;
		}
	}
}
