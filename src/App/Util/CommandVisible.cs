using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// 生成したオブジェクトのGameObjectのSetActiveを実行する
	/// </summary>
	class CommandVisible : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "visible"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			// Start shows the object and End hides it, so a visible tag only holds while it stays
			// open.
			if (args.Count < 1)
			{
				return;
			}
			GameObject go = script.GetObject(args[0]);
			if (go == null)
			{
				return;
			}
			go.SetActive(true);
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}

			GameObject go = script.GetObject(args[0]);
			if (go == null)
			{
				return;
			}

			go.SetActive(false);
		}
	}
}
