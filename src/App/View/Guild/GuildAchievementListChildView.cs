/*
 * List row for one guild achievement. UpdateWidget stores the model through the base class, then
 * fills in the title, the rank followed by the localized "Rank" text, and the date in
 * year/month/day form without zero padding followed by the localized "Achieved" text.
 */
namespace App.View.Guild
{
	using App.Model;
	using App.View.Common;
	using BattleServer.Shared.Logic;
	using UnityEngine;
	using UnityEngine.UI;

	public class GuildAchievementListChildView : ListViewBase
	{
		[SerializeField]
		private TextView titleTextView;

		[SerializeField]
		private TextView rankTextView;

		[SerializeField]
		private TextView dateTextView;

		public override void UpdateView()
		{
		}

		public override void UpdateWidget(ModelBase model)
		{
			// A null model leaves the row's texts unchanged.
			if (model == null)
			{
				return;
			}

			base.UpdateWidget(model);
			GuildAchievement guildAchievement = this.model as GuildAchievement;
			this.titleTextView.text = guildAchievement.title;
			this.rankTextView.text = guildAchievement.rank.ToString() + Localization.Get("Rank");
			this.dateTextView.text = guildAchievement.datetime.ToString("yyyy/M/d") + " " + Localization.Get("Achieved");
		}
	}
}
