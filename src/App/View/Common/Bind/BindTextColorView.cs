/*
 * Compares two numbers read from the first two entries of BindPaths, which must both exist, and
 * colors the TextView by the result. When Format is set, it also writes their difference as text.
 * If either value is null, color and text stay unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using App.Util;

namespace App.View.Common.Bind
{
    /// <summary>
    /// paths に記載した 2つのパスを比較して色を変える
    /// </summary>
    public class BindTextColorView : BindMultiView
    {
        [SerializeField]
        private TextViewSetting.FontColor highColor = TextViewSetting.FontColor.LightPurple;

        [SerializeField]
        private TextViewSetting.FontColor equalColor;

        [SerializeField]
        private TextViewSetting.FontColor rowColor = TextViewSetting.FontColor.Red;

        public string Format = String.Empty;

        private TextView textView;

        public void Awake()
        {
            base.Awake ();

            this.textView = base.GetComponent<TextView>(); 
        }

        public override void UpdateView()
        {
            List<String> viewTexts = new List<string>();
            var numPair1 = GetByPath(BindPaths[0]);
            var numPair2 = GetByPath(BindPaths[1]);

            if (numPair1 == null || numPair2 == null) {
                return;
            }

            var num1 = float.Parse(numPair1.ToString());
            var num2 = float.Parse(numPair2.ToString());

            // A first value above the second takes rowColor, an equal one takes equalColor, and a
            // smaller one takes highColor.
            if (num1 > num2) {
                this.textView.SetTextColor(rowColor);
            } 
            else if (num1 == num2) {
                this.textView.SetTextColor(equalColor);
            }
            else if(num1 < num2) {
                this.textView.SetTextColor(highColor);
            }

            // The difference is second minus first; for example, 120 and 150 with Format "0" show
            // 30 in highColor.
            if(Format != string.Empty) {
                this.textView.SetText((num2-num1).ToString(Format));
            }
        }
    }
}
