/*
 * Lists owned runes as a tab of an EvolveListParentController, which owns the sort filter,
 * capacity counter, sell mode, price label and sell button. OnLoad fetches the runes, clears the
 * filter's artifact, and InitListView shows the sorted list with a fresh, empty selection. In sell
 * mode, clicks toggle runes in and out of the selection and update the price. Otherwise a click
 * opens a single-rune sell dialog that rebuilds the list on close. OnClickSellButton sells the
 * selection, asking first if any rune is rank 3 or higher.
 */
using UnityEngine;
using System.Collections;

namespace App.Controller.Status
{
	public class RuneListController : TabController
	{
		[SerializeField]
		App.View.Common.ScrollView listView;

		[SerializeField]
		App.View.Common.TextView emptyMessage;

		App.View.Equip.RuneIconView sellRune;

		/// <summary>
		/// Cast with as; the code assumes the parent is an EvolveListParentController.
		/// </summary>
		EvolveListParentController parent;

		System.Collections.Generic.List<App.Model.Artifact.Rune> sellList;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			this.emptyMessage.text = string.Format (Localization.Get ("NotExistMessage"), Localization.Get ("ExpansionType_rune"));
			this.emptyMessage.gameObject.SetActive(false);

			listView.UpdateView ();

			yield return App.Util.CoroutineWrapper.BeginCoroutine (Global.RuneService.RequestRuneList (), this);

			parent = GetParentController() as EvolveListParentController;
			parent.sortFilter.artifact = null;

			this.InitListView ();
		}

		public void InitListView ()
		{
			int cnt = 0;
			foreach(var r in Global.RuneService.list) 
			{
				cnt += r.quantity;
			}
			// Capacity counts stacked copies, not distinct runes.
			parent.SetExpansionNum (this, cnt, Global.UserService.OwnUser.privacyData.max_rune_num);

			// A new selection is made on every rebuild, so checks never survive a refresh.
			sellList = new System.Collections.Generic.List<App.Model.Artifact.Rune>();

			var runeList = parent.sortFilter.SortFilterRune();
			listView.UpdateView(runeList);
			listView.ResetPosition();

			this.emptyMessage.gameObject.SetActive(listView.GetViews().Length == 0);
		}

		public void OnIconClick(App.View.Equip.RuneIconView icon)
		{
			if(true == parent.isSell)
			{
				icon.checkTexture.gameObject.SetActive(false == icon.checkTexture.gameObject.activeSelf);
				int mul = icon.checkTexture.gameObject.activeSelf ? 1 : -1;
				// The whole stack is priced: lupi_sell 50 with quantity 3 adds 150 when checked
				// and subtracts 150 when unchecked.
				int price = int.Parse(parent.price.text) + ((icon.rune.Master.lupi_sell * mul) * icon.rune.quantity);
				parent.price.text = price.ToString();
				if(true == icon.checkTexture.gameObject.activeSelf)
				{
					sellList.Add(icon.rune);
				}
				else
				{
					sellList.Remove(icon.rune);
				}
				return;
			}

			var closeEvent = new DialogController.OnCloseStart(this.InitListView);
			sellRune = icon;
			App.Util.CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(App.Util.SceneManager.Prefabs.RuneSellDialog, ControllerRequest.Create ("rune", icon.rune, "closeEvent", closeEvent), true), this);
		}

		/// <summary>
		/// Restores the check mark from the selection when a list view is bound to a rune.
		/// </summary>
		public void InitIcon(object obj)
		{
			var icon = obj as App.View.Equip.RuneIconView;
			icon.checkTexture.gameObject.SetActive(sellList.Contains(icon.rune));
		}

		private void OnClickSellButton()
		{
			// With nothing selected, it only re-enables the parent's sell button.
			if(0 == sellList.Count)
			{
				parent.sellButton.enabled = true;
				return;
			}

			bool check = false;
			foreach(var rune in sellList)
			{
				if(3 <= rune.Master.rank)
				{
					check = true;
					break;
				}
			}
			if(check == true)
			{
				Util.CoroutineWrapper.BeginCoroutine(SySingleton<App.Util.ConfirmDialogManager>.Instance.ShowDialog("RuneSellConfirmTitle", "RuneSellConfirmText", "ok", "Cancel", Execute, true), null);
				// The button is re-enabled while the confirmation is still open; Execute runs only
				// on OK.
				parent.sellButton.enabled = true;
			}
			else
			{
				Util.CoroutineWrapper.BeginCoroutine(this.Execute(), null);
			}
		}

		private IEnumerator Execute()
		{
			var sellRunes = new System.Collections.Generic.Dictionary<int, int>();
			foreach(var rune in sellList)
			{
				// Keyed by rune id with the full quantity, so each selected stack is sold whole.
				sellRunes[rune.id] = rune.quantity;
			}

			yield return Util.CoroutineWrapper.BeginCoroutine (Global.RuneService.PackageSellRune(sellRunes), null);
			yield return Util.CoroutineWrapper.BeginCoroutine (Global.RuneService.RequestRuneList (), null);
			yield return Util.CoroutineWrapper.BeginCoroutine (Global.UserService.RequestOwnUser (true), null);

			Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
			yield return Util.CoroutineWrapper.BeginCoroutine (Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync (), null);

			// Resets the price and button; InitListView then reloads the list and clears the
			// selection.
			parent.price.text = "0";
			parent.sellButton.enabled = true;
			InitListView();
		}
	}
}
