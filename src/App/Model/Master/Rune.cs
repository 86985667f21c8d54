/*
 * Models rune master data together with the rune material and potential rows. Rune exposes sprite
 * names for slots and rank bases and looks up its skill through SkillCacher. All runes share one
 * static atlas, which SetAtlasList picks from the icon atlas list under the "Rune" name. Filter
 * groups stat keys into the Basic, Barrier, Resist, Extra and Unknown categories.
 */
using System;
using System.Collections.Generic;
using App.Util;
using BattleServer.Shared.Logic;
using JsonFx;
using App.View.Common;

namespace App.Model.Master
{
	/// <summary>
	/// ルーンマスターモデルクラス
	/// </summary>
	[Serializable]
	public class Rune : ModelBase
	{
		// ルーンスロットのスプライト名
		public const string EmptySlotSprite = "btn_hole_003";
		public const string TabooSlotSprite = "btn_hole_002";
		public const int MaxSlotNum = 5;
		public const string IconAtlasListPath = "Rune";

		public int id;
		public string name;
		public string type;
		public int rank;
		public int lupi_sell;
		public int lupi_equip;
		[JsonName("skill_id")]
		public int skillId;
		[JsonName("failed_rune_id")]
		public int failedRuneId;
		[JsonName("resource_id")]
		public string resourceId;
		[JsonName("rune_unknown_group_id")]
		public int runeUnknownGroupId;
		/// <summary>
		/// Static and null until SetAtlasList runs, and shared by every rune.
		/// </summary>
		public static UIAtlas Atlas;		

		/// <summary>
		/// ルーンのフィルタリング、並べ替えなどに対する追加情報
		/// </summary>
		public static Dictionary<string, string[]> Filter = new Dictionary<string, string[]>(){
		    {"Basic",  new [] {
							// 通常
							"hp",
							"mp",
							"atk_p",
							"atk_m",
							"aid_m",
							"def_p",
							"def_m",
							"speed",
							"dodge",
							"accuracy",
							"critical"
						}
					},
		    {"Barrier", new [] {
							// バリア
							"poison",
							"blind",
							"stun",
							"sleep",
							"delusion",
							"paralysis",
							"seal",
							"confusion",
							"stone",
							"death",
						}
					},
		    {"Resist", new [] {
							// 属性
							"fire",
							"water",
							"earth",
							"wind",
							"cold",
							"thunder",
							"light",
							"dark",
							"phy",
							"mag"
						}
					},
		    {"Extra", new [] {
							// 追加
							"hpheal",
							"mpheal",
							"exp",
							"lupi",
							"cast",
							"mpzero",
							"buff_speed",
							"buff_dodge",
							"drop_normal",
							"drop_rare"
						}
					},
		    {"Unknown",  new [] {
							"unknown",
						}
					}
		};

		public Skill Skill {
			get{
				// Looks up the skill on each access rather than caching it on the rune.
				return SkillCacher.Instance().FindMasterFromID(skillId);
			}
		}
		public string BaseSprite {
			get{
				// Ranks 1 to 5 map to "rune_base_01" through "rune_base_05"; any other rank,
				// including 0, gives an empty string.
				switch(rank){
				case 1:
					return "rune_base_01";
				case 2:
					return "rune_base_02";
				case 3:
					return "rune_base_03";
				case 4:
					return "rune_base_04";
				case 5:
					return "rune_base_05";
				default:
					return string.Empty;
				}
			}
		}
		public string IconSprite {
			get{
				return resourceId;
			}
		}

		public static void SetAtlasList(IconAtlasList atlas)
		{
			// Unlike Item.SetAtlasList, this keeps one atlas picked by name, not the whole list.
			Atlas = atlas.GetAtlasByAtlasName(IconAtlasListPath);
		}
	}

	/// <summary>
	/// ルーン・マテリアルステータスモデルクラス
	/// </summary>
	[Serializable]
	public class RuneMaterialStatus : ModelBase
	{
		[JsonName("item_id")]
		public int itemId;
		public int quantity;
	}

	/// <summary>
	/// ルーン・ポテンシャルパラメータステータスモデルクラス
	/// </summary>
	[Serializable]
	public class RunePotentialStatus : ModelBase
	{
		[JsonName("rune_id")]
		public int runeId;
		[JsonName("weight_min")]
		public int weightMin;
		[JsonName("weight_max")]
		public int weightMax;
	}
}
