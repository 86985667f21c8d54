/*
 * Damage-exchange state identical to its parent except that it reports itself as neutral.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityDamageExchangeNeutral : AbilityDamageExchange
	{
		public AbilityDamageExchangeNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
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
