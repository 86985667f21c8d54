/*
 * Records each world's latest grade and keeps the list as JSON in player preferences under one
 * key. SaveToPlayerPref builds the list with CreateList, writes it and saves it.
 * ListFromPlayerPref reads it back and returns null when nothing usable decodes.
 */
using System;
using System.Collections.Generic;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using JsonFx;
using Sy;
using UnityEngine;

namespace App.Model.Quest
{
	/// <summary>
	/// ワールド最新クリアグレード情報モデル
	/// </summary>
	public class WorldGrade : ModelBase
	{
		public const int GRADE_NORMAL = 1;
		public const int GRADE_HARD = 2;
		public const int GRADE_EXPERT = 3;

		private const string PLAYER_PREF_KEY = "GradeDictionary";

		public int world_id;							// ワールドID
		public App.Model.Master.StageGradeType grade;				// ステージグレード

		/// <summary>
		/// 最新クリアグレードのリストを生成する
		/// </summary>
		public static List<WorldGrade> CreateList(World[] worlds)
		{
			var list = new List<World>(worlds);

			// Maps each world to one entry in the same order. The grade comes from LatestGrade,
			// which is the world's area group count.
			var result = list.ConvertAll(new Converter <World, WorldGrade> (
				w => new WorldGrade()
				{
					world_id = w.world_id,
					grade = w.LatestGrade
				}));

			return result;
		}

		/// <summary>
		/// プレイヤープリファレンスから<see cref="WorldGrade">最新クリアグレード</see>のリストを生成する
		/// </summary>
		public static List<WorldGrade> ListFromPlayerPref()
		{
			//取得
			String json = Sy.SyPlayerPrefs.GetString(PLAYER_PREF_KEY, string.Empty);

			// The caller gets null both when the stored JSON decodes to null and when decoding
			// throws. The exception is only logged and not rethrown.
			try
			{
				//JSON文字列から、モデルを生成する
				WorldGrade[] grades = BattleServer.Shared.Util.JsonSerializer.Deserialize<WorldGrade[]>(json);

				return grades == null ? null : new List<WorldGrade>(grades);
			}
			catch (Exception ex)
			{
				//デシリアライズ失敗
				DebugWrap.LogError(ex);
			}

			return null;
		}

		/// <summary>
		/// <see cref="World">ワールド</see>情報からグレードモデルを生成して
		/// プレイヤープリファレンスに保存する
		/// </summary>
		public static void SaveToPlayerPref(World[] worlds)
		{
			List<WorldGrade> gradeList = CreateList(worlds);
			String json = JsonFx.JsonWriter.Serialize(gradeList);
			Sy.SyPlayerPrefs.SetString(PLAYER_PREF_KEY, json);
			Sy.SyPlayerPrefs.Save();
		}
	}
}
