/*
 * Adapts RoomSingle to run in the client process: instead of going to sockets, its send action
 * raises OnSend, which LocalBattleServer relays to the client. In tutorial mode, entering a quest
 * requests a tutorial quest with the current progress id, and exiting only reports the cleared
 * flag. Direct hooks let client code target, cast skills, deal damage or pass links on characters
 * found by user id.
 */
using System;
using System.Collections.Generic;
using BattleServer.Logic;
using static BattleServer.Logic.Room;
using BattleServer.Shared.Message;
using BattleServer.Shared.Model;
using System.Linq;
using static App.Global;

namespace BattleClient.Logic
{
	public class LocalBattleServerRoom : RoomSingle 
	{
		public Action<IMessage> OnSend;

		private bool autoAttackEnabled = true;

		public LocalBattleServerRoom(JoinRoomProperty properties) : base(properties, null, null)
		{
			// Routes the base room's outgoing messages to Send, which stamps the room id and
			// raises OnSend.
			_sendAction = Send;
		}

		public bool TutorialEnabled 
		{ 
			get{ return questProcess.IsTutorial; }
			set
			{ 
				 // Sets the tutorial flag both on the skill logic and on the quest process; the
				 // getter reads only the quest process.
				 SkillModuleLogic.IsTutorialMode = value;
				 questProcess.IsTutorial = value; 
			}
		}

		public bool AutoAttackEnabled
		{ 
			get { return autoAttackEnabled; }
			set
			{
				autoAttackEnabled = value;
				questProcess.SetAutoAttackEnabled(autoAttackEnabled);
			}
		}

		public bool BattleEndBlock
		{ 
			get 
			{
				// Without a battle manager, the getter reports false and the setter does nothing.
				if(questProcess.battleManager == null) return false;
				return questProcess.battleManager.IsBattleEndBlock;
			}
			set
			{
				if(questProcess.battleManager == null) return;
				questProcess.battleManager.IsBattleEndBlock = value;
			}
		}

		public void UseAutoAttackSkill()
		{
			int userId = App.Global.UserService.OwnUser.uid;
			var character = questProcess.FindCharacterFromUserId(userId);
			if (character == null) return;
			if (character.TargetingCharacter == null) return;

			questProcess.UseSkill(
				App.Global.UserService.OwnUser.uid,
				character.TargetingCharacter.Model.Param.UserID,
				character.AttackSkill.Model.Data.id);
		}

		public void SetTargetingCharacter(int userId, int targetUserId=0)
		{
			// A target of 0 stands for the local user, so SetTargetingCharacter(npcId) aims that
			// character at the player.
			if(targetUserId == 0)
			{
				targetUserId = App.Global.UserService.OwnUser.uid;
			}

			var attacker = questProcess.FindCharacterFromUserId(userId);
			var victim = questProcess.FindCharacterFromUserId(targetUserId);
			
			if (attacker == null || victim == null) return;

			attacker.SetTargetingCharacter(victim);
		}

		public void UseSkill(int skillUserId, int skillSlotIndex)
		{
			// 0 picks the local user; the skill is the one at skillSlotIndex in the character's
			// SkillList, cast on its current target.
			if(skillUserId == 0) skillUserId = App.Global.UserService.OwnUser.uid;

			var character = questProcess.FindCharacterFromUserId(skillUserId);
			if(character == null) return;

			questProcess.UseSkill(
					skillUserId,
					character.TargetingCharacter.Model.Param.UserID,
					character.SkillList[skillSlotIndex].Model.Data.id);
		}

		public void AddDamage(int userId, int value)
		{
			var character = questProcess.FindCharacterFromUserId(userId);
			var victim 	  = questProcess.FindCharacterFromUserId(App.Global.UserService.OwnUser.uid);
			
			if(character == null || victim == null) return;

			// The character found by userId deals value damage to the local user's character.
			character.ExecDamageSend(victim, value);
		}

		public void MultiLinkPass(int fromUserId, int toUserId)
		{
			var fromCharacter = questProcess.FindCharacterFromUserId(fromUserId);
			var toCharacter = questProcess.FindCharacterFromUserId(toUserId);

			if(fromCharacter == null) return;
			if(toCharacter == null) return;
			if(questProcess.battleManager == null) return;

			questProcess.battleManager.MultiLinkPass(fromCharacter, toCharacter, true);
		}

		public override void QuestStart(QuestInfo info, Dictionary<int, QuestLobbyUserStatus> users, List<QuestNpcStatus> npcs)
		{
			base.QuestStart(info, users, npcs);
			if(TutorialEnabled)
			{
				// In the tutorial, the auto-attack flag is applied through the overload without a
				// user id; otherwise it applies only to the local user. It is reapplied here after
				// base.QuestStart.
				questProcess.SetAutoAttackEnabled(autoAttackEnabled);
			}   
			else
			{
				questProcess.SetAutoAttackEnabled(App.Global.UserService.OwnUser.uid, autoAttackEnabled);
			}
		}

		public PlasmaParam PlasmaBirth(int userId, PlasmaType type)
		{
			var character = questProcess.FindCharacterFromUserId(userId);
			return character.Model.BirthPlasma(type); 
		}
		
		public void Send(int[] targetUids, IMessage message)
		{
			message.roomId = RoomId;
			if(OnSend != null) OnSend(message);
		}
	
		// LocalBattleServer.csのBattleServerRoomを生成したタイミングで呼ばれるのでLogic.BattleServerRoom.OnJoinをあとに回している
		public void OnJoin(JoinRoomProperty property)
		{
			// RoomId is set before base.OnJoin so that messages sent during the join already carry
			// it through Send.
			RoomId = property.roomId;
			base.OnJoin(property);
		}
		// on logout(!exit room)
		public override void OnDisconnect(string userId)
		{
			base.OnDisconnect(userId);
		}
		// on Exit Room
		public override void OnClose(string userId)
		{
			base.OnClose(userId);
		}
		
		protected override void EnterQuest(QuestMode mode, int stageId, int mapId, int leaderCid, int[] onlineCids, int[] helperCids = null)
		{	
			if (TutorialEnabled)
			{	
				questProcess.ChangeDepartPhase();
				int progId = GetProgressId();
				string sessionId = Sy.SyCert.ApiSessionId;
				string platform = Sy.SyDevice.GetPlatform();
				service.RequestEnterTutorialQuest(
					sessionId, platform, progId,
					RespondEnterQuest,
					(int errcode, string message) =>
					{
						// On failure, the error goes to the user whose session has the leader's
						// cid; if none matches, FirstOrDefault yields key 0.
						int userId = dictUserSession.FirstOrDefault(a => a.Value.cid == leaderCid).Key;
						SendError(userId, ErrorType.UserNotFound, message);
					});
			}
			else
			{
				base.EnterQuest(mode, stageId, mapId, leaderCid, onlineCids, helperCids);
			}
		}

		int GetProgressId()
		{
			return App.Util.TutorialManager.Instance.CurrentProgressId;
		}

		protected override void ExitQuest(int cid, int questId, QuestResultForAll questResult, RaidResult raidResult, bool cleared, Action<bool> completed)
		{
			if (TutorialEnabled)
			{
				// The tutorial skips the base exit and only reports the cleared flag to the
				// callback.
				if(completed != null) completed(cleared);
			}
			else
			{
				base.ExitQuest(cid, questId, questResult, raidResult, cleared, completed);
			}
		}
	}
}
