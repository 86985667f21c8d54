/*
 * Popup for one guild event area. OnClickGuildEventAreaPopup fills it from the area: name,
 * challenge count, level, contribution and new marker. It also shows the remaining time,
 * first-clear rewards, boss rewards followed by boss bonus rewards, and a rendered boss image when
 * the area has a boss. It stores the area and shows the fade. OnClickGuildEventArea later hands
 * that stored area to the top panel controller, so the popup must have been opened first.
 * OnClickClose hides both the fade and the popup.
 */
using App.Controller;
using App.Controller.Guild;
using static App.Global;
using App.Model;
using App.Model.Feature;
using App.Util;
using App.View.Common.Button;
using App.View.Guild;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GuildEventRewardView : ControllerBase
{
	[SerializeField]
	private GameObject fade;

	[SerializeField]
	private GameObject iconNew;

	[SerializeField]
	private GameObject bossSpown;

	[SerializeField]
	private GameObject firstClaerText;

	[SerializeField]
	private ButtonBase button;

	[SerializeField]
	private GuildEventRewardListItem[] first_rewards;

	[SerializeField]
	private GuildEventRewardListItem[] boss_rewards;

	[SerializeField]
	private GuildEventTopPanelController topPanelController;

	[SerializeField]
	private Text challengeCount;

	[SerializeField]
	private GameObject remainTime;

	[SerializeField]
	private Text stageName;

	[SerializeField]
	private Text level;

	[SerializeField]
	private Text remainTimeText;

	[SerializeField]
	private Text contribution;

	[SerializeField]
	private GuildEventRaidBossView raidBossView;

	[SerializeField]
	private RawImage raidBossImg;

	private GuildEventArea area;

	public void OnClickClose()
	{
		this.fade.SetActive(false);
		base.gameObject.SetActive(false);
	}

	public void OnClickGuildEventAreaPopup(GuildEventArea area, bool isButton)
	{
		// While any dialog is open, nothing happens and the previous contents stay in place.
		if (App.Global.SceneManager.DialogIsActive())
		{
			return;
		}

		base.gameObject.SetActive(true);
		this.topPanelController.CloseSideMenu();
		this.stageName.text = area.name;
		this.challengeCount.text = string.Format(Localization.Get("GuildEventChallengeLabel"), area.challengeNum);
		this.level.text = string.Format(Localization.Get("GuildEventLevelLabel"), area.level);
		this.contribution.text = string.Format(Localization.Get("GuildEventContributionLabel"), area.point, area.contribution);
		this.bossSpown.SetActive(area.boss);
		if (area.boss)
		{
			// The boss is rendered at 128×128, and the RawImage is passed in so it stays hidden
			// until the model has loaded.
			RenderTexture renderTexture = this.raidBossView.Initialize(area.bossId, 128, 128, this.raidBossImg);
			this.raidBossImg.texture = renderTexture;
		}

		this.iconNew.SetActive(area.isNew);
		int firstRewardCount = 0;
		// Each first-reward slot is shown only when the area has a reward at that index; rewards
		// beyond the slot count are not shown.
		for (int i = 0; i < this.first_rewards.Length; i++)
		{
			bool hasFirstReward = area.firstRewards != null && area.firstRewards.Length > i;
			this.first_rewards[i].gameObject.SetActive(hasFirstReward);
			if (hasFirstReward)
			{
				this.first_rewards[i].UpdateWidget(area.firstRewards[i]);
				firstRewardCount++;
			}
		}

		// The first-clear text appears only when at least one first reward is shown.
		this.firstClaerText.SetActive(firstRewardCount > 0);
		int usedSlots = 0;
		int slotCount = this.boss_rewards.Length;
		for (int j = 0; j < slotCount; j++)
		{
			bool hasBossReward = area.bossRewards != null && area.bossRewards.Length > j;
			this.boss_rewards[j].gameObject.SetActive(hasBossReward);
			if (hasBossReward)
			{
				this.boss_rewards[j].UpdateWidget(area.bossRewards[j]);
				usedSlots++;
			}
		}

		// Bonus rewards fill, in order, the slots left after the boss rewards. With 4 slots, 2
		// boss rewards and 3 bonuses, slots 2 and 3 get bonuses 0 and 1, and the third bonus has
		// no slot. A leftover slot without a matching bonus is hidden.
		for (int k = 0; k < slotCount; k++)
		{
			if (usedSlots < slotCount)
			{
				bool hasBonusReward = area.bossBonusRewards != null && area.bossBonusRewards.Length > k;
				this.boss_rewards[usedSlots].gameObject.SetActive(hasBonusReward);
				if (hasBonusReward)
				{
					this.boss_rewards[usedSlots].UpdateWidget(area.bossBonusRewards[k]);
					this.boss_rewards[usedSlots].IsBonus = true;
				}

				usedSlots++;
			}
		}

		double remainMinutes = area.RemainMinutes;
		// Hidden only when exactly zero minutes remain.
		this.remainTime.SetActive(remainMinutes != 0.0);
		// Above an hour, hours and minutes are shown: 135 minutes gives 2 and 15. Exactly 60 is
		// shown as 60 minutes.
		if (remainMinutes > 60.0)
		{
			this.remainTimeText.text = string.Format(Localization.Get("GuildEventAreaRemainHour"), Math.Floor(remainMinutes / 60.0), Math.Floor(remainMinutes % 60.0));
		}
		else
		{
			this.remainTimeText.text = string.Format(Localization.Get("GuildEventAreaRemainMinites"), Math.Floor(remainMinutes));
		}

		// The action button works only when the popup was opened as a button and the area is not
		// locked.
		if (isButton && area.status != GuildEventArea.AreaStatus.locked)
		{
			this.button.buttonEnabled = true;
		}
		else
		{
			this.button.buttonEnabled = false;
		}

		// Kept for OnClickGuildEventArea.
		this.area = area;
		this.fade.SetActive(true);
	}

	public void OnClickGuildEventArea()
	{
		CoroutineWrapper.BeginCoroutine(this.topPanelController.OnClickGuildEventArea(this.area), this);
	}
}
