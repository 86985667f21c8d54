using System.Collections.Generic;
using UnityEngine;
using App.View.Common;

namespace App.Util
{
	/// <summary>
	/// フィルターカメーラの透明度を指定する
	/// </summary>
	class CommandMaskAlpha : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "maskalpha"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}
			// Without a second argument, the mask's default fade time is used.
			float fadeTime = args.Count >= 2 ? float.Parse(args[1]) : App.View.Common.CameraMask.WaitFadeTime();
			CameraMask.Fade(float.Parse(args[0]), fadeTime, null);
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			// On close the mask always fades back to 0; the first End argument, if given, is the
			// fade time.
			float fadeTime = args.Count >= 1 ? float.Parse(args[0]) : App.View.Common.CameraMask.WaitFadeTime();
			CameraMask.Fade(0.0f, fadeTime, null);
		}
	}
}
