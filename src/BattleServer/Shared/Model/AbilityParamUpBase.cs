/*
 * Shared base for stat stage buffs and debuffs whose Value is kept between -2 and 2. Positive
 * stages count as good and select the buff icon effect, sound and log text, negative stages select
 * the debuff set, and stage 0 yields empty names. Subclasses must override config, because the
 * duration, hate and priority getters read its fields directly.
 */
using App.Model.Master;
using BattleServer.Logic;
using BattleServer.Shared.Message.SkillModule;
using BattleServer.Shared.Util;

namespace BattleServer.Shared.Model
{
	public class AbilityParamUpBase : Ability
	{
		public AbilityParamUpBase(StatusType status, int value, BattleCharacterModel sourceCharacter)
			: base(status, value, sourceCharacter)
		{
		}

		protected virtual ChangeStateConfig config
		{
			get
			{
				return null;
			}
		}

		public override int Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				// Out-of-range stages are clamped, so 5 becomes 2 and -3 becomes -2.
				this._Value = MathUtil.Clamp<int>(value, -2, 2);
			}
		}

		public override string IconEffectSpriteName
		{
			get
			{
				switch (Value)
				{
				default:
					return string.Empty;
				case 1:
					return "icon_mode_effect_01";
				case 2:
					return "icon_mode_effect_02";
				case -1:
					return "icon_mode_effect_04";
				case -2:
					return "icon_mode_effect_03";
				}
			}
		}

		public override string StartSeName
		{
			get
			{
				switch (Value)
				{
				default:
					return string.Empty;
				case 1:
					return "status_up_a";
				case 2:
					return "status_up_c";
				case -1:
					return "status_down_a";
				case -2:
					return "status_down_b";
				}
			}
		}

		public override bool IsStartSeSystem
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
				return this.config.time;
			}
		}

		public override bool isGood
		{
			get
			{
				// Stage 0 is not counted as good, and StartBalloonStringKey below also treats it
				// as a debuff.
				return Value > 0;
			}
		}

		public override int StartHate
		{
			get
			{
				return this.config.hate;
			}
		}

		public override StatusType ResistType
		{
			get
			{
				// The resist type is this instance's own status rather than one fixed type.
				return Status;
			}
		}

		public override int StartBalloonPriority
		{
			get
			{
				return this.config.priority;
			}
		}

		public override string StartBalloonStringKey
		{
			get
			{
				return (Value > 0) ? "BattleLogBuff" : "BattleLogDebuff";
			}
		}

		public override bool IsOverwrite
		{
			get
			{
				return false;
			}
		}
	}
}
