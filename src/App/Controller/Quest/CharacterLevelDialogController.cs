/*
 * Shows the character level-up result: the levels before and after go to the child views through
 * the dispatcher, and the title, next level, sp and job unlock parts start at zero scale. The
 * first button press jumps to the end state and marks the animation done after a short wait; the
 * next press moves on. It moves on through the parent QuestResultController's Next if that is the
 * parent, otherwise by closing. Update also moves on by itself once the configured auto-play time
 * passes and QuestProcessWrap allows it, unless a confirm dialog is stacked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Logic;
using Global = App.Global;
using CoroutineWrapper = App.Util.CoroutineWrapper;
using SceneManager = App.Util.SceneManager;
using App.Util;
using App.Model;
using App.Model.Master;
using App.View.Quest;
using App.View.Common;
using Holoville.HOTween;

namespace App.Controller.Quest
{
	using Job = App.Model.Master.Job;
	public class CharacterLevelDialogController : DialogController
	{
		/// <summary>
		/// アニメーション終了後に少し待ってからendAnimationをtrueにするための処理に使う待ち時間
		/// </summary>
		private const float END_AINATION_WAIT_TIME = 0.75f;
		
		//パラメータリスト
		private static string[] paramlist = new string[] { "h", "m", "ap", "am", "dp", "dm", "hm", "s", "ac", "d", "c" };

		// 開くアニメーションを終了したか
		private bool isEndAnimation = false;

		[SerializeField] private GameObject background;
		[SerializeField] private TextView titleLabel;
		[SerializeField] private GameObject titleSprite;

		private string textSpAchieved;
		private string textJobUnlocked;
		private List<CharaLevelUpParameterView> viewParameters;

		/// <summary>
		/// Seconds gathered by Update since load or since the last automatic advance.
		/// </summary>
		private float timeToNext = 0;
		private static bool HasUnlockedJob(int level, int jobId, JobModel[] jobModels)
		{
			// A job counts as unlocked when one of its parents is the given job at exactly this
			// level and the job can be changed to with the given models; a parent_level of 10
			// matches level 10 only, not 11.
			var jobIds = new List<Job>(MasterCacher<JobCacher, Job>.Instance())
				.Where(job => job.parents.Any(parent => (parent.parent_id == jobId) && (parent.parent_level == level)));
			
			return jobIds.Any(job => job.CanChange(jobModels));
		}

		/// <summary>
		/// 起動処理
		/// </summary>
		public override void Awake()
		{
			base.Awake();

			// Adds the chat window panels to this dialog's panel list when it wakes.
			AddPanelsMuti(QuestProcessWrap.GetChatWindowPanels());
		}

		/// <summary>
		/// Shows the level reached and hands the levels before and after to the dialog's views; the stat rows are the dialog's parameter views.
		/// </summary>
		public override IEnumerator OnLoad(ControllerRequest request)
		{
			yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request), this);
			titleLabel.text = request.Get<int>("toLevel").ToString();
			dispatcher.Set("fromLevel", request.Get<int>("fromLevel"));
			dispatcher.Set("toLevel", request.Get<int>("toLevel"));
			dispatcher.Notify();
			// Includes inactive views, so SkipAnimation can turn every row on.
			viewParameters = new List<CharaLevelUpParameterView>(GetComponentsInChildren<CharaLevelUpParameterView>(true));
			isEndAnimation = false;
			timeToNext = 0;
			ResetAnimation();
		}

		private Transform titleText { get { return base.transform.FindChild("TitleBar"); } }
		private Transform nextLevel { get { return base.transform.FindChild("nextLevel"); } }
		private Transform sp { get { return base.transform.FindChild("sp"); } }
		private Transform jobunlock { get { return base.transform.FindChild("jobunlock"); } }

		public void ResetAnimation()
		{
			// HOTween.Kill with no arguments stops every running tween, not just this dialog's.
			HOTween.Kill();
			titleText.localScale = Vector3.zero;
			nextLevel.localScale = Vector3.zero;
			sp.localScale = Vector3.zero;
			jobunlock.localScale = Vector3.zero;
		}

		private void SkipAnimation()
		{
			// Stops a coroutine named PlayAnimation only if one was started on this component by
			// that name.
			StopCoroutine("PlayAnimation");
			HOTween.Kill();
			foreach (var item in viewParameters)
			{
				item.gameObject.SetActive(true);
				item.SkipAnimation();
			}
			titleText.localScale = Vector3.one;
			nextLevel.localScale = Vector3.one;
			sp.localScale = Vector3.one;
			jobunlock.localScale = Vector3.one;

			// isEndAnimation turns true only after 0.75 seconds, so a second quick press during
			// that wait skips again rather than moving on.
			CoroutineWrapper.BeginCoroutine(SetEndAnimationAfterWaitTime(), this);
		}

		private void Update()
		{
			// アンロック演出表示中なら処理をしない
			if(SySingleton<ConfirmDialogManager>.Instance.controllerStack.Count > 0)
			{
				return;
			}
			timeToNext += Time.deltaTime;
			// The threshold from config is compared against summed deltaTime, so it is in seconds.
			if (timeToNext > SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.autoPlaySpeed.questResult)
			{
				if (QuestProcessWrap.CanAutoMoveNextResult())
				{
					// The flag is set before the click, so the automatic path moves on even
					// mid-animation instead of skipping. If moving on is not allowed, the timer
					// keeps running and the check repeats each frame.
					isEndAnimation = true;
					ClickBackButton();
					timeToNext = 0;
				}
			}
		}
		/// <summary>
		/// アニメーション終了後に少し待ってからendAnimationをtrueにする
		/// </summary>
		private IEnumerator SetEndAnimationAfterWaitTime()
		{
			yield return new WaitForSeconds(END_AINATION_WAIT_TIME);
			isEndAnimation = true;
		}

		/// <summary>
		/// ボタンが押されたときの処理
		/// ・開くアニメを終了していないときはアニメーションをスキップ
		/// ・終了済みなら次の表示に進む
		/// </summary>
		public void ClickBackButton()
		{
			// アニメーション表示中ならスキップ
			if (!isEndAnimation)
			{
				SkipAnimation();
				return;
			}

			var parentController = GetParentController();
			if (parentController is QuestResultController)
			{
				// SendMessage calls the parent's method named Next, passing this dialog.
				parentController.SendMessage("Next", this);
			}
			else
			{
				Close(true);
			}
		}
	}
}
