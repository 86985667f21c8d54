using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// 喋りウィンドウの反転
	/// </summary>
	class CommandMessageFlip : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "messageflip"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			// Each callback is checked for null, so the command does nothing when no window is
			// listening.
			if (script.OnWindowFlip != null)
			{
				script.OnWindowFlip(true);
			}
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			if (script.OnWindowFlip != null)
			{
				// End always sets the flip back to false, so a flip lasts only for the span of the
				// command.
				script.OnWindowFlip(false);
			}
		}
	}
}
