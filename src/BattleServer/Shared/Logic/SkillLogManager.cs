/*
 * Appends key and value entries to a skill log list that the caller supplies, either as plain
 * entries or flagged as summaries, and only while the shared IsDebug switch is on.
 */
using System.Collections.Generic;
using App.Model.Master;
using BattleServer.Shared.Model;
using BattleServer.Shared.UnityWrap;

namespace BattleServer.Shared.Logic
{
	/// <summary>
	/// SkillLog.を管理する静的クラス
	/// </summary>
	public static class SkillLogManager
	{
		// trueのとき、デバッグログを記録する
		public static bool IsDebug = false;
		
		/// <summary>
		/// スキルログを追加
		/// </summary>
		/// <param name="list">スキルログを入れるリスト</param>
		/// <param name="key">スキルログに記載するキー</param>
		/// <param name="values">スキルログに記載する値</param>
		public static void Write(List<SkillLogContents> list, string key, params object[] values)
		{
			// With debugging off or no list, the call returns without doing anything, so callers
			// can log without checking IsDebug first.
			if (!IsDebug || list == null)
				return;

			var newContents = new SkillLogContents
							  {
								  Key = key,
								  Contents = values
							  };
			list.Add(newContents);
		}
		
		/// <summary>
		/// サマリーログを追加
		/// </summary>
		/// <param name="list">スキルログを入れるリスト</param>
		/// <param name="key">スキルログに記載するキー</param>
		/// <param name="values">スキルログに記載する値</param>
		public static void WriteSummary(List<SkillLogContents> list, string key, params object[] values)
		{
			if (!IsDebug || list == null)
				return;
			
			// Same gate as Write; the only difference is that IsSummary is set to true on the new
			// entry.
			var newContents = new SkillLogContents
			{
				Key = key,
				Contents = values,
				IsSummary = true
			};
			list.Add(newContents);
		}
	}
}
