/*
 * Same physical-attack stage buff or debuff as its parent, except that it reports itself as
 * neutral; the stat scaling and config are inherited.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityAtkPhyUpNeutral : AbilityAtkPhyUp
	{
		public AbilityAtkPhyUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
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
