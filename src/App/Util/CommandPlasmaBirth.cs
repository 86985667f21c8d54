/*
 * Script command "plasmabirth" creates a plasma of the type in the second argument in two places:
 * on the local battle server room and on the client model of the character found by the first
 * argument. It sets both lifetimes to float.MaxValue and sends the birth event to that character.
 */
using App.View.Quest;
using BattleClient.Logic;
using BattleServer.Shared.Model;
using BattleServer.Shared.Message;
using BattleServer.Shared.UnityWrap;
using System;
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Logic;

namespace App.Util
{
	/// <summary>
	/// プラズマコスト追加
	/// </summary>
	class CommandPlasmaBirth : CommandBase
	{
		public override string name
		{
			get { return "plasmabirth"; }
		}

		public override void Start(TutorialScript script, List<string> args)
		{
			DebugWrap.Log("CommandPlasmaBirth");

			if (args.Count < 2)
			{
				return;
			}

			QuestProcessViewBase baseObject = FindUIFromCharacter(args[0]);
			if (baseObject == null)
			{
				return;
			}

			int uID = int.Parse(args[0]);
			// A user ID of 0 is replaced by the own user's uid, so ["0","2"] creates plasma type 2
			// for the own user.
			if (uID == 0)
			{
				uID = Global.UserService.OwnUser.uid;
			}
			PlasmaType type = (PlasmaType)int.Parse(args[1]);
			PlasmaParam serverParam = BattleServerConnectionHandler.LocalBattleServer.ServerRoom.PlasmaBirth(uID, type);

			// 時間無制限にする
			PlasmaParam param = baseObject.GetBattleCharacter().Model.BirthPlasma(type);
			serverParam.LifeTime = param.LifeTime = float.MaxValue;
			baseObject.GetBattleCharacter().SendEvent(null, BattleClient.Logic.Event.CharacterEvent.OnPlasmaBirth, param);
		}
	}
}
