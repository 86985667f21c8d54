/*
 * Script command "skilluse" passes the first two arguments, parsed as integers, to the tutorial
 * manager's UseSkill; fewer than two arguments do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	internal class CommandSkillUse : CommandBase
	{
		public override string name
		{
			get { return "skilluse"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			DebugWrap.Log("CommandSkillUse Start");

			if (args.Count < 2)
			{
				return;
			}

			TutorialManager.Instance.UseSkill(int.Parse(args[0]), int.Parse(args[1]));
		}
	}
}
