/*
 * Beneficial state that may waive a skill's MP cost. OnPaySkillMp rolls against trigger_rates
 * indexed by Value and returns 0 on success, otherwise the original cost. It has no icon or effect
 * name and adds no hate, and its duration and priority come from the thrift entry.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilityThrift : Ability
	{
		public AbilityThrift(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.thrift.time;
			}
		}

		public override string IconName
		{
			get
			{
				return string.Empty;
			}
		}

		public override string StartEffectName
		{
			get
			{
				return string.Empty;
			}
		}

		public override bool isGood
		{
			get
			{
				return true;
			}
		}

		public override int StartHate
		{
			get
			{
				return 0;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.thrift.priority;
			}
		}

		public override int OnPaySkillMp(int useMp, BattleCharacterModel character, BattleSkillModel skill)
		{
			// Value is used directly as the index, so it must lie within trigger_rates; with a
			// rate of 0.3 the cost is waived whenever the roll is below 0.3.
			if (Util.Random.Value < Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.thrift.trigger_rates[Value])
			{
				return 0;
			}
			return useMp;
		}
	}
}
