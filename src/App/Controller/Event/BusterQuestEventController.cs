/*
 * Fills the buster quest result screen. After the base load and the logo request, it reads a
 * BusterQuestResult under "result" and writes each point figure followed by EpUnit.
 */
using UnityEngine;
using System.Collections;
using BattleServer.Shared.Message;
using App.View.Common;
using App.Model;

namespace App.Controller.Event {
		public class BusterQuestEventController : FeatureQuestEventController {
				// EpResult
				[SerializeField]
				TextView normalEp, bonusEp, boostEp, totalEp, personalEp;

				[SerializeField]
				GameObject boostInfo;

				public override IEnumerator OnLoad (ControllerRequest request) {
						yield return base.OnLoad (request);
						SetLogoImage ();
						// EpResult
						BusterQuestResult result = request.Get<BusterQuestResult> ("result");
						this.normalEp.text = string.Format ("{0}{1}", result.normalEp, this.EpUnit);
						this.bonusEp.text = string.Format ("{0}{1}", result.bonusEp, this.EpUnit);
						// The boost row shows only when boostEp is above zero.
						if (result.boostEp > 0) {
								boostInfo.SetActive (true);
								this.boostEp.text = string.Format ("{0}{1}", result.boostEp, this.EpUnit);
						} else {
								boostInfo.SetActive (false);
						}
						// Personal points are shown separately and are not counted here. For
						// example, 100 + 20 + 0 = 120, shown as "120pt" when the feature sub_type
						// is buster.
						int totalEpValue = result.normalEp + result.bonusEp + result.boostEp;
						this.totalEp.text = string.Format ("{0}{1}", totalEpValue, this.EpUnit);
						this.personalEp.text = string.Format ("{0}{1}", result.personalEp, this.EpUnit);
				}

		}
}
