/*
 * Neutral thrift state that reads duration, balloon priority and the per-Value waive rates from
 * thrift_neutral, while the zero start hate and empty names are inherited.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilityThriftNeutral : AbilityThrift
	{
		public AbilityThriftNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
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
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.thrift_neutral.time;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.thrift_neutral.priority;
			}
		}

		public override int OnPaySkillMp(int useMp, BattleCharacterModel character, BattleSkillModel skill)
		{
			// Same roll as the parent but against the neutral table; Value must be a valid index
			// into it, and a failed roll returns useMp unchanged.
			if (Util.Random.Value < Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.thrift_neutral.trigger_rates[Value])
			{
				return 0;
			}
			return useMp;
		}
	}
}
