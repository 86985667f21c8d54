/*
 * An editable row for one talk phrase, made of an input field and a label. The label shows a
 * shortened copy of the text, while _text holds the full phrase. Focus in puts the full text back
 * into the label, and focus out reads the label into _text and shortens it again. The text
 * property reports an empty string whenever the input is empty.
 */
using UnityEngine;
using App.Model;
using App.Util;
using App.View.Option;
using App.NGUI;
using App.View.Common;

namespace App.View.Option
{

	public class OptionTalkChildView : ListViewBase {
		[SerializeField]
		private TextView word;
		[SerializeField]
		private NGUIUIInput input;
		private string _text;

		private void Awake() {
			input.OnFocusIn = OnFocusIn;
			input.OnFocusOut = OnFocusOut;
		}

		/// <summary>
		/// 表示テキストをセットします。
		/// </summary>
		public override void UpdateWidget(ModelBase model) {
			base.UpdateWidget(model);
			input.defaultText = Localization.Get( "NoSettings" );
			var phraseModel = model as global::App.Model.Phrase;
			_text = phraseModel.content;
			// For an empty phrase the label is left as it was, and the input shows its
			// "NoSettings" default text.
			if (!string.IsNullOrEmpty(_text)) {
				word.text = _text;
			}
			input.value = _text;
			CheckWordLength();
		}

		/// <summary>
		/// フォーカスイン時のフックメソッドです。
		/// </summary>
		private void OnFocusIn(NGUIUIInput input) {
			word.text = _text;
			word.SetTextColor( global::App.View.Common.TextViewSetting.FontColor.White );
		}

		/// <summary>
		/// フォーカスアウト時のフックメソッドです。
		/// </summary>
		private void OnFocusOut(NGUIUIInput input) {
			// _text is taken from the label, not from input.value.
			_text = word.text;
			CheckWordLength();
		}

		/// <summary>
		/// 特殊な見た目のためにいくつか分岐します。
		/// </summary>
		private void CheckWordLength()
		{
			// Text longer than 10 characters is cut to its first 9 characters plus an ellipsis. An
			// 11-character phrase therefore shows as 10 characters, and a phrase of exactly 10
			// characters stays whole.
			if (word.text.Length > 10) {
				word.text = word.text.Substring(0, 9) + "…";
			}

			// 空文字のときはグレーに
			if (input.value.Length == 0) {
				word.SetTextColor( global::App.View.Common.TextViewSetting.FontColor.DimGray );
			} else {
				word.SetTextColor( global::App.View.Common.TextViewSetting.FontColor.White );
			}
		}

		// Properties

		public string text { get { return string.IsNullOrEmpty(input.value) ? string.Empty : _text; } }
	}
}
