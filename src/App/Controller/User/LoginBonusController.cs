/*
 * Shows a login stamp card passed in the request under "stamp": the current streak, the reward at
 * the end of the card and the days left, then opens a result dialog for today's bonus. OnLoad
 * stores the stamp list and switches on the tab for the seven-day page that holds the current
 * sequence. OnClickTab rebuilds the stamp grid for one page from that stored list, so it relies on
 * OnLoad having run first. OnClickIcon opens a confirm dialog for the bonus kept on a tapped
 * child.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using App.Util;
using App.Model;
using App.Controller.Common;
using App.View.Common;
using App.View.LoginBonus;
using static App.Service.LoginBonusService;
using Sy.Util;
using Sy;
using App.View.Common.Button;

namespace App.Controller.User
{
	public class LoginBonusController : UGUIDialogController
	{
		[SerializeField]
		private Transform tabs;

		[SerializeField]
		private Text sequence;

		[SerializeField]
		private Text lastItem;

		[SerializeField]
		private Text remain;

		[SerializeField]
		private Transform stampList;

		[SerializeField]
		private GameObject stampChild;

		/// <summary>
		/// Set by OnLoad and read by OnClickTab; OnClickTab fails if it runs before OnLoad.
		/// </summary>
		private LoginStampList stamp;

		/// <summary>
		/// override
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			stamp = request.Get<LoginStampList>("stamp");
			// Each page holds seven days and the sequence starts at 1. Sequence 7 gives 6 / 7 = 0,
			// which is tab Btn_1, and sequence 8 gives 7 / 7 = 1, which is Btn_2.
			int tabIndex = (stamp.sequence - 1) / 7;

			tabs.Find("Btn_"+(tabIndex+1)).GetComponent<Toggle>().isOn =true;

			sequence.text = stamp.sequence.ToString();
			// The last array element is taken as the card's final reward, and its first reward
			// names it; an empty bonus array would throw here.
			Bonus lastBonus = stamp.bonus[stamp.bonus.Length-1];
			var gender = Global.UserService.OwnUser.avatar.gender;
			var property = BonusContentIconProperty.CreateProperty(lastBonus.rewards[0], gender);
			var lastText = property.name + Localization.Get("Achieved");
			// A sequence equal to the bonus count means the card is complete, so the
			// remaining-days line is enlarged, moved to y 0 and replaced with a reset message.
			if(stamp.bonus.Length == stamp.sequence)
			{
				lastItem.text = lastText + " ! !";
				(remain.transform.parent.GetComponent<Text>()).text = "  ";
				remain.fontSize = 35;
				remain.transform.localPosition = new Vector3(remain.transform.localPosition.x, 0);
				remain.text = Localization.Get("LoginResetMessage");
			}
			else
			{
				lastItem.text = string.Format(Localization.Get("ShopDialogLimitLabel"), lastText);
				// Days left is the bonus count minus the sequence; 30 bonuses at sequence 23 shows
				// 7.
				remain.text = ((stamp.bonus.Length - stamp.sequence)+Localization.Get("day")+"！");
			}


			// Today's bonus is the one whose own sequence equals the current one; if none matches,
			// no result dialog opens.
			Bonus bonus = System.Array.Find(stamp.bonus, a=> a.sequence == stamp.sequence);
			if(bonus != null)
			{
				var req = ControllerRequest.Create(new object[] { "bonus", bonus});
				CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.LoginBonusResultDialog, req, true), null);
			}
			yield break;
		}

		public void OnClickTab(int tabIndex)
		{
			UnityUtil.ClearChild(stampList.gameObject);
			// Tab n covers array indices n*7 to n*7+6, so tab 1 shows indices 7 to 13; the early
			// return stops a last partial page at the end of the array.
			for(int i = tabIndex * 7; i < tabIndex * 7 + 7; i++)
			{
				if(i >= stamp.bonus.Length)
				{
					return;
				}
				Bonus bonus =  stamp.bonus[i];
				var child = GameObject.Instantiate(stampChild).GetComponent<LoginBonusChildView>();
				child.transform.SetParent(stampList);
				child.transform.localScale = Vector3.one;
				child.UpdateWidget(bonus.rewards[0]);
				child.SetFormatLavel(bonus.sequence);
				child.gameObject.SetActive(true);
				child.bonus = bonus;
				// Days up to and including the current sequence get the close overlay and the
				// already-accepted label, and later days get the confirm label.
				if(bonus.sequence <= stamp.sequence)
				{
					child.close.SetActive(true);
				}
				string buttonName = bonus.sequence <= stamp.sequence ? "ButtonTextAlreadyAcceptedPresent" : "ButtonTextConfirmPresent";
				child.SetName(Localization.Get(buttonName));
			}
		}

		public void OnClickIcon(LoginBonusChildView child)
		{
			var req = ControllerRequest.Create(new object[] { "bonus", child.bonus});
			CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.LoginBonusConfirmDialog, req, true), null);
		}
	}
}
