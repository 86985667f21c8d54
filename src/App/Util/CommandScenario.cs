/*
 * Implements the "scenario" tutorial command, which calls script.OnTouchEnabled with false and
 * looks up the stage whose ID is args[0] in the stage master cache. It then passes that stage to
 * the QuestTopPanelController found in the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using App.Controller.Quest;
using BattleServer.Shared.Logic;

namespace App.Util
{
	/// <summary>
	/// シナリオを起動する。
	/// 0：ステージID
	/// </summary>
	class CommandScenario : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "scenario"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}

			QuestTopPanelController controller = GameObject.FindObjectOfType<QuestTopPanelController>();
			if (script.OnTouchEnabled != null)
			{
				script.OnTouchEnabled(false);
			}
			controller.OnSelectStage(MasterCacher<StageCacher, App.Model.Master.Stage>.Instance().FindFromID(int.Parse(args[0])));

		}
	}
}
