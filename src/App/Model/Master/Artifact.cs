/*
 * Defines the master data for one equippable artifact, read from JSON, along with static tables
 * that turn positions, elements, status aliases and genders into sprite names, localisation keys
 * and default model names. Most instance lookups pick a per-gender value by using the avatar
 * gender number as a string key (1 male, 2 female) into dictionaries such as model, texture, icon,
 * motion and size. The cost methods add up rows fetched from the artifact level and rarity caches.
 * Evolution follows evolve_info from artifact to artifact through the artifact cache. Atlas
 * lookups use shared static state, so SetAtlasList has to run before GetAtlas.
 */
using App.Util;
using App.View.Common;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using JsonFx;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Model.Master
{
	/// <summary>
	/// Snake_case fields take their JSON keys from their own names; the camel-case ones are bound
	/// through JsonName.
	/// </summary>
	[Serializable]
	public class Artifact : ModelBase
	{
		public const string ArtifactScriptableObjectRootPath = "Artifact/Prefab";
		public const string ArtifactIconRootPath = "Artifact/Thumbnail";
		public const int DEFAULT_LEVEL = 1;

		/// <summary>element alias => element</summary>
		public static Dictionary<string, Element> ElementIcons = new Dictionary<string, Element>
		{
			{ "fr", Element.fire },
			{ "wr", Element.water },
			{ "er", Element.earth },
			{ "nr", Element.wind },
			{ "cr", Element.cold },
			{ "tr", Element.thunder },
			{ "lr", Element.light },
			{ "dr", Element.dark },
		};

		/// <summary>
		/// Holds the same folder string as ArtifactIconRootPath, but as a mutable static field
		/// rather than a constant.
		/// </summary>
		public static string iconAtlasListPath = "Artifact/Thumbnail";

		/// <summary>status alias => status localize key</summary>
		public static Dictionary<string, string> AliasToLocalizeKey = new Dictionary<string, string>
		{
			{ "h", "h" },
			{ "m", "m" },
			{ "ap", "StatusTypeAtkPhyUp" },
			{ "am", "StatusTypeAtkMagUp" },
			{ "dp", "StatusTypeDefPhyUp" },
			{ "dm", "StatusTypeDefMagUp" },
			{ "hm", "StatusTypeHealUp" },
			{ "s", "StatusTypeSpdUp" },
			{ "ac", "StatusTypeAccuUp" },
			{ "d", "StatusTypeDodgeUp" },
			{ "c", "StatusTypeCritUp" },
			{ "rd", "StatusDetailsDeath" },
			{ "rt", "StatusTypeStone" },
			{ "rs", "StatusTypeSleep" },
			{ "ro", "StatusTypePoison" },
			{ "rc", "StatusTypeConfusion" },
			{ "ry", "StatusTypeParalysis" },
			{ "rb", "StatusTypeBlind" },
			{ "rl", "StatusTypeSeal" },
			{ "rn", "StatusTypeInterference" },
			{ "rz", "StatusTypeDelusion" },
			{ "fr", "StatusTypeResFire" },
			{ "wr", "StatusTypeResWater" },
			{ "er", "StatusTypeResEarth" },
			{ "nr", "StatusTypeResWind" },
			{ "cr", "StatusTypeResCold" },
			{ "tr", "StatusTypeResThunder" },
			{ "lr", "StatusTypeResLight" },
			{ "dr", "StatusTypeResDark" },
			{ "rp", "StatusDetailsPhy" },
			{ "rm", "StatusDetailsMag" },
		};

		/// <summary>
		/// Fallback model names keyed first by Position.ToString() and then by gender. Only body,
		/// arm, leggings and foot have entries, so a lookup for any other position throws
		/// KeyNotFoundException.
		/// </summary>
		public static Dictionary<string, Dictionary<int, string>>	DefaultModel = new Dictionary<string, Dictionary<int, string>>
		{
			{
				Position.body.ToString(),
				new Dictionary<int, string>
				{
					{ 1, "ogmtp000000" },
					{ 2, "ogftp000000" },
				}
			},
			{
				Position.arm.ToString(),
				new Dictionary<int, string>
				{
					{ 1, "ogmam000000" },
					{ 2, "ogfam000000" },
				}
			},
			{
				Position.leggings.ToString(),
				new Dictionary<int, string>
				{
					{ 1, "ogmbt000000" },
					{ 2, "ogfbt000000" },
				}
			},
			{
				Position.foot.ToString(),
				new Dictionary<int, string>
				{
					{ 1, "ogmlg000000" },
					{ 2, "ogflg000000" },
				}
			}
		};

		/// <summary>
		/// Points at the same dictionary instance as DefaultModel, so default texture lists always
		/// equal default model names, and a change made through either name shows in both.
		/// </summary>
		public static Dictionary<string, Dictionary<int, string>>	DefaultTexureList = DefaultModel;

		/// <summary>
		/// This table and the next two map gender 1 and 2 to motion names.
		/// </summary>
		public static Dictionary<int, string>	BareHandsMotion = new Dictionary<int, string>
		{
			{ 1, "oam000000kn" },
			{ 2, "oaf000000kn" },
		};

		public static Dictionary<int, string>	ScenarioMotion = new Dictionary<int, string>
		{
			{ 1, "oam000000" },
			{ 2, "oaf000000" }
		};

		public static Dictionary<int, string>	DualWeaponMotion = new Dictionary<int, string>
		{
			{ 1, "oam000000dual" },
			{ 2, "oaf000000dual" },
		};

		/// <summary>
		/// GetTypeLocalizeKey names items by this value for every position except head, body,
		/// leggings, arm and foot, and IsInBothHands tests it against the config's bothHands list.
		/// </summary>
		public enum Type
		{
			onehand_sword,	// 片手剣
			knife,			// ナイフ
			magic_knife,	// マジックナイフ
			mace,			// メイス
			whip,			// 鞭
			twohand_sword,	// 両手剣
			lance,			// 槍
			knuckle,		// 格闘武器
			rod,			// ロッド
			instrument,		// 楽器
			lute,			// リュート
			harp,			// ハープ
			light_shield,	// 軽盾
			heavy_shield,	// 重盾

			clothes,		// 服
			magic_clothes,	// スペルウィーバー専用服
			light_armor,	// 軽鎧
			heavy_armor,	// 重鎧

			face,			// 顔装備
			ring,			// 指輪
			bracelet,		// 腕輪
			waist,			// 腰装備
			special,		// 記念装備
			anima,			// アニマ
		}

		/// <summary>
		/// Used instead of Type to name head, body, leggings, arm and foot items. It also drives
		/// the knuckle file split in CreateModelName and the job exception in IsDoubleContainer.
		/// </summary>
		public enum SubType
		{
			none,			// 武器なし
			onehand_sword,	// 片手剣
			knife_overhand,	// ナイフ
			mace,			// メイス
			whip,			// 鞭
			twohand_sword,	// 両手剣
			lance,			// 槍
			knuckle,		// 格闘武器
			rod,			// ロッド
			lute,			// リュート
			harp,			// ハープ
			light_shield,	// 軽盾
			heavy_shield,	// 重盾

			clothes,		// 服
			magic_clothes,	// マジシャン系服
			magic_attacker_clothes,	// スペルウィーバー専用服
			magic_healer_clothes,	// クレリック専用服
			light_armor,	// 軽鎧
			heavy_armor,	// 重鎧

			face,			// 顔
			ring,			// 指輪
			bracelet,		// 腕輪
			waist,			// 腰
			special,		// 記念装備
			character,		// キャラクター
			monster,		// モンスター
			collabo,		// コラボ
			job,		// ジョブアニマ
		}

		/// <summary>
		/// GetExponent uses the member name as the key into the config's exponent table.
		/// </summary>
		public enum GrowthType
		{
			l, m, h, v
		}

		/// <summary>
		/// The values are 0, 1 and 2, so CanEquipByGender can cast an avatar gender int straight
		/// onto them; none means no restriction.
		/// </summary>
		public enum GenderString
		{
			none,
			male,
			female,
		}

		public enum Hair
		{
			normal,
			helmet,
			small,
			small2,
			none,
		}

		public enum ArtifactSize
		{
			none,
			s,
			m,
			l,
		}

		/// <summary>
		/// StrToPosition, DefaultModel and GetTypeLocalizeKey each handle only a subset of these
		/// members.
		/// </summary>
		public enum Position
		{
			none,
			mainweapon,
			subweapon,
			head,
			body,
			leggings,
			arm,
			foot,
			face,
			waist,
			ring,
			ring_1,
			ring_2,
			bracelet,
			bracelet_1,
			bracelet_2,
			special,
			anima,
			anima_1,
			anima_2,
			jobanima,
		}

		/// <summary>
		/// none gives an empty icon name in ElementIcon.
		/// </summary>
		public enum Element
		{
			none,
			cold,
			dark,
			light,
			earth,
			fire,
			thunder,
			water,
			wind
		}

		public int						id;
		public string					name;
		public string					female_name;
		public string					description;
		public Type						type;
		public SubType					subtype;
		public string					animatype;
		public Position					position;
		public GenderString 			gender;
		public int						autoattack_skill_id;
		[JsonName(Name = "passive_skill_ids")]
		public int[]					passiveSkillIds;
		[JsonName(Name = "active_skill_ids")]
		public int[]					activeSkillIds;
		public Element					element;
		[JsonName(Name = "job_ids")]
		public int[]					jobIds;
		/// <summary>
		/// icon, model, texture and size are read with the gender number as a string key, e.g. "2".
		/// </summary>
		public StringStringDictionary	icon;
		public StringStringDictionary	model;
		public StringStringDictionary	texture;
		public StringArtifactSizeDictionary	size;
		[JsonName(Name = "view_param")]
		public string[]					viewParam;
		public StringHairDictionary		hair;
		/// <summary>
		/// If the gender key is missing, GetMotionFileName returns null rather than an empty
		/// string.
		/// </summary>
		public StringStringDictionary	motion;
		public GrowthType				growth_type;
		/// <summary>
		/// Only the first key is read; it is parsed as the next artifact id in the evolution chain,
		/// and an empty table means no evolution.
		/// </summary>
		public String_StringStringDictionary_Dictionary	evolve_info;
		public StringSingleDictionary	buster;
		public int						rarity;
		public int						level_max;
		[JsonName(Name = "growth_params")]
		public GrowthParams				growthParams;
		public List<string>				color;
		public int						color_num;
		/// <summary>
		/// Keyed by gender string; when the whole field is null, GetPriority logs an error and
		/// returns null.
		/// </summary>
		public String_StringStringDictionary_Dictionary		priority;
		public int						cost;
		[JsonName(Name = "gacha_pay_weight")]
		public int						gachaPayWeight;
		public int						series_id;
		public int						important_flag;
		public bool						is_legend;
		[JsonName(Name = "rune_slot_num")]
		public int						runeSlotNum;
		/// <summary>
		/// Together with runeSlotNum, this decides which slot indexes IsForbiddenSlot reports.
		/// </summary>
		[JsonName(Name = "rune_stability_num")]
		public int						runeStabilityNum;
		[JsonName(Name = "rune_equipment_group_id")]
		public int						runeEquipmentGroupId;
		[JsonName(Name = "rune_lupi")]
		public int						runeLupi;
		[JsonName(Name = "rune_material_group_id")]
		public int						runeMaterialGroupId;
		[JsonName(Name = "rune_potential_group_id")]
		public int						runePotentialGroupId;
		[JsonName(Name = "artifact_synthesis_group_id")]
		public int						artifactSynthesisGroupId;
		[JsonName(Name = "transcendence_ids")]
		public int[]					transcendenceIds;
		[JsonName(Name = "is_dual")]
		public bool						isDual;
		[JsonName(Name = "open_date")]
		public string					openDate;
		[JsonName(Name = "ins_date")]
		public string					insDate;

		/// <summary>
		/// Indexes ArtifactPositionSpriteNames directly. Position.none is the only member without
		/// an entry there, so it throws KeyNotFoundException.
		/// </summary>
		public static string GetArtifactPositionSpriteName( Position position )
		{
			return ArtifactPositionSpriteNames[position];
		}

		/// <summary>照合用IconAtlasListのインスタンス</summary>
		public static IconAtlasList		iconAtlasList;

		/// <summary>装備部位と装備アイコンのスプライト名のマッピング</summary>
		public static Dictionary<Position, string>	ArtifactPositionSpriteNames = new Dictionary<Position, string>
		{
			{ Position.mainweapon, "icon_st_001" },
			{ Position.subweapon, "icon_st_006" },
			{ Position.body, "icon_st_005" },
			{ Position.head, "icon_st_007" },
			{ Position.leggings, "icon_st_002" },
			{ Position.foot, "icon_st_003" },
			{ Position.arm, "icon_st_004" },
			{ Position.waist, "icon_st_010" },
			{ Position.face, "icon_st_009" },
			{ Position.special, "icon_st_013" },
			{ Position.ring, "icon_st_011" },
			{ Position.ring_1, "icon_st_011" },
			{ Position.ring_2, "icon_st_011" },
			{ Position.bracelet, "icon_st_012" },
			{ Position.bracelet_1, "icon_st_012" },
			{ Position.bracelet_2, "icon_st_012" },
			{ Position.anima, "icon_st_021" },
			{ Position.anima_1, "icon_st_021" },
			{ Position.anima_2, "icon_st_021" },
			{ Position.jobanima, "icon_st_022" },
		};

		/// <summary>
		/// Returns true for none, ring, ring_2, bracelet, bracelet_2, special and anima. ring_1,
		/// bracelet_1, anima_1, anima_2 and every other position give false.
		/// </summary>
		public static bool			IsHidePosition( Position position )
		{
			bool	f = false;

			switch( position )
			{
			case Position.ring:
			case Position.ring_2:
			case Position.bracelet:
			case Position.bracelet_2:
			case Position.special:
			case Position.anima:
			case Position.none:
				f = true;
				break;
			default:
				break;
			}

			return f;
		}

		/// <summary>
		/// Maps each element to a fixed sprite name; none or any undefined value gives
		/// string.Empty.
		/// </summary>
		public string		ElementIcon
		{
			get
			{
				switch( element )
				{
				case Element.cold:		return "icon_element_a_02";
				case Element.dark:		return "icon_element_a_06";
				case Element.earth:		return "icon_element_a_05";
				case Element.fire:		return "icon_element_a_01";
				case Element.light:		return "icon_element_a_07";
				case Element.water:		return "icon_element_a_04";
				case Element.wind:		return "icon_element_a_08";
				case Element.thunder:	return "icon_element_a_03";
				default:				return string.Empty;
				}
			}
		}

		public bool	IsImportant
		{
			get
			{
				return important_flag != 0;
			}
		}

		/// <summary>
		/// True when evolve_info has a first key that parses to a nonzero id.
		/// </summary>
		public bool	IsEvolve
		{
			get
			{
				return GetEvolveArtifactId() != 0;
			}
		}

		/// <summary>
		/// Gender 2 prefers female_name when it is non-empty. Any other gender, or a blank
		/// female_name, falls back to name; e.g. gender 2 with female_name "" returns name.
		/// </summary>
		public string	GetNameForGender( int avaterGender )
		{
			bool	isFemale = avaterGender == 2;
			return isFemale && !string.IsNullOrEmpty( female_name ) ? female_name : name;
		}

		/// <summary>
		/// An artifact whose gender is none fits every avatar. Otherwise the int is cast to the
		/// enum, so 1 matches only male and 2 only female.
		/// </summary>
		public bool	CanEquipByGender( int avaterGender )
		{
			return gender == GenderString.none || gender == (GenderString)avaterGender;
		}

		/// <summary>
		/// An empty size table or a missing gender key gives ArtifactSize.none.
		/// </summary>
		public ArtifactSize	GetSizeByGender( int avaterGender )
		{
			if( size.Count > 0 && size.ContainsKey( avaterGender.ToString() ) )
				return size[avaterGender.ToString()];
			else
				return ArtifactSize.none;
		}

		/// <summary>
		/// Reads the client config singleton on each call and checks whether type appears in its
		/// bothHands array.
		/// </summary>
		public bool		IsInBothHands
		{
			get
			{
				return Array.IndexOf( SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.artifactConfig.bothHands, type ) >= 0;
			}
		}

		/// <summary>
		/// True only for ring, bracelet, and anima whose subtype is not job. Numbered variants such
		/// as ring_1 return false.
		/// </summary>
		public bool		IsDoubleContainer
		{
			get
			{
				if( position == Position.bracelet )
				{
					return true;
				}
				else if( position == Position.ring )
				{
					return true;
				}
				else if( position == Position.anima && subtype != SubType.job )
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Looks up the series cache by series_id on every access, with no local caching.
		/// </summary>
		public ArtifactSeries		Series
		{
				get
				{
					return MasterCacher<ArtifactSeriesCacher, ArtifactSeries>.Instance().FindFromID( series_id );
				}
		}

		private static Dictionary<string, int> dal;

		#region 進化関連
		/// <summary>
		/// Returns the first key of evolve_info parsed with int.Parse, which throws on a
		/// non-numeric key; an empty table gives 0. evolve_info must be non-null.
		/// </summary>
		public int		GetEvolveArtifactId()
		{
			foreach ( string key in evolve_info.Keys )
			{
				return int.Parse( key );
			}
			return 0;
		}

		/// <summary>
		/// Walks the chain through the artifact cache until it reaches an artifact with no evolve
		/// id, then returns that artifact's rarity. For example, A evolves to B and B to C, and C
		/// has an empty evolve_info: the result is C.rarity. An artifact that does not evolve
		/// returns its own rarity. Every id in the chain must resolve in the cache.
		/// </summary>
		public int		MaxEvolveRarity
		{
			get
			{
				var	progenitor = this;

				while ( progenitor.IsEvolve )
				{
					progenitor = MasterCacher<ArtifactCacher, Artifact>.Instance().FindFromID( progenitor.GetEvolveArtifactId() );
				}
				return progenitor.rarity;
			}
		}
		#endregion

		/// <summary>
		/// subweapon and head use the half-rotation state, leggings the second half-rotation
		/// variant, and every other position the full rotation.
		/// </summary>
		public string		AnimationStateName
		{
			get
			{
				string	stateName = "GetItemRotation";
				switch( this.position )
				{
				case Position.subweapon:
				case Position.head:
					stateName = "GetItemHalfRotation";
					break;
				case Position.leggings:
					stateName = "GetItemHalfRotation2";
					break;
				default:
					break;
				}
				return stateName;
			}
		}

		/// <summary>
		/// True for indexes from runeStabilityNum up to runeSlotNum - 1. With 5 slots and stability
		/// 3: index 2 gives 3 &lt; 3, false; index 3 gives 3 &lt; 4 and 5 &gt; 3, true; index 5
		/// fails 5 &gt; 5, false.
		/// </summary>
		public bool		IsForbiddenSlot( int index )
		{
			return this.runeStabilityNum < index + 1 && this.runeSlotNum > index;
		}

		#region リソース読み込みメソッド
		/// <summary>
		/// Reads the model table; the position argument only matters for knuckles.
		/// </summary>
		public string GetModelFileName( int gender, string position = "" )
		{
			return CreateModelName( this.subtype, this.model, gender, position );
		}

		/// <summary>
		/// Takes the name from the texture table, not from model. So for the same gender it matches
		/// GetScriptableObjectName and GetTextureListFileName, with the root folder prepended.
		/// </summary>
		public string GetScriptableObjectPath( int gender, string position = "" )
		{
			string fileName = CreateScriptableObjectName( this.texture, gender );
			return BattleServer.Shared.Util.Util.PathCombine( ArtifactScriptableObjectRootPath, fileName );
		}

		public string GetScriptableObjectName( int gender, string position = "" )
		{
			return CreateScriptableObjectName( this.texture, gender );
		}

		public string GetTextureListFileName( int gender, string position = "" )
		{
			return CreateTextureListName( this.texture, gender );
		}

		/// <summary>
		/// Returns the fixed root folder whatever the gender.
		/// </summary>
		public string GetIconPath( int gender )
		{
			return ArtifactIconRootPath;
		}

		/// <summary>
		/// A missing gender key gives string.Empty.
		/// </summary>
		public string GetIconName( int gender )
		{
			return CreateIconPath( this.icon, gender);
		}

		/// <summary>
		/// Stores one static atlas list shared by every Artifact.
		/// </summary>
		public static void	SetAtlasList(IconAtlasList atlas)
		{
			iconAtlasList = atlas;
		}

		/// <summary>
		/// Delegates to the shared static list; until SetAtlasList runs, iconAtlasList is null and
		/// the call throws NullReferenceException.
		/// </summary>
		public UIAtlas	GetAtlas( string name )
		{
			return iconAtlasList.GetAtlas( name );
		}

		public string GetMotionFileName( int gender )
		{
			if( !this.motion.ContainsKey( gender.ToString() ) )
			{
				return null;
			}
			return this.motion[gender.ToString()];
		}

		public ScriptableDictionary<string, string>		GetPriority( int gender )
		{
			if( this.priority == null )
			{
				DebugWrap.LogError( "Priorityが不正です。id=" + this.id + " [" + GetNameForGender( gender ) + "]" );
				return null;
			}

			return this.priority[gender.ToString()];
		}

		/// <summary>
		/// Recognises eleven strings, with "leggins" mapping to Position.leggings. Any other
		/// string, e.g. "leggings" or "special", throws an Exception.
		/// </summary>
		public static Position	StrToPosition( string str )
		{
			switch( str )
			{
			case "mainweapon":
				return Position.mainweapon;
			case "subweapon":
				return Position.subweapon;
			case "head":
				return Position.head;
			case "arm":
				return Position.arm;
			case "body":
				return Position.body;
			case "waist":
				return Position.waist;
			case "leggins":
				return Position.leggings;
			case "foot":
				return Position.foot;
			case "face":
				return Position.face;
			case "ring":
				return Position.ring;
			case "bracelet":
				return Position.bracelet;
			default:
				throw new Exception( "position not found:" + str );
			}
		}

		/// <summary>
		/// This helper and the next three read one table, since DefaultTexureList is DefaultModel.
		/// For ("body", 2) each returns the same name, and the object path only adds the root
		/// folder.
		/// </summary>
		public static string	GetDefaultModelFileName( string position, int gender )
		{
			return DefaultModel[position][gender];
		}

		public static string	GetDefaultScriptableObjectPath( string position, int gender)
		{
			string fileName = DefaultModel[position][gender];
			return BattleServer.Shared.Util.Util.PathCombine( ArtifactScriptableObjectRootPath, fileName );
		}

		public static string	GetDefaultTextureListFileName( string position, int gender )
		{
			return DefaultTexureList[position][gender];
		}

		public static string	GetDefaultScriptableObjectName( string position, int gender )
		{
			return DefaultModel[position][gender];
		}

		/// <summary>
		/// Starts from the gender entry, or string.Empty when that key is missing, before the
		/// knuckle rule.
		/// </summary>
		private static string	CreateModelName( SubType subtype, ScriptableDictionary<string, string> dic, int gender, string position = "" )
		{
			var	modelName = string.Empty;
			if( dic.ContainsKey( gender.ToString() ) )
			{
				modelName = dic[gender.ToString()];
			}

			// 30013 ナックルなら左右でファイル名を分ける
			if( subtype == SubType.knuckle )
			{
				// Anything other than "mainweapon", including the empty default, selects "l". Even
				// with no model entry, the result is "_l" or "_r"; e.g. model {"1":"x"}, gender 1,
				// "subweapon" gives "x_l".
				var	posfix = ( position == Position.mainweapon.ToString() ) ? "r" : "l";
				return string.Format( "{0}_{1}", modelName, posfix );
			}

			return modelName;
		}

		/// <summary>
		/// This helper and the two below share one rule: return the value for the gender string, or
		/// string.Empty when the key is absent.
		/// </summary>
		private static string	CreateIconPath( ScriptableDictionary<string, string> dic, int gender )
		{
			var	iconPath = string.Empty;
			if( dic.ContainsKey( gender.ToString() ) )
			{
				iconPath = dic[gender.ToString()];
			}

			return iconPath;
		}

		private static string	CreateTextureListName( ScriptableDictionary<string, string> dic, int gender )
		{
			string textureListName = string.Empty;
			if( dic.ContainsKey( gender.ToString() ) )
			{
				textureListName = dic[gender.ToString()];
			}

			return textureListName;
		}

		private static string	CreateScriptableObjectName( ScriptableDictionary<string, string> dic, int gender )
		{
			string scriptableObjectName = string.Empty;
			if( dic.ContainsKey( gender.ToString() ) )
			{
				scriptableObjectName = dic[gender.ToString()];
			}

			return scriptableObjectName;
		}
		#endregion

		/// <summary>
		/// 成長タイプの指数
		/// 現在：l, m, h, vを指数として使っている
		/// </summary>
		/// <returns></returns>
		public float	GetExponent()
		{
			// The growth_type member name (l, m, h or v) is the key into the config's
			// artifactGrowthExponent table.
			return SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.constant.artifactGrowthExponent[growth_type.ToString()];
		}

		#region ルピ
		/// <summary>
		/// 売却ルピ計算
		/// </summary>
		/// <returns></returns>
		public static int GetSellLupi( int level, int rarity )
		{
			// Adds the level row's lupi_sell to the rarity row's; e.g. 100 from the level plus 50
			// from the rarity gives 150.
			var	master_level	= MasterCacher<ArtifactLevelCacher, ArtifactLevel>.Instance().Find( level );
			var	master_rarity	= MasterCacher<ArtifactRarityCacher, ArtifactRarity>.Instance().Find( rarity );
			return master_level.lupi_sell + master_rarity.lupi_sell;
		}

		public static int GetEnhanceLupi( int levelFrom, int levelTo )
		{
			// The range is inclusive: 3 to 5 sums lupi_enhance for levels 3, 4 and 5, and a
			// levelFrom greater than levelTo gives 0.
			var lupi = 0;

			for( var level = levelFrom; level <= levelTo; level++ )
			{
				var	master_level	= MasterCacher<ArtifactLevelCacher, ArtifactLevel>.Instance().Find( level );
				lupi += master_level.lupi_enhance;
			}

			return lupi;
		}

		public static int GetEvolveLupi( int rarityFrom, int rarityTo )
		{
			// The same inclusive summing over rarity rows, using lupi_evolve.
			int lupi = 0;

			for (int rarity = rarityFrom; rarity <= rarityTo; rarity++)
			{
				var	master_rarity	= MasterCacher<ArtifactRarityCacher, ArtifactRarity>.Instance().Find( rarity );
				lupi += master_rarity.lupi_evolve;
			}

			return lupi;
		}

		public static int GetSynthesizeLupi( int level, int rarity )
		{
			// Synthesis, evolve-synthesis and transcendence costs follow the sell pattern: one
			// level row plus one rarity row, each read from its own column.
			var	master_level	= MasterCacher<ArtifactLevelCacher, ArtifactLevel>.Instance().Find( level );
			var	master_rarity	= MasterCacher<ArtifactRarityCacher, ArtifactRarity>.Instance().Find( rarity );
			return master_level.lupi_synthesis + master_rarity.lupi_synthesis;
		}

		public static int GetEvolveSynthesizeLupi( int level, int rarity )
		{
			var	master_level	= MasterCacher<ArtifactLevelCacher, ArtifactLevel>.Instance().Find( level );
			var	master_rarity	= MasterCacher<ArtifactRarityCacher, ArtifactRarity>.Instance().Find( rarity );
			return master_level.lupi_evolve_synthesis + master_rarity.lupi_evolve_synthesis;
		}

		public static int GetTranscendenceLupi( int level, int rarity )
		{
			var	master_level	= MasterCacher<ArtifactLevelCacher, ArtifactLevel>.Instance().Find( level );
			var	master_rarity	= MasterCacher<ArtifactRarityCacher, ArtifactRarity>.Instance().Find( rarity );
			return master_level.lupi_transcendence + master_rarity.lupi_transcendence;
		}
		#endregion

		#region JobAnima
		public bool	CanEquipByJobId( int jobId )
		{
			// An empty jobIds array allows no job; otherwise the job id has to appear in it.
			if( this.jobIds.Length == 0 )
			{
				return false;
			}

			return Array.FindIndex( this.jobIds, a => a == jobId ) != -1;
		}
		#endregion

		#region Localize
		/// <summary>
		/// 装備タイプ名のLocalizeキーを取得
		/// </summary>
		/// <returns></returns>
		public string	GetTypeLocalizeKey()
		{
			return GetTypeLocalizeKey( this.type, this.subtype, this.position );
		}

		/// <summary>
		/// Head, body, leggings, arm and foot use the SubType name; other positions use the Type
		/// name. E.g. body with heavy_armor gives "artifact_type_heavy_armor", and mainweapon with
		/// lance gives "artifact_type_lance".
		/// </summary>
		public static string	GetTypeLocalizeKey( Type type, SubType subtype, Position position )
		{
			var	typeString = string.Empty;
			switch( position )
			{
			case Position.head:
			case Position.body:
			case Position.leggings:
			case Position.arm:
			case Position.foot:
				typeString = Enum.GetName( typeof( SubType ), subtype );
				break;
			default:
				typeString = Enum.GetName( typeof( Type ), type );
				break;
			}

			return "artifact_type_" + typeString;
		}

		/// <summary>
		/// 属性名のLocalizeキーを取得
		/// </summary>
		/// <returns></returns>
		public string	GetElementLocalizeKey()
		{
			// E.g. Element.fire gives "element_fire" and none gives "element_none".
			return "element_" + Enum.GetName( typeof( Element ), this.element );
		}
		#endregion

		#region Serialization class
		/// <summary>
		/// These closed subclasses of the generic ScriptableDictionary give the size and hair
		/// fields a non-generic serialisable type.
		/// </summary>
		[Serializable]
		public class StringArtifactSizeDictionary : ScriptableDictionary<string, ArtifactSize>
		{
		}

		[Serializable]
		public class StringHairDictionary : ScriptableDictionary<string, Hair>
		{
		}
		#endregion
	}
}
