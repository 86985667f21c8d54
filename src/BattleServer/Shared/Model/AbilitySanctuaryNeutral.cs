/*
 * Sanctuary state that only adds the neutral flag to everything it inherits.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilitySanctuaryNeutral : AbilitySanctuary
	{
		public AbilitySanctuaryNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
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
