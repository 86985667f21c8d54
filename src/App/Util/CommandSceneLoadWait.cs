/*
 * Script command "sceneloadwait" only sets the script's isWaitSceneLoad flag to true and takes no
 * arguments.
 */
using System.Collections.Generic;
using Sy.Util;

namespace App.Util
{
	/// <summary>
	/// シーンの読み込み待ち
	/// </summary>
	class CommandSceneLoadWait : CommandBase
	{
		public override string name
		{
			get { return "sceneloadwait"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			// 次のシーンに遷移が終わるまで読み込みを待つ
			script.isWaitSceneLoad = true;
		}
	}
}
