/*
 * Beneficial state with a fixed 30-second limit, its own icon and a start effect name; it
 * overrides no battle hooks here.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilitySanctuary : Ability
	{
		public AbilitySanctuary(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return 30f;
			}
		}

		public override bool isGood
		{
			get
			{
				return true;
			}
		}

		public override string IconName
		{
			get
			{
				return "icon_mode_31";
			}
		}

		public override string StartEffectName
		{
			get
			{
				return "status_up_def_p_2";
			}
		}
	}
}
