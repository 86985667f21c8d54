/*
 * Shows the player's present box: it fetches the present list, sorts the unexpired presents into
 * five tabs, and receives either one present or every claimable present of the current tab. OnLoad
 * requests the list and then calls SetData, which filters the list per tab through Filter and
 * stores each tab's array in PresentTabController, which draws the selected tab. ReceivePresents
 * snapshots the user's jobs and asks the server for receipt. It then either rebuilds all tabs or
 * removes the single row, refreshes the user, and shows a result dialog whose OK callback,
 * CheckLevelUp, compares the snapshot with the new job levels.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sy.Util;
using App.Service;
using App.View;
using App.View.Common;
using App.Model.Master;
using App.NGUI;
using App.View.Common.Button;
using App.Util;
using App.Model;
using App.Model.Artifact;
using App.Model.Users;
using App.Model.Present;
using App.View.Present;
using BattleServer.Shared.Logic;

namespace App.Controller.Present
{
	using Item = App.Model.Master.Item;
	using Job = App.Model.Master.Job;
	public class PresentBoxDialogController : DialogController
	{
		[SerializeField]
		private ButtonBase receiveAllButton;
		[SerializeField]
		private ScrollView scrollView;
		[SerializeField]
		private PresentTabController presentTabController;
		[SerializeField]
		private TabManager tabManager;
		[SerializeField]
		private TextView emptyLabel;

		/// <summary>
		/// Holds presentStatusList, filled by RequestPresentList, and resultPresentStatusList,
		/// filled by RequestReceipt, which the methods below read after those requests finish.
		/// </summary>
		private PresentService presentService = new PresentService();

		/// <summary>
		/// Job levels taken just before a receipt request; CheckLevelUp compares against this, so
		/// ReceivePresents must have run before it.
		/// </summary>
		private JobModel[] jobs;

		public override IEnumerator OnLoad (ControllerRequest request)
		{
			// A null request is accepted; onLoadComplete is only read when a request is given.
			if (request != null) {
				onLoadComplete = request.Get<OnLoadComplete> ("onLoadComplete");
			}
			yield return CoroutineWrapper.BeginCoroutine (presentService.RequestPresentList (), this);
			// The first tab's TabChangeButton is clicked without its sound effect after the list
			// has arrived and before SetData stores the per-tab arrays.
			tabManager.GetTabs(null, false)[0].GetComponent<TabChangeButton>().OnClickWithoutSE();
			yield return CoroutineWrapper.BeginCoroutine (SetData(), this);
		}

		/// <summary>
		/// Returns the current tab's claimable presents in reverse order; GetCanReceiveAllPresents
		/// builds a new array each call, so Array.Reverse does not reorder the tab's stored list.
		/// </summary>
		private PresentStatus[] presents {
			get {
				PresentStatus[] canGetPresents = presentTabController.GetCanReceiveAllPresents ();
				Array.Reverse (canGetPresents);
				return canGetPresents;
			}
		}

		public IEnumerator SetData()
		{
			// Keeps only presents whose expiration_date is strictly after the server time, so a
			// present expiring exactly now is dropped.
			PresentStatus[] presentStatusList = Array.FindAll (presentService.presentStatusList, a => a.expiration_date > HttpClient.ServerTimeNow);
			List<GameObject> tabs = tabManager.GetTabs(null, false);

			// Every tab gets its filtered array and badge count, but the receive-all button is
			// only set while handling the tab that is currently selected.
			for (int i = 0; i < tabs.Count; i++) {
				PresentStatus[] list = Filter (presentStatusList, i);
				SetChildCount (i, list.Length);
				presentTabController.SetCurrentPresents (i, list);
				if (presentTabController.tabIndex == i) {
					SetReceiveAllButtonStatus (presentTabController.GetCanReceiveAllPresents ().Length > 0);
				}
			}

			presentTabController.Updatelist ();
			// Passing the list makes UpdatePresentsNumber skip its own refiltering; presentsNum is
			// the count of all unexpired presents over all tabs, not only the current tab.
			yield return CoroutineWrapper.BeginCoroutine (UpdatePresentsNumber (presentStatusList), null);
			CheckEmpty ();
		}

		private void SetChildCount(int index, int count){
			// For example, 150 presents give the label "99+" while 99 give "99"; the raw count is
			// set under its own key.
			dispatcher.Set (string.Format ("childCount{0}", index), count);
			dispatcher.Set (string.Format ("childCount{0}Label", index), count > 99 ? "99+" : count.ToString());
		}

		private IEnumerator UpdatePresentsNumber (PresentStatus[] presentStatusList = null)
		{
			// With no list given, as after a single receipt, the service's list is filtered again,
			// and only the current tab's stored array and badge are refreshed.
			if (presentStatusList == null) {
				presentStatusList = Array.FindAll (presentService.presentStatusList, a => a.expiration_date > HttpClient.ServerTimeNow);
				PresentStatus[] list = Filter (presentStatusList, presentTabController.tabIndex);
				presentTabController.SetCurrentPresents (presentTabController.tabIndex, list);
				SetChildCount (presentTabController.tabIndex, list.Length);
			}
			dispatcher.Set ("presentsNum", string.Format ("{0}", presentStatusList.Length));
			yield return CoroutineWrapper.BeginCoroutine (dispatcher.NotifyAsync (), this);
		}

		public void OnReceivePresent(GameObject obj)
		{
			// The clicked object is a child of the row, so the model is read from the
			// PresentItemView on its parent.
			ModelBase model = obj.transform.parent.GetComponent<PresentItemView>().model;
			PresentStatus item = model as PresentStatus;
			PresentStatus[] items = new PresentStatus[] { item };
			CoroutineWrapper.BeginCoroutine (ReceivePresents (items), null);
		}

		public void OnReceiveAll() {
			PresentStatus[] items;
			// With exactly one claimable present, the row view whose model id matches it is found
			// and that view's model is received. The presents getter filters and reverses again on
			// every access, including inside the lambda.
			if(presents.Length == 1) {
				ListViewBase view = Array.Find (scrollView.GetViews (), a => {
					PresentItemView itemView = a as PresentItemView;
					PresentStatus status = itemView.model as PresentStatus;
					return status.id == presents [0].id;
				});
				items = new PresentStatus[]{ view.model as PresentStatus };
			} else {
				items = presents;
			}
			CoroutineWrapper.BeginCoroutine (ReceivePresents (items), null);
		}

		private IEnumerator ReceivePresents (PresentStatus[] item)
		{
			// The close button doubles as a busy flag: it is disabled just below, so a call made
			// while it is disabled, or with nothing to receive, returns at once.
			if (!closeDialogButton.buttonEnabled || item.Length == 0) {
				yield break;
			}
			closeDialogButton.buttonEnabled = false;
			// Snapshot taken before RequestOwnUser replaces the user status, so CheckLevelUp can
			// see which jobs changed level.
			jobs = Global.UserService.OwnUser.status.jobs;
			int[] presentIds = Array.ConvertAll (item, a => a.id);
			yield return CoroutineWrapper.BeginCoroutine (presentService.RequestReceipt (presentIds), null);

			int expansionCurrentMaxNum = 0;
			Item itemMaster = null;
			bool toReset = false;
			// Several presents or an item bundle rebuild every tab through SetData; a single other
			// present only removes its own row.
			if (item.Length > 1 || item [0].content.type == BonusContentType.item_bundle) {
				toReset = true;
			}
			if(toReset) {
				yield return CoroutineWrapper.BeginCoroutine (SetData (), null);
			} else {
				// The row is removed only if the server's results report success for this
				// present's id.
				int successIndex = Array.FindIndex(presentService.resultPresentStatusList, a => a.status == PresentStatusType.success && a.id == item[0].id);
				if(successIndex >= 0) {
					scrollView.Remove(item[0]);
					scrollView.Rotate(true);
					yield return CoroutineWrapper.BeginCoroutine (UpdatePresentsNumber (), null);
					// Receive-all stays disabled on the AP tab and when no rows remain.
					SetReceiveAllButtonStatus(!presentTabController.IsApTab() && scrollView.GetModels().Count > 0);
				}
				if(item[0].content.type == BonusContentType.item) {
					itemMaster = MasterCacher<ItemCacher,Item>.Instance().FindFromID(item[0].content.id);
					// The cap is read before RequestOwnUser so the increase can be computed later;
					// e.g. max_item_num 100 before and 150 after gives 50.
					if(itemMaster.isExpansionItem) {
						expansionCurrentMaxNum = GetExpansionMaxNum(itemMaster.type);
					}
				}
			}

			// Exp bar and needed exp on the current panel are only recomputed when some received
			// present is exp.
			yield return CoroutineWrapper.BeginCoroutine (Global.UserService.RequestOwnUser (), null);
			if (Array.Exists (item, a => a.content.type == BonusContentType.exp)) {
				Global.UserService.SetJobPushTags ();
			}
			var panelDispatcher = Global.SceneManager.GetCurrentPanel ().Dispatcher;
			panelDispatcher.Set("user", Global.UserService.OwnUser);
			if (Array.FindIndex (item, a => a.content.type == BonusContentType.exp) >= 0) {
				panelDispatcher.Set ("expBar", Global.UserService.OwnUser.CurrentJob.CalculateJobExpBar());
				// Shows "MAX" at max level, otherwise the localized label formatted with
				// NeedExp().
				panelDispatcher.Set ("needExp", Global.UserService.OwnUser.CurrentJob.isMaxLevel ? "MAX" : string.Format (Localization.Get ("NeedExpLabel"), Global.UserService.OwnUser.CurrentJob.NeedExp()));
			}
			yield return CoroutineWrapper.BeginCoroutine (panelDispatcher.NotifyAsync (), null);
			CheckEmpty ();
			SyAudio.PlaySystemSE ("dialog_open");

			// Zero successes show the dialog offering expansion instead of a result, and
			// CheckLevelUp is not run.
			int successNum = Array.FindAll (presentService.resultPresentStatusList, a => a.status == PresentStatusType.success).Length;
			if(successNum == 0) {
				yield return CoroutineWrapper.BeginCoroutine (PresentBoxDialogCanNotAccept (), null);
				yield break;
			}

			// Single receipt message uses the content's display name and quantity plus unit; for
			// lupi and orb the quantity goes before the name and the unit is left empty.
			if (item.Length == 1) {
				string name = BonusContentIconProperty.CreateProperty (item[0].content, Global.UserService.OwnUser.avatar.gender).name;
				string message = string.Format (Localization.Get ("PresentBoxDialogSingleAcceptText"), name, item[0].content.quantity + Localization.Get ("ItemUnit"));
				if (item[0].content.type == BonusContentType.lupi || item[0].content.type == BonusContentType.orb) {
					message = string.Format (Localization.Get ("PresentBoxDialogSingleAcceptText"), item[0].content.quantity + name, string.Empty);
				}

				// アイテムの時は個別にメッセージを出す
				if (item[0].content.type == BonusContentType.item && itemMaster != null) {
					// 回復アイテム
					if (itemMaster.type == Item.Type.ap_recovery) {
						// AP recovery items and expansion items replace the generic message with
						// their own text.
						message = Localization.Get ("PresentBoxDialogApRecoveryText");
					} else if (itemMaster.isExpansionItem) {
						message = GetItemReceiveMessage (itemMaster.type, expansionCurrentMaxNum);
					}
				}
				yield return CoroutineWrapper.BeginCoroutine (ConfirmDialogManager.Instance.ShowDialog (message, "OK", CheckLevelUp), null);
			} else {
				// For several presents the message shows the number of successful results;
				// CheckLevelUp runs as the dialog's OK callback in both branches.
				yield return CoroutineWrapper.BeginCoroutine (ConfirmDialogManager.Instance.ShowDialog (string.Format (Localization.Get ("PresentBoxDialogAllAcceptText"), successNum), "OK", CheckLevelUp), null);
			}
		}

		private IEnumerator OnClickExpansion() {
			// Runs as the onOk of the can't-accept dialog: it closes that confirm dialog and then
			// opens the expansion options dialog.
			Global.SceneManager.FindDialog (SceneManager.Prefabs.ConfirmDialog).Close ();
			yield return CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog (SceneManager.Prefabs.OptionExpansionDialog), this);
		}

		private IEnumerator PresentBoxDialogCanNotAccept() {
			Func<IEnumerator> onOk = OnClickExpansion;
			var request = ControllerRequest.Create (
				              "TitleText",
				              Localization.Get ("PresentBoxDialogCanNotAcceptTitle"),
				              "ConfirmText",
				              Localization.Get ("PresentBoxDialogCanNotAcceptText"),
				              "YesButtonText",
				              "ExpansionButtonLabel",
				              "onOk",
				              onOk,
				              "CloseDialog",
				              false
			              );
			var coroutine = Global.SceneManager.ShowDialog (SceneManager.Prefabs.ConfirmDialog, request);
			yield return CoroutineWrapper.BeginCoroutine (coroutine, this);
		}

		/// <summary>
		/// Returns the user's current cap for the given expansion item type, or 0 for any other
		/// type.
		/// </summary>
		private int GetExpansionMaxNum(Item.Type type) {
			int num = 0;
			switch (type) {
			case Item.Type.expansion_artifact:
				num = Global.UserService.OwnUser.privacyData.max_af_num;
				break;
			case Item.Type.expansion_item:
				num = Global.UserService.OwnUser.privacyData.max_item_num;
				break;
			case Item.Type.expansion_rune:
				num = Global.UserService.OwnUser.privacyData.max_rune_num;
				break;
			}
			return num;
		}

		private string GetItemReceiveMessage(Item.Type type, int expansionCurrentMaxNum) {
			string message = string.Empty;
			switch (type) {
			case Item.Type.expansion_artifact:
				message = Localization.Get ("ExpansionType_artifact");
				break;
			case Item.Type.expansion_item:
				message = Localization.Get ("ExpansionType_item");
				break;
			case Item.Type.expansion_rune:
				message = Localization.Get ("ExpansionType_rune");
				break;
			}
			// The difference compares the cap after RequestOwnUser with the value captured before
			// the receipt.
			return message + string.Format(Localization.Get("ExpansionMaxUpMessage"), GetExpansionMaxNum(type) - expansionCurrentMaxNum);
		}

		public IEnumerator CheckLevelUp() {
			UserStatus newUserStatus = Global.UserService.OwnUser.status;
			// Each job in the snapshot is matched by job_id in the new status, and a level-up
			// dialog is shown for each job whose level changed, one after another.
			for (int i = 0; i < jobs.Length; i++) {
				JobModel preLevelJobModel = jobs [i];
				JobModel newLevelJobModel = Array.Find (newUserStatus.jobs, a => a.job_id == preLevelJobModel.job_id);
				if (preLevelJobModel.job_level != newLevelJobModel.job_level) {
					yield return CoroutineWrapper.BeginCoroutine (ShowCharaLevelUpDialog(newLevelJobModel.job_id, preLevelJobModel.job_level, newLevelJobModel.job_level), null);
				}
			}
		}

		public IEnumerator ShowCharaLevelUpDialog(int jobId, int fromLevel, int toLevel)
		{
			Job jobMaster = MasterCacher<JobCacher,Job>.Instance().FindMasterFromID(jobId);

			var request = ControllerRequest.Create (
				              "user", Global.UserService.OwnUser,
				              "job_id", jobId,
				              "fromLevel", fromLevel,
				              "toLevel", toLevel,
				              "title", string.Format(Localization.Get("JobLevelUpTitle"), jobMaster.name),
				              "showBackground", true
			              );
			yield return CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog(SceneManager.Prefabs.CharaLevelUpDialog, request), null);
			// Waits frame by frame until the level-up dialog closes, so dialogs for several jobs
			// never overlap.
			while(Global.SceneManager.DialogIsActive(SceneManager.Prefabs.CharaLevelUpDialog))
				yield return 0;
		}

		public void SetReceiveAllButtonStatus(bool value) {
			receiveAllButton.buttonEnabledStatus = value;
		}

		public void CheckEmpty() {
			// The empty label is shown only when the scroll view holds no models.
			emptyLabel.gameObject.SetActive(scrollView.GetModels().Count == 0);
		}

		// タブ表示用データを絞り込む
		public PresentStatus[] Filter(PresentStatus[] list, int tabIndex) {
			// Tab 0 takes orb, lupi and mileage, 2 artifacts, 3 maps, 4 AP recovery items, and 1
			// everything else, so each present lands in exactly one of tabs 0 to 4. Any other
			// index keeps the whole list. The item master is looked up only for item contents.
			PresentStatus[] newList = Array.FindAll (list, delegate (PresentStatus presentStatus) {
				BonusContentType type = presentStatus.content.type;
				Item master = null;
				if(type == BonusContentType.item) {
					master = MasterCacher<ItemCacher,Item>.Instance().FindFromID(presentStatus.content.id);
				}
				switch(tabIndex) {
				case 0:
					return type == BonusContentType.orb || type == BonusContentType.lupi || type == BonusContentType.mileage;
				case 1:	// アイテム
					bool isInvalid = (type == BonusContentType.orb || type == BonusContentType.lupi || type == BonusContentType.mileage);
					bool isApItem = (type == BonusContentType.item && master.type == Item.Type.ap_recovery);
					bool isArtifact = (type == BonusContentType.artifact);
					bool isMap = (type == BonusContentType.map);
					return !isInvalid && !isApItem && !isArtifact && !isMap;
				case 2:	// アーティファクト
					return type == BonusContentType.artifact;
				case 3:	// 地図
					return type == BonusContentType.map;
				case 4:	// AP回復アイテム
					if(type != BonusContentType.item) {
						return false;
					}
					return master.type == Item.Type.ap_recovery;
				default:
					return true;
				}
			});
			return newList;
		}

		/// <summary>
		/// アーティファクト詳細ダイアログを表示する
		/// </summary>
		/// <param name="obj">Present item.</param>
		public void ShowArtifactDialog(GameObject obj)
		{
			var itemView = obj.GetComponent<PresentItemView> ();
			// Only artifact contents open the detail dialog, as a copy built from the master data
			// and shown with isOther set and no synthesize button.
			if (itemView.bonusContent.type == BonusContentType.artifact) {
				var master=MasterCacher<ArtifactCacher,App.Model.Master.Artifact>.Instance().FindFromID(itemView.bonusContent.id);
				var artifact=App.Model.Artifact.Artifact.CopyArtifact(master);

				// Rune ids come from the rune-type addContents in order; e.g. [rune 5, item 9,
				// rune 7] gives rune [5, 7].
				var contents = Array.FindAll (itemView.bonusContent.addContents, a => a.type == BonusContentType.rune);
				int max = contents.Length;
				int[] idList = new int[max];
				for (int i = 0; i < max; i++) {
					idList [i] = contents [i].id;
				}

				artifact.rune = idList;
				var request = ControllerRequest.Create("artifact", artifact, "isOther", true, "showSynthesizeDetailButton", false);
				CoroutineWrapper.BeginCoroutine (Global.SceneManager.ShowDialog(SceneManager.Prefabs.EquipDetail, request), null);
			}
		}
	}
}
