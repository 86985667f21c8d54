/*
 * Asset holding an artifact's textures and effect settings. It builds one effect material per
 * setting, keyed by the object path that the setting names.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace App.View.Common
{
    /// <summary>
    /// One effect entry: path names the object it applies to, shaderName names the shader, and the
    /// rest feed that shader's texture and speed properties.
    /// </summary>
    [Serializable]
    public class ArtifactEffectSetting
    {
        public string path;
        public string shaderName;
        public Vector2 tiling;
        public Vector2 offset;
        public float xspeed;
        public float yspeed;
        public float blinkspeed;
    }

	/// <summary>
	/// ArtifactTexture List を保持する ScriptableObject
	/// </summary>
	public class ArtifactTextureListObject : ScriptableObject {

		[SerializeField] private Texture2D[] textures;
        [SerializeField] private ArtifactEffectSetting[] effects;

        /**
		 * 複数部位のテクスチャを StickerSize に纏めたもの
		 */
		public Texture2D[] GetTextures() {
			return textures;
		}

        /// <summary>
        /// effect情報のリストを返す
        /// </summary>
        public ArtifactEffectSetting[] GetArtifactEffectSettings()
        {
            return effects;
        }

        /// <summary>
        /// オブジェクトのpathをキーに、指定したテクスチャを使用したmaterialを値にしたDictionaryを返す
        /// </summary>
        public Dictionary<string, Material> GetDictEffectObjectPathToMaterial(Texture texture)
        {
            // With no effects configured, an empty map is returned rather than null.
            if(effects == null){
                return new Dictionary<string, Material>();
            }
            // A new material is built on every call, and two settings with the same path make
            // ToDictionary throw.
            return effects.ToDictionary(a => a.path, a => (CreateArtifactEffectMaterial(texture, a)));
        }

        /// <summary>
        /// エフェクト用のマテリアルを指定のsettingの内容で生成する
        /// </summary>
        private static Material CreateArtifactEffectMaterial(Texture texture, ArtifactEffectSetting setting)
        {
            var shader = Shader.Find(setting.shaderName);
            Material material = new Material(shader);
            material.shader = shader;
            // Offset and tiling are both applied to the _ColorTexture slot that receives the
            // passed texture.
            material.SetTexture("_ColorTexture", texture);
            material.SetTextureOffset("_ColorTexture",setting.offset);
            material.SetTextureScale("_ColorTexture",setting.tiling);

            material.SetFloat("_X_Speed",setting.xspeed);
            material.SetFloat("_Y_Speed",setting.yspeed);
            material.SetFloat("_Blink_Speed",setting.blinkspeed);
            return material;
        }
    }
}
