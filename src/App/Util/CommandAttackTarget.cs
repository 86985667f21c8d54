/*
 * Script command "attacktarget" parses the first two arguments as integers and passes them to the
 * tutorial manager's targeting setter; with fewer than two arguments it does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	internal class CommandAttackTarget : CommandBase
	{
		public override string name
		{
			get { return "attacktarget"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			DebugWrap.Log("CommandAttackTarget Start");

			if (args.Count < 2)
			{
				return;
			}

			TutorialManager.Instance.SetTargetingCharacter(int.Parse(args[0]), int.Parse(args[1]));
		}
	}
}
