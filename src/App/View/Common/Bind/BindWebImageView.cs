/*
 * Sets the string form of the value at BindPath as the ImageUrl of the WebImageView on the same
 * object and calls Repaint; the value is logged first, and null leaves the image unchanged.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した URL で画像を変更する。
    /// </summary>
    [RequireComponent(typeof(WebImageView))]
    public class BindWebImageView : BindSingleView
    {
        private WebImageView webImageView;

        public override void Awake ()
        {
            base.Awake ();
            
            webImageView = base.GetComponent<WebImageView>(); 
        }

        public override void UpdateView ()
        {
            var valueObj = GetByPath(BindPath);
            DebugWrap.Log("image:" + valueObj);
            if(valueObj != null) {
                WebImageView wv = base.gameObject.GetComponent<WebImageView>();
                wv.ImageUrl = valueObj.ToString();
                wv.Repaint();
            }
        }
    }
}
