using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// 指定秒待機する
	/// </summary>
	class CommandSleep : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "sleep"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count <= 0)
			{
				return;
			}

			// If parsing fails, TryParse writes 0 to SleepWait, so a bad value leaves no wait
			// rather than keeping the earlier one.
			float.TryParse(args[0], out script.SleepWait);
		}
	}
}
