/*
 * Confirms a skill point reset paid with an sp_reset item for the job id passed in. OnLoad reads
 * the callback and job id, sets the icon from the first sp_reset item master, and QuantityUpdate
 * fetches the owned count. OnClickResetButton offers the shop when none is owned; otherwise it
 * sends the reset, refreshes the own user and any open status summary avatar, calls resetEvent and
 * closes. ShowShop has QuantityUpdate run again when the shop closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BattleServer.Shared.Logic;
using System;
using App.Service;
using App.Util;

namespace App.Controller
{
	/// <summary>
	/// SKillリセットの確認ダイアログ
	/// </summary>
	public class SkillResetConfirmDialog : DialogController
	{
		[SerializeField]
		UISprite resetItemIcon;
		[SerializeField]
		App.View.Common.TextView quantity;

		/// <summary>
		/// The owned sp_reset item; null when the player has none.
		/// </summary>
		App.Model.Item item;
		App.Model.Master.Item itemMaster;
		System.Action resetEvent;
		int jobId;
		
		private ItemService itemService = new ItemService();

		#region DialogAPI
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			resetEvent = request.Get<System.Action>("resetEvent");
			jobId = request.Get<int>("jobId");
			var itemMasters = MasterCacher<ItemCacher, Model.Master.Item>.Instance().FindFromType(Model.Master.Item.Type.sp_reset);
			itemMaster = itemMasters[0];
			resetItemIcon.atlas = itemMaster.GetAtlas();
			resetItemIcon.spriteName = itemMaster.GetResourceFileName();

			yield return CoroutineWrapper.BeginCoroutine(QuantityUpdate(), this);
			yield return 0;
		}
		#endregion

		#region Build Method
		public IEnumerator OnClickResetButton()
		{
			if (item == null || item.quantity == 0)
			{
				CoroutineWrapper.BeginCoroutine(ShowShop(), null);
				yield break;
			}
			
			// The close button's enabled flag doubles as a guard that lets only one reset request
			// through.
			if (!closeDialogButton.buttonEnabled)
			{
				yield break;
			}
			
			closeDialogButton.buttonEnabled = false;
			
			var skillService = new SkillService();
			// The reset spends the owned item by its id for the chosen job.
			yield return CoroutineWrapper.BeginCoroutine(skillService.RequestResetSkill(item.id, jobId), this);					

			// ^ ゴミ処理・・・
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);
			var status = Global.SceneManager.FindDialog(SceneManager.Prefabs.StatusSummaryDialog) as Controller.Status.StatusSummaryDialogController;
			if (status != null)
			{
				var view = status.GetComponentInChildren<View.Status.StatusSummaryView>();
				// Rebuilds the avatar of an open status summary after the user data is refreshed.
				view.ExecuteBuildAvatar(true);
			}
			// v ゴミ処理・・・
			
			if (resetEvent != null)
			{
				resetEvent();
			}
			
			Close(true);
		}

		private IEnumerator QuantityUpdate()
		{
			yield return CoroutineWrapper.BeginCoroutine(itemService.RequestItemList(), this);
			item = Array.Find(itemService.items, a => a.Master.type == Model.Master.Item.Type.sp_reset);
			// Shows 0 when no sp_reset item is owned.
			quantity.text = string.Format(Localization.Get("UnitNumber"), item == null ? 0 : item.quantity);
		}

		private IEnumerator ShowShop()
		{
			string title = string.Format(Localization.Get("NotHasSkillResetTicket"), itemMaster.name);
			string message = string.Format(Localization.Get("NotHasSkillResetTicketMessage"), itemMaster.name);
			yield return CoroutineWrapper.BeginCoroutine(
				ConfirmDialogManager.Instance.ShowDialog(title, message, "BuyFromShop", "Cancel", () =>
				{
					DialogController.OnCloseStart closeEvent = () =>
					{
						CoroutineWrapper.BeginCoroutine(QuantityUpdate(), this);
					};
					return Global.SceneManager.ShowDialog(SceneManager.Prefabs.ShopDialog, ControllerRequest.Create(new object[]
					{
						"showItem", true,
						"closeEvent", closeEvent
					}), true);
				})
				, this);
			var confirmDialog = Global.SceneManager.FindDialog(SceneManager.Prefabs.MiniConfirmDialog) as ConfirmDialogController;
			// Sets the yes button font size of the mini confirm dialog.
			confirmDialog.yesButtonText.SetFont(confirmDialog.yesButtonText.fontName, View.Common.TextViewSetting.FontSize.Medium);
		}
		#endregion
	}
}
