using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// Takes a PNG of a part of the screen: from position (pixels from the bottom left), size wide.
	/// With a camera, that camera is drawn alone, with its background alpha; without one, the
	/// screen as drawn this frame (call it after WaitForEndOfFrame).
	/// </summary>
	public static class Capture
	{
		public static byte[] TakeCapture(Camera camera, Vector2 position, Vector2 size)
		{
			RenderTexture previous = RenderTexture.active;
			RenderTexture renderTexture = null;
			if (camera != null)
			{
				renderTexture = new RenderTexture(SafeScreen.width, SafeScreen.height, 24);
				camera.targetTexture = renderTexture;
				camera.Render();
				camera.targetTexture = null;
				RenderTexture.active = renderTexture;
			}

			Texture2D texture = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);
			texture.ReadPixels(new Rect(position.x, position.y, size.x, size.y), 0, 0);
			texture.Apply();
			byte[] bytes = texture.EncodeToPNG();

			RenderTexture.active = previous;
			Object.Destroy(texture);
			if (renderTexture != null)
			{
				Object.Destroy(renderTexture);
			}
			return bytes;
		}
	}
}
