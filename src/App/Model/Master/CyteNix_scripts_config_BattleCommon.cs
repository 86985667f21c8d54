/*
 * Defines serializable battle and game settings that JsonFx fills from compact JSON keys given by
 * JsonName. Field initializers set the values an object holds before data is applied. Most types
 * are plain records, but a few carry small lookups: ChangeStateConfig maps a signed level of -2 to
 * 2 onto a multiplier table, and PlasmaConfig picks or randomises a power. DropConfig buckets an
 * amount against thresholds, Range interpolates between two bounds, and AutoPlaySpeed substitutes
 * a fixed speed while a smoke-test preference is set. Several containers pair each setting with a
 * _neutral twin whose key ends in _n.
 */
using UnityEngine;
using App.Util;
using JsonFx;

namespace App.Model.Master
{
	/// <summary>
	/// The wave heal percentages both start at 0.1. reward_correct_values has no initializer, so it
	/// stays null unless the data sets it.
	/// </summary>
	[System.Serializable]
	public class QuestConfig
	{
		public float			wave_heal_hp_percent	= 0.1f;
		public float			wave_heal_mp_percent	= 0.1f;
		public float[]			reward_correct_values;
		public float			level_correct_value; // 経験値補正値
		[JsonName( Name = "ais" )]
		public int				apInfiniteStageId; // APが無限になるイベント
	}
	
	[System.Serializable]
	public class ArtifactConfig
	{
		/// <summary>
		/// Read from the both_hands key; it has no initializer, so it is null until set.
		/// </summary>
		[JsonName(Name = "both_hands" )]
		public Artifact.Type[] bothHands;
		
	}

	[System.Serializable]
	public class MaxExpansionConfig
	{
		[JsonName(Name = "af")]
		public int maxArtifactList;
		[JsonName(Name = "it")]
		public int maxItemList;
		[JsonName(Name = "rn")]
		public int maxRuneList;
	}

	[System.Serializable]
	public class BattleWaitConfig
	{
		[JsonName(Name = "start_time")]
		public float startTime;
		public int time;
		public int sub;
		public int speed;
	}

	/// <summary>
	/// pow is the table used for players and pow_m the table used otherwise. GetPowAt reads each at
	/// indices 0 to 3, and both need at least four elements for levels 1 and 2.
	/// </summary>
	[System.Serializable]
	public class ChangeStateConfig
	{
		public float[]	pow = new float[]{ 0.5f, 0.75f, 1.25f, 1.5f };
		public float[]	pow_m = new float[]{ 0.5f, 0.75f, 1.25f, 1.5f };
		public int		hate;
		public int		priority;		// 優先度
		public	int		time = 30;		// 30Turn

		/// <summary>
		/// Maps value -2, -1, 1 and 2 onto elements 0 to 3 of the chosen array and returns
		/// defaultResult for any other value, including 0. For example, value -1 with the default
		/// tables returns 0.75, and value 3 returns defaultResult.
		/// </summary>
		public virtual float GetPowAt( int value, float defaultResult, bool isPlayer = true )
		{
			float[] powArray = isPlayer ? pow : pow_m;
			switch( value )
			{
				case -2:	return powArray[0];
				case -1:	return powArray[1];
				case 1:		return powArray[2];
				case 2:		return powArray[3];
			}
			return	defaultResult;
		}
	}

	[System.Serializable]
	public class CastTimeConfig : ChangeStateConfig
	{
		/// <summary>
		/// GetPowAt assigns rate to pow before calling the base, so lookups read rate. With the
		/// defaults, value 1 returns rate[2], which is 1.25.
		/// </summary>
		public float[]	rate = new float[]{ 0.5f, 0.75f, 1.25f, 1.5f };
		public override float GetPowAt( int value, float defaultResult, bool isPlayer = true )
		{
			pow = rate;
			return base.GetPowAt( value, defaultResult );
		}
	}


	/// <summary>
	/// Resistance settings keyed by string, each holding a ChangeStateConfig.
	/// </summary>
	[System.Serializable]
	public class ResistanceConfig : ScriptableDictionary<string, ChangeStateConfig>
	{}

	/// <summary>
	/// Each stat has a ChangeStateConfig under a short key and a _neutral twin under that key plus
	/// _n. None has an initializer, so each stays null unless the data supplies it.
	/// </summary>
	[System.Serializable]
	public class BattleStatusConfig
	{
		[JsonName(Name = "ap")]
		public ChangeStateConfig attackPhysical;
		[JsonName(Name = "am")]
		public ChangeStateConfig attackMagic;
		[JsonName(Name = "dp")]
		public ChangeStateConfig defensePhysical;
		[JsonName(Name = "dm")]
		public ChangeStateConfig defenseMagic;
		[JsonName(Name = "hm")]
		public ChangeStateConfig healMagic;
		[JsonName(Name = "s")]
		public ChangeStateConfig speed;
		[JsonName(Name = "d")]
		public ChangeStateConfig dodge;
		[JsonName(Name = "c")]
		public ChangeStateConfig critical;
		[JsonName(Name = "ac")]
		public ChangeStateConfig accuracy;

		[JsonName(Name = "ap_n")]
		public ChangeStateConfig attackPhysical_neutral;
		[JsonName(Name = "am_n")]
		public ChangeStateConfig attackMagic_neutral;
		[JsonName(Name = "dp_n")]
		public ChangeStateConfig defensePhysical_neutral;
		[JsonName(Name = "dm_n")]
		public ChangeStateConfig defenseMagic_neutral;
		[JsonName(Name = "hm_n")]
		public ChangeStateConfig healMagic_neutral;
		[JsonName(Name = "s_n")]
		public ChangeStateConfig speed_neutral;
		[JsonName(Name = "d_n")]
		public ChangeStateConfig dodge_neutral;
		[JsonName(Name = "c_n")]
		public ChangeStateConfig critical_neutral;
		[JsonName(Name = "ac_n")]
		public ChangeStateConfig accuracy_neutral;
	}

	[System.Serializable]
	public class SleepConfig
	{
		public int time;
		public int hate;
		public int priority;
		[JsonName(Name = "remove_probability")]
		public float removeProbability;
	}

	[System.Serializable]
	public class VenomConfig
	{
		public float[] dmg;
		public int time;
		public int hate;
		public int priority;
	}

	[System.Serializable]
	public class ConfuseConfig
	{
		public int time;
		public int hate;
		public int priority;
		[JsonName(Name = "remove_probability")]
		public float removeProbability;
	}

	/// <summary>
	/// Unlike the sibling configs this one carries defaults, and AbnormalStateConfig's spoil fields
	/// start from them because they are created with new PoisonConfig().
	/// </summary>
	[System.Serializable]
	public class PoisonConfig
	{
		public float dmg = 0.05f;
		public int time = 20;
		public int priority = 2;
		public int hate;
	}

	[System.Serializable]
	public class ParalysisConfig
	{
		public int time;
		public int hate;
		public int priority;
		[JsonName(Name = "fail_probability")]
		public float failProbability;
	}

	[System.Serializable]
	public class BlindConfig
	{
		public int time;
		public int hate;
		public int priority;
		[JsonName(Name = "hit_factor")]
		public float hitFactor;
	}

	[System.Serializable]
	public class DelusionConfig
	{
		public int time;
		public int hate;
		public int priority;
		[JsonName(Name = "hit_factor")]
		public float hitFactor;
	}

	/// <summary>
	/// factor is the only field with a default, and the cheer fields of AbnormalStateConfig start
	/// from it.
	/// </summary>
	[System.Serializable]
	public class RegenerationConfig
	{
		public float factor = 20;
		public int time;
		public int hate;
		public int priority;
	}

	[System.Serializable]
	public class CounterConfig
	{
		/// <summary>
		/// The three counter fields of AbnormalStateConfig and their twins start from these
		/// defaults, including the six damage_rate steps.
		/// </summary>
		public	float[] damage_rate	= new float[]{ 0.1f, 0.25f, 0.5f, 1.0f, 1.5f, 2.0f };
		public	int	time			= 900;
		public	float trigger_rate	= 0.5f;
		public	int priority		= 1;
	}
	
	[System.Serializable]
	public class RandomTriggerConfig
	{
		public float[]	trigger_rates = new float[]{ 0.5f, 0.2f, 0.3f };
		public int time = 900;
		public int priority = 1;
	}

	[System.Serializable]
	public class AbnormalStateConfig
	{
		/// <summary>
		/// From death through regeneration, these fields and their _n twins have no initializer and
		/// start null. From cheer onward, each field is created with its class defaults, so it is
		/// non-null before any data is applied.
		/// </summary>
		[JsonName(Name = "d")]
		public ChangeStateConfig death;
		[JsonName(Name = "p")]
		public ChangeStateConfig petrification;
		[JsonName(Name = "s")]
		public SleepConfig sleep;
		[JsonName(Name = "ve")]
		public VenomConfig venom;
		[JsonName(Name = "c")]
		public ConfuseConfig confusion;
		[JsonName(Name = "vi")]
		public ChangeStateConfig virus;
		[JsonName(Name = "o")]
		public PoisonConfig poison;
		[JsonName(Name = "y")]
		public ParalysisConfig paralysis;
		[JsonName(Name = "r")]
		public BlindConfig blind;
		[JsonName(Name = "l")]
		public ChangeStateConfig seal;
		[JsonName(Name = "z")]
		public DelusionConfig delusion;
		[JsonName(Name = "re")]
		public RegenerationConfig regeneration;

		[JsonName(Name = "d_n")]
		public ChangeStateConfig death_neutral;
		[JsonName(Name = "p_n")]
		public ChangeStateConfig petrification_neutral;
		[JsonName(Name = "s_n")]
		public SleepConfig sleep_neutral;
		[JsonName(Name = "ve_n")]
		public VenomConfig venom_neutral;
		[JsonName(Name = "c_n")]
		public ConfuseConfig confusion_neutral;
		[JsonName(Name = "vi_n")]
		public ChangeStateConfig virus_neutral;
		[JsonName(Name = "o_n")]
		public PoisonConfig poison_neutral;
		[JsonName(Name = "y_n")]
		public ParalysisConfig paralysis_neutral;
		[JsonName(Name = "r_n")]
		public BlindConfig blind_neutral;
		[JsonName(Name = "l_n")]
		public ChangeStateConfig seal_neutral;
		[JsonName(Name = "z_n")]
		public DelusionConfig delusion_neutral;
		[JsonName(Name = "re_n")]
		public RegenerationConfig regeneration_neutral;
		[JsonName(Name = "ch")]
		public RegenerationConfig cheer = new RegenerationConfig();
		[JsonName(Name = "sp")]
		public PoisonConfig spoil = new PoisonConfig();
		[JsonName(Name = "pc")]
		public CounterConfig phyCounter = new CounterConfig();
		[JsonName(Name = "mc")]
		public CounterConfig magCounter = new CounterConfig();
		[JsonName(Name = "fc")]
		public CounterConfig fullCounter = new CounterConfig();
		[JsonName(Name = "t")]
		public RandomTriggerConfig thrift = new RandomTriggerConfig();
		/// <summary>
		/// Using CastTimeConfig here makes GetPowAt read the rate array instead of pow.
		/// </summary>
		[JsonName(Name = "ct")]
		public CastTimeConfig castTime = new CastTimeConfig();

		[JsonName(Name = "ch_n")]
		public RegenerationConfig cheer_neutral = new RegenerationConfig();
		[JsonName(Name = "sp_n")]
		public PoisonConfig spoil_neutral = new PoisonConfig();
		[JsonName(Name = "pc_n")]
		public CounterConfig phyCounter_neutral = new CounterConfig();
		[JsonName(Name = "mc_n")]
		public CounterConfig magCounter_neutral = new CounterConfig();
		[JsonName(Name = "fc_n")]
		public CounterConfig fullCounter_neutral = new CounterConfig();
		[JsonName(Name = "t_n")]
		public RandomTriggerConfig thrift_neutral = new RandomTriggerConfig();
		[JsonName(Name = "ct_n")]
		public CastTimeConfig castTime_neutral = new CastTimeConfig();
	}

	[System.Serializable]
	public class CommandIntervalConfig
	{
		public float cmd;
		public float ai;
	}

	/// <summary>
	/// whole, multi and dmg have no initializer and start null. The races, elements and
	/// elements_neutral arrays start empty, so their Length is 0 instead of them being a null
	/// reference.
	/// </summary>
	[System.Serializable]
	public class CorrectValueConfig
	{
		public float def;
		public float race;
		public float[] whole;
		public float[] multi;
		public float crt;
		public DamageCorrectValue dmg;
		public float heal;
		public float[] races = new float[0];
		public float[] elements = new float[0];
		public float[] elements_neutral = new float[0];
		[JsonName( Name = "element" )]
		public ElementResistRangeValue elementResist = new ElementResistRangeValue();
		public DualDamageCorrectValue dual = new DualDamageCorrectValue();
	}

	[System.Serializable]
	public class DamageCorrectValue
	{
		public float player;
		public float enemy;
	}

	[System.Serializable]
	public class ElementResistRangeValue
	{
		/// <summary>
		/// Backing fields start at min -2 and max 2. The property setters ignore null, so a null
		/// from the data leaves these defaults in place.
		/// </summary>
		ElementResistValue _player = new ElementResistValue();
		ElementResistValue _monster = new ElementResistValue();

		[JsonName(Name = "player")]
		public ElementResistValue Player
		{
			get{ return _player; }
			set{ if (value != null) { _player = value; } }
		}

		[JsonName(Name = "monster")]
		public ElementResistValue Monster
		{
			get{ return _monster; }
			set{ if (value != null) { _monster = value; } }
		}
	}

	[System.Serializable]
	public class DualDamageCorrectValue
	{
		public float first = 0.7f;
		public float second = 0.3f;
		[JsonName(Name = "first_attack")]
		public float firstAttack = 0.7f;
		[JsonName(Name = "second_attack")]
		public float secondAttack = 0.3f;
		public float other = 0.8f;
	}

	[System.Serializable]
	public class ElementResistValue
	{
		public float min = -2;
		public float max = 2;
	}

	[System.Serializable]
	public class Constant
	{
		/// <summary>
		/// Serialized keys are short codes; secondsWaitForMatching has no JsonName and is matched
		/// by its field name.
		/// </summary>
		[JsonName(Name = "age")]
		public StringSingleDictionary artifactGrowthExponent;
		[JsonName(Name = "rat")]
		public int recoverApTime;
		[JsonName(Name = "cto")]
		public ConvertToOrbFormula convertToOrb;
		[JsonName(Name = "n")]
		public Length nickname;
		[JsonName(Name = "c")]
		public Length comment;
		[JsonName(Name = "i")]
		public Length inheritCode;
		[JsonName(Name = "si")]
		public bool showInvite;
		[JsonName(Name = "imd")]
		public int openInviteMessageDuration = 300;
		[JsonName(Name = "cn")]
		public Length channelName;
		[JsonName(Name = "gp")]
		public int gachaPrice;
		[JsonName(Name = "gn")]
		public int maxGroupChatNum;
		[JsonName(Name = "rn")]
		public int requesting;
		[JsonName(Name = "asm")]
		public string activeSkillMovieUrl;

		public int secondsWaitForMatching = 20; // マルチマッチング待機時間
	}

	/// <summary>
	/// Each getter returns 0.5 while the IsSmokeTest preference is true and the stored value
	/// otherwise. Setters always store, so values loaded during a smoke test are kept for when the
	/// flag is cleared.
	/// </summary>
	[System.Serializable]
	public class AutoPlaySpeed
	{
		[JsonName(Name = "s")]
		public float senario
		{
			get
			{
				return Sy.SyPlayerPrefs.GetBool( "IsSmokeTest", false ) ? 0.5f : _senario;
			}
			set
			{
				_senario = value;
			}
		}
		/// <summary>
		/// Stays float.MaxValue until the s key sets it, while result and questResult start at 10
		/// and 30.
		/// </summary>
		private float _senario = float.MaxValue;

		[JsonName(Name = "r")]
		public float result
		{
			get
			{
				return Sy.SyPlayerPrefs.GetBool( "IsSmokeTest", false ) ? 0.5f : _result;
			}
			set
			{
				_result = value;
			}
		}
		private float _result = 10f;

		[JsonName(Name = "qr")]
		public float questResult
		{
			get
			{
				return Sy.SyPlayerPrefs.GetBool( "IsSmokeTest", false ) ? 0.5f : _questResult;
			}
			set
			{
				_questResult = value;
			}
		}
		private float _questResult = 30f;
	}

	[System.Serializable]
	public class Length
	{
		public int min;
		public int max;
	}

	[System.Serializable]
	public class Range
	{
		public float min = 0.2f;
		public float max = 0.35f;

		/// <summary>
		/// Linear interpolation where rate 0 gives min and rate 1 gives max. With the defaults,
		/// rate 0.5 gives 0.2 + 0.15 * 0.5 = 0.275. rate is not clamped, so values outside 0 to 1
		/// extrapolate.
		/// </summary>
		public float GetValue( float rate )
		{
			return min + ( max - min ) * rate;
		}
	}

	[System.Serializable]
	public class ConvertToOrbFormula
	{
		[JsonName(Name = "lupi_to_time")]
		public CalcFormula lupiToTime;
		[JsonName(Name = "time_to_orb")]
		public CalcFormula timeToOrb;
	}

	[System.Serializable]
	public class CalcFormula
	{
		[JsonName(Name = "g")]
		public float gradient;
		[JsonName(Name = "i")]
		public float intercept;
		[JsonName(Name = "d")]
		public float degree;
	}

	[System.Serializable]
	public class ContinueConfig
	{
		/// <summary>
		/// A time limit of 20 and a skill ID of 9999 are the values before data is applied.
		/// </summary>
		[JsonName(Name = "tl")]
		public int timeLimit = 20;
		[JsonName(Name = "si")]
		public int skillID = 9999;
	}

	[System.Serializable]
	public class PlasmaConfig
	{
		/// <summary>
		/// GetPow reads pow by index, while GetRange uses only its first two entries.
		/// </summary>
		public float[] pow = new float[] { 1.1f, 1.15f, 1.2f, 1.3f };
		public int time = 30;
		public float birth = 0.4f;

		/// <summary>
		/// Returns 1 for a negative index, a null array or an index past the end. With the four
		/// defaults, index 2 yields 1.2 and index 4 yields 1.
		/// </summary>
		public float GetPow( int index )
		{
			if ( index < 0 )						{ return 1; }
			if ( pow == null )						{ return 1; }
			if ( index >= pow.Length )				{ return 1; }

			return pow[ index ];
		}

		/// <summary>
		/// Returns 1 with no entries and the single entry unchanged when there is one. Otherwise it
		/// blends pow[0] toward pow[1] by BattleServer.Shared.Util.Random.Value, which with the
		/// defaults is 1.1 + 0.05 * Random.Value; later entries are ignored.
		/// </summary>
		public float GetRange()
		{
			if ( pow == null || pow.Length == 0 )	{ return 1; }
			if ( pow.Length == 1 )					{ return pow[ 0 ]; }

			return pow[ 0 ] + ( pow[ 1 ] - pow[ 0 ] ) * BattleServer.Shared.Util.Random.Value;
		}
	}


	/// <summary>
	/// Every field is created with defaults. hpHeal and mpHeal replace pow with the single value
	/// 0.2, so their GetRange returns 0.2. Those two and spCharge set birth to 0, and spCharge
	/// keeps the default pow.
	/// </summary>
	[System.Serializable]
	public class MultiLinkConfig
	{
		[JsonName(Name = "ch")]
		public Range charge = new Range();
		[JsonName(Name = "ap")]
		public PlasmaConfig attackPhysical = new PlasmaConfig();
		[JsonName(Name = "am")]
		public PlasmaConfig attackMagic = new PlasmaConfig();
		[JsonName(Name = "hm")]
		public PlasmaConfig healMagic = new PlasmaConfig();
		[JsonName(Name = "qc")]
		public PlasmaConfig quickCast = new PlasmaConfig();
		[JsonName(Name = "c")]
		public PlasmaConfig critical = new PlasmaConfig();
		[JsonName(Name = "sr")]
		public PlasmaConfig successRate = new PlasmaConfig();
		[JsonName(Name = "h")]
		public PlasmaConfig hate = new PlasmaConfig();
		[JsonName(Name = "hh")]
		public PlasmaConfig hpHeal = new PlasmaConfig(){ birth = 0, pow = new float[]{ 0.2f } };
		[JsonName(Name = "mh")]
		public PlasmaConfig mpHeal = new PlasmaConfig(){ birth = 0, pow = new float[]{ 0.2f } };
		[JsonName(Name = "sc")]
		public PlasmaConfig spCharge = new PlasmaConfig(){ birth = 0 };
	}

	/// <summary>
	/// Both threshold arrays start at 100, 1000 and 10000 and are bucketed by GetIndex.
	/// </summary>
	[System.Serializable]
	public class DropConfig
	{
		// ドロップ閾値
		[JsonName(Name = "lupi")]
		public int[] LupiThresholds = new int[]{ 100, 1000, 10000 };
		[JsonName(Name = "exp")]
		public int[] ExpThresholds = new int[]{ 100, 1000, 10000 };
		
		public int GetLupiIndex( int value )
		{
			return GetIndex( LupiThresholds, value );
		}
		public int GetExpIndex( int value )
		{
			return GetIndex( ExpThresholds, value );
		}
		
		/// <summary>
		/// Returns -1 for zero or negative values. Otherwise it returns the index of the first
		/// threshold the value is below, or thresholds.Length when the value reaches them all. With
		/// the defaults, 50 gives 0, 500 gives 1, 1000 gives 2 and 20000 gives 3. Thresholds are
		/// checked in array order, so they must be ascending for the buckets to form ranges.
		/// </summary>
		int GetIndex( int[] thresholds, int value )
		{
			if( value <= 0 ) { return -1; }
			
			for( int i = 0; i < thresholds.Length; ++i ) 
			{
				// The comparison is strict, so a value equal to a threshold falls into the next
				// bucket.
				if( value < thresholds[ i ] ) 
				{
					return i;
				}
			}
			
			return thresholds.Length;
		}
	}


}
