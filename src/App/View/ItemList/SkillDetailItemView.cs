/*
 * Fills one list row with either an artifact skill or an event boost, selected by the model's
 * runtime type. Both paths write a type heading and a description. When the target label allows
 * only one line, the text is cut by character count, not measured width, and ends in "...". With
 * fromLeft set, the type is prepended inside an NGUI colour tag of zero alpha. UpdateWidget then
 * colours every label in labels: yellow for an active mystery skill and white otherwise. The
 * height property reports whichever description label is active, plus 2.
 */
using System;
using static App.Global;
using App.Model.Artifact;
using App.View.Common;

namespace App.View.ItemList
{
	public class SkillDetailItemView : ListViewBase
	{
		private const int space = 2;
		/// <summary>
		/// Budget for heading plus description on one line. The mystery label's budget is 21.
		/// </summary>
		private const int descriptionLength = 24;
		private const int mysteryDescriptionLength = 21;

		[UnityEngine.SerializeField] private UISprite mysteryIcon;
		[UnityEngine.SerializeField] private TextView type;
		[UnityEngine.SerializeField] private TextView mysteryDescription;
		[UnityEngine.SerializeField] private TextView description;
		[UnityEngine.SerializeField] private TextView[] labels;
		[UnityEngine.SerializeField] private bool fromLeft;

		/// <summary>
		/// Set to white before each update. SetSkill may change it to yellow before UpdateWidget
		/// applies it to all labels.
		/// </summary>
		private TextViewSetting.FontColor color;

		public override void UpdateWidget(App.Model.ModelBase model)
		{
			base.UpdateWidget(model);

			// ラベルの値を入れる
			color = TextViewSetting.FontColor.White;
			if (model is App.Model.Artifact.ArtifactSkill)
			{
				SetSkill(model as App.Model.Artifact.ArtifactSkill);
			}
			else
			{
				// Any model that is not an ArtifactSkill is treated as a Boost.
				SetBoost(model as App.Model.Master.Boost);
			}

			foreach (var l in labels)
			{
				l.SetTextColor(color);
			}
		}

		public void SetBoost(App.Model.Master.Boost boost)
		{
			mysteryIcon.gameObject.SetActive(false);
			mysteryDescription.gameObject.SetActive(false);
			description.gameObject.SetActive(true);

			// Finds the feature whose id matches the boost. The message uses its title, episode
			// name, and end date split into year, month and day.
			var feature = Array.Find(Global.FeatureService.featureList, a => a.id == boost.featureId);
			type.text = Localization.Get("OptionNotificationEvent");
			var msg = string.Format(Localization.Get("ArtifactBoostMessage"),
				feature.title,
				feature.epName, 
				boost.boostRate, 
				feature.sessionTo.Year.ToString(),
				feature.sessionTo.Month.ToString(),
				feature.sessionTo.Day.ToString());
			// For example, a 4-character heading and a 30-character message total 34, which is
			// over 24. The message is cut to 24 - 4 - 1 = 19 characters, and "..." is added.
			if (description.maxLineCount == 1 && (type.text.Length + msg.Length) > descriptionLength)
			{
				description.text = msg.Substring(0, descriptionLength - type.text.Length - 1) + "...";
			}
			else
			{
				description.text = msg;
			}

			if (fromLeft)
			{
				description.text = "[ffffff00]【" + type.text + "】[-]" + description.text;
			}
			description.ResetAndUpdateAnchors();
			description.MakePixelPerfect();
		}

		public void SetSkill(App.Model.Artifact.ArtifactSkill artifactSkill)
		{
			// The skill is read from the stored model, not from the argument, so the view's model
			// must already hold an ArtifactSkill when this runs.
			artifactSkill = model as ArtifactSkill;
			type.text = Localization.Get(artifactSkill.type.ToString());
			mysteryIcon.gameObject.SetActive(artifactSkill.isActive);
			mysteryDescription.gameObject.SetActive(artifactSkill.isActive);
			description.gameObject.SetActive(!artifactSkill.isActive);

			if (artifactSkill.isActive)
			{
				mysteryIcon.atlas = artifactSkill.skill.GetAtlas();
				mysteryIcon.spriteName = artifactSkill.skill.icon;
				// アーティファクト装備時のみ表示するため、神秘の解放はアーティファクト毎で生じるため master の値を使用する。
				var s = string.Format("{0}：{1}", artifactSkill.skill.name, artifactSkill.skill.description.Replace("\"", string.Empty));
				if (mysteryDescription.maxLineCount == 1 && s.Length > mysteryDescriptionLength)
				{
					// Keeps the first 20 characters plus "..." once the combined name and
					// description exceed 21.
					mysteryDescription.text = s.Substring(0, 20) + "...";
				}
				else
				{
					mysteryDescription.text = s;
				}

				if (fromLeft)
				{
					mysteryDescription.text = "[ffffff00]【" + type.text + "】\u3000[-]" + mysteryDescription.text;
				}
				mysteryDescription.ResetAndUpdateAnchors();
				mysteryDescription.MakePixelPerfect();

				// 神秘は文字色を黄色に
				color = TextViewSetting.FontColor.Yellow;
			}
			else
			{
				if (description.maxLineCount == 1 && (type.text.Length + artifactSkill.skill.description.Length) > descriptionLength)
				{
					description.text = artifactSkill.skill.description.Substring(0, descriptionLength - type.text.Length - 1) + "...";
				}
				else
				{
					description.text = artifactSkill.skill.description;
				}

				if (fromLeft)
				{
					description.text = "[ffffff00]【" + type.text + "】[-]" + description.text;
				}
				description.ResetAndUpdateAnchors();
				description.MakePixelPerfect();
			}
		}


		/// <summary>
		/// Vertical size of the row, measured from the description label that is currently shown.
		/// </summary>
		public int height
		{
			get
			{
				return space + (mysteryDescription.gameObject.activeSelf ? mysteryDescription.height : description.height);
			}
		}
	}
}
