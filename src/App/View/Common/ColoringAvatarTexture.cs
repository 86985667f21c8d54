/*
 * Builds recolored avatar textures on the GPU. A base texture is drawn through a custom coloring
 * shader, using per-region colors and masks, into a temporary render texture, and the result is
 * read back into a new Texture2D. CompositeAvatarMask packs four separate masks into the RGBA
 * channels of one texture, in the same order as _Color1 to _Color4. ReadTexture picks a texture by
 * name from an artifact list.
 */
using System;
using UnityEngine;

using App.Util;

using BattleServer.Shared.UnityWrap;

namespace App.View.Common {
	public class ColoringAvatarTexture {
		public static Texture2D ReadTexture(ArtifactTextureListObject obj, string textureName) {
			if (obj == null) return null;

			var textures = obj.GetTextures();

			// Returns the first non-null texture whose name matches exactly, or null when none
			// does.
			return Array.Find(textures, (Texture2D a) => {
				return a != null && a.name == textureName; 
			});
		}


		public static Texture2D StainTexture(Texture2D texBase, 
			Texture2D texMask1, Texture2D texMask2, Texture2D texMask3, Texture2D texMaskSkin,
			Color color1, Color color2, Color color3, Color colorSkin) {

			// Without a base texture, a new 256x256 texture is returned instead of a colored one.
			if (texBase == null) return new Texture2D (256, 256);

			var width = texBase.width;
			var height = texBase.height;
			var texRender = RenderTexture.GetTemporary(width, height); 
			texRender.filterMode = FilterMode.Point;
			texRender.wrapMode = TextureWrapMode.Clamp;

			// Colors and masks pair up by number, with the skin color and skin mask in slot 4.
			var matColoring = new Material(Shader.Find("Custom/ColoringAvatarTexture"));
			matColoring.SetColor("_Color1", color1);
			matColoring.SetColor("_Color2", color2);
			matColoring.SetColor("_Color3", color3);
			matColoring.SetColor("_Color4", colorSkin);
			matColoring.SetTexture("_Mask1Tex", texMask1);
			matColoring.SetTexture("_Mask2Tex", texMask2);
			matColoring.SetTexture("_Mask3Tex", texMask3);
			matColoring.SetTexture("_Mask4Tex", texMaskSkin);

			Graphics.Blit(texBase, texRender, matColoring);

			// Read back as RGB24, so the result has no alpha channel, and the caller owns the
			// returned texture.
			var texStained = DrawTexture(texRender, TextureFormat.RGB24);

			// Both are freed only after the read-back, which still needs the render texture.
			RenderTexture.ReleaseTemporary(texRender);
			GameObject.DestroyImmediate(matColoring);

			return texStained;
		}


		 public static Texture2D StainTexture(Texture2D texBase, Texture2D texMask, Color color1, Color color2, Color color3, Color colorSkin) {
             // TickCount is masked with Int32.MaxValue, so the logged stamp stays non-negative
             // after the counter wraps.
             DebugWrap.Log(string.Format("{0} StainTexture start", Environment.TickCount & Int32.MaxValue), false);

            // texBase must not be null here, since its width is read directly.
            var width = texBase.width;
			var height = texBase.height;
			var texRender = RenderTexture.GetTemporary(width, height); 
			texRender.filterMode = FilterMode.Point;
			texRender.wrapMode = TextureWrapMode.Clamp;

			// This shader takes a single combined mask instead of four separate ones.
			var matColoring = new Material(Shader.Find("Custom/ColoringAvatarTexture2"));
			matColoring.SetColor("_Color1", color1);
			matColoring.SetColor("_Color2", color2);
			matColoring.SetColor("_Color3", color3);
			matColoring.SetColor("_Color4", colorSkin);
			matColoring.SetTexture("_MaskTex", texMask);

			DebugWrap.Log(string.Format("{0} Graphics.Blit start", Environment.TickCount & Int32.MaxValue), false);
            Graphics.Blit(texBase, texRender, matColoring);
			DebugWrap.Log(string.Format("{0} Graphics.Blit end", Environment.TickCount & Int32.MaxValue), false);

            DebugWrap.Log(string.Format("{0} ReadPixels start", Environment.TickCount & Int32.MaxValue), false);
            var texStained = DrawTexture(texRender, TextureFormat.RGB24);
            DebugWrap.Log(string.Format("{0} ReadPixels end", Environment.TickCount & Int32.MaxValue), false);

            RenderTexture.ReleaseTemporary(texRender);
			GameObject.DestroyImmediate(matColoring);

            DebugWrap.Log(string.Format("{0} StainTexture end", Environment.TickCount & Int32.MaxValue), false);

            return texStained;
		}

		// アバターマスクの作成 (各マスク画像の RGBA で管理する -> _Color1-4 で使用するユニフォーム値と同じ順番)
		public static Texture2D CompositeAvatarMask(int width, int height, Texture2D texMask1, Texture2D texMask2, Texture2D texMask3, Texture2D texMaskSkin) {
			// The texture has no mipmaps, and every pixel is set one by one on the CPU, so cost
			// grows with width times height. Apply uploads once at the end.
			var tex = new Texture2D(width, height, TextureFormat.RGBA32, false);

			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					var color = GetColor(x, y, texMask1, texMask2, texMask3, texMaskSkin);
					tex.SetPixel(x, y, color);
				}
			}

			tex.Apply(false);
			return tex;
		}

		private static Color GetColor(int x, int y, Texture2D texMask1, Texture2D texMask2, Texture2D texMask3, Texture2D texMaskSkin) {
			var color = new Color();
			// Each channel is one minus that mask's alpha: a mask alpha of 0.25 gives 0.75. A null
			// mask leaves its channel at 0 from new Color().
			if (texMask1 != null)
				color.r = 1f - texMask1.GetPixel(x, y).a;
			if (texMask2 != null)
				color.g = 1f - texMask2.GetPixel(x, y).a;
			if (texMask3 != null)
				color.b = 1f - texMask3.GetPixel(x, y).a;
			if (texMaskSkin != null)
				color.a = 1f - texMaskSkin.GetPixel(x, y).a;
			
			return color;
		}

		private static Texture2D DrawTexture(RenderTexture texRender, TextureFormat format = TextureFormat.RGB24) {
			// ReadPixels copies from the active render target, so this one is made active first
			// and the active target is cleared to null afterwards.
			RenderTexture.active = texRender;
			var tex = new Texture2D(texRender.width, texRender.height, format, false);
			tex.ReadPixels (new Rect (0, 0, texRender.width, texRender.height), 0, 0, false);
			tex.Apply(false);
			RenderTexture.active = null;

			return tex;
		}
	}
}
