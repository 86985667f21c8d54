/*
 * Sets the Texture at BindPath on the UITexture of the same object and clears that reference on
 * destroy; a null value is skipped, while a non-Texture value sets mainTexture to null through the
 * as cast.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した Texture を表示する
    /// </summary>
    public class BindTextureView : BindSingleView
    {
        protected UITexture texture;
        public override void Awake()
        {
            base.Awake();
            this.texture = base.GetComponent<UITexture>();
        }

        public override void OnDestroy()
        {
            texture.mainTexture = null;
            base.OnDestroy();
        }

        public override void UpdateView ()
        {
            var value = this.GetByPath (this.BindPath);
            if(value != null) {
                texture.mainTexture = value as Texture;
            }
        }
    }
}
