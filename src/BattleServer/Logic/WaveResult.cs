/*
 * Holds one wave's monster IDs, in the order of the given array.
 */
using System.Collections.Generic;

namespace BattleServer.Logic
{
	/// <summary>
	/// ウェーブごとのマッチングモード用結果.
	/// </summary>
	public class WaveResult : List<int>
	{
		public WaveResult(int[] monsterIds)
		{
			AddRange(monsterIds);
		}
	}
}
