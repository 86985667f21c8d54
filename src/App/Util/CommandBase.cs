using System.Collections.Generic;
using UnityEngine;

namespace App.Util
{
	/// <summary>
	/// 原始的なチュートリアル用コマンド
	/// </summary>
	abstract class CommandBase : MarkupLanguageCommandBase
	{
		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		abstract public void Start(TutorialScript script, List<string> args);

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		virtual public void End(TutorialScript script, List<string> args) { }

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		override sealed public void Start(AdventureMarkupLanguageBase script, List<string> args)
		{
			// The cast throws if the running script is not a TutorialScript, so these commands
			// only work under a tutorial script.
			this.Start((TutorialScript)script, args);
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		override sealed public void End(AdventureMarkupLanguageBase script, List<string> args)
		{
			// Same cast rule as Start: End also requires a TutorialScript.
			this.End((TutorialScript)script, args);
		}

		/// <summary>
		/// 指定のキャラID（0なら自分）に対応するバトル中のキャラクターを返す
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		protected App.View.Quest.QuestProcessViewBase FindUIFromCharacter( string arg )
		{
			// int.Parse throws on a non-numeric argument; there is no fallback.
			int uid = int.Parse( arg );

			// Zero stands for the local player, so a script need not know the player's uid.
			if( uid == 0 )
			{
				uid = Global.UserService.OwnUser.uid;
			}

			return App.Controller.Quest.QuestProcessWrap.FindUIFromCharacter( uid );
		}
	}
}
