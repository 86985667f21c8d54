/*
 * Lays out one artifact skill row in a list. A "mystery" (active) skill shows an icon and a
 * name-plus-description label, and any other skill shows only the description. After the text is
 * set, its laid-out width is measured against a fixed 260 limit. Text that overflows is cut at the
 * last fitting character, and the rest moves to a second label below. The public height field
 * starts at one 28-unit line and grows by one unit for each line the overflow label takes, so the
 * caller can read it after UpdateWidget to stack rows.
 */
using System;
using UnityEngine;
using App.Model.Artifact;
using App.View.Common;


namespace App.View.ItemList
{
	public class EquipmentSkillItemView : ListViewBase
	{
		private const float width = 260;
		private const float heightUnit = 28;

		[SerializeField] private UISprite mysteryIcon;
		[SerializeField] private TextView type;
		[SerializeField] private TextView mysteryDescription;
		[SerializeField] private TextView description;
		[SerializeField] private TextView descriptionDown;

		/// <summary>
		/// Row height for the caller. It is reset on each UpdateWidget and increased only by
		/// ChangeDescription.
		/// </summary>
		[HideInInspector]public float height;


		public override void UpdateWidget(App.Model.ModelBase model)
		{
			base.UpdateWidget(model);

			// ラベルの値を入れる
			descriptionDown.gameObject.SetActive(false);
			var artifactSkill = model as ArtifactSkill;
			type.text = Localization.Get(artifactSkill.type.ToString());
			mysteryIcon.gameObject.SetActive(artifactSkill.isActive);
			mysteryDescription.gameObject.SetActive(artifactSkill.isActive);
			description.gameObject.SetActive(!artifactSkill.isActive);
			height = heightUnit;

			if (artifactSkill.isActive)
			{
				mysteryIcon.atlas = artifactSkill.skill.GetAtlas();
				mysteryIcon.spriteName = artifactSkill.skill.icon;
				// アーティファクト装備時のみ表示するため、神秘の解放はアーティファクト毎で生じるため master の値を使用する。
				mysteryDescription.text = string.Format("{0}：{1}", artifactSkill.skill.name, artifactSkill.skill.description.Replace("\"", string.Empty));
				CheckDescription(mysteryDescription);
			}
			else
			{
				description.text = artifactSkill.skill.description;
				CheckDescription(description);
			}
		}

		private void CheckDescription(TextView textView)
		{
			// Anchors and pixel size are refreshed first so that width reflects the new text
			// before it is compared.
			textView.ResetAndUpdateAnchors();
			textView.MakePixelPerfect();
			if ((textView.transform.localPosition.x + textView.width) > width)
			{
				ChangeDescription(textView);
			}
		}

		/// <summary>
		/// Adds characters one at a time until the label reaches the width limit, then keeps all
		/// but the last one. The cut is made by measured width, not by character count.
		/// </summary>
		private void ChangeDescription(TextView textView)
		{
			var s = textView.text;
			int i = 0;
			do
			{
				i++;
				textView.text = s.Substring(0, i);
			} while (((textView.transform.localPosition.x + textView.width)) < width);
			textView.text = s.Substring(0, i - 1);

			descriptionDown.gameObject.SetActive(true);
			descriptionDown.text = s.Substring(i - 1);
			// For example, an overflow label 50 high gives CeilToInt(50 / 28) = 2 lines, so height
			// grows from 28 to 84.
			var lineNum = Mathf.CeilToInt(descriptionDown.height / heightUnit);
			height += heightUnit * lineNum;
		}
	}
}
