/*
 * State resisted as Delusion that subtracts a configured hitFactor from the holder's hit
 * probability while it lasts. Duration, hate, balloon priority and that penalty are read from the
 * delusion config entry on each access, while the icon, start effect and sound are fixed names.
 */
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityDelusion : Ability
	{
		public AbilityDelusion(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.delusion.time;
			}
		}

		public override string IconName
		{
			get
			{
				return "icon_mode_19";
			}
		}

		public override string StartEffectName
		{
			get
			{
				return "hit_mirage";
			}
		}

		public override string StartSeName
		{
			get
			{
				return "se_47_hit_dark_a";
			}
		}

		public override int StartHate
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.delusion.hate;
			}
		}

		public override StatusType ResistType
		{
			get
			{
				return StatusType.Delusion;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.delusion.priority;
			}
		}

		public override float OnCalcHitProbability(float probability)
		{
			// This is a flat subtraction, not a scale: 0.8 with hitFactor 0.25 gives 0.55, and a
			// large factor can drive the result below zero here.
			return probability - Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.delusion.hitFactor;
		}
	}
}
