/*
 * Fills the login bonus confirmation dialog. It shows the bonus sequence when a text field is
 * assigned, clears the reward list, then instantiates one child view per reward under it, sets its
 * reward and activates it.
 */
using App.Controller.Common;
using App.Service;
using App.Util;
using App.View.LoginBonus;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace App.Controller.User
{
	public class LoginBonusConfirmController : UGUIDialogController
	{
		[SerializeField]
		private Text sequence;

		[SerializeField]
		private Transform rewardList;

		[SerializeField]
		private GameObject rewardChild;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			LoginBonusService.Bonus bonus = request.Get<LoginBonusService.Bonus>("bonus");
			if (this.sequence != null)
			{
				sequence.text = bonus.sequence.ToString();
			}

			// Cleared first, so rewards from an earlier bonus do not remain in the list.
			rewardList.gameObject.ClearChild();
			foreach (var reward in bonus.rewards)
			{
				LoginBonusChildView child = Instantiate(rewardChild).GetComponent<LoginBonusChildView>();

				child.transform.SetParent(rewardList);
				// The scale is reset to one after reparenting.
				child.transform.localScale = Vector3.one;

				child.UpdateWidget(reward);
                child.gameObject.SetActive(true);
			}
			yield break;
		}
	}
}
