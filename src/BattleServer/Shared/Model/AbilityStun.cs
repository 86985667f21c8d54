/*
 * State resisted as Stun with a fixed five-second limit. OnStart zeroes the auto-attack counter
 * and the stop-counter flag is set, CanUseSkill is false, both casts and action waits report Stun,
 * and CanCover is false.
 */
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityStun : Ability
	{
		public AbilityStun(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return 5f;
			}
		}

		public override string IconName
		{
			get
			{
				return "icon_mode_18";
			}
		}

		public override string StartEffectName
		{
			get
			{
				return "hit_stun";
			}
		}

		public override string StartSeName
		{
			get
			{
				return "se_56_hit_stan";
			}
		}

		public override int StartHate
		{
			get
			{
				// Hate comes from the paralysis entry and balloon priority from the seal entry;
				// this class reads no stun-specific config.
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.paralysis.hate;
			}
		}

		public override StatusType ResistType
		{
			get
			{
				return StatusType.Stun;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.seal.priority;
			}
		}

		public override SkillModuleErrorType IsActionWaitCancel
		{
			get
			{
				return SkillModuleErrorType.Stun;
			}
		}

		public override bool CanUseSkill
		{
			get
			{
				return false;
			}
		}

		public override bool IsStopAutoAttackCounter
		{
			get
			{
				return true;
			}
		}

		public override bool CanCover
		{
			get
			{
				return false;
			}
		}

		public override void OnStart(BattleCharacter character, BattleSkill skill)
		{
			character.Model.AutoAttackCounter = 0f;
		}

		public override SkillModuleErrorType OnSkillCast(BattleCharacter character, BattleSkill skill)
		{
			// Returns Stun for every skill, whichever one is cast.
			return SkillModuleErrorType.Stun;
		}
	}
}
