/*
 * Fills the maze quest result screen. After the base load, it reads a MazeQuestResult under
 * "result" and shows battle, stage, treasure, boost, total, personal and guild points and the
 * guild rank, then passes the next reward to SetNextReward.
 */
using System.Collections;
using UnityEngine;
using BattleServer.Shared.Message;
using App.View.Common;

namespace App.Controller.Event {
		public class MazeQuestEventController : FeatureQuestEventController {

				// EpResult
				[SerializeField]
				private TextView battleEp;
				[SerializeField]
				private TextView stageEp;
				[SerializeField]
				private TextView treasureEp;
				[SerializeField]
				private TextView boostEp;
				[SerializeField]
				private TextView totalEp;
				[SerializeField]
				private TextView personalEp;
				[SerializeField]
				private TextView guildEp;
				[SerializeField]
				private TextView guildEpRank;

				[SerializeField]
				private GameObject boostInfo;
				[SerializeField]
				private GameObject guildEpRankInfo;

				public override IEnumerator OnLoad (ControllerRequest request) {
						yield return base.OnLoad (request);
						// EpResult
						MazeQuestResult result = request.Get<MazeQuestResult> ("result");
						this.battleEp.text = string.Format ("{0}{1}", result.battleEp, this.EpUnit);
						this.stageEp.text = string.Format ("{0}{1}", result.stageEp, this.EpUnit);
						this.treasureEp.text = string.Format ("{0}{1}", result.treasureEp, this.EpUnit);
						// The boost row shows only when boostEp is above zero.
						if (result.boostEp > 0) {
								this.boostInfo.SetActive (true);
								this.boostEp.text = string.Format ("{0}{1}", result.boostEp, this.EpUnit);
						} else {
								this.boostInfo.SetActive (false);
						}
						// Personal and guild points are not part of the total. For example, 50 +
						// 30 + 20 + 0 = 100.
						int totalEpValue = result.battleEp + result.stageEp + result.treasureEp + result.boostEp;
						this.totalEp.text = string.Format ("{0}{1}", totalEpValue, this.EpUnit);
						this.personalEp.text = string.Format ("{0}{1}", result.personalEp, this.EpUnit);
						this.guildEp.text = string.Format ("{0}{1}", result.guildEp, this.EpUnit);
						// A rank of 0 or below hides the rank row; otherwise the rank is shown
						// followed by the localized "Rank" text.
						if (result.guildEpRank > 0) {
								this.guildEpRankInfo.SetActive (true);
								this.guildEpRank.text = string.Format ("{0}{1}", result.guildEpRank, Localization.Get ("Rank"));
						} else {
								this.guildEpRankInfo.SetActive (false);
						}
						// A null nextReward makes SetNextReward leave the reward views untouched.
						this.SetNextReward (result.nextReward, result.nextRewardEp);
				}
		}
}
