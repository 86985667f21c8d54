/*
 * Turns a raw payload into the concrete message type chosen by its Command value. Each case asks
 * the packer to unpack the bytes as the type whose command property returns that same Command, so
 * this switch must stay matched with those overrides. A caller that has already read the command
 * from the wire gets back an IMessage that it can then cast to the specific class.
 */
using System;
using BattleServer.Shared.Message;
using BattleServer.Shared.Packer;

namespace BattleServer.Shared.Message
{
	/// <summary>パックメッセージに関する定義</summary>
	public static class Commands
	{
		/// <summary>コマンドに沿ったメッセージを返す</summary>
		/// <param name="packer">IMessageのインスタンスに変換するためのパッカー</param>
		/// <param name="cmd">キャストするメッセージのコマンド</param>
		/// <param name="buf">変換元のメッセージ</param>
		/// <returns>cmdのメッセージにキャストしたもの</returns>
		public static IMessage Cast(IPacker packer, Command cmd, byte[] buf)
		{
			// Adding a new message type needs a case here; without one, payloads for that command
			// fall through to the exception below.
			switch (cmd)
			{
				// Error payloads are unpacked like any other message and carry errorType, message
				// and targetUid.
				case Command.Error:
					return packer.UnpackToMsg<ErrorMessage>(buf);
				case Command.PartySyncStateChange:
					return packer.UnpackToMsg<PartySyncStateChangeMessage>(buf);
				case Command.AttackTarget:
					return packer.UnpackToMsg<AttackTargetMessage>(buf);
				case Command.AutoAttackEnabled:
					return packer.UnpackToMsg<AutoAttackEnabledMessage>(buf);
				case Command.SkillUse:
					return packer.UnpackToMsg<SkillUseMessage>(buf);
				case Command.HeartBeat:
					return packer.UnpackToMsg<HeartBeatMessage>(buf);
				case Command.QuestRetire:
					return packer.UnpackToMsg<QuestRetireMessage>(buf);
				case Command.QuestContinue:
					return packer.UnpackToMsg<QuestContinueMessage>(buf);
				case Command.ChangeQuestLobbyState:
					return packer.UnpackToMsg<ChangeQuestLobbyStateMessage>(buf);
				// GPSMatchingMessage has no fields of its own, so only the inherited room, sender
				// and phase values come through.
				case Command.GPSMatching:
					return packer.UnpackToMsg<GPSMatchingMessage>(buf);
				case Command.InviteJoinEnabled:
					return packer.UnpackToMsg<InviteJoinEnabledMessage>(buf);
				case Command.WaveStart:
					return packer.UnpackToMsg<WaveStartMessage>(buf);
				case Command.WaveUpdate:
					return packer.UnpackToMsg<WaveUpdateMessage>(buf);
				case Command.QuestLobbyState:
					return packer.UnpackToMsg<QuestLobbyStateMessage>(buf);
				case Command.WaveResult:
					return packer.UnpackToMsg<WaveResultMessage>(buf);
				case Command.QuestResult:
					return packer.UnpackToMsg<QuestResultMessage>(buf);
				case Command.SkillUseServer:
					return packer.UnpackToMsg<SkillUseServerMessage>(buf);
				case Command.SkillModule:
					return packer.UnpackToMsg<SkillModuleMessage>(buf);
				// Server-side HP, MP, ability, max-parameter and skill token updates each have
				// their own message type and case.
				case Command.UpdateHpServer:
					return packer.UnpackToMsg<UpdateHpServerMessage>(buf);
				case Command.UpdateMpServer:
					return packer.UnpackToMsg<UpdateMpServerMessage>(buf);
				case Command.UpdateAbilityServer:
					return packer.UnpackToMsg<UpdateAbilityServerMessage>(buf);
				case Command.Depart:
					return packer.UnpackToMsg<DepartMessage>(buf);
				case Command.QuestRevive:
					return packer.UnpackToMsg<QuestReviveMessage>(buf);
				case Command.QuestAllDead:
					return packer.UnpackToMsg<QuestAllDeadMessage>(buf);
				// Unpacks as AssignLeaderMessage, whose command override returns AssignLeader.
				case Command.AssignLeader:
					return packer.UnpackToMsg<AssignLeaderMessage>(buf);
				case Command.UpdateHate:
					return packer.UnpackToMsg<UpdateHateMessage>(buf);
				case Command.UpdateMaxParamServer:
					return packer.UnpackToMsg<UpdateMaxParamServerMessage>(buf);
				case Command.UpdateSkillTokenServer:
					return packer.UnpackToMsg<UpdateSkillTokenServerMessage>(buf);
				case Command.Chat:
					return packer.UnpackToMsg<ChatMessage>(buf);
				case Command.DepartPreparation:
					return packer.UnpackToMsg<DepartPreparationMessage>(buf);
				case Command.MultiLinkPass:
					return packer.UnpackToMsg<MultiLinkPassMessage>(buf);
				case Command.ChangeStage:
					return packer.UnpackToMsg<ChangeStageMessage>(buf);
				case Command.QuestTurbo:
					return packer.UnpackToMsg<QuestTurboMessage>(buf);
				// Any command without a case, including Command.None (the default command of
				// FixedCommandMassage), throws with the command's value in the text.
				default:
					throw new Exception("No Cast Command at command:" + cmd);
			}
		}
	}
}
