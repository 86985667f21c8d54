using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// ウィンドウ表示を切り替える
	/// </summary>
	class CommandMessageVisible : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "messagevisible"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			// With no argument the window type defaults to "message"; any given type is
			// lower-cased before it is passed on.
			string type = "message";
			if (args.Count >= 1)
			{
				type = args[0].ToLower();
			}
			if (script.OnWindowVisible != null)
			{
				script.OnWindowVisible(true, type);
			}
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			if (script.OnWindowVisible != null)
			{
				// Hiding passes an empty type, because the window type only matters when showing.
				script.OnWindowVisible(false,string.Empty);
			}
		}
	}
}
