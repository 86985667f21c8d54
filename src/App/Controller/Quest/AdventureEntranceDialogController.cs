/*
 * Runs a hub dialog that offers buttons for other dialogs. On load it publishes a badge count
 * through its Dispatcher. Each button closes this dialog first and then opens its target dialog
 * (status summary, equipment, job change, salon or stain shop) as a coroutine through the scene
 * manager. The status and equipment buttons act as toggles: if their dialog is already active,
 * they only close this one. Callbacks placed in the request let the opened dialog report back to
 * the current panel.
 */
using System.Collections;
using UnityEngine;
using Sy.Util;
using App.Util;
using App.View;
using App.View.Common;
using App.Service;
using App.Controller.Quest;

namespace App.Controller.Quest
{
	public class AdventureEntranceDialogController : DialogController {
		public override IEnumerator OnLoad(ControllerRequest request) {
			// The badge count is the skills arrival count, minus the skills CountIsRead reports
			// for the current job, plus slotsNotify. For example, 5 skills with 2 read and 1 slot
			// notice give 4.
			int canLearnSkills = Global.UserService.OwnUser.arrival_counts.skills;
			int skillIsReadCount = Sy.Util.SySkill.CountIsRead(Global.UserService.OwnUser.CurrentJob.job_id);
			canLearnSkills -= skillIsReadCount;
			Dispatcher.Set("canLearnSkills", canLearnSkills + Global.UserService.OwnUser.slotsNotify);
			Dispatcher.Notify();
			// Yielding hands control back for one frame, so the coroutine finishes after the
			// notify.
			yield return 0;
		}

		/// <summary>
		/// ステータスサマリダイアログを開くハンドラメソッドです。
		/// </summary>
		public void ShowStatusSummary() {
			if (Global.SceneManager.DialogIsActive( SceneManager.Prefabs.StatusSummaryDialog )) {
				Close();
				return;
			}
			Close();
			ControllerRequest request = new ControllerRequest();
			request.Set( "cid", Global.UserService.OwnUser.cid );
			// Runs when the status dialog starts to close. It recomputes the count on whatever
			// panel is current at that moment, and adds arrival_counts.slots rather than the
			// slotsNotify used in OnLoad.
			DialogController.OnCloseStart onCloseStart = () =>
			{
				// ステータスを開く時にメイン画面の -> アイコンにバッチを表示する
				var controller = Global.SceneManager.GetCurrentPanel();
				var needSkillReadConfirm = Global.UserService.OwnUser.arrival_counts.skills;
				var needSkillIsReadCount = Sy.Util.SySkill.CountIsRead(Global.UserService.OwnUser.CurrentJob.job_id);
				needSkillReadConfirm -= needSkillIsReadCount;
				controller.Dispatcher.Set("needConfirm"
					, needSkillReadConfirm + Global.UserService.OwnUser.arrival_counts.slots);
				controller.Dispatcher.Notify();
			};
			request.Set( "onCloseStart", onCloseStart );
			CoroutineWrapper.BeginCoroutine( Global.SceneManager.ShowDialog( SceneManager.Prefabs.StatusSummaryDialog, request, true ), null );
		}

		/// <summary>
		/// 装備ダイアログを開くハンドラメソッドです。
		/// </summary>
		public void EquipmentButtonClick() {
			if (Global.SceneManager.DialogIsActive( SceneManager.Prefabs.EquipmentDialog )) {
				Close();
				return;
			}
			Close();
			CoroutineWrapper.BeginCoroutine( Global.SceneManager.ShowDialog( SceneManager.Prefabs.EquipmentDialog, null, true ), null );
		}

		/// <summary>
		/// 転職ダイアログを開くハンドラメソッドです。
		/// </summary>
		public void JobChangeChick() {
			Close();
			ControllerRequest request = new ControllerRequest();
			// The job id is captured before the dialog opens, so the callback can pass true to
			// OnJobChange only when the job actually changed.
			int jobId = Global.UserService.OwnUser.job_id;
			var onChangeJob = new System.Action(() =>
			{
				QuestTopPanelController QuestTopPanel = Global.SceneManager.GetCurrentPanel() as QuestTopPanelController;
				QuestTopPanel.OnJobChange( jobId != Global.UserService.OwnUser.job_id );
			});

			request.Set( "OnChangeJob", onChangeJob );
			CoroutineWrapper.BeginCoroutine( Global.SceneManager.ShowDialog( SceneManager.Prefabs.JobChangeDialog, request, true ), null );
		}

		/// <summary>
		/// サロンダイアログを開くハンドラメソッド
		/// </summary>
		public void SalonButtonClick()
		{
			Close();
			CoroutineWrapper.BeginCoroutine( Global.SceneManager.ShowDialog( SceneManager.Prefabs.SalonDialog, null, true ), null );
		}

		/// <summary>
		/// 染色屋ダイアログを開くハンドラメソッド
		/// </summary>
		public void StainButtonClick()
		{
			Close();
			CoroutineWrapper.BeginCoroutine( Global.SceneManager.ShowDialog( SceneManager.Prefabs.StainDialog, null, true ), null );
		}
	}
}
