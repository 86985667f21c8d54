/*
 * Script command "battleendblock": Start sets the tutorial manager's BattleEndBlock flag and End
 * clears it. The flag therefore stays raised only between those two calls, and other code reads it
 * to decide whether to transition.
 */
using System.Collections.Generic;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	/// <summary>
	/// バトル終了用ブロック
	/// </summary>
	class CommandBattleEndBlock : CommandBase
	{
		public override string name
		{
			get { return "battleendblock"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			DebugWrap.Log("CommandBattleEndBlock Start");

			// バトル終了で遷移しないようにする
			TutorialManager.Instance.BattleEndBlock = true;
		}

		public override void End(TutorialScript script, List<string> args)
		{
			DebugWrap.Log("CommandBattleEndBlock End");

			// バトル終了で遷移するように戻す
			TutorialManager.Instance.BattleEndBlock = false;
		}
	}
}
