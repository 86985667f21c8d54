/*
 * Neutral blind state that overrides the parent's duration, hate, balloon priority and hit penalty
 * with values from the blind_neutral config entry, while keeping Blind as its resist type.
 */
namespace BattleServer.Shared.Model
{
	public class AbilityBlindNeutral : AbilityBlind
	{
		public AbilityBlindNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter)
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
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.blind_neutral.time;
			}
		}

		public override int StartHate
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.blind_neutral.hate;
			}
		}

		public override StatusType ResistType
		{
			get
			{
				return StatusType.Blind;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.blind_neutral.priority;
			}
		}

		/// <summary>
		/// Subtracts a flat hitFactor rather than scaling; 0.9 with a factor of 0.3 returns 0.6,
		/// and nothing here stops the result from going below zero.
		/// </summary>
		public override float OnCalcHitProbability(float probability)
		{
			return probability - Logic.SingleMasterCacher<Logic.ConfigCacher, App.Model.Master.ClientConfig>.Instance().Config.abnormalState.blind_neutral.hitFactor;
		}
	}
}
