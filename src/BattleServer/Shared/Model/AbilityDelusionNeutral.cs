/*
 * Neutral delusion state that reads duration, hate, balloon priority and hit penalty from the
 * delusion_neutral entry, and keeps the parent's icon, effects and Delusion resist type.
 */
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityDelusionNeutral : AbilityDelusion
	{
		public AbilityDelusionNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override bool IsNeutral
		{
			get
			{
				return true;
			}
		}

		public override float TimeLimit
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.delusion_neutral.time;
			}
		}

		public override int StartHate
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.delusion_neutral.hate;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.delusion_neutral.priority;
			}
		}

		public override float OnCalcHitProbability(float probability)
		{
			// Same flat subtraction as the parent but with the neutral hitFactor, so the two
			// entries can be tuned independently.
			return probability - Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.delusion_neutral.hitFactor;
		}
	}
}
