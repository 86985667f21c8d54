/*
 * Physical-attack stage buff or debuff whose strength is the base class's Value, clamped to -2..2.
 * Duration, hate and priority come from the attackPhysical entry that config hands to the base,
 * and OnUpdateParam scales the attack stat by that entry's power for the current stage.
 */
using UnityEngine;
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityAtkPhyUp : AbilityParamUpBase
	{
		public AbilityAtkPhyUp(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		protected override ChangeStateConfig config
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, ClientConfig>.Instance()
					.Config.battleStatus.attackPhysical;
			}
		}

		public override string IconName
		{
			get
			{
				return (Value > 0) ? "icon_mode_01a" : "icon_mode_01b";
			}
		}

		public override string StartEffectName
		{
			get
			{
				switch (Value)
				{
					// Stage 0 has no case and falls through to an empty effect name.
					default:
						return string.Empty;
					case 1:
						return "status_up_atk_p_1";
					case 2:
						return "status_up_atk_p_2";
					case -1:
						return "status_down_atk_p_1";
					case -2:
						return "status_down_atk_p_2";
				}
			}
		}

		public override void OnUpdateParam(FinalParameter param)
		{
			// The product is truncated toward zero, e.g. Atk 150 at a power of 1.2 gives 180.
			param.Atk = (int) (param.Atk*config.GetPowAt(Value,1,param.IsPlayer));
		}
	}
}
