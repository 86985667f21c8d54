/*
 * A TextureView that shows an image downloaded from ImageUrl through a mask shader. In play mode,
 * Start calls Repaint, which starts RepainAsync. That coroutine waits on SetWebTexture, applies
 * the mask shader and texture again, then raises _onWebImageLoaded. Outside play mode, Repaint
 * only sets up a blank masked texture when none is assigned. OnEnable applies the mask each time
 * the component is enabled, and OnDestroy releases the last downloaded texture.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using App.Util;

namespace App.View.Common
{
	public class WebImageView : TextureView
	{
		///////////////////////////////////////////////////////////////////////
		// public classes / structs.
		///////////////////////////////////////////////////////////////////////
		[SerializeField]
		protected string imageUrl_;

		public string ImageUrl
		{ 
			set { imageUrl_ = value; }
			get { return imageUrl_; }
		}

		[SerializeField]
		protected int width_;

		public int Width
		{ 
			set { width_ = value; }
			get { return width_; }
		}

		[SerializeField]
		protected int height_;

		public int Height
		{ 
			set { height_ = value; }
			get { return height_; }
		}
		
		[SerializeField]
		protected Texture maskTexture_;
		
		static readonly string SHADER_NAME = "Custom/TextureMaskShader";
		static readonly string PLAIN_TEXTURE_PATH = "Images/bord";

		public virtual Texture maskTexture
		{
			get
			{
				// The material's _Mask texture comes first, then the serialized field, and null is
				// returned when neither is set.
				if (material != null && material.HasProperty ("_Mask") && material.GetTexture ("_Mask") != null) {
					return material.GetTexture ("_Mask");
				} else if (maskTexture_ != null) {
					return maskTexture_;
				}
				
				return null;
			}
			set
			{
				RemoveFromPanel();
				// With no material, nothing changes, and the new value is not stored in
				// maskTexture_ either.
				Material mat = material;
				if (mat != null)
				{
					// 代入前にUITextureの機能でパネルのdrawCallsリストから現在のマテリアルの参照を削除する.
					// showProc内で削除するとerror: Scene hierarchy is corrupt! が発生する.
					panel = null;
					
					// マテリアルに参照渡し.
					maskTexture_ = value;
					mat.SetTexture ("_Mask", value);
					
					// The panel is rebuilt only while the component is enabled; when disabled, the
					// texture is still set on the material.
					if (enabled)
						CreatePanel();
				}
			}
		}

		public delegate void WebImageLoaded(WebImageView scr);
		public WebImageLoaded _onWebImageLoaded;

		///////////////////////////////////////////////////////////////////////
		// public functions.
		///////////////////////////////////////////////////////////////////////
		public void Start ()
		{
			Repaint ();
		}
		
		public void Repaint()
		{	
			if (Application.isPlaying) {
				CoroutineWrapper.BeginCoroutine (RepainAsync (), null);
			}
			// プレイ中でなければ朽ちないようにする暫定対策.
			// エディタ起動中にフィールドマスクを適用させる場合.
			else {

				if (mainTexture == null) {
					// 一度空白のテクスチャを当てないとTexture.builtinTextureが扱えハマりのでクリアする.
					this.SetWebTexture (string.Empty, 0, 0);
					this.shader = Shader.Find (SHADER_NAME);
					this.maskTexture = maskTexture_;
				}			
			}
		}

		public IEnumerator RepainAsync()
		{
			if( !string.IsNullOrEmpty( this.ImageUrl ) )
			{
				// Execution continues only once what SetWebTexture returns has completed, so the
				// callback below sees the loaded texture.
				yield return this.SetWebTexture(this.ImageUrl, this.Width, this.Height);
				// シェーダは念の為再度セットし直す.
				this.shader = Shader.Find(SHADER_NAME);
				this.maskTexture = maskTexture_;
				if (_onWebImageLoaded != null)
				{
					_onWebImageLoaded(this);
				}
			}
			else
			{
				// An empty URL clears both the web texture and mainTexture, and the callback is
				// not raised.
				this.SetWebTexture( string.Empty, 0, 0);
				this.mainTexture = null;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable ();
			
			this.shader = Shader.Find(SHADER_NAME);
			this.maskTexture = maskTexture_;
		}
		
		public void OnDestroy()
		{
			// 明示的にWebTextureのDestroyを明示的に呼ばないとリークする恐れありるので試しに実装してみる.
			Texture t = mainTexture;
			this.SetWebTexture( string.Empty, 0,0);
			UnityUtil.Destroy(t);
		}
	}

} // namespace App.View.Common.
