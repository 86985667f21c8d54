/*
 * Lets the player pick a face preset for the chosen gender. OnLoad shows only that gender's avatar
 * at a fixed spot, fills the scroll view from the parent's avatar_set and waits a frame for NGUI.
 * It then resets scrolling and collects the item views. Clicking a set rebuilds the preview avatar
 * and updates the highlight, while back and submit fade out to the gender or confirm tab.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using App.Util;
using App.Model.Master;
using App.View.CharaMake;
using App.View.Common;

namespace App.Controller.CharaMake
{
	public class SelectFaceTabController : TabController
	{
		[SerializeField] SelectGenderTabController selectGenderTab;
		[SerializeField] ConfirmCharaTabController confirmCharaTab;
		
		[SerializeField] GameObject avatarSetList;
		[SerializeField] ScrollView scrollView;

		CharaMakeTopPanelController controller;
		AvatarSet selectedAvatarSet = null;

		/// <summary>
		/// Empty until OnLoad collects the items, so an earlier click rebuilds the avatar but
		/// highlights nothing.
		/// </summary>
		AvatarSetItem[] avatarSetItems = new AvatarSetItem[0];

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			controller = GetParentController<CharaMakeTopPanelController>();
			
			InitAvatarPos();
			scrollView.UpdateView(controller.avatar_set[controller.gender]);

			yield return 0; // NOTE: UpdateView 後の NGUI のレンダリングは、一フレーム後に行われるため、待つ。

			avatarSetList.GetComponentInParent<UIScrollView>().ResetPosition();

			// NOTE: ResetPosition 後の NGUI のレンダリングは、さらに一フレーム後に行われるため、待たない。
			avatarSetItems = avatarSetList.GetComponentsInChildren<AvatarSetItem>();
			controller.FadeIn();
		}
		
		void InitAvatarPos()
		{
			foreach (var item in controller.avatars)
			{
				// The other gender's avatar is hidden, and both are moved to the same centre
				// position.
				item.Value.gameObject.SetActive(item.Key == controller.gender);
                item.Value.transform.localPosition = new Vector3(-230f, -190f, -100f);
			}
		}
		
		public void OnClickBack()
		{
			controller.FadeOut(selectGenderTab);
		}

		public void OnClickAvatarSet(AvatarSet avatarSet)
		{
			controller.avatars[controller.gender].Build(controller.artifacts, avatarSet.avatar, Global.UserService.OwnUser.job_id, null, true);
			
			foreach (AvatarSetItem item in avatarSetItems) {
				AvatarSet item_model = item.model as AvatarSet;
				// Every item's flag is rewritten, so only items whose model equals the clicked set
				// stay highlighted.
				item.Selected = (item_model == avatarSet);
			}
			// SE
			Sy.Util.SyAudio.PlaySystemSE("sys_charactermake");
		}

		public void OnClickSubmit()
		{
			controller.FadeOut(confirmCharaTab);
		}
	}
}
