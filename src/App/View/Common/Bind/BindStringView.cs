/*
 * Formats the non-null value at BindPath with the inherited Format and sets it as it is, skipping
 * the clamping and localization that BindTextView applies.
 */
using UnityEngine;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した string を表示する
    /// </summary>
    public class BindStringView : BindTextView
    {
        public override void UpdateView ()
        {
            var value = this.GetByPath (this.BindPath);
            if(value != null) {
                this.textView.SetText(string.Format(this.Format, value));
            }
        }
    }
}
