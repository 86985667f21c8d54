/*
 * Script command "battleaction" finds the character view named by the first argument and switches
 * its actor to the action number parsed from the second; an unknown character is skipped.
 */
using System.Collections.Generic;
using BattleClient.Logic;
using App.View;
using App.View.Quest;

namespace App.Util
{
	/// <summary>
	/// 戦闘キャラクターのアクション発動
	/// </summary>
	class CommandBattleAction : CommandBase
	{
		public override string name
		{
			get { return "battleaction"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			QuestProcessViewBase character = FindUIFromCharacter(args[0]);
			if (character == null)
			{
				return;
			}

			character.GetActor().ChangeAction(int.Parse(args[1]));
		}
	}
}
