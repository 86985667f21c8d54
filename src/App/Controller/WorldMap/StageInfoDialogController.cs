/*
 * Shows a stage's name and a text listing its monsters, drop items and first-clear rewards. OnLoad
 * looks up the stage master by the requested id, waits for the quest service to fetch the stage
 * info, builds the text from it, runs the base load and then scrolls to the top.
 */
using System.Collections;
using BattleServer.Shared.Logic;
using App.Util;
using App.Model.Master;
using App.Model.Quest;
using App.View.Common;
using UnityEngine;

namespace App.Controller.WorldMap
{
	using Stage = App.Model.Master.Stage;
	public class StageInfoDialogController : DialogController
	{
		[SerializeField]
		private TextView stageName;
		[SerializeField]
		private TextView text;
		[SerializeField]
		private UIScrollBar scrollBar;

		public override IEnumerator OnLoad(ControllerRequest request)
		{
			var stageId = request.Get<int>("stageId");
			Stage stageMst = MasterCacher<StageCacher, Stage>.Instance().FindFromID(stageId);
			stageName.text = stageMst.SelectorText;
			yield return CoroutineWrapper.BeginCoroutine(Global.QuestService.RequestStageInfo(stageMst.id), null);
			text.text = GetStageInfoText(Global.QuestService.stageInfo);
			yield return base.OnLoad(request);
			// Reset after the base load so the list opens at the top.
			scrollBar.value = 0;
		}

		private string GetStageInfoText(Info stageInfo)
		{
			string str = Localization.Get("ApperMonster");
			foreach (int monsterId in stageInfo.monsterIds)
			{
				MonsterBase monsterBase = MasterCacher<MonsterCacher, MonsterBase>.Instance().FindFromID(monsterId);
				// A nonzero is_metal selects the rare-monster name format.
				if (monsterBase.is_metal != 0)
				{
					str += string.Format(Localization.Get("RareMonsterName"), monsterBase.name);
				}
				else
				{
					str += string.Format(Localization.Get("MonsterName"), monsterBase.name);
				}
			}
			// Each heading is followed by one formatted line per item; an empty list leaves just
			// the heading.
			str += Localization.Get("DropItemLabel");
			foreach (string text in stageInfo.rewards)
			{
				str += string.Format(Localization.Get("DropItem"), text);
			}
			str += Localization.Get("FirstRewardLabel");
			foreach (string text2 in stageInfo.firstRewards)
			{
				str += string.Format(Localization.Get("DropItem"), text2);
			}
			return str;
		}
	}
}
