/*
 * State resisted as Seal whose OnSkillUse returns true only for the character's attack skill and
 * false for every other skill. It reports Seal as its action-wait cancel type and leaves
 * CanUseSkill true. Duration, hate and balloon priority come from the seal config entry.
 */
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilitySeal : Ability
	{
		public AbilitySeal(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.seal.time;
			}
		}

		public override string IconName
		{
			get
			{
				return "icon_mode_17";
			}
		}

		public override string StartEffectName
		{
			get
			{
				return "hit_impossible";
			}
		}

		public override string StartSeName
		{
			get
			{
				return "se_54_hit_sealed";
			}
		}

		public override int StartHate
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.seal.hate;
			}
		}

		public override StatusType ResistType
		{
			get
			{
				return StatusType.Seal;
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
				return SkillModuleErrorType.Seal;
			}
		}

		public override bool CanUseSkill
		{
			get
			{
				// General skill use stays allowed; the per-skill check is left to OnSkillUse.
				return true;
			}
		}

		public override bool OnSkillUse(BattleCharacterModel character, BattleSkillModel skill)
		{
			// Matching is by data id against Param.AttackSkill, not by instance.
			if (skill.Data.id != character.Param.AttackSkill.id)
			{
				return false;
			}
			return true;
		}
	}
}
