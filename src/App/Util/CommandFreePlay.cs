/*
 * Script command "freeplay": Start forces camera-mask touch on, enables battle auto attack and
 * passes false to the script's optional touch callback. End reverses all three, turning touch and
 * auto attack off and passing true.
 */
using System.Collections.Generic;
using App.View.Common;

namespace App.Util
{
	/// <summary>
	/// 自由操作の許可
	/// </summary>
	class CommandFreePlay : CommandBase
	{
		public override string name
		{
			get { return "freeplay"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			CameraMask.touchForceEnabled();
			TutorialManager.Instance.BattleAutoAttackEnabled = true;
			if (script.OnTouchEnabled != null)
			{
				script.OnTouchEnabled(false);
			}
		}

		public override void End(TutorialScript script, List<string> args)
		{
			CameraMask.touchEnabled = false;
			TutorialManager.Instance.BattleAutoAttackEnabled = false;
			if (script.OnTouchEnabled != null)
			{
				script.OnTouchEnabled(true);
			}
		}
	}
}
