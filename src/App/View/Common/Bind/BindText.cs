/*
 * Shows the value at BindPath in the UnityEngine.UI.Text on the same object, which Awake clears.
 * Primitive values go through Format, clamped to max when max is non-zero, and other values are
 * localized by their string form first.
 */
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した、数値、文字列、Localizeされた文字列を表示する
    /// </summary>
    public class BindText : BindSingleView
    {
        public float max;
        public string Format = "{0}";
        protected UnityEngine.UI.Text text;
        public override void Awake()
        {
            base.Awake();
            this.text = base.GetComponent<UnityEngine.UI.Text>();
            this.text.text = string.Empty;
        }

        public override void UpdateView ()
        {
            var value = this.GetByPath (this.BindPath);
            if(value != null) {
                if(value.GetType().IsPrimitive)  {
                    var switcher = 0f;
                    // For example, with max 99 a value of 150 is shown as 99; a max of 0 turns
                    // clamping off, and values at or below max keep their own type.
                    if (this.max != 0
                        && float.TryParse (value.ToString (), out switcher)
                        && switcher > this.max)
                        value = this.max;
                    this.text.text = string.Format (this.Format, value);
                } else {
                    this.text.text = string.Format (this.Format, Localization.Get(value.ToString()));
                }
            }

        }
    }
}
