using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// オブジェクトを生成する
	/// </summary>
	class CommandObject : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "object"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			// Fewer than four arguments is ignored without notice; args[3] must be an integer or
			// int.Parse throws.
			if (args.Count < 4)
			{
				return;
			}

			script.LoadObject(args[0], args[1], args[2], int.Parse(args[3]), null);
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

			// The object is destroyed by its key (args[0]) when the tag closes.
			script.DestroyObject(args[0]);
		}
	}
}
