/*
 * Reads each path in BindPaths, localizes the string form of each value, and fills the
 * placeholders of Format with the results in path order before setting the text on the TextView of
 * the same object.
 */
using UnityEngine;
using System.Collections.Generic;

namespace App.View.Common.Bind
{
    /// <summary>
    /// 複数の bindPath からデータを取得して一つのテキストに表示する。
    /// </summary>
    public class BindMultiTextView : BindMultiView
    {
        public string Format;

        private TextView textView;

        public override void Awake ()
        {
            base.Awake ();

            this.textView = base.GetComponent<TextView>(); 
        }

        public override void UpdateView()
        {
            List<string> viewTexts = new List<string>();
            foreach(var path in this.BindPaths) {
                object valueObj = this.GetByPath(path);
                if(valueObj != null) {
                    viewTexts.Add(Localization.Get(valueObj.ToString()));
                } else {
                    // A null value still takes its slot as an empty string, so {1} keeps pointing
                    // at the second path.
                    viewTexts.Add(string.Empty);
                }
            }

            this.textView.SetText(string.Format(Format, viewTexts.ToArray()));
        }
    }
}
