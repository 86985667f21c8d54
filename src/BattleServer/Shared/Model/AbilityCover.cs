/*
 * Beneficial 30-second state that stops the holder's auto-attack counter. On start it resets that
 * counter and, if the character has an AI, picks one other player as the protected target.
 * OnJudgeCover then accepts the first skill aimed at that target and removes the state.
 */
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityCover : Ability
	{
		private BattleCharacter target;

		public AbilityCover(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return 30f;
			}
		}

		public override bool isGood
		{
			get
			{
				return true;
			}
		}

		public override SkillModuleErrorType IsActionWaitCancel
		{
			get
			{
				return SkillModuleErrorType.Other;
			}
		}

		public override bool IsStopAutoAttackCounter
		{
			get
			{
				return true;
			}
		}

		public override void OnStart(BattleCharacter character, BattleSkill skill)
		{
			character.Model.AutoAttackCounter = 0f;
			if (character.Ai != null)
			{
				target = character.Ai.SelectTarget(skill, TargetType.ALL_OTHER_PLAYER, SkillAi.AiType.AutoTarget);
			}
		}

		public override bool OnJudgeCover(BattleCharacter character, BattleCharacter skillTargetCharacter, BattleCharacter skillUseCharacter, BattleSkill skill, int groupId)
		{
			// If no target was chosen because there is no AI or none was found, every judged skill
			// is accepted, so the state ends at its first cover check.
			if (target == null || skillTargetCharacter.Model.Param.UserID == target.Model.Param.UserID)
			{
				character.RemoveStatusSend(Status, GroupId);
				return true;
			}
			return false;
		}
	}
}
