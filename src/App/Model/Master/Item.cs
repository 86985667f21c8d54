/*
 * Defines the item and mission-transition item master models and the shared icon atlas lookup.
 * Item.iconAtlasList is a static list set via SetAtlasList. Both GetAtlas methods here, and other
 * master models that read Item.iconAtlasList, depend on it being set first. Item derives its flags
 * from raw fields: important_flag, the Type enum and exchangeType.
 */
using System;
using JsonFx;
using UnityEngine;
using App.Util;
using App.View.Common;

namespace App.Model.Master
{
	/// <summary>
	/// アイテムモデルクラス
	/// </summary>
	[Serializable]
	public class Item : ModelBase
	{
		public static IconAtlasList iconAtlasList;
		public int id;
		public string name;
		[JsonName("resource_id")]
		public string resourceId;
		public Type type;
		public int stage_id;
		[JsonName("itembox_flag")]
		public int itemboxFlag;
		public int important_flag;
		public int lupi_sell;
		public string description;
		[JsonName("open_date")]
		public string openDateString;
		[JsonName("exchange_type")]
		public string exchangeType;
		[JsonName("exchange_id")]
		public int exchangeId;
		[JsonName("exchange_cnt")]
		public int exchangeCnt;
		public string color_code;
		public int skill_id;
		public int feature_id;
		public int max_quest_num;
		public int quantity;
		public int price;

		public enum Type
		{
			quest,
			expansion_item,
			expansion_artifact,
			expansion_rune,
			evolve,
			ap_recovery,
			sp_reset,
			revive,
			colorant,
			salon,
			pose,
			guild,
			material,
		}

		/// <summary>
		/// iconPath is static and writable, so GetResourcePath returns its current value, while
		/// MissionItem returns the literal "Item".
		/// </summary>
		public static string iconPath = "Item";
		public static string iconAtlasListPath = "Item";

		// 重要フラグ
		public bool IsImportant{get{ return important_flag != 0; }}

		/// <summary>
		/// Parses openDateString on each access. DateTime.Parse throws on null or unparseable text,
		/// so read this only when the date is present.
		/// </summary>
		public DateTime open_date {
			get{
				return DateTime.Parse(openDateString);
			}
		}

		/// <summary>
		/// カラーコード→Color
		/// </summary>
		public Color color
		{
			get{ return UnityUtil.ConvertToColor(color_code); }
		}

		/// <summary>
		/// クエストを使用できるアイテムかどうか
		/// </summary>
		public bool CanUseQuest
		{
			get{ return type == Type.quest; }
		}

		/// <summary>
		/// このアイテムが拡張アイテムかどうかを判定する
		/// アイテムメニュー[強化アイテム]
		/// </summary>
		public bool isExpansionItem
		{
			get
			{
				// True only for the three expansion_* types; evolve and material items are not
				// counted.
				return type == Type.expansion_artifact ||
						type == Type.expansion_item ||
						type == Type.expansion_rune;
			}
		}

		/// <summary>
		/// 交換用アイテムかどうかを判定する
		/// </summary>
		public bool isItemExchange
		{
			// This is a case-sensitive exact match on "item", and a null exchangeType gives false.
			get{ return exchangeType == "item"; }
		}

		/// <summary>
		/// アイコン画像のリソースパスを返却する
		/// </summary>
		public string GetResourcePath()
		{
			return iconPath;
		}

		/// <summary>
		/// アイコン画像のファイル名を返却する
		/// </summary>
		public string GetResourceFileName()
		{
			return resourceId;
		}

		public static void SetAtlasList(IconAtlasList atlas)
		{
			iconAtlasList = atlas;
		}

		/// <summary>
		/// このアイテムのリソースに対応するUIAtlasオブジェクトを返却する
		/// </summary>
		public UIAtlas GetAtlas(string name = null)
		{
			// A null or empty name falls back to this item's resourceId, so GetAtlas() and
			// GetAtlas("") behave the same.
			if(string.IsNullOrEmpty(name))
			{
				name = GetResourceFileName();
			}
			return iconAtlasList.GetAtlas(name);
		}
	}

	/// <summary>
	/// ミッション遷移アイテム
	/// </summary>
	[Serializable]
	public class MissionItem : ModelBase
	{
		public int id;
		public string name;
		public string type;
		public int stage_id;
		public string resource_id;

		public string GetResourcePath()
		{
			return "Item";
		}

		public string GetResourceFileName()
		{
			return resource_id;
		}

		public UIAtlas GetAtlas()
		{
			return Item.iconAtlasList.GetAtlas(GetResourceFileName());
		}
	}
}
