/*
 * Holds one QuestResult per participant, keyed by int; the second constructor copies every entry
 * of the given dictionary.
 */
using System.Collections.Generic;

namespace BattleServer.Logic
{
	/// <summary>
	/// 参加者全員分のクエスト結果.
	/// </summary>
	public class QuestResultForAll : Dictionary<int, QuestResult>
	{
		public QuestResultForAll()
		{
		}
		public QuestResultForAll(Dictionary<int, QuestResult> resultAll)
		{
			foreach (KeyValuePair<int, QuestResult> item in resultAll)
			{
				Add(item.Key, item.Value);
			}
		}
	}
}
