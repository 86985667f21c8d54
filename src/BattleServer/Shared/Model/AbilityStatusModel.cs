/*
 * Defines the stat-change and resistance-change abilities that adjust a battle character's
 * computed values. Each one picks a ChangeStateConfig from the cached client config and evaluates
 * it at the signed integer Value. Stat classes multiply one FinalParameter field, or a float
 * handed to them for speed and cast time, by config.GetPowAt(Value, 1f, ...). Resistance classes
 * add GetPowAt(Value, 0f, true) into one slot of a resistance array. Every stat class has a
 * Neutral subclass that reports IsNeutral and reads the matching *_neutral config entry.
 * Resistance Neutral subclasses keep the same config lookup but pin ResistStatus and send the
 * bonus to the neutral array.
 */
using BattleServer.Shared.Model;
using App.Model.Master;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;

namespace BattleServer.Shared.Model
{
	/// <summary>
	/// Magical attack modifier that rescales param.MAtk through the battleStatus.attackMagic table.
	/// Value is a signed step count: positive steps get the buff icon, and zero or negative steps
	/// get the debuff icon.
	/// </summary>
	public class AbilityAtkMagUp : AbilityParamUpBase
	{
		public AbilityAtkMagUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		/// <summary>
		/// Re-read from the singleton cache on every access, so nothing is stored per instance.
		/// Each Neutral subclass replaces only this property to switch to its own table.
		/// </summary>
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.attackMagic; }
		}
		
		/// <summary>
		/// The test is strictly greater than zero, so Value 0 falls into the debuff icon.
		/// </summary>
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_02a" : "icon_mode_02b";}
		}
		
		/// <summary>
		/// Only 1, 2, -1 and -2 are mapped. Any other Value, such as 0 or 3, yields an empty name
		/// rather than null.
		/// </summary>
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_atk_m_1";
				case 2: return "status_up_atk_m_1";
				case -1: return "status_down_atk_m_1";
				case -2: return "status_down_atk_m_1";
				}
				return string.Empty;
			}
		}
		
		
		/// <summary>
		/// GetPowAt receives Value, a base of 1f and true, and the product is cast back to int,
		/// which truncates toward zero. For example, a multiplier of 1.15 on an MAtk of 105 gives
		/// 120.75, which stores 120. The field is overwritten in place, and each modifier truncates
		/// on its own, so applying several modifiers in a different order can change the final
		/// integer.
		/// </summary>
		public override void OnUpdateParam(FinalParameter param)
		{
			param.MAtk = (int)(param.MAtk * config.GetPowAt(Value, 1f, true));
		}
	}
	
	
	/// <summary>
	/// Neutral variant that inherits the icons, effects and MAtk scaling. It only reports IsNeutral
	/// and reads attackMagic_neutral instead of attackMagic.
	/// </summary>
	public class AbilityAtkMagUpNeutral : AbilityAtkMagUp
	{
		public AbilityAtkMagUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.attackMagic_neutral; }
		}
	}
	
	
	/// <summary>
	/// Healing modifier that follows the same pattern as AbilityAtkMagUp, but scales param.MHeal
	/// using the healMagic table.
	/// </summary>
	public class AbilityHealUp : AbilityParamUpBase
	{
		public AbilityHealUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.healMagic; }
		}
		
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_03a" : "icon_mode_03b";}
		}
		
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_aid_m_1";
				case 2: return "status_up_aid_m_2";
				case -1: return "status_down_aid_m_1";
				case -2: return "status_down_aid_m_2";
				}
				return string.Empty;
			}
		}
		
		
		/// <summary>
		/// Scales MHeal with a truncating int cast and the same GetPowAt arguments as the magical
		/// attack modifier.
		/// </summary>
		public override void OnUpdateParam(FinalParameter param)
		{
			param.MHeal = (int)(param.MHeal * config.GetPowAt(Value, 1f, true));
		}
	}
	
	
	/// <summary>
	/// Switches to the healMagic_neutral table. Everything else, including the MHeal scaling, is
	/// inherited.
	/// </summary>
	public class AbilityHealUpNeutral : AbilityHealUp
	{
		public AbilityHealUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.healMagic_neutral; }
		}
	}
	
	
	/// <summary>
	/// Physical defence modifier driven by the battleStatus.defensePhysical table. It scales
	/// param.Def.
	/// </summary>
	public class AbilityDefPhyUp : AbilityParamUpBase
	{
		public AbilityDefPhyUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.defensePhysical; }
		}
		
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_23a" : "icon_mode_23b";}
		}
		
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_def_p_1";
				case 2: return "status_up_def_p_2";
				case -1: return "status_down_def_p_1";
				case -2: return "status_down_def_p_2";
				}
				return string.Empty;
			}
		}
		
		
		/// <summary>
		/// This is the only stat modifier whose third GetPowAt argument comes from the parameter
		/// set, param.IsPlayer, rather than the constant true. The multiplier for a given Value can
		/// therefore depend on whether param belongs to a player. The result is still truncated to
		/// int.
		/// </summary>
		public override void OnUpdateParam(FinalParameter param)
		{
			param.Def = (int)(param.Def * config.GetPowAt(Value, 1f, param.IsPlayer));
		}
	}
	
	
	/// <summary>
	/// Neutral physical defence, which reads defensePhysical_neutral. It inherits the
	/// IsPlayer-dependent scaling above.
	/// </summary>
	public class AbilityDefPhyUpNeutral : AbilityDefPhyUp
	{
		public AbilityDefPhyUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.defensePhysical_neutral; }
		}
	}
	
	
	/// <summary>
	/// Magic defence modifier driven by the battleStatus.defenseMagic table. It scales param.MDef.
	/// </summary>
	public class AbilityDefMagUp : AbilityParamUpBase
	{
		public AbilityDefMagUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.defenseMagic; }
		}
		
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_24a" : "icon_mode_24b";}
		}
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_def_m_1";
				case 2: return "status_up_def_m_2";
				case -1: return "status_down_def_m_1";
				case -2: return "status_down_def_m_2";
				}
				return string.Empty;
			}
		}
		
		
		/// <summary>
		/// Applies the same truncating multiply as the other stats, here to MDef, passing true as
		/// the third argument.
		/// </summary>
		public override void OnUpdateParam(FinalParameter param)
		{
			param.MDef = (int)(param.MDef * config.GetPowAt(Value, 1f, true));
		}
	}
	
	
	/// <summary>
	/// Neutral magic defence, which reads defenseMagic_neutral.
	/// </summary>
	public class AbilityDefMagUpNeutral : AbilityDefMagUp
	{
		public AbilityDefMagUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.defenseMagic_neutral; }
		}
	}
	
	
	/// <summary>
	/// Speed modifier that leaves FinalParameter alone. Instead it rescales the auto-attack
	/// interval passed to it, and it is the only class here that also supplies a start sound.
	/// </summary>
	public class AbilitySpdUp : AbilityParamUpBase
	{
		public AbilitySpdUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.speed; }
		}
		
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_04a" : "icon_mode_04b";}
		}
		
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_speed_1";
				case 2: return "status_up_speed_2";
				case -1: return "status_down_speed_1";
				case -2: return "status_down_speed_2";
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// For the mapped steps, the sound depends only on sign: both buff steps share one name and
		/// both debuff steps share another. Unmapped values, including 0, give an empty name.
		/// </summary>
		public override string StartSeName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_e";
				case 2: return "status_up_e";
				case -1: return "status_down_c";
				case -2: return "status_down_c";
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Returns the interval multiplied by the speed multiplier as a float, with no rounding. A
		/// multiplier below 1 shortens the interval, for example 2.0 times 0.8 gives 1.6.
		/// </summary>
		public override float OnCalcAutoAttackInterval(float interval)
		{
			return interval * config.GetPowAt(Value, 1f, true);
		}
	}
	
	
	/// <summary>
	/// Neutral speed, which reads speed_neutral and inherits the interval scaling and the sounds.
	/// </summary>
	public class AbilitySpdUpNeutral : AbilitySpdUp
	{
		public AbilitySpdUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.speed_neutral; }
		}
	}
	
	
	/// <summary>
	/// Accuracy modifier driven by the battleStatus.accuracy table. It scales param.Accu with the
	/// same truncating multiply as the other stats.
	/// </summary>
	public class AbilityAccuUp : AbilityParamUpBase
	{
		public AbilityAccuUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.accuracy; }
		}
		
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_05a" : "icon_mode_05b";}
		}
		
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_ver_1";
				case 2: return "status_up_ver_2";
				case -1: return "status_down_ver_1";
				case -2: return "status_down_ver_2";
				}
				return string.Empty;
			}
		}
		public override void OnUpdateParam(FinalParameter param)
		{
			param.Accu = (int)(param.Accu * config.GetPowAt(Value, 1f, true));
		}
	}
	
	
	/// <summary>
	/// Neutral accuracy, which reads accuracy_neutral.
	/// </summary>
	public class AbilityAccuUpNeutral : AbilityAccuUp
	{
		public AbilityAccuUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.accuracy_neutral; }
		}
	}
	
	
	/// <summary>
	/// Dodge modifier driven by the battleStatus.dodge table. It scales param.Dodge.
	/// </summary>
	public class AbilityDodgeUp : AbilityParamUpBase
	{
		public AbilityDodgeUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.dodge; }
		}
		
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_06a" : "icon_mode_06b";}
		}
		
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_ver_1";
				case 2: return "status_up_ver_2";
				case -1: return "status_down_ver_1";
				case -2: return "status_down_ver_2";
				}
				return string.Empty;
			}
		}
		
		
		public override void OnUpdateParam(FinalParameter param)
		{
			param.Dodge = (int)(param.Dodge * config.GetPowAt(Value, 1f, true));
		}
	}
	
	
	/// <summary>
	/// Neutral dodge, which reads dodge_neutral.
	/// </summary>
	public class AbilityDodgeUpNeutral : AbilityDodgeUp
	{
		public AbilityDodgeUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.dodge_neutral; }
		}
	}
	
	
	/// <summary>
	/// Critical modifier driven by the battleStatus.critical table. It scales param.Crit.
	/// </summary>
	public class AbilityCritUp : AbilityParamUpBase
	{
		public AbilityCritUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.critical; }
		}
		
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_07a" : "icon_mode_07b";}
		}
		
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_ver_1";
				case 2: return "status_up_ver_2";
				case -1: return "status_down_ver_1";
				case -2: return "status_down_ver_2";
				}
				return string.Empty;
			}
		}
		
		
		public override void OnUpdateParam(FinalParameter param)
		{
			param.Crit = (int)(param.Crit * config.GetPowAt(Value, 1f, true));
		}
		
	}
	
	
	/// <summary>
	/// Neutral critical, which reads critical_neutral.
	/// </summary>
	public class AbilityCritUpNeutral : AbilityCritUp
	{
		public AbilityCritUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleStatus.critical_neutral; }
		}
	}
	
	
	/// <summary>
	/// Cast-time modifier. Unlike the stat classes above, it reads its table from the abnormalState
	/// section of the config rather than battleStatus.
	/// </summary>
	public class AbilityCastTimeUp : AbilityParamUpBase
	{
		public AbilityCastTimeUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.castTime; }
		}
		
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_27" : "icon_mode_27b";}
		}
		
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_ver_1";
				case 2: return "status_up_ver_2";
				case -1: return "status_down_ver_1";
				case -2: return "status_down_ver_2";
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Returns the incoming saving rate multiplied by the configured factor, kept as a float
		/// without truncation. The caller receives the adjusted rate and decides how to apply it.
		/// </summary>
		public override float OnCalcCastTimeSavingRate(float savingRate, BattleSkillModel skill)
		{
			return savingRate * config.GetPowAt(Value, 1f, true);
		}
	}
	
	
	/// <summary>
	/// Neutral cast time, which reads abnormalState.castTime_neutral.
	/// </summary>
	public class AbilityCastTimeUpNeutral : AbilityCastTimeUp
	{
		public AbilityCastTimeUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override bool IsNeutral {get{return true;}}
		
		protected override ChangeStateConfig config
		{
			get { return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.abnormalState.castTime_neutral; }
		}
	}
	
	
	
	/// <summary>
	/// Shared base for every resistance modifier. It differs from the stat classes in three ways:
	/// its config is found by status alias and cached per instance, its amount is added rather than
	/// multiplied, and IsNeutral decides which resistance array receives the amount.
	/// </summary>
	public class AbilityResistUpBase : AbilityParamUpBase
	{
		/// <summary>
		/// Per-instance cache filled by GetConfig on first access. A fallback object is cached too
		/// when the lookup fails, so later accesses skip both dictionary lookups.
		/// </summary>
		ChangeStateConfig _config;
		/// <summary>
		/// Index into the FinalParameter resistance arrays. It starts as the constructor's status
		/// argument. Neutral subclasses overwrite it with a fixed StatusType after this constructor
		/// has run.
		/// </summary>
		protected StatusType ResistStatus;
		
		public AbilityResistUpBase(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = status;
		}
		
		protected override ChangeStateConfig config
		{
			get { return GetConfig(); }

		}
		
		/// <summary>
		/// Resolves in two hops: first from StatusType to an alias through Const.StatusTypeToAlias,
		/// then from that alias to an entry in the config's resistance dictionary. The lookup keys
		/// on the inherited Status, not ResistStatus, so a Neutral subclass that repins
		/// ResistStatus still reads the entry chosen by Status.
		/// </summary>
		private ChangeStateConfig GetConfig()
		{
			if(_config != null)
			{
				return _config;
			}

			// Each ContainsKey check keeps a missing key from reaching its indexer. A miss at
			// either hop leaves _config null, which the fallback below then handles.
			if(Const.StatusTypeToAlias.ContainsKey(Status))
			{
				var alias = Const.StatusTypeToAlias[Status];
				if(SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.resistance.ContainsKey(alias))
				{
					_config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.resistance[alias];
				}
			}
			
			// A missing entry is logged and replaced by a default ChangeStateConfig. Because that
			// default is cached, the error is reported once per instance and callers never receive
			// null.
			if(_config == null)
			{
				DebugWrap.LogError("config error! : resist [" + Status + "] is null");
				_config = new ChangeStateConfig();
			}
			return _config;
		}

		/// <summary>
		/// Overlay sprite chosen per step, separate from IconName. Each of the four mapped steps
		/// has its own sprite, and any other Value gives an empty name.
		/// </summary>
		public override string IconEffectSpriteName
		{
			get
			{
				switch(Value) {
				case 1: return "icon_mode_effect_05";
				case 2: return "icon_mode_effect_06";
				case -1: return "icon_mode_effect_07";
				case -2: return "icon_mode_effect_08";
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Default start effect for resistances. Most status resistances below override it with an
		/// empty name, while the elemental, physical and magical ones inherit this mapping.
		/// </summary>
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_ver_1";
				case 2: return "status_up_ver_2";
				case -1: return "status_down_ver_1";
				case -2: return "status_down_ver_2";
				}
				return string.Empty;
			}
		}
		
		
		/// <summary>
		/// Adds GetPowAt(Value, 0f, true) to the slot at ResistStatus, so resistances stack
		/// additively from a base of 0 instead of scaling. For example, two non-neutral fire resist
		/// abilities that each yield 0.1 raise StatusResist[(int)StatusType.ResFire] by 0.2. The
		/// target array must be long enough for (int)ResistStatus.
		/// </summary>
		public override void OnUpdateParam(FinalParameter param)
		{
			// IsNeutral is virtual, so when a Neutral subclass runs this shared method, its
			// override sends the amount to StatusResistNeutral.
			if(IsNeutral) {
				param.StatusResistNeutral[(int)ResistStatus] += config.GetPowAt(Value, 0f, true);
			} else {
				param.StatusResist[(int)ResistStatus] += config.GetPowAt(Value, 0f, true);
			}
		}
	}
	

	/// <summary>
	/// Death resistance, which has the generic resist icon and no start effect. The amount, target
	/// slot and config all come from AbilityResistUpBase.
	/// </summary>
	public class AbilityResDeathUp : AbilityResistUpBase
	{
		public AbilityResDeathUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}

	/// <summary>
	/// Neutral death resistance, with the same config lookup and icon as its parent. Its bonus
	/// always lands in StatusResistNeutral at the ResDeath slot.
	/// </summary>
	public class AbilityResDeathUpNeutral : AbilityResDeathUp
	{
		public AbilityResDeathUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			// This runs after the base constructor has stored the passed status, so this
			// assignment is the one that sticks whatever status the caller supplied.
			ResistStatus = StatusType.ResDeath;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Stone resistance, which has the generic resist icon and an empty start effect.
	/// </summary>
	public class AbilityResStoneUp : AbilityResistUpBase
	{
		public AbilityResStoneUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}

	public class AbilityResStoneUpNeutral : AbilityResStoneUp
	{
		/// <summary>
		/// Pins the neutral slot to ResStone. Config selection still follows the inherited Status.
		/// </summary>
		public AbilityResStoneUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResStone;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Sleep resistance, which has the generic resist icon and an empty start effect.
	/// </summary>
	public class AbilityResSleepUp : AbilityResistUpBase
	{
		public AbilityResSleepUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}
	
	public class AbilityResSleepUpNeutral : AbilityResSleepUp
	{
		/// <summary>
		/// Pins the neutral slot to ResSleep.
		/// </summary>
		public AbilityResSleepUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResSleep;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Poison resistance, which has the generic resist icon.
	/// </summary>
	public class AbilityResPoisonUp : AbilityResistUpBase
	{
		public AbilityResPoisonUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		/// <summary>
		/// Unlike the other status resistances, this keeps start effects. Both buff steps use the
		/// same blue variant, the debuff steps use the ordinary down effects, and other values give
		/// an empty name.
		/// </summary>
		public override string StartEffectName
		{
			get
			{
				switch(Value) {
				case 1: return "status_up_ver_1_blue";
				case 2: return "status_up_ver_1_blue";
				case -1: return "status_down_ver_1";
				case -2: return "status_down_ver_2";
				}
				return string.Empty;
			}
		}
	}
	
	public class AbilityResPoisonUpNeutral : AbilityResPoisonUp
	{
		/// <summary>
		/// Pins the neutral slot to ResPoison.
		/// </summary>
		public AbilityResPoisonUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResPoison;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Confusion resistance, which has the generic resist icon and an empty start effect.
	/// </summary>
	public class AbilityResConfusionUp : AbilityResistUpBase
	{
		public AbilityResConfusionUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}
	
	public class AbilityResConfusionUpNeutral : AbilityResConfusionUp
	{
		/// <summary>
		/// Pins the neutral slot to ResConfusion.
		/// </summary>
		public AbilityResConfusionUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResConfusion;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Virus resistance overrides only the start effect. IconName is not overridden in this file's
	/// chain, so it comes from AbilityParamUpBase.
	/// </summary>
	public class AbilityResVirusUp : AbilityResistUpBase
	{
		public AbilityResVirusUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}
	
	public class AbilityResVirusUpNeutral : AbilityResVirusUp
	{
		/// <summary>
		/// Pins the neutral slot to ResVirus. The icon is inherited the same way as in the parent.
		/// </summary>
		public AbilityResVirusUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResVirus;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Paralysis resistance, which has the generic resist icon and an empty start effect.
	/// </summary>
	public class AbilityResParalysisUp : AbilityResistUpBase
	{
		public AbilityResParalysisUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}
	
	public class AbilityResParalysisUpNeutral : AbilityResParalysisUp
	{
		public AbilityResParalysisUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResParalysis;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Blind resistance, which has the generic resist icon and an empty start effect.
	/// </summary>
	public class AbilityResBlindUp : AbilityResistUpBase
	{
		public AbilityResBlindUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}
	
	public class AbilityResBlindUpNeutral : AbilityResBlindUp
	{
		public AbilityResBlindUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResBlind;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Seal resistance, which has the generic resist icon and an empty start effect.
	/// </summary>
	public class AbilityResSealUp : AbilityResistUpBase
	{
		public AbilityResSealUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}
	
	public class AbilityResSealUpNeutral : AbilityResSealUp
	{
		public AbilityResSealUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResSeal;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Stun resistance, which has the generic resist icon and an empty start effect.
	/// </summary>
	public class AbilityResStunUp : AbilityResistUpBase
	{
		public AbilityResStunUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}
	
	public class AbilityResStunUpNeutral : AbilityResStunUp
	{
		public AbilityResStunUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResStun;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Delusion resistance, which has the generic resist icon and an empty start effect.
	/// </summary>
	public class AbilityResDelusionUp : AbilityResistUpBase
	{
		public AbilityResDelusionUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_25";}
		}
		public override string StartEffectName
		{
			get { return string.Empty; }
		}
	}
	
	public class AbilityResDelusionUpNeutral : AbilityResDelusionUp
	{
		public AbilityResDelusionUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResDelusion;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Elemental resistances from here to the dark one each fix their own icon regardless of sign.
	/// They keep the base start effects and overlay sprites, which vary with Value.
	/// </summary>
	public class AbilityResFireUp : AbilityResistUpBase
	{
		public AbilityResFireUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_element_01";}
		}
	}
	
	public class AbilityResFireUpNeutral : AbilityResFireUp
	{
		/// <summary>
		/// Pins the neutral slot to ResFire, so the bonus goes to
		/// StatusResistNeutral[(int)StatusType.ResFire].
		/// </summary>
		public AbilityResFireUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResFire;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Water resistance, which has a fixed elemental icon.
	/// </summary>
	public class AbilityResWaterUp : AbilityResistUpBase
	{
		public AbilityResWaterUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_element_06";}
		}
	}
	
	public class AbilityResWaterUpNeutral : AbilityResWaterUp
	{
		public AbilityResWaterUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResWater;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Earth resistance, which has a fixed elemental icon.
	/// </summary>
	public class AbilityResEarthUp : AbilityResistUpBase
	{
		public AbilityResEarthUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_element_05";}
		}
	}
	
	public class AbilityResEarthUpNeutral : AbilityResEarthUp
	{
		public AbilityResEarthUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResEarth;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Wind resistance, which has a fixed elemental icon.
	/// </summary>
	public class AbilityResWindUp : AbilityResistUpBase
	{
		public AbilityResWindUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_element_04";}
		}
	}
	
	public class AbilityResWindUpNeutral : AbilityResWindUp
	{
		public AbilityResWindUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResWind;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Cold resistance, which has a fixed elemental icon.
	/// </summary>
	public class AbilityResColdUp : AbilityResistUpBase
	{
		public AbilityResColdUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_element_02";}
		}
	}
	
	public class AbilityResColdUpNeutral : AbilityResColdUp
	{
		public AbilityResColdUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResCold;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Thunder resistance, which has a fixed elemental icon.
	/// </summary>
	public class AbilityResThunderUp : AbilityResistUpBase
	{
		public AbilityResThunderUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_element_03";}
		}
	}
	
	public class AbilityResThunderUpNeutral : AbilityResThunderUp
	{
		public AbilityResThunderUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResThunder;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Light resistance, which has a fixed elemental icon.
	/// </summary>
	public class AbilityResLightUp : AbilityResistUpBase
	{
		public AbilityResLightUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_element_07";}
		}
	}
	
	public class AbilityResLightUpNeutral : AbilityResLightUp
	{
		public AbilityResLightUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResLight;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Dark resistance, which has a fixed elemental icon.
	/// </summary>
	public class AbilityResDarkUp : AbilityResistUpBase
	{
		public AbilityResDarkUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return "icon_mode_element_08";}
		}
	}
	
	public class AbilityResDarkUpNeutral : AbilityResDarkUp
	{
		public AbilityResDarkUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResDark;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Physical resistance. Unlike the other resistances, its icon splits on the sign of Value,
	/// with zero taking the debuff icon.
	/// </summary>
	public class AbilityResPhyUp : AbilityResistUpBase
	{
		public AbilityResPhyUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_01a" : "icon_mode_01b";}
		}
	}
	
	public class AbilityResPhyUpNeutral : AbilityResPhyUp
	{
		/// <summary>
		/// Pins the neutral slot to ResPhy. The signed icon is inherited.
		/// </summary>
		public AbilityResPhyUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResPhy;	
		}
		public override bool IsNeutral {get{return true;}}
	}
	
	
	/// <summary>
	/// Magical resistance, which uses signed icons with the same names as AbilityAtkMagUp.
	/// </summary>
	public class AbilityResMagUp : AbilityResistUpBase
	{
		public AbilityResMagUp(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
		}
		public override string IconName
		{
			get {return Value > 0 ? "icon_mode_02a" : "icon_mode_02b";}
		}
	}
	
	public class AbilityResMagUpNeutral : AbilityResMagUp
	{
		/// <summary>
		/// Pins the neutral slot to ResMag. As with every resistance Neutral class, the config
		/// still comes from the inherited Status lookup.
		/// </summary>
		public AbilityResMagUpNeutral(StatusType status, int value, BattleCharacterModel sourceCharacter) : base(status, value, sourceCharacter)
		{
			ResistStatus = StatusType.ResMag;	
		}
		public override bool IsNeutral {get{return true;}}
	}
}
