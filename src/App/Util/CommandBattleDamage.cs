/*
 * Script command "battledamage" passes the first two arguments, parsed as integers, to the
 * tutorial manager's AddDamage; fewer than two arguments make it a no-op.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Util
{
	/// <summary>
	/// 戦闘時のダメージ追加
	/// </summary>
	class CommandBattleDamage : CommandBase
	{
		public override string name
		{
			get { return "battledamage"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 2)
			{
				return;
			}

			TutorialManager.Instance.AddDamage(int.Parse(args[0]), int.Parse(args[1]));
		}
	}
}
