/*
 * Shows one letter mission in a list. UpdateWidget stores the model as a LetterMission and fills
 * the title (orange for guild missions with failures), the remaining or expire time, the
 * condition, the new and cleared marks, the icon and the progress bar. The first reward is shown
 * through the reward item, and the grid is repositioned last because its children's visibility may
 * have changed. SetSelected disables the row's button when it is the selected row.
 */
namespace App.View.Mission
{
	using App.Model;
	using App.View;
	using App.View.Common;
	using App.View.Common.Button;
	using UnityEngine;

	public class LetterListItem : ListViewBase
	{
		[SerializeField]
		private TextView title;
		[SerializeField]
		private RemainingTime remainingTime;
		[SerializeField]
		private TextView condition;
		[SerializeField]
		private AdventureRewardListItem reward;
		[SerializeField]
		private ButtonBase button;
		[SerializeField]
		private UIGrid grid;
		[SerializeField]
		private UISprite icon;
		[SerializeField]
		private UISprite isNew;
		[SerializeField]
		private UISprite isCleared;
		[SerializeField]
		private UIProgressBar progress;
		[SerializeField]
		private UISprite progressMaxSprite;
		public LetterMission item;

		public override void UpdateView()
		{
		}

		public override void UpdateWidget(ModelBase model)
		{
			if (model != null)
			{
				base.UpdateWidget(model);
				this.item = this.model as LetterMission;
				GuildMission item = this.item as GuildMission;
				if (this.item.IsGuildMission && (item.failure_count > 0))
				{
					this.title.text = "[FF8000]" + this.item.title + "[-]";
				}
				else
				{
					this.title.text = this.item.title;
				}
				this.remainingTime.gameObject.SetActive(this.item.IsTerm());
				if (this.item.IsTerm())
				{
					this.remainingTime.SetRemaingTime(this.item.term);
				}
				// Cleared guild missions show the expire time instead, forcing the widget visible
				// even when the mission has no term.
				if (this.item.IsGuildMission && this.item.IsCleared)
				{
					this.remainingTime.gameObject.SetActive(true);
					this.remainingTime.SetExpireTime(this.item.term);
				}
				this.condition.text = this.item.condition;
				this.isNew.gameObject.SetActive(this.item.is_new);
				this.isCleared.gameObject.SetActive(this.item.IsCleared);
				this.icon.spriteName = this.item.resource_id;
				// Progress is a ratio: 3 of 10 gives 0.3. The float division raises no exception
				// when arrival_quantity is 0.
				this.progress.value = ((float) this.item.current_quantity) / ((float) this.item.arrival_quantity);
				this.progressMaxSprite.gameObject.SetActive(this.item.IsCleared);
				this.reward.SetReward(this.item.rewards);
				this.grid.Reposition();
			}
		}

		public void SetSelected(bool selected)
		{
			this.button.buttonEnabledStatus = !selected;
		}
	}
}
