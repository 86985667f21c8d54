/*
 * Shows the detail of a letter mission bound to this view and handles claiming its reward.
 * UpdateView fills the title, description, progress, guild bonus text, time and reward slots, and
 * enables the reward button only when the mission is cleared. OnClickRewardButton is a coroutine:
 * it disables the dialog's close button, requests the reward from MissionService or GuildService
 * depending on the mission kind, refreshes the own user and notifies the header, then shows a
 * confirmation. When the confirmation closes, the new mission list goes to the dialog controller,
 * and the view hides itself behind disableView if no missions are left.
 */
namespace App.View.Mission
{
	using App.Controller;
	using App.Controller.Mission;
	using App.Model;
	using App.Service;
	using App.Util;
	using App.View.Common;
	using App.View.Common.Bind;
	using App.View.Common.Button;
	using System.Collections;
	using UnityEngine;

	public class LetterDetailView : BindSingleView
	{
		[SerializeField]
		private TextView level;
		[SerializeField]
		private TextView title;
		[SerializeField]
		private TextView description;
		[SerializeField]
		private TextView degreeOfProgress;
		[SerializeField]
		private TextView bonusText;
		[SerializeField]
		private RemainingTime remainingTime;
		[SerializeField]
		private AdventureRewardListItem[] rewards;
		[SerializeField]
		private ButtonBase rewardButton;
		[SerializeField]
		private GameObject disableView;
		private LetterMission item;

		public override void UpdateView()
		{
			this.item = this.GetByPath(this.BindPath) as LetterMission;
			if (this.item != null)
			{
				GuildMission item = this.item as GuildMission;
				// The && stops before failure_count unless IsGuildMission is true, so the cast
				// result is read only for guild missions.
				if (this.item.IsGuildMission && (item.failure_count > 0))
				{
					// Guild missions with failures get an orange title through markup, and the
					// base colour is set to white so the markup shows as intended.
					this.title.text = "[FF8000]" + this.item.title + "[-]";
					this.title.SetTextColor(TextViewSetting.FontColor.White);
				}
				else
				{
					this.title.text = this.item.title;
					this.title.SetTextColor(TextViewSetting.FontColor.DimGray);
				}
				this.description.text = this.item.description;
				this.degreeOfProgress.text = this.FormatProgressText(this.item);
				if (this.item.IsGuildMission)
				{
					this.bonusText.gameObject.SetActive(true);
					this.bonusText.text = (this.item as GuildMission).bonus_text;
				}
				else
				{
					this.bonusText.gameObject.SetActive(false);
				}
				// The time is set whether or not it is visible; cleared guild missions then switch
				// to showing the expire time and force the widget visible.
				this.remainingTime.gameObject.SetActive(this.item.IsTerm());
				this.remainingTime.SetRemaingTime(this.item.term);
				if (this.item.IsGuildMission && this.item.IsCleared)
				{
					this.remainingTime.gameObject.SetActive(true);
					this.remainingTime.SetExpireTime(this.item.term);
				}
				for (int i = 0; i < this.rewards.Length; i++)
				{
					this.rewards[i].gameObject.SetActive(this.item.rewards.Length > i);
					if (this.item.rewards.Length > i)
					{
						this.rewards[i].UpdateWidget(this.item.rewards[i]);
					}
				}
				// Button, press animation and text colour all follow IsCleared, so an uncleared
				// mission shows a dim, inert button.
				this.rewardButton.buttonEnabled = this.item.IsCleared;
				this.rewardButton.GetComponent<UIButtonAnimation>().enabled = this.item.IsCleared;
				this.rewardButton.GetComponentInChildren<TextView>().SetTextColor(this.rewardButton.buttonEnabled ? TextViewSetting.FontColor.White : TextViewSetting.FontColor.DimGray);
			}
		}

		public IEnumerator OnClickRewardButton()
		{
			(this.GetController() as DialogController).closeDialogButton.buttonEnabled = false;
			if (!this.item.IsGuildMission)
			{
				MissionService service = new MissionService();
				// Each yield waits for its request, so the user refresh runs only after the reward
				// request and before the header is notified.
				yield return CoroutineWrapper.BeginCoroutine(service.RequestMissionReward(this.item.id), null);
				yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), null);
				HeaderManager.DispatcherNotify();
				// The close callback must return an enumerator; an empty one is returned after the
				// controller is updated.
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("MissionRewardReceipt", "ok", delegate {
					((MissionLetterDialogController) this.GetController()).RewardComplete(service.list);
					// An empty letter list means nothing is left to show, so the placeholder
					// replaces this view.
					if (service.list.letter.Length == 0)
					{
						this.disableView.SetActive(true);
						base.gameObject.SetActive(false);
					}
					return new System.Collections.ArrayList().GetEnumerator();
				}, true, false), this);
			}
			else
			{
				GuildService guildService = Global.GuildService;
				yield return CoroutineWrapper.BeginCoroutine(guildService.RequestGuildMissionReward(this.item.id), null);
				yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(true), null);
				HeaderManager.DispatcherNotify();
				CoroutineWrapper.BeginCoroutine(SySingleton<ConfirmDialogManager>.Instance.ShowDialog("MissionRewardReceipt", "ok", delegate {
					((MissionLetterDialogController) this.GetController()).GuildRewardComplete(guildService.responseGuildMission);
					if (guildService.responseGuildMission.Length == 0)
					{
						this.disableView.SetActive(true);
						base.gameObject.SetActive(false);
					}
					return new System.Collections.ArrayList().GetEnumerator();
				}, true, false), this);
			}
		}

		/// <summary>
		/// With current 3 and arrival 10, the result is "[orange]3[-][gray]/10[-]", where each
		/// bracket holds the colour code.
		/// </summary>
		private string FormatProgressText(LetterMission item)
		{
			string currentColor = App.Util.UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.GaugeOrange1));
			string arrivalColor = App.Util.UnityUtil.ConvertToColorCode(TextViewSetting.GetFontColor(TextViewSetting.FontColor.DimGray));
			return string.Format("[{0}]{1}[-][{2}]/{3}[-]", new object[] { currentColor, item.current_quantity, arrivalColor, item.arrival_quantity });
		}
	}
}
