using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// セリフの強調を行う。
	/// つまりラベルの色付け
	/// </summary>
	class CommandKeyword : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "keyword"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			// The first argument is used as an NGUI colour code, written out as "[" + arg + "]";
			// with no argument a built-in default colour is used.
			if (args.Count > 0)
			{
				script.CurrentText += "[" + args[0] + "]";
			}
			else
			{
				script.CurrentText += "[FF6C00]";
			}
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			// "[-]" ends the most recent NGUI colour, so every keyword must be closed for the
			// colours that follow to stay balanced.
			script.CurrentText += "[-]";
		}
	}
}
