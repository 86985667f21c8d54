/*
 * Reads a value from BindPath and hands it to the SpriteView on the same object as a fill amount,
 * tweened over 0.3 seconds when HasAnimation is set; a null value leaves the fill unchanged.
 */
using UnityEngine;
using App.Util;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した float を塗り量として使用する。
    /// </summary>
    public class BindFilledView : BindSingleView
    {
        // 塗りアニメーション
        public bool HasAnimation = false; 

        private SpriteView spriteView;

        public override void Awake ()
        {
            base.Awake ();

            this.spriteView = base.GetComponent<SpriteView> (); 
        }

        public override void UpdateView ()
        {
            object widthObj = this.GetByPath (this.BindPath);
            if(widthObj == null) {
                return;
            }

            float fillAmount = System.Convert.ToSingle(widthObj);
            this.spriteView.SetFillAmount(fillAmount, 0.3f, HasAnimation);
        }
    }
}
