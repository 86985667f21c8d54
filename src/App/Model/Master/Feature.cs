/*
 * Models feature entries (gacha, events, campaigns) from master data, together with their detail
 * and friend-cap payloads. Feature combines the session window with display data. openDate formats
 * sessionFrom and sessionTo, and RemainTimeSpan measures against a caller-supplied clock.
 * GetEpEffectIndex maps an event point value onto the epThresholds bar so that the matching
 * epEffects entry can be picked. FeatureList groups the feature and boost arrays.
 */
using System;
using System.Collections.Generic;
using JsonFx;
using UnityEngine;
using App.View.Common;
using App.Util;

namespace App.Model.Master
{
	/// <summary>
	/// フィーチャー一覧
	/// </summary>
	public class FeatureList
	{
		public Feature[] features;
		public Boost[] boosts;
	}

	/// <summary>
	/// フレンド上限アップ
	/// </summary>
	public class FriendMaxUp
	{
		public int ep;
		public int previous;
		public int now;
	}

	/// <summary>
	/// フィーチャー詳細情報
	/// </summary>
	public class FeatureInfo
	{
		[JsonName("scenario_id")]
		public string scenarioId;							// シナリオID
		[JsonName("friend_up")]
		public Model.Friend.Profile[] friendUp;				// フレンド上限アップ対象のモンスター一覧
		[JsonName("friend_max_up")]
		public FriendMaxUp friendMaxUp;						// フレンド上限
		public int ep;										// EP目標値
		[JsonName("ep_name")]
		public string epName;								// モーダルの見出し文字列
		[JsonName("ep_reward")]
		public Dictionary<string, BonusContent> epReward;	// [key] で囲まれた部分を置き換える文字列
	}

	/// <summary>
	/// フィーチャーマスター
	/// </summary>
	public class Feature : ModelBase
	{
		public const string TYPE_GACHA = "gacha";
		public const string TYPE_EVENT = "event";
		public const string TYPE_CAMPAIGN = "campaign";
		
		public const string SubTypeRetrieval = "retrieval";
		public const string SubTypeBuster = "buster";
		public const string SubTypeMaze = "maze";
		public const string SubTypeCollaboration = "collaboration";

		protected const string ResourceRoot = "Item";
		protected const string EventPointPrefix = "ep_{0}";

		public int id;
		public DateTime from;
		public DateTime to;
		/// <summary>
		/// from/to and sessionFrom/sessionTo are distinct windows; openDate and RemainTimeSpan use
		/// only the session pair.
		/// </summary>
		[JsonName("session_from")]
		public DateTime sessionFrom;
		[JsonName("session_to")]
		public DateTime sessionTo;

		public string type;							// ガチャ or イベント or キャンペーン
		public string sub_type;						// 通常・再入・探索 or 通常 or 通常
		public string title;
		public string description;

		[JsonName("ep_name")]
		public string epName;						// ポイント名
		[JsonName("ep_image")]
		public string epImage;						// ポイントバー画像のファイル名
		[JsonName("ep_thresholds")]
		public int[] epThresholds;					// ポイントバー上の境界部分
		[JsonName("ep_effects")]
		public string[] epEffects;					// ポイントバーに付与する文字列

		[JsonName("banner_image")]
		public string bannerImage;					// バナー画像のファイル名
		[JsonName("banner_url")]
		public string bannerUrl;					// バナーのリンク先

		[JsonName("ticket_image")]
		public string ticketImage;					// 関連アイテム画像

		[JsonName("stage_id")]
		public int stageId;							// 関連クエストID

		public Dictionary<string, DateTime> tickers;// ピックアップの開始・終了日

		/// <summary>
		/// 関連アイテム名
		/// </summary>
		public string ticketName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// フィーチャー期間表示文字列 
		/// </summary>
		public string openDate
		{
			// Formats both session ends as month/day and 24-hour time. For example, March 5 09:00
			// to March 12 23:59 gives "3/5 09:00〜3/12 23:59". The "/" follows the current
			// culture's date separator.
			get { return sessionFrom.ToString("M/d HH:mm") + "〜" + sessionTo.ToString("M/d HH:mm"); }
		}

		/// <summary>
		/// フィーチャー終了までの残り時間を取得する 
		/// </summary>
		public TimeSpan RemainTimeSpan(DateTime datetimeNow)
		{
			// The result is negative once datetimeNow passes sessionTo. Because the caller
			// supplies the clock, it must use the same time basis as the deserialized dates.
			return sessionTo - datetimeNow;
		}

		/// <summary>
		/// 指定の値に該当する epEffects のインデックスを返す 
		/// </summary>
		public int GetEpEffectIndex(int value)
		{
			// Non-positive values return -1. Otherwise the first threshold greater than value
			// wins, and values at or above every threshold return Length. With thresholds {100,
			// 300}, 50 gives 0, 150 gives 1 and 300 gives 2. The bands only line up if the
			// thresholds ascend, and epThresholds must be non-null for positive values.
			if (value <= 0) return -1;
			for (var i=0; i < epThresholds.Length; i++)
			{
				if (value < epThresholds[i])
				{
					return i;
				}
			}

			return epThresholds.Length;
		}

		/// <summary>
		/// イベント表示アイコン 
		/// </summary>
		[JsonName("event_icon")]
		public string EventIcon;

		/// <summary>
		/// アイコン画像種類 
		/// </summary>
		[JsonName("icon_type")]
		public string IconType;

		/// <summary>
		/// [仮] 迷宮イベントか
		/// </summary>
		/// <returns></returns>
		public bool isMazeEvent { get { return sub_type == SubTypeMaze; } }

		/// <summary>
		/// イベント種別とアイコン名の対応表
		/// </summary>
		private static Dictionary<string, string> eventTypeDictionary = new Dictionary<string, string>()
		{
			{ "buster", "oimsn00002" },
			{ "mini", "oimsn00005" },
			{ "retrieval", "oimsn00006" },
			{ "dungeon", "oimsn00007" },
			{ "maze", "oimsn00008" },
			{ "collaboration", "icon_my_collabo_01" },
		};

		/// <summary>
		/// Resolves the point bar image's atlas through the static Item.iconAtlasList, which must
		/// already be set.
		/// </summary>
		public UIAtlas GetEpAtlas()
		{
			return Item.iconAtlasList.GetAtlas(epImage);
		}
	}
}
