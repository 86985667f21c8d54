/*
 * Neutral regeneration state that takes duration, hate, balloon priority and heal fraction from
 * the regeneration_neutral entry, and keeps the parent's icon, effect and good flag.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilityRegenerationNeutral : AbilityRegeneration
	{
		public AbilityRegenerationNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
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
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.regeneration_neutral.time;
			}
		}

		public override int StartHate
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.regeneration_neutral.hate;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.regeneration_neutral.priority;
			}
		}

		public override void OnAutoAttackInterval(BattleCharacter character)
		{
			float factor = Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.regeneration_neutral.factor;
			// Uses the parent's heal formula with the neutral factor: 1500 max HP at 0.02 gives
			// 30, and any positive result below 1 is raised to 1.
			character.ExecHealSend(character, Math.Max((int)(character.Model.Param.MaxHp * factor), 1));
		}
	}
}
