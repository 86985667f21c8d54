/*
 * State resisted as Poison that drains MP on every auto-attack interval. Duration, hate, balloon
 * priority and the drain fraction come from the spoil entry, while the icon and start effect are
 * fixed names.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilitySpoil : Ability
	{
		public AbilitySpoil(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.spoil.time;
			}
		}

		public override string IconName
		{
			get
			{
				return "icon_mode_21";
			}
		}

		public override string StartEffectName
		{
			get
			{
				return "hit_mp_damage";
			}
		}

		public override int StartHate
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.spoil.hate;
			}
		}

		public override StatusType ResistType
		{
			get
			{
				// Resists under Poison rather than under a type of its own.
				return StatusType.Poison;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.spoil.priority;
			}
		}

		public override void OnAutoAttackInterval(BattleCharacter character)
		{
			float dmg = Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.spoil.dmg;
			// Damages the holder's own MP by max MP times dmg, truncated and at least 1; 400 max
			// MP at 0.05 drains 20.
			character.ExecDamageMpSend(character, Math.Max((int)(character.Model.Param.MaxMp * dmg), 1));
		}
	}
}
