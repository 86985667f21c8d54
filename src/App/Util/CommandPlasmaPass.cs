/*
 * Script command "plasmapass" calls MultiLinkPass on the local battle server room, from the first
 * argument's user ID to the second's. Either ID given as 0 is replaced by the own user's uid.
 */
using System.Collections.Generic;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	/// <summary>
	/// プラズマを受け渡しする
	/// </summary>
	class CommandPlasmaPass : CommandBase
	{
		public override string name
		{
			get { return "plasmapass"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			DebugWrap.Log("CommandPlasmaPass");

			int fromId = int.Parse(args[0]);
			if (fromId == 0)
			{
				fromId = Global.UserService.OwnUser.uid;
			}

			int toId = int.Parse(args[1]);
			if (toId == 0)
			{
				toId = Global.UserService.OwnUser.uid;
			}
			BattleServerConnectionHandler.LocalBattleServer.ServerRoom.MultiLinkPass(fromId, toId);
		}
	}
}
