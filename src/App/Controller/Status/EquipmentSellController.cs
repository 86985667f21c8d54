/*
 * Shows one artifact's name, level and sell price and sells it after any needed confirmation.
 * OnLoad finds the artifact by id in the cached list and keeps the caller's close event aside.
 * ArtifactSell picks a confirmation by priority, and ArtifactSellRun starts ArtifactSellAndUpdate
 * in the background, which sells, refreshes data, restores the close event, closes the dialog and
 * notifies the current panel.
 */
using System.Collections;
using App.Model.Artifact;
using App.Util;
using BattleServer.Shared.Logic;

namespace App.Controller.Status
{
	public class EquipmentSellController : DialogController
	{
		private Artifact artifact;
		/// <summary>
		/// Holds the caller's close event until a sale completes; onCloseStart stays null until
		/// then.
		/// </summary>
		private OnCloseStart closeEvent_;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			int artifactId = request.Get<int>("artifactId");

			OnCloseStart closeEvent = request.Get<OnCloseStart>("closeEvent");
			if (closeEvent != null)
			{
				closeEvent_ = closeEvent;
			}
			// Cleared so closing the dialog without selling does not run the caller's close event.
			onCloseStart = null;
			// artifact stays null if the id is not in the list; SetData and ArtifactSellRun then
			// do nothing.
			artifact = System.Array.Find(Global.ArtifactService.artifacts, a => a.artifactId == artifactId);

			yield return CoroutineWrapper.BeginCoroutine(SetData());
		}

		// 画面情報更新
		public IEnumerator SetData()
		{
			if (artifact == null)
			{
				yield break;
			}

			Dispatcher.Set("artifact", artifact);
			Dispatcher.Set("artifactName", artifact.Master.GetNameForGender(Global.UserService.OwnUser.avatar.gender) + "　" + artifact.levelLabel);
			Dispatcher.Set("lupi", App.Model.Master.Artifact.GetSellLupi(artifact.level, artifact.Master.rarity));
			yield return CoroutineWrapper.BeginCoroutine(Dispatcher.NotifyAsync());
		}

		public IEnumerator ArtifactSell()
		{
			// The close button is turned off once a sale starts, so this blocks a second sale.
			if (closeDialogButton.buttonEnabled == false)
			{
				yield break;
			}

			// Checks run in order and only the first match applies: important item, used by a job
			// via the job_id check, used by any job, rarity 3 or higher; otherwise selling happens
			// without confirmation.
			if (artifact.Master.IsImportant)
			{
				yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(
					"EquipSellConfirmTitle",
					"EquipSellImportantConfirmText",
					"ok",
					"Cancel",
					ArtifactSellRun));
			}
			else if (artifact.isUsed(Global.UserService.OwnUser.status.jobs, Global.UserService.OwnUser.job_id) == true)
			{
				yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(
					"EquipSellConfirmTitle",
					"EquipSellUsingConfirmText",
					"ok",
					"Cancel",
					ArtifactSellRun));
			}
			else if (artifact.isUsed(Global.UserService.OwnUser.status.jobs) == true)
			{
				yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(
					"EquipSellConfirmTitle",
					"EquipSellOtherUsingConfirmText",
					"ok",
					"Cancel",
					ArtifactSellRun));
			}
			else if (artifact.Master.rarity >= 3)
			{
				yield return CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog(
					"EquipSellConfirmTitle",
					"EquipSellConfirmText",
					"ok",
					"Cancel",
					ArtifactSellRun));
			}
			else
			{
				yield return CoroutineWrapper.BeginCoroutine(ArtifactSellRun());
			}
		}

		public IEnumerator ArtifactSellRun()
		{
			if (artifact == null)
			{
				yield break;
			}

			// 売却APIを一旦バックグラウンドで実行する
			CoroutineWrapper.BeginCoroutine(ArtifactSellAndUpdate());
		}

		public IEnumerator ArtifactSellAndUpdate()
		{
			// これ以降ダイアログを閉じられないようにする
			closeDialogButton.buttonEnabled = false;

			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestSell(artifact.artifactId));
			yield return CoroutineWrapper.BeginCoroutine(Global.ArtifactService.RequestList());
			UserArtifactCacher.Instance().UpdateFromDatabaseMasters(Global.ArtifactService.artifacts);
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser());

			// CloseDialogされたときのCloseEventをセットしなおす
			onCloseStart = closeEvent_;
			Close(true);

			// The user is pushed to the current panel after closing so its lupi display updates.
			Global.SceneManager.GetCurrentPanel().Dispatcher.Set("user", Global.UserService.OwnUser);
			yield return CoroutineWrapper.BeginCoroutine(Global.SceneManager.GetCurrentPanel().Dispatcher.NotifyAsync());
		}

	}
}
