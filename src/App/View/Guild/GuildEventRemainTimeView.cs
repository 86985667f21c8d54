/*
 * Shows the time left in a guild event area and reacts when it runs out. SetData computes the
 * remaining span from the server clock and, only if it is positive, starts a loop. The loop
 * re-checks the span, waits for the delay returned by UnityUtil.RunningTime and then schedules
 * itself again. When the span reaches zero, the label is hidden and a confirm dialog is shown
 * whose action calls OnClickBack on the event top panel controller.
 */
namespace App.View.Guild
{
	using App.Controller.Guild;
	using App.Model.Feature;
	using App.Service;
	using App.Util;
	using System;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;

	public class GuildEventRemainTimeView : ViewBase
	{
		[SerializeField]
		private Text closeDate;

		public GuildEventArea area;

		private TimeSpan endLimit;

		public void SetData(GuildEventArea area)
		{
			this.area = area;
			// Server time is used so the countdown is measured against the area's closeDate on the
			// same clock.
			this.endLimit = area.closeDate - HttpClient.ServerTimeNow;
			double totalSeconds = this.endLimit.TotalSeconds;
			// If the area has already closed, the label is hidden and neither the loop nor the
			// dialog starts.
			this.closeDate.gameObject.SetActive(totalSeconds > 0.0);
			if (totalSeconds > 0.0)
			{
				CoroutineWrapper.BeginCoroutine(this.Loop(), this);
			}
		}

		private IEnumerator Loop()
		{
			this.endLimit = this.area.closeDate - HttpClient.ServerTimeNow;
			if (this.endLimit.TotalSeconds <= 0.0)
			{
				// The expiry dialog is started only from the loop, so it appears once, when a
				// running countdown reaches zero.
				CoroutineWrapper.BeginCoroutine(this.showTimeOutDialog(), this);
				this.closeDate.gameObject.SetActive(false);
				yield break;
			}
			yield return new WaitForSeconds(UnityUtil.RunningTime(this.closeDate, this.area.closeDate, "GuildEventRemainTime"));
			CoroutineWrapper.BeginCoroutine(this.Loop(), this);
			yield break;
		}

		private IEnumerator showTimeOutDialog()
		{
			IEnumerator coroutine = SySingleton<ConfirmDialogManager>.Instance.ShowDialog("GuildEventAreaExpire", "ok", new Func<IEnumerator>(this.openWorld), true, false);
			yield return CoroutineWrapper.BeginCoroutine(coroutine, this);
			yield break;
		}

		private IEnumerator openWorld()
		{
			GuildEventTopPanelController controller = this.GetController() as GuildEventTopPanelController;
			yield return new WaitForEndOfFrame();
			controller.OnClickBack();
			yield break;
		}
	}
}
