/*
 * Neutral spoil state that reads duration, hate, balloon priority and the drain fraction from
 * spoil_neutral, and keeps the Poison resist type and fixed names from the parent.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilitySpoilNeutral : AbilitySpoil
	{
		public AbilitySpoilNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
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
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.spoil_neutral.time;
			}
		}

		public override int StartHate
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.spoil_neutral.hate;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.spoil_neutral.priority;
			}
		}

		public override void OnAutoAttackInterval(BattleCharacter character)
		{
			float dmg = Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.spoil_neutral.dmg;
			// Same drain as the parent with the neutral fraction; 300 max MP at 0.02 gives 6, and
			// a result of 0 is raised to 1.
			character.ExecDamageMpSend(character, Math.Max((int)(character.Model.Param.MaxMp * dmg), 1));
		}
	}
}
