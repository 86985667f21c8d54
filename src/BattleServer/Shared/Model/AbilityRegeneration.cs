/*
 * Beneficial state that heals HP on every auto-attack interval while it lasts. Duration, hate,
 * balloon priority and the heal fraction come from the regeneration config entry, while the icon
 * and start effect are fixed names.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilityRegeneration : Ability
	{
		public AbilityRegeneration(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.regeneration.time;
			}
		}

		public override string IconName
		{
			get
			{
				return "icon_mode_20";
			}
		}

		public override string StartEffectName
		{
			get
			{
				return "hit_gradually_heal_1";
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
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.regeneration.hate;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.regeneration.priority;
			}
		}

		public override void OnAutoAttackInterval(BattleCharacter character)
		{
			// The factor is read from config again on every interval.
			float factor = Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.regeneration.factor;
			// Heals the holder itself by max HP times factor, truncated and at least 1; 2000 max
			// HP at 0.05 heals 100.
			character.ExecHealSend(character, Math.Max((int)(character.Model.Param.MaxHp * factor), 1));
		}
	}
}
