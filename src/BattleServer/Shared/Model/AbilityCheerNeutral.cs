/*
 * Neutral cheer state that moves every config lookup, including the per-interval restore fraction,
 * to the cheer_neutral entry, and keeps the parent's icon, effect and good flag.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilityCheerNeutral : AbilityCheer
	{
		public AbilityCheerNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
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
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.cheer_neutral.time;
			}
		}

		public override int StartHate
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.cheer_neutral.hate;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.cheer_neutral.priority;
			}
		}

		public override void OnAutoAttackInterval(BattleCharacter character)
		{
			float factor = Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.cheer_neutral.factor;
			// Uses the parent's formula with the neutral factor: max MP times factor, truncated,
			// and at least 1 MP per interval, e.g. 400 at 0.02 gives 8.
			character.ExecHealMpSend(character, Math.Max((int)(character.Model.Param.MaxMp * factor), 1));
		}
	}
}
