/*
 * Scales the width, height or both of a SpriteView by a percentage read from BindPath. The
 * percentage is always measured against the size captured in Awake, so repeated updates never
 * compound.
 */
using UnityEngine;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した int を倍率に使用し、
    /// 画像（not Sliced）をスケールリングする。
    /// </summary>
    public class BindScaleView : BindSingleView
    {
        public bool x = false;

        public bool y = false;

        public float duration = 0.5f;

        // HOTween アニメーションの
        public bool HasAnimation = false; 

        public SpriteView spriteView;

        private int width;

        private int height;

        public override void Awake ()
        {
            base.Awake ();

            if (this.spriteView == null) {
                this.spriteView = base.GetComponent<SpriteView>(); 
            }

            if (this.spriteView != null) {
                this.width = this.spriteView.GetWidth();
                this.height = this.spriteView.GetHeight();
            }

            Holoville.HOTween.HOTween.Init (true, true, true); 
        }

        public override void UpdateView ()
        {
            if(this.spriteView == null) {
                return;
            }

            var valueObj = this.GetByPath(this.BindPath);
            if (valueObj == null) {
                return;
            }

            // The value is parsed from its string form and divided by 100, so 50 on a 200-pixel
            // width gives 100 when x is set; an axis left off keeps its base size.
            var percent = float.Parse(valueObj.ToString()) / 100;
            var newWidth = x ? (int)(this.width * percent): this.width;
            var newHeight = y ? (int)(this.height * percent): this.height;
            this.spriteView.SetWidth(newWidth, this.duration, this.HasAnimation);
            this.spriteView.SetHeight(newHeight, this.duration, this.HasAnimation);
        }
    }
}
