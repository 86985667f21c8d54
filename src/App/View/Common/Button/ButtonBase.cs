/*
 * Common base for buttons. buttonEnabled records whether the button counts as enabled and, when
 * both enabledButton and disabledButton are assigned, shows one and hides the other.
 * buttonEnabledStatus also recolors every child TextView, and Text reads or writes the first child
 * TextView. Subclasses check IsEnabled before acting.
 */
using App.Util;
using BattleServer.Shared.UnityWrap;
using UnityEngine;

namespace App.View.Common.Button
{
    /// <summary>
    /// Button コンポーネントの拡張だと認識している。
    /// 
    /// どの UI画面でも共通で利用可能な UIパーツを提供するための Button。
    /// API を叩くことはない。
    /// 
    /// TextViewの色はボタンがクリックできるかどうかでチェックしています。
    /// </summary>
    public class ButtonBase : ViewBase
    {
        public GameObject enabledButton;
        public GameObject disabledButton;

        [SerializeField]
        private TextViewSetting.FontColor enabledTextColor;

        [SerializeField]
        private TextViewSetting.FontColor disabledTextColor = TextViewSetting.FontColor.DimGray;

        private bool _buttonEnabled = true;

        public virtual bool buttonEnabled
        {
            get { return _buttonEnabled; }
            set
            {
                _buttonEnabled = value;
                // If only one of the two objects is assigned, neither is toggled, though the flag
                // still changes.
                if (enabledButton != null && disabledButton != null) {
                    if (_buttonEnabled) {
                        enabledButton.SetActive (true);
                        disabledButton.SetActive (false);
                    } else {
                        enabledButton.SetActive (false);
                        disabledButton.SetActive (true);
                    }
                }
            }
        }

        /// <summary>
        /// ボタンクリックの判定と、TextViewの色を一緒に変更
        /// </summary>
        /// <value><c>true</c> if button enabled status; otherwise, <c>false</c>.</value>
        public bool buttonEnabledStatus
        {
            set 
            {
                buttonEnabled = value;
                // Passing true includes inactive children, so labels under the hidden button
                // object are recolored too.
                var textViews = this.GetComponentsInChildren<TextView>(true);
                foreach (var textView in textViews)
                {
                    textView.SetTextColor(value ? enabledTextColor : disabledTextColor);
                }
            }
        }


        public string Text {
            get {
                // Without includeInactive, labels under an inactive object are skipped; when none
                // are found, the getter returns an empty string and the setter does nothing.
                var textViews = this.GetComponentsInChildren<TextView>();
                if (0 < textViews.Length) {
                    return textViews [0].text;
                }
                return string.Empty;
            }
            set {
                var textViews = this.GetComponentsInChildren<TextView>();
                if (0 < textViews.Length) {
                    textViews [0].text = value;
                }
            }
        }

        public void Start()
        {
        }

        public override void UpdateView()
        {
        }

        protected bool IsEnabled()
        {
            return this.buttonEnabled;
        }

    }
}
