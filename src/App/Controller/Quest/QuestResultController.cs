using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Util;

namespace App.Controller.Quest
{
	/// <summary>
	/// The result screen after a quest. It opens its dialogs one after another: the rewards, the job
	/// level when it went up, the players to ask as friends, then the result of a feature quest.
	/// Each dialog sends "Next" when it is done; after the last one the request's "callback" gets
	/// this controller.
	/// </summary>
	public class QuestResultController : ControllerBase
	{
		[SerializeField]
		private DialogController rewardDialog;
		[SerializeField]
		private DialogController levelDialog;
		[SerializeField]
		private DialogController friendDialog;
		[SerializeField]
		private DialogController retrievalDialog;
		[SerializeField]
		private DialogController mazeDialog;
		[SerializeField]
		private DialogController busterDialog;

		private readonly Queue<KeyValuePair<DialogController, ControllerRequest>> dialogs = new Queue<KeyValuePair<DialogController, ControllerRequest>>();
		private Action<ControllerBase> callback;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), this);
			QuestResult result = request.Get<QuestResult>("result");
			this.callback = request.Get<Action<ControllerBase>>("callback");

			this.dialogs.Clear();
			Add(this.rewardDialog, "reward", result.reward, "chests", request.Get<object>("chests"), "is_draw", request.Get<bool>("is_draw"));
			if (result.nextLevel > result.startLevel)
			{
				Add(this.levelDialog, "user", request.Get<object>("user"), "fromLevel", result.startLevel, "toLevel", result.nextLevel, "job_id", result.jobId);
			}
			if (result.requestUsers != null && result.requestUsers.Length > 0)
			{
				Add(this.friendDialog, "users", result.requestUsers);
			}
			if (result.feature != null)
			{
				if (result.feature.retrieval != null)
				{
					Add(this.retrievalDialog, "result", result.feature.retrieval, "questId", result.questId);
				}
				if (result.feature.maze != null)
				{
					Add(this.mazeDialog, "result", result.feature.maze, "questId", result.questId);
				}
				if (result.feature.buster != null)
				{
					Add(this.busterDialog, "result", result.feature.buster, "questId", result.questId);
				}
			}
			Next(null);
		}

		private void Add(DialogController dialog, params object[] args)
		{
			this.dialogs.Enqueue(new KeyValuePair<DialogController, ControllerRequest>(dialog, ControllerRequest.Create(args)));
		}

		/// <summary>
		/// Closes the dialog that is done and opens the next one.
		/// </summary>
		public void Next(DialogController done)
		{
			if (done != null)
			{
				Global.SceneManager.CloseDialog(done);
			}
			if (this.dialogs.Count == 0)
			{
				if (this.callback != null)
				{
					this.callback(this);
				}
				return;
			}
			var next = this.dialogs.Dequeue();
			Global.SceneManager.LoadDialog(next.Key, next.Value);
		}
	}
}
