/*
 * Script command "battleeffect": Start spawns the effect named by the first argument, tied to a
 * character when a second argument names one. End destroys the first scene object whose name
 * equals that same first argument.
 */
using App.Controller.Quest;
using App.View.Quest;
using BattleClient.Logic;
using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// 戦闘時のエフェクト管理
	/// </summary>
	class CommandBattleEffect : CommandBase
	{
		public override string name
		{
			get { return "battleeffect"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}

			// キャラクター指定時の処理
			QuestProcessViewBase baseObject = args.Count >= 2 ? FindUIFromCharacter(args[1]) : null;
			// A missing second argument or an unknown character leaves this null, so the effect is
			// spawned without a character.
			BattleCharacter character = (baseObject != null) ? baseObject.GetBattleCharacter() : null;

			// エフェクトの作成
			QuestProcessWrap.SpawnEffect(args[0], character, null, null);
		}

		public override void End(TutorialScript script, List<string> args)
		{
			// 指定エフェクトを破棄
			if (args.Count < 1)
			{
				return;
			}

			GameObject baseObject = GameObject.Find(args[0]);
			if (baseObject == null)
			{
				return;
			}

			GameObject.Destroy(baseObject);
		}
	}
}
