using System.Collections.Generic;

namespace App.Util
{
	/// <summary>
	/// 所持ニックネームを喋る
	/// </summary>
	class CommandNickName : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "nickname"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			// The nickname is added straight to the text and the view is refreshed at once, since
			// this tag has no End step.
			script.CurrentText += Global.UserService.OwnUser.nickname;
			script.SendOnUpdateText();
		}
	}
}
