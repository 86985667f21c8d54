/*
 * Fills in the retrieval-quest result panel after the base feature-event load. Each EP source, the
 * boost, the total and personal EP are written with the EpUnit suffix, taken from the
 * RetrievalQuestResult passed in the request under "result". Optional rows are turned on or off
 * depending on whether their value is positive. The next-reward display is handed to
 * SetNextReward.
 */
using System.Collections;
using BattleServer.Shared.Message;
using UnityEngine;

namespace App.Controller.Event
{
    public class RetrievalQuestEventController : FeatureQuestEventController
    {
        [SerializeField]
        private App.View.Common.TextView battleEp;
        [SerializeField]
        private App.View.Common.TextView stageEp;
        [SerializeField]
        private App.View.Common.TextView treasureEp;
        [SerializeField]
        private App.View.Common.TextView clearEp;
        [SerializeField]
        private App.View.Common.TextView boostEp;
        [SerializeField]
        private App.View.Common.TextView totalEp;
        [SerializeField]
        private App.View.Common.TextView personalEp;
        [SerializeField]
        private App.View.Common.TextView personalEpRank;
        [SerializeField]
        private GameObject boostInfo;
        [SerializeField]
        private GameObject personalEpRankInfo;
        
        public override IEnumerator OnLoad(ControllerRequest request)
        {
            yield return base.OnLoad(request);

            RetrievalQuestResult result = request.Get<RetrievalQuestResult>("result");
            battleEp.text = string.Format("{0}{1}", result.battleEp, EpUnit);
            stageEp.text = string.Format("{0}{1}", result.stageEp, EpUnit);
            treasureEp.text = string.Format("{0}{1}", result.treasureEp, EpUnit);
            clearEp.text = string.Format("{0}{1}", result.clearEp, EpUnit);

            // A boost of zero or less hides the boost row, and its text is left as it was.
            if (result.boostEp > 0)
            {
                boostInfo.SetActive(true);
                boostEp.text = string.Format("{0}{1}", result.boostEp, EpUnit);
            }
            else
            {
                boostInfo.SetActive(false);
            }

            // The total is summed here rather than read from the result; for example, 10+20+5+30+0
            // shows 65 with the unit. The boost is added even when its row is hidden, where it is
            // zero or less.
            int totalEpValue = result.battleEp + result.stageEp + result.treasureEp + result.clearEp + result.boostEp;
            totalEp.text = string.Format("{0}{1}", totalEpValue, EpUnit);
            personalEp.text = string.Format("{0}{1}", result.personalEp, EpUnit);
            
            // A rank of zero or below hides the rank row; otherwise the number is followed by the
            // localized "Rank" label.
            if (result.personalEpRank > 0)
            {
                personalEpRankInfo.SetActive(true);
                personalEpRank.text = string.Format("{0}{1}", result.personalEpRank, Localization.Get("Rank"));
            }
            else
            {
                personalEpRankInfo.SetActive(false);
            }

            SetNextReward(result.nextReward, result.nextRewardEp);
        }
    }
}
