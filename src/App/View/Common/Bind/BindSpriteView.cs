/*
 * Uses the string form of the value at BindPath as a sprite name on the required SpriteView,
 * logging the value first; a null value is logged but leaves the sprite unchanged.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得したファイル名でスプライトを変更する。
    /// </summary>
    [RequireComponent(typeof(SpriteView))]
    public class BindSpriteView : BindSingleView
    {
        private SpriteView spriteView;

        public override void Awake ()
        {
            base.Awake ();

            this.spriteView = base.GetComponent<SpriteView>(); 
        }

        public override void UpdateView ()
        {
            var valueObj = GetByPath(BindPath);
            DebugWrap.Log("image:" + valueObj);
            if(valueObj != null) {
                spriteView.SetSprite(valueObj.ToString());
            }
        }
    }
}
