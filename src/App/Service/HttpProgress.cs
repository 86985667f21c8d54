/*
 * Keeps tutorial progress as a map from progress id to a completed flag. The map is replaced from
 * response metadata by HttpClient.OnSuccess, updated locally by CompleteProgress, and sent back
 * with each request as the list of completed ids.
 */
using System.Collections.Generic;
using System.Linq;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using UnityEngine;

namespace App.Service
{
	// Progress API 簡易化
	public static class HttpProgress
	{
		// 進捗ID: the first step of the tutorial is creating the player.
		public static class ProgressName { public const int PLAYER_CREATE = 1; }

		private static Dictionary<int, bool> dictProgressId = new Dictionary<int, bool>();

		public static void InitProgressIds()
		{
			dictProgressId.Clear();
		}

		public static void SetProgressIds(Dictionary<int, bool> progressIds)
		{
			// Keeps the caller's dictionary itself, so later CompleteProgress calls write into
			// that same object.
			HttpProgress.dictProgressId = progressIds;
		}

		public static void CompleteProgress(int progressId)
		{
			// Adds the id if it is absent instead of throwing.
			HttpProgress.dictProgressId[progressId] = true;
		}

		public static bool HasProgress(int progressId)
		{
			return HttpProgress.dictProgressId.ContainsKey(progressId);
		}

		public static bool IsCompletedProgress(int progressId)
		{
			return HttpProgress.dictProgressId.ContainsKey(progressId) && HttpProgress.dictProgressId[progressId];
		}

		public static bool IsTutorial()
		{
			// True while any id is held, completed or not; after InitProgressIds it is false.
			return HttpProgress.dictProgressId.Count != 0;
		}

		public static int[] CompletedProgressIds
		{
			get
			{
				return 
					HttpProgress.dictProgressId.Where(pair => pair.Value)
						.Select(pair => pair.Key)
						.ToArray();
			}
		}
	}
}
