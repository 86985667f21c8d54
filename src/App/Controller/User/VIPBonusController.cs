/*
 * Shows a VIP stamp card with a title, a description and one stamp per bonus, marking claimed days
 * and special ones. For the bonus whose sequence equals the current one, OnLoad selects it through
 * OnClickIcon, which fills the reward panel, and then opens a result dialog for it. OnClickIcon
 * clears the highlight on every stamp before it highlights one, and SetRewardList rebuilds the
 * reward panel from all of a bonus's rewards.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using App.Util;
using App.Controller.Common;
using App.View.Common;
using System.Collections.Generic;
using App.Model;
using Sy.Util;
using App.View.LoginBonus;
using static App.Service.LoginBonusService;

namespace App.Controller.User
{
	public class VIPBonusController : UGUIDialogController 
	{
		[SerializeField]
		private Text title;

		[SerializeField]
		private Text description;

		[SerializeField]
		private Transform stampList;

		[SerializeField]
		private GameObject stampChild;

		[SerializeField]
		private Transform rewardList;

		[SerializeField]
		private GameObject rewardChild;

		[SerializeField]
		private Text sequence;

		/// <summary>
		/// override
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			LoginStampList stamp = request.Get<LoginStampList>("stamp");
			title.text = stamp.title;
			description.text = stamp.description;

			// Old stamps are cleared first, so loading again does not stack duplicates.
			UnityUtil.ClearChild(stampList.gameObject);
			foreach(Bonus bonus in stamp.bonus)
			{
				var child = GameObject.Instantiate(stampChild).GetComponent<LoginBonusChildView>();
				child.transform.SetParent(stampList);
				child.transform.localScale = Vector3.one;
				child.UpdateWidget(bonus.rewards[0]);
				child.SetFormatLavel(bonus.sequence);
				child.gameObject.SetActive(true);
				child.bonus = bonus;
				child.special.SetActive(bonus.special);
				// Days up to and including the current sequence are shown as claimed.
				if(bonus.sequence <= stamp.sequence)
				{
					child.close.SetActive(true);
				}
				// The current day is preselected, so the reward panel opens on today's rewards.
				if(bonus.sequence == stamp.sequence)
				{
					OnClickIcon(child);
					var req = ControllerRequest.Create(new object[] { "bonus", bonus});
					CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.LoginBonusResultDialog, req, true), null);
				}
			}
			yield break;
		}


		public void OnClickIcon(LoginBonusChildView child)
		{
			// Clearing every stamp first keeps at most one highlighted; each child of stampList
			// must carry a LoginBonusChildView or this throws.
			foreach(Transform transform in stampList)
			{
				transform.GetComponent<LoginBonusChildView>().select.SetActive(false);
			}
			child.select.SetActive(true);
			SetRewardList(child.bonus);
		}


		public void SetRewardList(Bonus bonus)
		{
			// The day number is put into the localized title format, such as day 5 for sequence 5.
			sequence.text = string.Format(Localization.Get("LoginBonusDayTitle"), bonus.sequence);
			UnityUtil.ClearChild(rewardList.gameObject);
			// A stamp shows only its first reward, but this panel lists every reward of the bonus.
			foreach(BonusContent content in bonus.rewards )
			{
				var child = GameObject.Instantiate(rewardChild).GetComponent<LoginBonusChildView>();
				child.transform.SetParent(rewardList);
				child.transform.localScale = Vector3.one;
				child.UpdateWidget(content);
				child.gameObject.SetActive(true);
			}
		}
	}
}
