/*
 * Beneficial state whose public multipliers rescale damage that the holder deals or takes and add
 * a share of it to reflected damage, with a split between physical (damage_type 0) and every other
 * type. Each trigger that passes the trigger_rate roll sends the damage from before scaling to
 * Damage, which removes the state once a flat life, a percentage of max HP, or the trigger count
 * is reached.
 */
using BattleServer.Logic;
using BattleServer.Shared.Util;
using System;

namespace BattleServer.Shared.Model
{
	public class AbilityDamageExchange : Ability
	{
		/// <summary>
		/// Multipliers of 1 and reflect shares of 0 are the inactive values; any other setting
		/// makes that branch trigger.
		/// </summary>
		public float atk_phy_dmg_mul = 1.0f;
		public float atk_mag_dmg_mul = 1.0f;
		public float atk_ref_dmg_phy_mul;
		public float atk_ref_dmg_mag_mul;
		public float def_phy_dmg_mul = 1.0f;
		public float def_mag_dmg_mul = 1.0f;
		public float def_ref_dmg_phy_mul;
		public float def_ref_dmg_mag_mul;
		public float trigger_rate = 1f;
		public int time_limit = 30;
		/// <summary>
		/// Number of triggers before removal; if left at 0, the first trigger already removes the
		/// state.
		/// </summary>
		public int count;
		/// <summary>
		/// life is checked first, and life_per (a percent of the character's max HP) is used only
		/// when life is not positive.
		/// </summary>
		public int life;
		public int life_per;

		protected int totalDamage;
		protected int damageCounter;

		public AbilityDamageExchange(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		public override float TimeLimit
		{
			get
			{
				return time_limit;
			}
		}

		public override bool isGood
		{
			get
			{
				return true;
			}
		}

		public override bool OnCalcAttackDamage(BattleCharacter attacker, BattleCharacter defender, ref int damageValue, ref int refrectDamage, BattleSkill skill)
		{
			var isTrigger = base.OnCalcAttackDamage(attacker, defender, ref damageValue, ref refrectDamage, skill);
			var m = damageValue;
			// A roll above trigger_rate returns false at once and discards even a trigger reported
			// by the base call.
			if ( trigger_rate < Util.Random.Value ) return false;
			if ((int)skill.Model.Data.damage_type == 0)
			{
				if (atk_phy_dmg_mul != 1.0f)
				{
					isTrigger = true;
					damageValue = (int)(damageValue * atk_phy_dmg_mul);
				}
				if (atk_ref_dmg_phy_mul != 0)
				{
					isTrigger = true;
					// The reflect share is taken from the damage after scaling: 100 at multiplier
					// 0.5 and then share 0.2 adds 10.
					refrectDamage = refrectDamage + (int)(damageValue * atk_ref_dmg_phy_mul);
				}
			}
			else
			{
				if (atk_mag_dmg_mul != 1.0f)
				{
					isTrigger = true;
					damageValue = (int)(damageValue * atk_mag_dmg_mul);
				}
				if (atk_ref_dmg_mag_mul != 0)
				{
					isTrigger = true;
					refrectDamage = refrectDamage + (int)(damageValue * atk_ref_dmg_mag_mul);
				}
			}
			// Damage receives m, the value before this method scaled it, together with the
			// attacker, so life_per is measured against the attacker's max HP.
			if (isTrigger) Damage(attacker,m);
			return isTrigger;
		}

		public override bool OnCalcDefenseDamage(BattleCharacter attacker, BattleCharacter defender, ref int damageValue, ref int refrectDamage, BattleSkill skill)
		{
			var isTrigger = false;
			var m = damageValue;
			if (trigger_rate < Util.Random.Value) return false;
			if ((int)skill.Model.Data.damage_type == 0)
			{
				if (def_phy_dmg_mul != 1.0f)
				{
					isTrigger = true;
					damageValue = (int)(damageValue * def_phy_dmg_mul);
				}
				if (def_ref_dmg_phy_mul != 0)
				{
					isTrigger = true;
					refrectDamage = refrectDamage + (int)(damageValue * def_ref_dmg_phy_mul);
				}
			}
			else
			{
				if (def_mag_dmg_mul != 1.0f)
				{
					isTrigger = true;
					damageValue = (int)(damageValue * def_mag_dmg_mul);
				}
				if (def_ref_dmg_mag_mul != 0)
				{
					isTrigger = true;
					refrectDamage = refrectDamage + (int)(damageValue * def_ref_dmg_mag_mul);
				}
			}
			// On defense the defender is passed instead, so the percentage uses the defender's max
			// HP.
			if (isTrigger) Damage(defender,m);
			return isTrigger;
		}

		private void Damage(BattleCharacter character, int damageValue)
		{
			totalDamage += damageValue;
			bool remove = false;
			if (life > 0)
			{
				if (totalDamage >= life)
				{
					remove = true;
				}
			}
			else if (life_per > 0)
			{
				// e.g. 300 accumulated against 1000 max HP meets a life_per of 30, because 0.30 >=
				// 0.30.
				if (((float)totalDamage / (float)character.Model.Param.MaxHp) >= (float)life_per * 0.01f)
				{
					remove = true;
				}
			}
			if (++damageCounter >= count)
			{
				remove = true;
			}
			if (remove) character.RemoveStatusSend(Status, GroupId);
		}
	}
}
