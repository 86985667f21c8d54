/*
 * Script command "battlequit" calls Retire(false) on the current room and ignores its arguments.
 */
using System.Collections.Generic;
using BattleClient.Logic;

namespace App.Util
{
	/// <summary>
	/// 戦闘から離脱する
	/// </summary>
	class CommandBattleQuit : CommandBase
	{
		public override string name
		{
			get { return "battlequit"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			Room.Instance.Retire(false);
		}
	}
}
