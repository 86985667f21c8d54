/*
 * Builds an artifact's 3D model under this view. It loads the texture list, composes one texture
 * from it, loads the model, applies materials to every renderer and parents the model here. Build
 * is a coroutine and must run to its end. Artifact and gender are stored only after a build
 * succeeds, so ApplyArtifactOffset uses the last completed one.
 */
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.Model.Master;
using App.Model;
using UnityEngine;
using System;

namespace App.View.Common
{
    /// <summary>
    /// アーティファクトモデルの表示に使うView
    /// </summary>
    public class ArtifactModelView : ViewBase
	{
		protected const string SHADER_NAME = "Shader Forge/12ordins_BaseShader";
		protected const string MAIN_TEXTURE_NAME = "_Color_Texture";

		private Artifact artifact;
		private int gender;

		public IEnumerator Build(Artifact artifact, int gender)
		{
			// すでに表示されていた物をクリア.
			this.ClearChild();

			// Animatorコンポーネントがあったら削除.
			Animator animator = this.gameObject.GetComponent<Animator>();
			if (animator != null) {
				Destroy (animator);	
			}
			// モデル情報が切り替わったのでマテリアルを読み込む.
			IEnumerator coroutineTexture = ArtifactResources.LoadArtifactTextureList(artifact, gender, artifact.position);
			yield return CoroutineWrapper.BeginCoroutine(coroutineTexture);
			// The loader's result is read from the enumerator's Current after it has finished,
			// which is its last yielded value.
			ArtifactTextureListObject textureListObj = coroutineTexture.Current as ArtifactTextureListObject;
			// A failed load leaves the view empty, because the old children were already cleared
			// above.
			if( textureListObj == null){
				yield break;
			}

			// オブジェクトに反映してテクスチャを更新する
			Texture2D texture = CompositeTexture(artifact, textureListObj, gender);
			// Modelも読み込めたので, 紐付けて表示.
			IEnumerator coroutineModel = ArtifactResources.LoadArtifactModel(artifact, gender, artifact.position);
			yield return CoroutineWrapper.BeginCoroutine(coroutineModel);
			GameObject instance = (GameObject)coroutineModel.Current;
			if (instance == null) {
				yield break;
			}
			// One material with the composed texture is made per build and passed for every
			// renderer, together with the effect materials keyed by object path.
			Material material = new Material( Shader.Find(SHADER_NAME));
			material.SetTexture (MAIN_TEXTURE_NAME, texture);

            Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
            Dictionary<string, Material> dictObjNameToMaterial = textureListObj.GetDictEffectObjectPathToMaterial(ArtifactResources.GetTextureWeaponEffect());
            foreach (Renderer renderer in renderers)
            {
                MaterialAttacher.Set(dictObjNameToMaterial, renderer, material);

                var _renderer = renderer as SkinnedMeshRenderer;
                if(_renderer != null)
                {
                    // Updating bounds while offscreen stops skinned meshes from being culled when
                    // their animated pose moves outside the original bounds.
                    _renderer.updateWhenOffscreen = true;
                }
            }
			
			this.artifact = artifact;
			this.gender = gender;

			// instanceのTransformを親に出す.
			instance.transform.parent = this.transform;
			instance.transform.localScale = Vector3.one;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localEulerAngles = Vector3.zero;
		}

		/// <summary>
		/// アーティファクトデータのオフセット補正を適用する.
		/// </summary>

		public void ApplyArtifactOffset() {
			GachaArtifactOffsetManager.ApplyArtifactOffset (this.gameObject, this.artifact, this.gender);
		}

		/// <summary>
		/// テクスチャを結合する
		/// </summary>
		private static Texture2D CompositeTexture(Artifact artifact, ArtifactTextureListObject textureListObj, int gender) {
			Texture2D[] textureBaseList = textureListObj.GetTextures ();
			Texture2D result = null;
			// 装備品合成用の sticker サイズテクスチャが来るので合成して使用
			if( textureBaseList .Length <= 1) {
				// A single texture is used as it is; with more than one, they are stained with the
				// artifact's colors into one atlas.
				result = textureBaseList [0];
			} else {

                Color[] colors = Array.ConvertAll(artifact.color.ToArray(), hexColor => UnityUtil.ConvertToColor(hexColor));

				// Missing colors become Color.clear: with two hex colors the third is clear, and
				// the fourth is always black.
				Color mainColor	= colors.Length > 0 ? colors[0] : Color.clear;
                Color subColor  = colors.Length > 1 ? colors[1] : Color.clear;
				Color thirdColor = colors.Length > 2 ? colors[2] : Color.clear;
				Color fourthColor = Color.black;
				
				AvatarStainTextureComponent component = new AvatarStainTextureComponent (
					textureListObj,
					artifact.GetTextureListFileName(gender),
					mainColor,
					subColor,
					thirdColor,
					fourthColor
				);
				result = AvatarAtlasMaker.Stain (component);
			}
			return result;
		}
	}
}
