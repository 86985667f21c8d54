/*
 * Edits one auto talk phrase in a row that also shows a shortened preview. _text holds the full
 * phrase while the word label may show a truncated one. Focusing the input puts the full text back
 * in the label, and leaving it saves the label's text into _text and then truncates the label
 * again. The text property returns an empty string when the input is empty.
 */
namespace App.View.Option
{
	using App.Model;
	using App.NGUI;
	using App.View;
	using App.View.Common;
	using System;
	using UnityEngine;

	public class OptionAutoTalkChildView : ListViewBase
	{
		[SerializeField]
		private TextView name;
		[SerializeField]
		private TextView word;
		[SerializeField]
		private NGUIUIInput input;
		private string _text;

		private void Awake()
		{
			this.input.OnFocusIn = new Action<NGUIUIInput>(this.OnFocusIn);
			this.input.OnFocusOut = new Action<NGUIUIInput>(this.OnFocusOut);
		}

		private void CheckWordLength()
		{
			// Texts over 18 characters are cut to 17 plus "…", so a 25-character phrase shows as
			// 18 characters.
			if (this.word.text.Length > 0x12)
			{
				this.word.text = this.word.text.Substring(0, 0x11) + "…";
			}
			if (this.input.value.Length == 0)
			{
				this.word.SetTextColor(TextViewSetting.FontColor.DimGray);
			}
			else
			{
				this.word.SetTextColor(TextViewSetting.FontColor.White);
			}
		}

		private void OnFocusIn(NGUIUIInput input)
		{
			this.word.text = this._text;
			this.word.SetTextColor(TextViewSetting.FontColor.White);
		}

		private void OnFocusOut(NGUIUIInput input)
		{
			// The label must hold the full text at this point, because it is copied into _text
			// before truncation.
			this._text = this.word.text;
			this.CheckWordLength();
		}

		public override void UpdateWidget(ModelBase model)
		{
			base.UpdateWidget(model);
			this.input.defaultText = Localization.Get("NoSettings");
			AutoTalk talk = model as AutoTalk;
			this._text = talk.content;
			this.name.text = talk.name;
			// An empty phrase leaves the label's previous text in place; the empty input then dims
			// its colour.
			if (!string.IsNullOrEmpty(this._text))
			{
				this.word.text = this._text;
			}
			this.input.value = this._text;
			this.CheckWordLength();
		}

		public string text
		{
			get
			{
				// An empty input always gives an empty string, even if _text still holds an older
				// phrase.
				return string.IsNullOrEmpty(this.input.value) ? string.Empty : this._text;
			}
		}
	}
}
