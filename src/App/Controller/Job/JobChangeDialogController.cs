/*
 * Lets the player pick a main job and an optional sub job from the jobs they can learn, then sends
 * the change to the server. OnLoad fills the main list from GetCanLearnJobs and the sub list with
 * the same jobs behind one blank entry, then marks the user's current main and sub job. The
 * selection lives only in the item views: MainJobId, MainJob and SubJobId read it back by scanning
 * for the selected row. Confirming runs OnClickJobChangeOk, which changes the job, posts a lobby
 * message when the lobby panel is current, requests the user again, calls the caller's callback
 * and closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using App.Model;
using App.Model.Master;
using App.Controller.Quest;
using App.Service;
using App.Util;
using App.View.Job;

namespace App.Controller.Job
{
	public class JobChangeDialogController : DialogController
	{
		[SerializeField]
		private App.View.Common.ScrollView scrollView;
		[SerializeField]
		private App.View.Common.ScrollView subScrollView;
		[SerializeField]
		private App.View.Common.TextView subJobMessage;
		/// <summary>
		/// Taken from the request under "OnChangeJob"; it may be null, so it is only invoked after
		/// a null check.
		/// </summary>
		private Action onChangeJob;
		protected JobService jobService = new JobService();

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			onChangeJob = request.Get<Action>("OnChangeJob");

			var jobMasterList = GetCanLearnJobs();

			scrollView.UpdateView(jobMasterList, false);

			// The main selection is set before the sub list has been filled; if the sub list has
			// no models yet, ToSelectedMainJob stops after marking the main rows.
			ToSelectedMainJob(Global.UserService.OwnUser.status.job_id);

			var subJobList = new List<App.Model.Master.Job>();
			// A default-constructed Job goes first, so the sub list offers an empty choice ahead
			// of the learnable jobs.
			subJobList.Add(new App.Model.Master.Job());
			subJobList.AddRange(jobMasterList);
			subScrollView.UpdateView(subJobList, false);

			ToSelectedSubJob(Global.UserService.OwnUser.status.subJobId);

			yield return CoroutineWrapper.BeginCoroutine(dispatcher.NotifyAsync(), this);

			// The sub job message is formatted with subJobExp from the cached client config.
			subJobMessage.text = string.Format(Localization.Get("JobChangeSubJobMessage"), BattleServer.Shared.Logic.SingleMasterCacher<BattleServer.Shared.Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.subJobExp);

			// The opening message is only posted when the quest lobby panel is current; on any
			// other panel nothing is sent.
			if(Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>()) {
				var lobbyPanel = Global.SceneManager.GetCurrentPanel() as QuestLobbyPanelController;

				lobbyPanel.PublishInstantMessage(string.Format(Localization.Get("OpenJobWindowMarkyMessage"), Global.UserService.OwnUser.nickname));
			}
		}

		//*** 本日に解放されるジョブも含む、習得可能ジョブ一覧を取得
		public List<App.Model.Master.Job> GetCanLearnJobs()
		{
			// A job passes if the user already owns it. Otherwise, a job with no parents fails,
			// and so does one whose openDate is still after server time. Any other job passes when
			// some ancestor is owned. The ancestor search goes level by level. It returns true at
			// the first owned parent and queues the parents of the ones that are not owned, and it
			// gives false once a level queues nothing. Example: job C has parent B and B has
			// parent A, and the user owns only A. The first round checks B and queues A, and the
			// second round finds A.
			var canList = BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.JobCacher, App.Model.Master.Job>.Instance().Where( jobMaster => {
				var jobModel = Array.Find(Global.UserService.OwnUser.status.jobs, a => a.job_id == jobMaster.id);
				if (jobModel != null) {
					return true;
				}

				// parentなしがデフォルトで習得済み.
				if (jobMaster.parents.Length == 0) {
					return false;
				}

				// オープン前.
				if (jobMaster.openDate > HttpClient.ServerTimeNow) {
					return false;
				}

				// 親まで習得済みかで確認する.
				var check = new List<App.Model.Job.Parent>();
				check.AddRange(jobMaster.parents);
				while(check.Count > 0) {
					var add = new List<App.Model.Job.Parent>();
					foreach(var job in check) {
						jobModel = Array.Find(Global.UserService.OwnUser.status.jobs, a => a.job_id == job.parent_id);
						if (jobModel != null) {
							return true;
						} else {
							add.AddRange(BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.JobCacher, App.Model.Master.Job>.Instance().FindFromID(job.parent_id).parents);
						}
					}
					check.Clear();
					check.AddRange(add);
				}

				return false;

			}).ToList();

			// A second filter drops anything not yet open, including owned jobs whose openDate is
			// still after server time.
			return canList.FindAll(a => { return a.openDate <= HttpClient.ServerTimeNow; } );
		}

		// メインジョブ選択Viewの取得
		MainJobDetailItemView GetSelectMainJobView()
		{
			// Returns the first row whose IsSelected is true, or null when no row is selected.
			var views = scrollView.GetViews();
			foreach (var view in views)
			{
				var row = view as MainJobDetailItemView;
				if (row.IsSelected == true)
				{
					return row;
				}
			}
			return null;
		}

		// 現在選択しているジョブIdを返却する
		public int MainJobId
		{
			get
			{
				var mainJobView = GetSelectMainJobView();
				// With no selection this yields 0, and that is the value OnClickJobChangeOk would
				// then send as the main job.
				return mainJobView == null ? 0 : mainJobView.JobId;
			}
		}
		public JobModel MainJob
		{
			get
			{
				var mainJobView = GetSelectMainJobView();
				if (mainJobView == null)
				{
					return null;
				}
				// Null both when nothing is selected and when the user does not own the selected
				// job yet.
				return Array.Find(Global.UserService.OwnUser.status.jobs, i => i.job_id == mainJobView.JobId);
			}
		}
		// 現在選択しているサブジョブIdを返却する
		private int SubJobId
		{
			get
			{
				// Scans the sub rows the same way as the main list and returns 0 when no sub row
				// is selected.
				var views = subScrollView.GetViews();
				foreach (var view in views)
				{
					var row = view as SubJobDetailItemView;
					if (row.IsSelected == true)
					{
						return row.JobId;
					}
				}
				return 0;
			}
		}

		public void ToSelectedMainJob(int jobId)
		{
			// Only rows whose JobId equals jobId end up selected; every other row is cleared.
			var views = scrollView.GetViews();
			foreach (var view in views)
			{
				var row = view as MainJobDetailItemView;
				row.ToSelectedJob(row.JobId == jobId);
			}

			if ( subScrollView.GetModels().Count == 0) {
				return;
			}

			views = subScrollView.GetViews();
			foreach (var view in views) {
				var row = view as SubJobDetailItemView;
				// Sub rows are refreshed with SetJobData after every main change.
				row.SetJobData();
			}

			// The sub choice is reset to id 0 in three cases: it equals the new main job, the user
			// does not own the main job, or that main job is not at max level. Example: a
			// max-level main job with a different sub job selected keeps the sub selection.
			if ( SubJobId == jobId || MainJob == null || MainJob.isMaxLevel == false) {
				ToSelectedSubJob(0);
			}
		}

		public void ToSelectedSubJob(int jobId)
		{
			var views = subScrollView.GetViews();
			foreach (var view in views)
			{
				var row = view as SubJobDetailItemView;
				row.ToSelectedJob(row.JobId == jobId);
			}
		}

		public void OnClickJobChange() {
			// OK runs OnClickJobChangeOk and Cancel runs OnClickJobChangeCancel.
			CoroutineWrapper.BeginCoroutine(ConfirmDialogManager.Instance.ShowDialog("JobChangeConfirmTitle"
						, "JobChangeConfirmText"
						, "ok"
						, "Cancel"
						, OnClickJobChangeOk
						, OnClickJobChangeCancel
						, true
						, false), this);
		}

		private System.Collections.IEnumerator OnClickJobChangeOk() {
			var jobService = new JobService();
			// The ids are read from the item views at this moment, and the remaining steps wait
			// for the change request to finish.
			yield return CoroutineWrapper.BeginCoroutine(jobService.ChangeUserJob(MainJobId, SubJobId), this);

			if(Global.SceneManager.CurrentPanelIs<QuestLobbyPanelController>()) {
				var lobbyPanel = Global.SceneManager.GetCurrentPanel() as QuestLobbyPanelController;

				// MainJobId is read again here, so the announced name comes from the main row that
				// is still selected.
				lobbyPanel.PublishInstantMessage(string.Format(Localization.Get("ChangeJobMarkyMessage"), Global.UserService.OwnUser.nickname, BattleServer.Shared.Logic.MasterCacher<BattleServer.Shared.Logic.JobCacher, App.Model.Master.Job>.Instance().FindFromID(MainJobId).name));
			}

			// The own-user request is awaited before SetJobPushTags, the callback and closing run.
			yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), this);
			Global.UserService.SetJobPushTags();
			if (onChangeJob != null)
			{
				onChangeJob();
			}
			ClickCloseButton();
		}
		
		private System.Collections.IEnumerator OnClickJobChangeCancel()
		{
			// Cancel only yields once.
			yield return 0;
		}

		private void ClickCloseButton()
		{
			Global.SceneManager.CloseDialog(this);
		}
	}
}
