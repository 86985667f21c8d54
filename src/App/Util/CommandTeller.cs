using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	/// <summary>
	/// セリフを喋る
	/// </summary>
	class CommandTeller : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "teller"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (script.OnUpdateTeller != null)
			{
				// args[0] is read without a count check, so a teller tag with no argument throws
				// here.
				script.OnUpdateTeller(args[0]);
			}
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			if (script.OnUpdateTeller != null)
			{
				// The speaker is cleared when the tag closes.
				script.OnUpdateTeller(string.Empty);
			}
		}
	}
}
