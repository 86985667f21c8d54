/*
 * Beneficial state that restores MP on every auto-attack interval while it lasts. Duration, hate,
 * balloon priority and the restore fraction are read from the cheer entry of the client config,
 * while the icon and start effect are fixed names.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilityCheer : Ability
	{
		public AbilityCheer(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.cheer.time;
			}
		}

		public override string IconName
		{
			get
			{
				return "icon_mode_30";
			}
		}

		public override string StartEffectName
		{
			get
			{
				return "hit_gradually_mp_heal_1";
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
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.cheer.hate;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.cheer.priority;
			}
		}

		public override void OnAutoAttackInterval(BattleCharacter character)
		{
			// The factor is read from config again on every interval, not stored when the state
			// starts.
			float factor = Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.cheer.factor;
			// Restores the holder's own MP by max MP times factor, truncated and floored at 1; max
			// MP 250 at 0.03 gives 7, and a very small factor still gives 1.
			character.ExecHealMpSend(character, Math.Max((int)(character.Model.Param.MaxMp * factor), 1));
		}
	}
}
