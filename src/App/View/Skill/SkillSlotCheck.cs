/*
 * Enlarges and preloads the skill motion resource slot to a size stored in player prefs.
 * LoadAllFiles is the entry point. It does nothing unless a positive count is stored. Otherwise it
 * loads the "Check" resource, keeps the SkillSlotCheck asset as the shared instance, and calls
 * LoadCacheCheck. That method first rebuilds the slot at the stored size if its current list is
 * shorter, carrying over the paths already held. It then requests the extra motion of each listed
 * view id in order until the slot's used count reaches the stored size.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Sy;
using BattleServer.Shared.UnityWrap;
using BattleServer.Shared.Util;
using static App.Global;
using App.Util;
using Sy.Util;
using BattleServer.Shared.Logic;
using App.Model.Artifact;
using App.View;
using App.View.Common;


namespace App.View.Skill
{
	//■スキルモーションキャッシュ枚数で足りない場合に参照するクラス
	//■参照するViewId一覧を参照する
	public class SkillSlotCheck : ScriptableObject
	{
		private static SkillSlotCheck instance_;
		/// <summary>
		/// View ids whose extra motions are preloaded, in priority order.
		/// </summary>
		public List<string> viewIds;

		public static SkillSlotCheck Instance { get { return instance_; } }

		/// <summary>
		/// Target slot size, persisted across sessions. A value of 0, the default, turns the whole
		/// check off.
		/// </summary>
		public static int CacheCount
		{
			get { return SyPlayerPrefs.GetInt("SkillMotionCacheCount", 0); }
			set { SyPlayerPrefs.SetInt("SkillMotionCacheCount", value); }
		}

		public static void LoadCacheCheck()
		{
			DebugWrap.LogInfoFormat("SkillMotionSlotCheck Before SkillMotion.UsedCount:{0}", SySingleton<SyResourcesSlot>.Instance.SkillMotion.UsedCount);
			// Requires both a positive target and a loaded asset, since viewIds comes from the
			// asset.
			if (CacheCount <= 0 || Instance == null)
			{
				return;
			}

			ReplaceSlot();
			var count = CacheCount - SySingleton<SyResourcesSlot>.Instance.SkillMotion.UsedCount;
			if (count <= 0)
			{
				return;
			}
			// 多めに参照させてスロット数が足りなくなった時は、loadの処理かオブジェクト側の処理を考えなければならなくなる。
			foreach (var path in Instance.viewIds)
			{
				var view = SkillObjectList.Load(path);
				// Ids whose view or view data cannot be loaded are skipped and do not count toward
				// the target.
				if (view == null || view.View == null)
				{
					continue;
				}
				var skillMotionPath = BattleServer.Shared.Util.Util.PathCombine("avatar/extramotion", view.View.Action.ExtraMotion);
				DebugWrap.LogInfoFormat("SkillMotionSlotCheck viewId:{0}, path:{1}", path, skillMotionPath);
				SySingleton<SyResourcesSlot>.Instance.SkillMotion.Request(skillMotionPath, false);
				// The remaining room is recomputed after each request, and the loop stops once the
				// used count reaches the target.
				count = CacheCount - SySingleton<SyResourcesSlot>.Instance.SkillMotion.UsedCount;
				if (count <= 0)
				{
					break;
				}
			}
			DebugWrap.LogInfoFormat("SkillMotionSlotCheck After SkillMotion.UsedCount:{0}", SySingleton<SyResourcesSlot>.Instance.SkillMotion.UsedCount);
		}

		public static IEnumerator LoadAllFiles()
		{
			if (CacheCount <= 0)
			{
				yield break;
			}

			yield return CoroutineWrapper.BeginCoroutine(
				SyResources.Load("Check", false, (handle) =>
				{
					// instance_ is set only here, so Instance stays null until this load callback
					// runs.
					instance_ = handle.GetObject<SkillSlotCheck>("SkillSlotCheck", true);
					DebugWrap.LogInfoFormat("SkillSlotCheckTest isLoaded :{0}", instance_ != null);
					LoadCacheCheck();
				}));
		}
		
		private static void ReplaceSlot()
		{
			// Names are read before the slot is replaced so they can be requested again in the new
			// one.
			var list = SySingleton<SyResourcesSlot>.Instance.SkillMotion.GetListName();
			// スロットUPしてたら処理なし
			if (list.Count >= CacheCount)
			{
				return;
			}

			// Rebuilt with capacity CacheCount. Empty names from the old list are filtered out
			// below.
			SySingleton<SyResourcesSlot>.Instance.SkillMotion = new SyResourcesSlot.Slot((uint)CacheCount, 0);
			foreach (var path in list.Where(path => !string.IsNullOrEmpty(path)))
			{
				SySingleton<SyResourcesSlot>.Instance.SkillMotion.Request(path, false);
			}
			DebugWrap.LogInfoFormat("SkillSlotCheckTest list.Count. before:{0}, after:{1}", list.Count, SySingleton<SyResourcesSlot>.Instance.SkillMotion.GetListName().Count);
		}
	}
}
