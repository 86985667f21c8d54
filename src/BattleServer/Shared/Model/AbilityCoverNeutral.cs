/*
 * Cover state that differs from its parent only by reporting itself as neutral; the target choice
 * and single-use removal are inherited.
 */
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityCoverNeutral : AbilityCover
	{
		public AbilityCoverNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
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
	}
}
