/*
 * Copies the value at BindPath into the UISlider on the same object; the value must be a boxed
 * float, because it is unboxed directly, and null leaves the slider as it is.
 */
using UnityEngine;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した float をSliderに表示する
    /// </summary>
    public class BindSliderView : BindSingleView
    {
        private UISlider slider;

        public override void Awake ()
        {
            base.Awake ();

            this.slider = base.GetComponent<UISlider>(); 
        }

        public override void UpdateView ()
        {
            object val = this.GetByPath (this.BindPath);
            if(val != null) {
                this.slider.value = (float)val;
            }
        }
    }

}
