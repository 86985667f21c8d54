/*
 * Script command "autoattack" logs and asks the tutorial manager to use the auto-attack skill,
 * ignoring any arguments.
 */
using System.Collections.Generic;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	internal class CommandAutoAttack : CommandBase
	{
		public override string name
		{
			get { return "autoattack"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			DebugWrap.Log("CommandAutoAttack Start");
			TutorialManager.Instance.UseAutoAttackSkill();
		}
	}
}
