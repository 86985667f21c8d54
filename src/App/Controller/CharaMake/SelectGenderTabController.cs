/*
 * First tab of character creation. It places both avatars side by side, male at x -180 and female
 * at x 180, re-enables both buttons and fades in. Choosing a gender disables the other button,
 * stores the gender string on the parent panel and fades out to the face tab.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections;
using System.Collections.Generic;
using App.View.Common;

namespace App.Controller.CharaMake
{
	public class SelectGenderTabController : TabController
	{
		[SerializeField] SelectFaceTabController selectFaceTab;
		[SerializeField] UIButton maleButton;
		[SerializeField] UIButton femaleButton;
		
		CharaMakeTopPanelController controller;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			controller = GetParentController<CharaMakeTopPanelController>();
			InitAvatarPos();
			// 選択時に相手側のボタンを無効にする
			femaleButton.enabled = maleButton.enabled = true;
			controller.FadeIn();
			yield return 0;
		}

		void InitAvatarPos()
		{
			foreach (var avatar in controller.avatars)
			{
				float side = avatar.Key == "male" ? -180f : 180f;
				avatar.Value.transform.localPosition = new Vector3(side, -190f, -100f);
				avatar.Value.gameObject.SetActive(true);
			}
		}
		
		public void OnClickMaleButton()
		{
			// Disabling the other button during the fade stops a second tap from overwriting the
			// gender already chosen.
			femaleButton.enabled = false;
			controller.gender = "male";
			controller.FadeOut(selectFaceTab);
		}

		public void OnClickFemaleButton()
		{
			maleButton.enabled = false;
			controller.gender = "female";
			controller.FadeOut(selectFaceTab);
		}
	}
}
